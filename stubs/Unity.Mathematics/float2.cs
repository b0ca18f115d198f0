// Stand-in for Unity.Mathematics (Unity package, not on this machine): float2.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float2
    {
        public float x;
        public float y;

        public float2(float x, float y) { this.x = x; this.y = y; }
    }
}
