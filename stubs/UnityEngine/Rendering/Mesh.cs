// Stand-in for UnityEngine (Unity engine, not on this machine): Mesh. Vertices, uv and indices are kept on the CPU; bounds, normals and GPU buffer layouts are accepted and ignored.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles,
    }

    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector2[] _uv = new Vector2[0];
        private List<int[]> _subMeshes = new List<int[]> { new int[0] };

        public Mesh() { }

        public Vector3[] vertices {
            get => (Vector3[])_vertices.Clone();
            set => _vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
        }

        public Vector2[] uv {
            get => (Vector2[])_uv.Clone();
            set => _uv = value == null ? new Vector2[0] : (Vector2[])value.Clone();
        }

        public int[] triangles {
            get {
                var all = new List<int>();
                foreach (var s in _subMeshes) all.AddRange(s);
                return all.ToArray();
            }
        }

        public int subMeshCount {
            get => _subMeshes.Count;
            set {
                while (_subMeshes.Count < value) _subMeshes.Add(new int[0]);
                if (_subMeshes.Count > value) _subMeshes.RemoveRange(value, _subMeshes.Count - value);
            }
        }

        public void SetVertices(List<Vector3> inVertices) => _vertices = inVertices.ToArray();

        public int[] GetTriangles(int submesh) => (int[])_subMeshes[submesh].Clone();

        public int[] GetIndices(int submesh) => (int[])_subMeshes[submesh].Clone();

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true)
        {
            // Unlike Unity, which rejects a submesh index at or above subMeshCount, this stub
            // grows the submesh list to fit it, and it does not check the indices against the
            // vertex count.
            subMeshCount = Math.Max(subMeshCount, submesh + 1);
            _subMeshes[submesh] = (int[])triangles.Clone();
        }

        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true)
        {
            subMeshCount = Math.Max(subMeshCount, submesh + 1);
            _subMeshes[submesh] = indices.ToArray();
        }

        /// <summary>
        /// Empty here, while Unity recomputes the bounds from the vertices.
        /// </summary>
        public void RecalculateBounds() { }

        public void RecalculateNormals() { }

        // GPU-side layout: nothing is drawn here, so these are accepted and ignored.
        public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes) { }

        public void SetIndexBufferParams(int indexCount, IndexFormat format) { }

        public void SetVertexBufferData<T>(List<T> data, int dataStart, int meshBufferStart, int count, int stream = 0, MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct { }

        public void SetIndexBufferData<T>(List<T> data, int dataStart, int meshBufferStart, int count, MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct { }

        /// <summary>
        /// Only the submesh count grows; the descriptor is ignored, so GetIndices keeps that
        /// submesh's earlier contents, whereas in Unity the descriptor sets the submesh's index
        /// range.
        /// </summary>
        public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            subMeshCount = Math.Max(subMeshCount, index + 1);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum VertexAttribute
    {
        Position,
        TexCoord0,
        TexCoord1,
        TexCoord2,
        TexCoord3,
    }

    public enum VertexAttributeFormat
    {
        Float32,
        UInt32,
    }

    public enum IndexFormat
    {
        UInt16,
        UInt32,
    }

    public enum MeshUpdateFlags
    {
        Default,
        DontRecalculateBounds,
    }

    public struct VertexAttributeDescriptor
    {
        public VertexAttributeDescriptor(VertexAttribute attribute, VertexAttributeFormat format = VertexAttributeFormat.Float32, int dimension = 3) { }
    }

    public struct SubMeshDescriptor
    {
        public SubMeshDescriptor(int indexStart, int indexCount, MeshTopology topology) { }
    }
}
