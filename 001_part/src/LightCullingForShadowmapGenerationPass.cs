/*
 * Culls the scene's active point lights against a downscaled copy of the camera depth on the GPU
 * and hands the IDs of lights that pass back to the CPU asynchronously. Render runs on the main
 * thread: it gathers light spheres, lazily creates the shader and per-camera buffers, sizes the
 * retained depth texture and records an unsafe render graph pass. ExecutePass blits depth down,
 * fills buffers, dispatches the kernel and reads back one of four rotating flag buffers.
 * OnReadbackComplete turns nonzero flags into a set of light IDs on the per-camera state, ignoring
 * results older than the newest applied.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

public static class LightCullingForShadowmapGenerationPass
{
    /// <summary>
    /// Sequential layout keeps the four floats packed in this order so the struct can be copied
    /// directly into a structured buffer with a 16-byte stride.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct LightData
    {
        public float posX;
        public float posY;
        public float posZ;
        public float radius;

        /// <summary>
        /// Four 4-byte floats; checked against Marshal.SizeOf before the buffer is created.
        /// </summary>
        public const int SizeOf = 4 * 4;
    }

    /// <summary>
    /// Snapshot of everything ExecutePass needs, captured on the main thread when the pass is
    /// recorded.
    /// </summary>
    private class PassData
    {
        public TextureHandle sourceDepth;
        public TextureHandle downscaledDepthBuffer;
        public LightCullingCameraState state;
        public LightData[] lightsArray;
        public int[] instanceIds;
        public int targetWidth;
        public int targetHeight;
        public Matrix4x4 invVP;
        public bool usesReversedZ;
    }

    private static ComputeShader s_ComputeShader;
    /// <summary>
    /// Stays -1 until the shader has been found and its kernel looked up.
    /// </summary>
    private static int s_KernelIndex = -1;

    private static readonly int s_DepthDownscaledID = Shader.PropertyToID("_DepthDownscaled");
    private static readonly int s_LightsID = Shader.PropertyToID("_Lights");
    private static readonly int s_VisibleFlagsID = Shader.PropertyToID("_VisibleFlags");
    private static readonly int s_InvVPID = Shader.PropertyToID("_InvVP");
    private static readonly int s_LightCountID = Shader.PropertyToID("_LightCount");
    private static readonly int s_DepthSizeID = Shader.PropertyToID("_DepthSize");
    private static readonly int s_FarPlaneEpsilonID = Shader.PropertyToID("_FarPlaneEpsilon");
    private static readonly int s_UsesReversedZID = Shader.PropertyToID("_UsesReversedZ");

    public static void Render(RenderGraph renderGraph, ContextContainer frameData)
    {
        var resourceData = frameData.Get<UniversalResourceData>();
        var cameraData = frameData.Get<UniversalCameraData>();
        Camera cameraComponent = cameraData.camera;

        // Without a camera depth texture nothing is recorded and no per-camera state is touched
        // this frame.
        if (!resourceData.cameraDepthTexture.IsValid())
        {
            return;
        }

        // Lazy-load the compute shader
        if (s_ComputeShader == null)
        {
            // If the load returns null, the shader stays null and the load is retried on the next
            // call.
            s_ComputeShader = Resources.Load<ComputeShader>("LightCullingForShadowmapGeneration");
            if (s_ComputeShader != null)
                s_KernelIndex = s_ComputeShader.FindKernel("CSMain");
        }

        // Get per-camera state from UniversalAdditionalCameraData
        UniversalAdditionalCameraData camData = cameraComponent.GetUniversalAdditionalCameraData();
        // This state object outlives the frame and is shared with the readback callbacks, which
        // write their results back into it.
        LightCullingCameraState cameraState = camData.lightCullingState;

        // Find all point lights in the scene
        Light[] allLights = UnityEngine.Object.FindObjectsByType<Light>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        // Lights are scanned twice, first to count and then to fill, so both arrays have exactly
        // one slot per qualifying light.
        int pointLightCount = 0;
        for (int i = 0; i < allLights.Length; i++)
        {
            if (allLights[i].type == LightType.Point && allLights[i].isActiveAndEnabled)
                pointLightCount++;
        }

        // With no point lights no pass is added, and latestVisibleInstanceIDs keeps whatever the
        // last readback stored.
        if (pointLightCount == 0)
        {
            return;
        }

        // Build the lights array
        LightData[] lightsArray = new LightData[pointLightCount];
        int[] instanceIds = new int[pointLightCount];
        int idx = 0;
        for (int i = 0; i < allLights.Length; i++)
        {
            Light light = allLights[i];
            if (light.type != LightType.Point || !light.isActiveAndEnabled)
                continue;

            Vector3 pos = light.transform.position;
            lightsArray[idx].posX = pos.x;
            lightsArray[idx].posY = pos.y;
            lightsArray[idx].posZ = pos.z;
            // The culling sphere is padded to 110 percent of the light's range, e.g. range 10
            // gives radius 11.
            lightsArray[idx].radius = light.range * 1.1f;
            // instanceIds is parallel to lightsArray, so flag i in the readback refers to
            // instanceIds[i].
            instanceIds[idx] = light.GetInstanceID();
            idx++;
        }

        const int MAX_LIGHTS = 4096;
        // Checked only after the arrays are built; more than 4096 point lights throws instead of
        // overflowing the fixed-size buffers.
        if (MAX_LIGHTS < pointLightCount)
            throw new Exception("light culling buffer is too small! can probably just bump it");


        // Allocate GraphicsBuffers on first use
        if (cameraState.lightsBuffer == null)
        {
            // Guards that the managed size matches the stride handed to the GraphicsBuffer below.
            if (Marshal.SizeOf<LightData>() != LightData.SizeOf)  // don't know about aligning with CS
                throw new Exception("LightData.SizeOf is incorrect!");

            // All buffers are created together at full capacity, so a non-null lightsBuffer
            // implies the flag buffers and zeros cache exist too.
            cameraState.lightsBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, MAX_LIGHTS, LightData.SizeOf);
            for (int i = 0; i < LightCullingCameraState.FLAGS_BUFFER_COUNT; i++)
                cameraState.visibleFlagsBuffers[i] = new GraphicsBuffer(GraphicsBuffer.Target.Structured, MAX_LIGHTS, sizeof(uint));
            cameraState.zerosCache = new uint[MAX_LIGHTS];
        }

        // Downscaled depth dimensions
        var depthDesc = resourceData.cameraDepthTexture.GetDescriptor(renderGraph);
        int downscaledHeight = Math.Min(64, depthDesc.height);
        // Height is capped at 64 and width follows the aspect ratio: 1920x1080 gives height 64 and
        // width round(64*1920/1080) = round(113.78) = 114.
        int downScaledWidth = Math.Max(1, (int)Math.Round(downscaledHeight * (double)depthDesc.width / depthDesc.height));
        RenderTextureDescriptor descriptor = new RenderTextureDescriptor(downScaledWidth, downscaledHeight, RenderTextureFormat.RFloat)
        {
            depthBufferBits = 0,
            msaaSamples = 1,
            sRGB = false,
            useMipMap = false,
            autoGenerateMips = false,
            enableRandomWrite = false
        };

        // Retained RTHandle for the downscaled depth — survives the current frame
        RenderingUtils.ReAllocateHandleIfNeeded(ref cameraState.downscaledDepthBuffer, descriptor, FilterMode.Point, TextureWrapMode.Repeat);

        // Import the RTHandle into this frame's render graph
        TextureHandle downscaledDepthBuffer = renderGraph.ImportTexture(cameraState.downscaledDepthBuffer);

        // Compute inverse VP from camera — computed here on the main thread where camera state is valid
        Matrix4x4 gpuProjection = GL.GetGPUProjectionMatrix(cameraComponent.projectionMatrix, false);
        // Inverse of the GPU-adjusted view-projection, mapping clip-space positions back to world
        // space for the kernel.
        Matrix4x4 invVP = (gpuProjection * cameraComponent.worldToCameraMatrix).inverse;

        // An unsafe pass gives access to the native command buffer needed for the compute dispatch
        // and async readback.
        using (var builder = renderGraph.AddUnsafePass<PassData>("LightCullingForShadowmapGenerationPass", out var passData))
        {
            passData.sourceDepth = resourceData.cameraDepthTexture;
            passData.downscaledDepthBuffer = downscaledDepthBuffer;
            passData.state = cameraState;
            passData.lightsArray = lightsArray;
            passData.instanceIds = instanceIds;
            passData.targetWidth = downScaledWidth;
            passData.targetHeight = downscaledHeight;
            passData.invVP = invVP;
            // Lets the kernel interpret depth values correctly on platforms where near and far are
            // swapped in the depth buffer.
            passData.usesReversedZ = SystemInfo.usesReversedZBuffer;

            builder.UseTexture(passData.sourceDepth, AccessFlags.Read);
            builder.UseTexture(passData.downscaledDepthBuffer, AccessFlags.Write);
            // The pass's effects live outside the graph (buffer writes and a readback), so culling
            // must be disabled or the graph could drop it.
            builder.AllowPassCulling(false);

            builder.SetRenderFunc((PassData data, UnsafeGraphContext context) =>
            {
                ExecutePass(data, context);
            });
        }
    }

    /// <summary>
    /// Runs at graph execution time; the blit is always recorded, but the compute work is skipped
    /// when the next flag buffer is still awaiting readback.
    /// </summary>
    private static void ExecutePass(PassData passData, UnsafeGraphContext context)
    {
        var cmd = CommandBufferHelpers.GetNativeCommandBuffer(context.cmd);

        // Downsample depth using Blitter
        Blitter.BlitCameraTexture(cmd, passData.sourceDepth, passData.downscaledDepthBuffer);

        LightCullingCameraState cameraState = passData.state;

        // Update lights buffer
        int flagsBufferIndex = (cameraState.flagsBufferIndex + 1) % LightCullingCameraState.FLAGS_BUFFER_COUNT;
        // With four slots, at most four readbacks are pending; if the next slot is still busy,
        // this frame's culling is skipped and flagsBufferIndex is not advanced.
        if (cameraState.flagsBuffersInFlight[flagsBufferIndex])
            return;

        cameraState.flagsBufferIndex = flagsBufferIndex;
        cameraState.flagsBuffersInFlight[flagsBufferIndex] = true;
        GraphicsBuffer visibleFlagsBuffer = cameraState.visibleFlagsBuffers[flagsBufferIndex];

        // Update data
        cmd.SetBufferData(cameraState.lightsBuffer, passData.lightsArray);
        // Only the first lightCount flags are zeroed, which is also all that is read back, so
        // stale flags from earlier frames cannot leak into the result.
        cmd.SetBufferData(visibleFlagsBuffer, cameraState.zerosCache, 0, 0, passData.lightsArray.Length);

        cmd.SetComputeTextureParam(s_ComputeShader, s_KernelIndex, s_DepthDownscaledID, cameraState.downscaledDepthBuffer);
        cmd.SetComputeBufferParam(s_ComputeShader, s_KernelIndex, s_LightsID, cameraState.lightsBuffer);
        cmd.SetComputeBufferParam(s_ComputeShader, s_KernelIndex, s_VisibleFlagsID, visibleFlagsBuffer);
        cmd.SetComputeMatrixParam(s_ComputeShader, s_InvVPID, passData.invVP);
        cmd.SetComputeIntParam(s_ComputeShader, s_LightCountID, passData.lightsArray.Length);
        cmd.SetComputeIntParams(s_ComputeShader, s_DepthSizeID, new[] { passData.targetWidth, passData.targetHeight });
        cmd.SetComputeFloatParam(s_ComputeShader, s_FarPlaneEpsilonID, 1e-4f);
        cmd.SetComputeIntParam(s_ComputeShader, s_UsesReversedZID, passData.usesReversedZ ? 1 : 0);

        // Dispatch compute shader
        const int threadsPerTgX = 8;
        const int threadsPerTgY = 8;
        // Ceiling division so partial tiles are covered: width 114 needs (114+7)/8 = 15 groups and
        // height 64 needs 8.
        int numTgsX = (passData.targetWidth + threadsPerTgX - 1) / threadsPerTgX;
        int numTgsY = (passData.targetHeight + threadsPerTgY - 1) / threadsPerTgY;
        cmd.DispatchCompute(s_ComputeShader, s_KernelIndex, numTgsX, numTgsY, /*numTgsZ*/1);

        // Async readback for CPU notification
        cameraState.sequenceCounter++;
        int[] instanceIds = passData.instanceIds;
        // The callback captures this frame's ID array and sequence number, so it pairs flags with
        // the right lights even after later frames change the light list.
        long sequenceNumber = cameraState.sequenceCounter;
        cmd.RequestAsyncReadback(
            visibleFlagsBuffer,
            instanceIds.Length * sizeof(uint),
            0,
            (request) =>
            {
                // The slot is released before the stale and error checks, so it becomes reusable
                // whatever the outcome.
                cameraState.flagsBuffersInFlight[flagsBufferIndex] = false;
                OnReadbackComplete(request, cameraState, instanceIds, sequenceNumber);
            });
    }

    /// <summary>
    /// Runs when the GPU readback completes, after the frame that requested it, which is why it
    /// works only from captured values and the shared state.
    /// </summary>
    private static void OnReadbackComplete(
        AsyncGPUReadbackRequest request,
        LightCullingCameraState state,
        int[] instanceIDs,
        long sequenceNumber)
    {
        // Discard stale results
        if (sequenceNumber <= state.latestProcessedSequence)
        {
            return;
        }

        // On error the previous visible set and latest sequence are left unchanged.
        if (request.hasError)
            return;

        var data = request.GetData<uint>();
        // The readback requested lightCount uints, so the element count should equal the captured
        // ID count.
        if (data.Length != instanceIDs.Length)
            throw new Exception("fxd up buffer sizing");

        // A fresh set is built and swapped in whole rather than mutating the one readers may
        // already hold.
        var visibleIDs = new HashSet<int>(instanceIDs.Length);
        for (int i = 0; i < instanceIDs.Length; i++)
        {
            if (data[i] != 0)
                visibleIDs.Add(instanceIDs[i]);
        }

        // The sequence is recorded only after a successful readback, so an older request finishing
        // later is discarded by the check above.
        state.latestProcessedSequence = sequenceNumber;
        state.latestVisibleInstanceIDs = visibleIDs;
    }
}
