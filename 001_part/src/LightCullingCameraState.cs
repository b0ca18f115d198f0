using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Per-camera state for light culling. Stored as a field on UniversalAdditionalCameraData
/// so that it persists across frames.
/// </summary>
public class LightCullingCameraState : IDisposable
{
    // RTHandle for the downscaled depth buffer — persists across frames
    public RTHandle downscaledDepthBuffer;

    // GPU buffers for lights and visibility
    public GraphicsBuffer lightsBuffer;

    // number of visible flags buffers to cycle through. 
    // defer readback for as long as possible for performance
    public const int FLAGS_BUFFER_COUNT = 4;
    /// <summary>
    /// Each slot holds one frame's flags until its async readback completes, so up to four frames
    /// can be in flight.
    /// </summary>
    public GraphicsBuffer[] visibleFlagsBuffers = new GraphicsBuffer[FLAGS_BUFFER_COUNT];
    public bool[] flagsBuffersInFlight = new bool[FLAGS_BUFFER_COUNT];
    /// <summary>
    /// Starts at -1 so the first advance lands on slot 0.
    /// </summary>
    public int flagsBufferIndex = -1;

    // Zeros buffer for clearing visible flags each frame
    public uint[] zerosCache;

    // Counter for discarding stale GPU readbacks
    public long sequenceCounter;
    /// <summary>
    /// Only readbacks with a higher sequence than this update latestVisibleInstanceIDs.
    /// </summary>
    public long latestProcessedSequence;

    // CPU-side visibility readback results
    public HashSet<int> latestVisibleInstanceIDs;
    public int lastShadowRequestCount = 0;

    /// <summary>
    /// zerosCache and the visibility results are managed memory and are left to the garbage
    /// collector.
    /// </summary>
    public void Dispose()
    {
        downscaledDepthBuffer?.Release();
        downscaledDepthBuffer = null;

        lightsBuffer?.Dispose();
        lightsBuffer = null;

        for (int i = 0; i < visibleFlagsBuffers.Length; i++)
        {
            visibleFlagsBuffers[i]?.Dispose();
            visibleFlagsBuffers[i] = null;
        }
    }
}
