// Stand-in for UnityEngine (Unity engine, not on this machine): Bounds (an axis-aligned box).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        private Vector3 m_Center;
        private Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public bool Contains(Vector3 point)
        {
            Vector3 d = point - m_Center;
            return MathF.Abs(d.x) <= m_Extents.x && MathF.Abs(d.y) <= m_Extents.y && MathF.Abs(d.z) <= m_Extents.z;
        }
    }
}
