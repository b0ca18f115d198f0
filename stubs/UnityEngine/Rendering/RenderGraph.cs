// Stand-in for UnityEngine.Rendering.RenderGraphModule (Unity's render graph, not on this machine). Passes are recorded and their render functions kept; a camera's frame runs them in order (nothing is culled).
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.RenderGraphModule
{
    public enum AccessFlags
    {
        Read,
        Write,
        ReadWrite,
    }

    public struct TextureDesc
    {
        public int width;
        public int height;
    }

    public struct TextureHandle
    {
        internal RTHandle handle;
        internal bool valid;

        public bool IsValid() => valid;

        public TextureDesc GetDescriptor(RenderGraph renderGraph)
        {
            var rt = handle?.rt;
            return new TextureDesc { width = rt?.width ?? 0, height = rt?.height ?? 0 };
        }

        public static implicit operator RTHandle(TextureHandle texture) => texture.handle;
    }

    public delegate void BaseRenderFunc<PassData, ContextType>(PassData data, ContextType renderGraphContext) where PassData : class, new();

    public struct RasterGraphContext
    {
        public RasterCommandBuffer cmd;
    }

    public struct UnsafeGraphContext
    {
        public UnsafeCommandBuffer cmd;
    }

    public interface IBaseRenderGraphBuilder : IDisposable
    {
        void UseTexture(in TextureHandle input, AccessFlags flags);
        void AllowPassCulling(bool value);
    }

    public interface IRasterRenderGraphBuilder : IBaseRenderGraphBuilder
    {
        void SetRenderAttachment(TextureHandle tex, int index, AccessFlags flags);
        void SetRenderAttachmentDepth(TextureHandle tex, AccessFlags flags);
        void SetRenderFunc<PassData>(BaseRenderFunc<PassData, RasterGraphContext> renderFunc) where PassData : class, new();
    }

    public interface IUnsafeRenderGraphBuilder : IBaseRenderGraphBuilder
    {
        void SetRenderFunc<PassData>(BaseRenderFunc<PassData, UnsafeGraphContext> renderFunc) where PassData : class, new();
    }

    public class RenderGraph
    {
        internal sealed class Pass
        {
            internal object data;
            internal Action run;
        }

        internal readonly List<Pass> passes = new List<Pass>();

        public TextureHandle ImportTexture(RTHandle rt) => new TextureHandle { handle = rt, valid = rt != null };

        public IRasterRenderGraphBuilder AddRasterRenderPass<PassData>(string passName, out PassData passData) where PassData : class, new()
        {
            passData = new PassData();
            var pass = new Pass { data = passData };
            passes.Add(pass);
            return new Builder(pass);
        }

        public IUnsafeRenderGraphBuilder AddUnsafePass<PassData>(string passName, out PassData passData) where PassData : class, new()
        {
            passData = new PassData();
            var pass = new Pass { data = passData };
            passes.Add(pass);
            return new Builder(pass);
        }

        // Runs the recorded passes' render functions in order; nothing is culled.
        internal void execute()
        {
            foreach (var pass in passes)
                pass.run?.Invoke();
            passes.Clear();
        }

        private sealed class Builder : IRasterRenderGraphBuilder, IUnsafeRenderGraphBuilder
        {
            private readonly Pass pass;

            internal Builder(Pass pass) { this.pass = pass; }

            /// <summary>
            /// These declarations are accepted and ignored, so in this stub they neither order,
            /// check nor cull passes.
            /// </summary>
            public void UseTexture(in TextureHandle input, AccessFlags flags) { }
            /// <summary>
            /// Ignored: every pass given a render function runs, where Unity may cull a pass whose
            /// outputs nothing reads.
            /// </summary>
            public void AllowPassCulling(bool value) { }
            public void SetRenderAttachment(TextureHandle tex, int index, AccessFlags flags) { }
            public void SetRenderAttachmentDepth(TextureHandle tex, AccessFlags flags) { }
            public void SetRenderFunc<PassData>(BaseRenderFunc<PassData, RasterGraphContext> renderFunc) where PassData : class, new()
            {
                // Each run gets a new command buffer whose draw calls record nothing.
                pass.run = () => renderFunc((PassData)pass.data, new RasterGraphContext { cmd = new RasterCommandBuffer() });
            }
            void IUnsafeRenderGraphBuilder.SetRenderFunc<PassData>(BaseRenderFunc<PassData, UnsafeGraphContext> renderFunc)
            {
                pass.run = () => renderFunc((PassData)pass.data, new UnsafeGraphContext { cmd = new UnsafeCommandBuffer() });
            }
            public void Dispose() { }
        }
    }
}
