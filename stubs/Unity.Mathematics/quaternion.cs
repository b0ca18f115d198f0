// Stand-in for Unity.Mathematics (Unity package, not on this machine): quaternion, with the engine's Quaternion conversions.
#pragma warning disable CS8981
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct quaternion
    {
        public float4 value;

        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }

        public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
    }
}
