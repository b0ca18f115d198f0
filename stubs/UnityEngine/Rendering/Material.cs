// Stand-in for UnityEngine (Unity engine, not on this machine): Shader, Material, MaterialPropertyBlock, ComputeShader. No shader runs; values set are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        public Shader() { }

        // A stable id per property name, for the life of the process.
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                {
                    id = ids.Count + 1;
                    ids[name] = id;
                }
                return id;
            }
        }

        public static Shader Find(string name)
        {
            lock (found)
            {
                if (!found.TryGetValue(name, out var shader))
                {
                    shader = new Shader { name = name };
                    found[name] = shader;
                }
                return shader;
            }
        }
    }

    public class Material : Object
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public Material() { }

        public Material(Shader shader)
        {
            name = shader != null ? shader.name : "";
        }

        public void SetFloat(int nameID, float value) => values[nameID] = value;
        public void SetBuffer(int nameID, GraphicsBuffer value) => values[nameID] = value;
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
        public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;
        public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;
    }

    public sealed class ComputeShader : Object
    {
        public ComputeShader() { }

        // No kernels are compiled here: every kernel name answers the first slot.
        public int FindKernel(string name) => 0;
    }
}
