// Stand-in for Unity.Mathematics (Unity package, not on this machine): quaternion, with the engine's Quaternion conversions.
#pragma warning disable CS8981
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct quaternion
    {
        private float x, y, z, w;

        public quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
    }
}
