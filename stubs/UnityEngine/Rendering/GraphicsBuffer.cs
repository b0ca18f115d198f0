// Stand-in for UnityEngine (Unity engine, not on this machine): GraphicsBuffer, CommandBuffer and async GPU readback. No shader runs: a buffer keeps the bytes last set on it from the CPU, and a readback completes on the next frame with those bytes.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine
{
    public sealed class GraphicsBuffer : IDisposable
    {
        public enum Target
        {
            Structured,
            IndirectArguments,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct IndirectDrawIndexedArgs
        {
            public uint indexCountPerInstance;
            public uint instanceCount;
            public uint startIndex;
            public uint baseVertexIndex;
            public uint startInstance;

            public const int size = 20;
        }

        private byte[] data;

        public GraphicsBuffer(Target target, int count, int stride)
        {
            // The target is not used; only count times stride sets how many bytes are kept.
            data = new byte[count * stride];
        }

        public void SetData(Array data) => write(data, 0, 0, data.Length);

        public void SetData<T>(List<T> data, int managedBufferStartIndex, int graphicsBufferStartIndex, int count) where T : struct =>
            write(data.ToArray(), managedBufferStartIndex, graphicsBufferStartIndex, count);

        public void Dispose() => data = null;

        internal void write(Array src, int srcStart, int dstStart, int n)
        {
            if (data == null) throw new InvalidOperationException("The GraphicsBuffer has been released");
            int elementSize = Marshal.SizeOf(src.GetType().GetElementType());
            var handle = GCHandle.Alloc(src, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(handle.AddrOfPinnedObject() + srcStart * elementSize, data, dstStart * elementSize, n * elementSize);
            }
            finally
            {
                handle.Free();
            }
        }

        internal byte[] read(int offset, int size)
        {
            var result = new byte[size];
            if (data != null) Array.Copy(data, offset, result, 0, Math.Min(size, Math.Max(0, data.Length - offset)));
            return result;
        }
    }
}

namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier
    {
        /// <summary>
        /// The handle is ignored, and every conversion gives the same default identifier; in Unity
        /// it refers to the handle's render target.
        /// </summary>
        public static implicit operator RenderTargetIdentifier(RTHandle handle) => default;
    }

    public class CommandBuffer
    {
        /// <summary>
        /// The bytes are copied at once, whereas a Unity command buffer only records this and
        /// copies when the buffer is executed.
        /// </summary>
        public void SetBufferData(GraphicsBuffer buffer, Array data) => buffer.write(data, 0, 0, data.Length);

        public void SetBufferData(GraphicsBuffer buffer, Array data, int managedBufferStartIndex, int graphicsBufferStartIndex, int count) =>
            buffer.write(data, managedBufferStartIndex, graphicsBufferStartIndex, count);

        public void SetComputeTextureParam(ComputeShader computeShader, int kernelIndex, int nameID, RenderTargetIdentifier rt) { }
        public void SetComputeBufferParam(ComputeShader computeShader, int kernelIndex, int nameID, GraphicsBuffer buffer) { }
        public void SetComputeMatrixParam(ComputeShader computeShader, int nameID, Matrix4x4 val) { }
        public void SetComputeIntParam(ComputeShader computeShader, int nameID, int val) { }
        public void SetComputeIntParams(ComputeShader computeShader, int nameID, params int[] values) { }
        public void SetComputeFloatParam(ComputeShader computeShader, int nameID, float val) { }
        public void DispatchCompute(ComputeShader computeShader, int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }

        public void RequestAsyncReadback(GraphicsBuffer src, int size, int offset, Action<AsyncGPUReadbackRequest> callback) =>
            AsyncGPUReadback.Request(src, size, offset, callback);
    }

    public struct AsyncGPUReadbackRequest
    {
        internal sealed class State
        {
            internal GraphicsBuffer buffer;
            internal Texture texture;
            internal int x, y;
            internal int offset;
            internal int size;
            internal int pixels;
            internal int width, height;
            internal Action<AsyncGPUReadbackRequest> callback;
            internal long requestedAt;
            internal byte[] bytes;
            internal bool done;
        }

        internal State state;

        public int width => state?.width ?? 0;
        public int height => state?.height ?? 0;
        public bool hasError => state == null;

        // Completes now, running the callback, if it is still pending.
        public void WaitForCompletion() => AsyncGPUReadback.complete(state);

        public NativeArray<T> GetData<T>() where T : struct
        {
            if (state == null || !state.done) throw new InvalidOperationException("Cannot access the data as it is not available");
            T[] result;
            if (state.bytes == null)
                result = new T[state.pixels];
            else
                result = MemoryMarshal.Cast<byte, T>(state.bytes).ToArray();
            return new NativeArray<T>(result, Allocator.Temp);
        }
    }

    public static class AsyncGPUReadback
    {
        private static readonly List<AsyncGPUReadbackRequest.State> pending = new List<AsyncGPUReadbackRequest.State>();
        private static long frame;
        private static bool hooked;

        public static AsyncGPUReadbackRequest Request(GraphicsBuffer src, int size, int offset, Action<AsyncGPUReadbackRequest> callback = null)
        {
            return add(new AsyncGPUReadbackRequest.State {
                buffer = src, size = size, offset = offset, width = size, height = 1, callback = callback,
            });
        }

        // A texture reads back the window of the data last set on it from the CPU; without such data, zeroed pixels, one element of T per pixel.
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex, int x, int width, int y, int height, int z, int depth, Action<AsyncGPUReadbackRequest> callback = null)
        {
            // mipIndex and z are not used: the window is cut from the texture's kept CPU data at
            // full size, whereas Unity reads the given mip level and starting slice.
            return add(new AsyncGPUReadbackRequest.State {
                texture = src, x = x, y = y, pixels = Math.Max(0, width) * Math.Max(0, height) * Math.Max(0, depth), width = width, height = height, callback = callback,
            });
        }

        private static AsyncGPUReadbackRequest add(AsyncGPUReadbackRequest.State s)
        {
            lock (pending)
            {
                if (!hooked)
                {
                    hooked = true;
                    EngineHost.frameTail += frameTail;
                }
                s.requestedAt = frame;
                pending.Add(s);
            }
            return new AsyncGPUReadbackRequest { state = s };
        }

        private static void frameTail()
        {
            List<AsyncGPUReadbackRequest.State> due = new List<AsyncGPUReadbackRequest.State>();
            lock (pending)
            {
                foreach (var s in pending)
                    if (s.requestedAt < frame) due.Add(s);
                frame++;
            }
            foreach (var s in due) complete(s);
        }

        internal static void complete(AsyncGPUReadbackRequest.State s)
        {
            if (s == null) return;
            lock (pending)
            {
                if (s.done) return;
                s.done = true;
                pending.Remove(s);
            }
            if (s.buffer != null) s.bytes = s.buffer.read(s.offset, s.size);
            if (s.texture?.cpuData != null)
            {
                int row = s.texture.cpuData.Length / s.texture.height, pixel = row / s.texture.width;
                s.bytes = new byte[s.pixels * pixel];
                for (int j = 0; j < s.height; j++)
                    Array.Copy(s.texture.cpuData, (s.y + j) * row + s.x * pixel, s.bytes, j * s.width * pixel, s.width * pixel);
            }
            s.callback?.Invoke(new AsyncGPUReadbackRequest { state = s });
        }
    }
}
