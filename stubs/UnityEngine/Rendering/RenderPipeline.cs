// Stand-in for UnityEngine (Unity engine, not on this machine): the render pipeline core (UnityEngine.Rendering) and graphics settings. No shader runs, so nothing here draws; a camera's frame runs the passes queued on it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
    }

    public static class GL
    {
        /// <summary>
        /// Returns the matrix unchanged, while Unity adjusts it to the graphics API's depth range
        /// and texture flip.
        /// </summary>
        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) => proj;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Fixed at false here; in Unity it is true on graphics APIs that use a reversed depth
        /// buffer, such as Direct3D 11, Metal and Vulkan.
        /// </summary>
        public static bool usesReversedZBuffer => false;
    }
}

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext
    {
    }

    public static class RenderPipelineManager
    {
        private static Action<ScriptableRenderContext, Camera> beginCameraRenderingHandlers;
        private static bool hooked;

        // Once someone listens, every enabled camera renders at the end of each frame.
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering
        {
            add
            {
                if (!hooked)
                {
                    hooked = true;
                    EngineHost.frameTail += renderCameras;
                }
                beginCameraRenderingHandlers += value;
            }
            remove => beginCameraRenderingHandlers -= value;
        }

        private static void renderCameras()
        {
            foreach (var camera in EngineHost.cameras.ToArray())
                if (camera.isActiveAndEnabled)
                    renderCamera(camera);
        }

        // The camera's frame: listeners inject their passes, then the camera's renderer runs what is queued.
        internal static void renderCamera(Camera camera)
        {
            beginCameraRenderingHandlers?.Invoke(new ScriptableRenderContext(), camera);
            camera.GetComponent<Universal.UniversalAdditionalCameraData>()?.scriptableRenderer.render(camera);
        }
    }

    public enum RTClearFlags
    {
        All,
    }

    public class RTHandle
    {
        public RenderTexture rt { get; private set; }

        internal RTHandle(RenderTexture rt) { this.rt = rt; }

        public void Release()
        {
            rt?.Release();
            rt = null;
        }

        public static implicit operator Texture(RTHandle handle) => handle?.rt;
    }

    public abstract class BaseCommandBuffer
    {
        internal CommandBuffer commandBuffer = new CommandBuffer();
    }

    public class RasterCommandBuffer : BaseCommandBuffer
    {
        /// <summary>
        /// These bodies are empty: no commands are recorded and nothing is drawn, unlike Unity,
        /// where they add draw commands to the pass.
        /// </summary>
        public void ClearRenderTarget(RTClearFlags clearFlags, Color backgroundColor, float depth = 1f, uint stencil = 0) { }
        public void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, int shaderPass, GraphicsBuffer bufferWithArgs) { }
        public void DrawProceduralIndirect(Matrix4x4 matrix, Material material, int shaderPass, MeshTopology topology, GraphicsBuffer bufferWithArgs) { }
    }

    public class UnsafeCommandBuffer : BaseCommandBuffer
    {
    }

    public static class CommandBufferHelpers
    {
        public static CommandBuffer GetNativeCommandBuffer(UnsafeCommandBuffer baseBuffer) => baseBuffer.commandBuffer;
    }

    public static class Blitter
    {
        /// <summary>
        /// Both blits do nothing here, so no destination texture receives pixels.
        /// </summary>
        public static void BlitTexture(RasterCommandBuffer cmd, RTHandle source, Vector4 scaleBias, Material material, int pass) { }
        public static void BlitCameraTexture(CommandBuffer cmd, RTHandle source, RTHandle destination) { }
    }

    public abstract class ContextItem
    {
        public abstract void Reset();
    }

    public class ContextContainer : IDisposable
    {
        private readonly Dictionary<Type, ContextItem> items = new Dictionary<Type, ContextItem>();

        public T Get<T>() where T : ContextItem, new()
        {
            if (!items.TryGetValue(typeof(T), out var item)) throw new InvalidOperationException($"Type {typeof(T).FullName} has not been created yet.");
            return (T)item;
        }

        public T Create<T>() where T : ContextItem, new()
        {
            var item = new T();
            items[typeof(T)] = item;
            return item;
        }

        public void Dispose()
        {
            foreach (var item in items.Values) item.Reset();
            items.Clear();
        }
    }
}
