// Stand-in for UnityEngine (Unity engine, not on this machine): renderer components and MeshFilter, TextMesh, Light. Nothing is drawn; what is set is kept.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3,
    }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
        [SerializeField] private bool m_ReceiveShadows = true;
        private MaterialPropertyBlock block;
        private Dictionary<int, MaterialPropertyBlock> blocksPerMaterial;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public ShadowCastingMode shadowCastingMode { get => m_CastShadows; set => m_CastShadows = value; }
        public bool receiveShadows { get => m_ReceiveShadows; set => m_ReceiveShadows = value; }

        public Material material {
            get => m_Materials != null && m_Materials.Length > 0 ? m_Materials[0] : null;
            set {
                var m = m_Materials == null || m_Materials.Length == 0 ? new Material[1] : (Material[])m_Materials.Clone();
                m[0] = value;
                m_Materials = m;
            }
        }

        public void GetMaterials(List<Material> m)
        {
            m.Clear();
            if (m_Materials != null) m.AddRange(m_Materials);
        }

        public void SetMaterials(List<Material> materials) => m_Materials = materials.ToArray();

        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = copy(properties);

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            var blocks = blocksPerMaterial == null ? new Dictionary<int, MaterialPropertyBlock>() : new Dictionary<int, MaterialPropertyBlock>(blocksPerMaterial);
            blocks[materialIndex] = copy(properties);
            blocksPerMaterial = blocks;
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest) => copyInto(block, dest);

        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex)
        {
            MaterialPropertyBlock src = null;
            blocksPerMaterial?.TryGetValue(materialIndex, out src);
            copyInto(src, dest);
        }

        private static MaterialPropertyBlock copy(MaterialPropertyBlock src)
        {
            var b = new MaterialPropertyBlock();
            copyInto(src, b);
            return b;
        }

        private static void copyInto(MaterialPropertyBlock src, MaterialPropertyBlock dest)
        {
            dest.values.Clear();
            if (src == null) return;
            foreach (var kv in src.values) dest.values[kv.Key] = kv.Value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[0];
        [SerializeField] private bool m_UseWorldSpace = true;
        [SerializeField] private float m_StartWidth = 1f;
        [SerializeField] private float m_EndWidth = 1f;

        public bool useWorldSpace { get => m_UseWorldSpace; set => m_UseWorldSpace = value; }
        public float startWidth { get => m_StartWidth; set => m_StartWidth = value; }
        public float endWidth { get => m_EndWidth; set => m_EndWidth = value; }

        public int positionCount {
            get => m_Positions == null ? 0 : m_Positions.Length;
            set {
                var p = m_Positions ?? new Vector3[0];
                Array.Resize(ref p, Math.Max(0, value));
                m_Positions = p;
            }
        }

        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;

        public Vector3 GetPosition(int index) => m_Positions[index];

        public void SetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, positionCount);
            Array.Copy(positions, m_Positions, n);
        }

        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, positionCount);
            Array.Copy(m_Positions, positions, n);
            return n;
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public sealed class TextMesh : Component
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_FontSize;

        public string text { get => m_Text; set => m_Text = value; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Rectangle = 3,
        Disc = 4,
    }

    public sealed class Light : Behaviour
    {
        [SerializeField] private LightType m_Type = LightType.Point;
        [SerializeField] private float m_Range = 10f;
        [SerializeField] private float m_Intensity = 1f;
        [SerializeField] private Color m_Color = Color.white;

        public LightType type { get => m_Type; set => m_Type = value; }
        public float range { get => m_Range; set => m_Range = value; }
        public float intensity { get => m_Intensity; set => m_Intensity = value; }
        public Color color { get => m_Color; set => m_Color = value; }
    }
}
