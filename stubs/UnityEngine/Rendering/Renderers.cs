// Stand-in for UnityEngine (Unity engine, not on this machine): renderer components and MeshFilter, TextMesh, Light. Nothing is drawn; what is set is kept.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
    }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] materials = new Material[0];
        private MaterialPropertyBlock block;
        private Dictionary<int, MaterialPropertyBlock> blocksPerMaterial;

        public bool enabled { get; set; } = true;

        public ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; } = true;

        /// <summary>
        /// Unity's material getter hands back a per-renderer copy of the first material; this stub
        /// returns the shared material itself.
        /// </summary>
        public Material material {
            get => materials != null && materials.Length > 0 ? materials[0] : null;
            set {
                var m = materials == null || materials.Length == 0 ? new Material[1] : (Material[])materials.Clone();
                m[0] = value;
                materials = m;
            }
        }

        public void GetMaterials(List<Material> m)
        {
            m.Clear();
            if (materials != null) m.AddRange(materials);
        }

        public void SetMaterials(List<Material> materials) => this.materials = materials.ToArray();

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
        private Vector3[] positions = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        public int positionCount {
            get => positions == null ? 0 : positions.Length;
            set {
                var p = positions ?? new Vector3[0];
                Array.Resize(ref p, Math.Max(0, value));
                positions = p;
            }
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, positionCount);
            Array.Copy(this.positions, positions, n);
            return n;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Unity's mesh getter makes a per-filter copy of the shared mesh on first access; this
        /// stub returns sharedMesh itself, so changes reach every user of that mesh.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; }
    }

    public enum LightType
    {
        Point,
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; }
        public float range { get; set; } = 10f;
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
    }
}
