// Stand-in for UnityEngine.Rendering.Universal (Unity's Universal Render Pipeline package, not on this machine), including the per-camera light culling state field of the game's modified package. A camera's frame records the passes queued on its renderer and runs them; no shader runs.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering.RenderGraphModule;

namespace UnityEngine.Rendering.Universal
{
    public enum RenderPassEvent
    {
        AfterRendering,
    }

    public abstract class ScriptableRenderPass
    {
        public RenderPassEvent renderPassEvent { get; set; }

        public virtual void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData) { }
    }

    public abstract class ScriptableRenderer
    {
        private readonly List<ScriptableRenderPass> activeRenderPassQueue = new List<ScriptableRenderPass>();

        private RTHandle cameraColor, cameraDepth;

        public void EnqueuePass(ScriptableRenderPass pass) => activeRenderPassQueue.Add(pass);

        // One camera's frame: the queued passes record into a render graph over the camera's colour and depth
        // targets, the graph runs their render functions, and the queue empties.
        internal void render(Camera camera)
        {
            if (activeRenderPassQueue.Count == 0)
                return;
            RenderingUtils.ReAllocateHandleIfNeeded(ref cameraColor, new RenderTextureDescriptor(camera.pixelWidth, camera.pixelHeight, RenderTextureFormat.ARGB32));
            RenderingUtils.ReAllocateHandleIfNeeded(ref cameraDepth, new RenderTextureDescriptor(camera.pixelWidth, camera.pixelHeight, RenderTextureFormat.Depth));
            var renderGraph = new RenderGraph();
            using var frameData = new ContextContainer();
            var resourceData = frameData.Create<UniversalResourceData>();
            resourceData.activeColorTexture = renderGraph.ImportTexture(cameraColor);
            resourceData.cameraDepthTexture = resourceData.activeDepthTexture = renderGraph.ImportTexture(cameraDepth);
            frameData.Create<UniversalCameraData>().camera = camera;
            var passes = activeRenderPassQueue.ToArray();
            activeRenderPassQueue.Clear();
            foreach (var pass in passes)
                pass.RecordRenderGraph(renderGraph, frameData);
            renderGraph.execute();
        }
    }

    public sealed class UniversalRenderer : ScriptableRenderer
    {
    }

    public abstract class ScriptableRendererFeature : ScriptableObject
    {
    }

    public class FullScreenPassRendererFeature : ScriptableRendererFeature, ISerializationCallbackReceiver
    {
        void ISerializationCallbackReceiver.OnBeforeSerialize() { }
        void ISerializationCallbackReceiver.OnAfterDeserialize() { }
    }

    public class UniversalResourceData : ContextItem
    {
        public TextureHandle cameraDepthTexture { get; internal set; }
        public TextureHandle activeDepthTexture { get; internal set; }
        public TextureHandle activeColorTexture { get; internal set; }

        public override void Reset()
        {
            cameraDepthTexture = default;
            activeDepthTexture = default;
            activeColorTexture = default;
        }
    }

    public class UniversalCameraData : ContextItem
    {
        public Camera camera;

        public override void Reset() => camera = null;
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        private ScriptableRenderer renderer;

        // Field of the game's modified package: the per-camera light culling state, typed in the game (LightCullingCameraState),
        // made with the camera's data and released with it.
        [NonSerialized] public dynamic lightCullingState = Activator.CreateInstance(Type.GetType("LightCullingCameraState, Game", true));

        void OnDestroy() => lightCullingState.Dispose();

        public ScriptableRenderer scriptableRenderer => renderer ??= new UniversalRenderer();
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            var data = camera.gameObject.GetComponent<UniversalAdditionalCameraData>();
            if (data == null) data = camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
            return data;
        }
    }

    public static class RenderingUtils
    {
        public static bool ReAllocateHandleIfNeeded(ref RTHandle handle, in RenderTextureDescriptor descriptor, FilterMode filterMode = FilterMode.Point, TextureWrapMode wrapMode = TextureWrapMode.Repeat)
        {
            var rt = handle?.rt;
            if (rt != null && rt.width == descriptor.width && rt.height == descriptor.height && rt.descriptor.colorFormat == descriptor.colorFormat)
                return false;
            handle?.Release();
            handle = new RTHandle(new RenderTexture(descriptor));
            return true;
        }
    }
}
