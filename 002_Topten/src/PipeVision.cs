/*
 * Draws an x-ray style overlay of the pipe network and its connected machines, and finds which
 * pipe, prop or connection point lies nearest the screen centre. PipeVision adds
 * PipeVisionRenderPass to its own camera each frame, and the pass records two render-graph passes.
 * The first clears an offscreen float buffer, draws pipe lines, machine wireframes and
 * connection-point spheres into it, then requests an async GPU readback of a small square around
 * the screen centre. The second blits that buffer through a resolve material onto the camera
 * colour and adds a raycast point cloud. The readback callback scans the returned pixels and
 * publishes the nearest pick, and the next RecordRenderGraph waits for that readback before
 * recording again.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;
using Unity.Collections.LowLevel.Unsafe;

public class PipeVisionRenderPass : ScriptableRenderPass, IDisposable {
    private Camera camera;

    private Material resolveColorsMaterial;
    private RTHandle renderBufferRTHandle;
    /// <summary>
    /// Issued at the end of renderPipesAndMachines. RecordRenderGraph and Dispose wait on it so
    /// that its callback has run before the buffer is touched again.
    /// </summary>
    private AsyncGPUReadbackRequest currentReadbackRequest;

    /// <summary>
    /// These pixel sizes are recomputed through px on each RecordRenderGraph, so they follow the
    /// current render width.
    /// </summary>
    private int lineWidthInPx;

    /// <summary>
    /// Each pipe type has a world radius in metres and a pixel minimum; the two are passed together
    /// to connectionPointSphereBatch.add.
    /// </summary>
    private int mediumConnectionPointMinRadiusInPx;
    private float mediumConnectionPointRadiusInMetres;
    private int smallConnectionPointMinRadiusInPx;
    private float smallConnectionPointRadiusInMetres;

    private int scannerPointSizeInPx;

    //for raycasts and click detection
    private RaycastHit[] hits = new RaycastHit[64];
    private RaycastHitComparer raycastHitComparer = new RaycastHitComparer();

    /// <summary>
    /// Drives the scanner ray directions and the point-buffer slot each hit overwrites.
    /// </summary>
    private System.Random random = new System.Random();

    /// <summary>
    /// onReadbackComplete sets all three lookingAt properties together, and at most one of them is
    /// non-null at a time. PipeVisionInteractionMode reads them to choose a tooltip.
    /// </summary>
    public ConnectionPair lookingAtPipe { get; private set; } = ConnectionPair.Null;
    public PropHandle lookingAtProp { get; private set; } = PropHandle.Null;
    public ConnectionPointHandle lookingAtConnectionPoint { get; private set; } = ConnectionPointHandle.Null;
    /// <summary>
    /// Side length of the square read back around the screen centre, and also the largest pixel
    /// distance from its centre that a pick may have.
    /// </summary>
    private int tooltipSelectRadiusPx;

    //batches   
    private ScannerPointsBatch scannerPointsBatch = new ScannerPointsBatch();
    private LinesBatch pipeLinesBatch = new LinesBatch();
    /// <summary>
    /// Batches are created lazily per prototype and reused across frames. wireframeBatches hold
    /// detailed meshes for nearby props; wireframeBoxBatches hold bounding boxes for distant props
    /// or for prototypes without a triangle mesh.
    /// </summary>
    private Dictionary<PropPrototypeId, WireframeBatch> wireframeBatches = new Dictionary<PropPrototypeId, WireframeBatch>();
    private Dictionary<PropPrototypeId, WireframeBatch> wireframeBoxBatches = new Dictionary<PropPrototypeId, WireframeBatch>();
    private ConnectionPointSphereBatch connectionPointSphereBatch = new ConnectionPointSphereBatch();


    /// <summary>
    /// Queued after the rest of the camera's rendering, so the overlay is composited over the
    /// finished image.
    /// </summary>
    public PipeVisionRenderPass() {
        renderPassEvent = RenderPassEvent.AfterRendering;
        resolveColorsMaterial = new Material(Shader.Find("Custom/PipeVisionResolveColours"));
    }

    /// <summary>
    /// Render size of the current frame, taken from the camera depth texture. Both px and the
    /// readback region depend on it.
    /// </summary>
    int currentWidth = 0;
    int currentHeight = 0;

    /// <summary>
    /// Each frame this reallocates the offscreen buffer if the size changed, rescales the pixel
    /// sizes, and records the draw pass and then the composite pass, which reads what the draw pass
    /// wrote.
    /// </summary>
    public override void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData) {
        UniversalResourceData resourceData = frameData.Get<UniversalResourceData>();
        camera = frameData.Get<UniversalCameraData>().camera;

        // Blocks until last frame's readback has finished, so its callback has already updated the
        // picks and the texture it reads is not reallocated below.
        currentReadbackRequest.WaitForCompletion();

        var renderBufferDesc = resourceData.cameraDepthTexture.GetDescriptor(renderGraph);

        currentWidth = renderBufferDesc.width;
        currentHeight = renderBufferDesc.height;

        // Float RGBA with no depth and no MSAA. The readback later reads each pixel of this buffer
        // as four 32-bit values of pick data.
        RenderTextureDescriptor textureProperties = new RenderTextureDescriptor(currentWidth, currentHeight, RenderTextureFormat.ARGBFloat) {
            depthBufferBits = 0, // Buffer should have no depth bits
            msaaSamples = 1, // Match the usual MSAA used if rendering 3D
            sRGB = false,
            useMipMap = false,
            autoGenerateMips = false,
            enableRandomWrite = false,
        };

        // Update the render texture to the latest size
        RenderingUtils.ReAllocateHandleIfNeeded(ref renderBufferRTHandle, ref textureProperties);

        var renderBuffer = renderGraph.ImportTexture(renderBufferRTHandle);// custom RT

        // This must come after the width update above, because px scales by currentWidth. At 1920
        // wide, px(5) = ceil(5 / 3840 * 1920) = ceil(2.5) = 3, and px(64, 10) = 32.
        lineWidthInPx = px(5);
        mediumConnectionPointRadiusInMetres = 0.2f;
        mediumConnectionPointMinRadiusInPx = px(15);
        smallConnectionPointRadiusInMetres = 0.1f;
        smallConnectionPointMinRadiusInPx = px(7);
        // At 1280 wide, px(3, 1) is ceil(1.0) = 1, and the minimum of 1 stops the size from
        // dropping to 0.
        scannerPointSizeInPx = px(3, 1);

        tooltipSelectRadiusPx = px(64, 10);

        using (var builder = renderGraph.AddRasterRenderPass<PassData>("PipeVision renderPipesAndMachines", out var passData)) {

            // First pass writes into the offscreen buffer and borrows the camera depth, which it
            // clears, so outlines show through scene geometry.
            builder.SetRenderAttachment(renderBuffer, 0, AccessFlags.ReadWrite);
            builder.SetRenderAttachmentDepth(resourceData.activeDepthTexture, AccessFlags.ReadWrite);

            builder.SetRenderFunc((PassData data, RasterGraphContext context) => renderPipesAndMachines(data, context));
        }

        using (var builder = renderGraph.AddRasterRenderPass<PassData>("PipeVision compositeWithScannerPoints", out var passData)) {

            // The handle travels through PassData because the render function runs later, during
            // graph execution.
            passData.renderBuffer = renderBuffer;

            // Declaring this read lets the render graph order this pass after the pass that writes
            // the buffer.
            builder.UseTexture(ref renderBuffer, AccessFlags.Read);
            builder.SetRenderAttachment(resourceData.activeColorTexture, 0, AccessFlags.ReadWrite);
            builder.SetRenderAttachmentDepth(resourceData.activeDepthTexture, AccessFlags.ReadWrite);

            builder.SetRenderFunc((PassData data, RasterGraphContext context) => compositeWithScannerPoints(data, context));
        }
    }

    /// <summary>
    /// These values are stored in the w channel of each pixel. Any other value, including 0 in
    /// cleared pixels, matches no branch below, so the pixel is skipped.
    /// </summary>
    private enum ObjectPickType {
        connectionPair = 1,
        propHandle = 2,
        connectionPointHandle = 3
    }

    /// <summary>
    /// Runs when the GPU readback finishes and picks the tagged pixel closest to the region centre,
    /// within tooltipSelectRadiusPx. Pixels are scanned row by row, and a candidate replaces the
    /// best only when it is strictly closer, so on a tie the first pixel in scan order wins. A
    /// request with an error leaves the previous picks unchanged.
    /// </summary>
    private unsafe void onReadbackComplete(AsyncGPUReadbackRequest request) {
        if (request.hasError) return;
        // Each pixel reads as four 32-bit values: x is the handle index, y the player index and
        // generation, and w the pick type.
        var data = request.GetData<Vec4u>();
        // Centre of the read region. This is the screen centre unless the region was clamped at a
        // screen edge.
        var center = new Vector2(request.width / 2f, request.height / 2f);

        var lookingAtPipeLocal = ConnectionPair.Null;
        var lookingAtPropLocal = PropHandle.Null;
        var lookingAtConnectionPointLocal = ConnectionPointHandle.Null;

        // One distance is shared by all three kinds, so the single closest pixel wins whatever it
        // refers to.
        var lookingAtPipeLocalDistanceSqr = float.MaxValue; //keep track of the min.

        for (int y = 0; y < request.height; ++y) {
            for (int x = 0; x < request.width; ++x) {
                int i = request.width * y + x;
                var datapoint = data[i];

                var pickType = (ObjectPickType)datapoint.w;

                if (pickType == ObjectPickType.propHandle) {
                    var handle = new PropHandle {
                        real = {
                            v = (int)datapoint.x,
                            _playerIndexAndGeneration = datapoint.y,
                        }
                    };
                    if (handle == null) continue;

                    var distSqr = (new Vector2(x, y) - center).sqrMagnitude;
                    // Squared distances avoid a square root. With a radius of 32 px, a pixel 20 px
                    // right and 10 px down of the centre scores 500, which is under 1024, so it is
                    // accepted if nothing closer has been seen.
                    if (distSqr < lookingAtPipeLocalDistanceSqr && distSqr <= tooltipSelectRadiusPx * tooltipSelectRadiusPx) {
                        lookingAtPipeLocalDistanceSqr = distSqr;

                        lookingAtPropLocal = handle;
                        // Clearing the other two keeps only one kind selected.
                        lookingAtPipeLocal = ConnectionPair.Null;
                        lookingAtConnectionPointLocal = ConnectionPointHandle.Null;
                    }
                } else if (pickType == ObjectPickType.connectionPair) {
                    // A pipe pixel carries the connection point at one end of the pipe. The pair
                    // is rebuilt from that point and the point it connects to.
                    var handle = new ConnectionPointHandle {
                        real = {
                            v = (int)datapoint.x,
                            _playerIndexAndGeneration = datapoint.y,
                        }
                    };
                    // A point without a connection cannot form a pipe, so such pixels are ignored.
                    if (handle == null || handle.p->connectedTo == null) continue;

                    var distSqr = (new Vector2(x, y) - center).sqrMagnitude;
                    if (distSqr < lookingAtPipeLocalDistanceSqr && distSqr <= tooltipSelectRadiusPx * tooltipSelectRadiusPx) {
                        lookingAtPipeLocalDistanceSqr = distSqr;
                        lookingAtPropLocal = PropHandle.Null;

                        lookingAtPipeLocal = new ConnectionPair(PiperMain.p.game.world, handle, handle.p->connectedTo);
                        lookingAtConnectionPointLocal = ConnectionPointHandle.Null;
                    }
                } else if (pickType == ObjectPickType.connectionPointHandle) {
                    var handle = new ConnectionPointHandle {
                        real = {
                            v = (int)datapoint.x,
                            _playerIndexAndGeneration = datapoint.y,
                        }
                    };
                    if (handle == null) continue;

                    var distSqr = (new Vector2(x, y) - center).sqrMagnitude;
                    if (distSqr < lookingAtPipeLocalDistanceSqr && distSqr <= tooltipSelectRadiusPx * tooltipSelectRadiusPx) {
                        lookingAtPipeLocalDistanceSqr = distSqr;
                        lookingAtPropLocal = PropHandle.Null;

                        lookingAtPipeLocal = ConnectionPair.Null;
                        lookingAtConnectionPointLocal = handle;
                    }
                }
            }
        }

        // Assigned only once the scan is complete, so intermediate candidates are never exposed.
        lookingAtPipe = lookingAtPipeLocal;
        lookingAtProp = lookingAtPropLocal;
        lookingAtConnectionPoint = lookingAtConnectionPointLocal;
    }

    /// <summary>
    /// Composites the offscreen buffer over the camera image through the resolve material, then
    /// adds the scanner points.
    /// </summary>
    private void compositeWithScannerPoints(PassData data, RasterGraphContext context) {
        // Blit
        Blitter.BlitTexture(context.cmd, data.renderBuffer, new Vector4(1, 1, 0, 0), resolveColorsMaterial, 0);

        //calculate pivot point of scanner points
        var pivot = camera.transform.position;
        { //raycast for first hit
            var ray = new Ray(camera.transform.position, camera.transform.forward);
            var hitCount = Physics.RaycastNonAlloc(ray, hits, 100f, (int)PhysicsLayers.Default);
            if (hitCount > 0) {
                Array.Sort(hits, 0, hitCount, raycastHitComparer);
                var toCam = (camera.transform.position - hits[0].point).normalized;
                pivot = hits[0].point + toCam * 1.5f;
            }

        }

        //scan for spreading scanner points
        var raysCount = 120;
        // Each frame casts 120 rays from the camera, up to 100 units on the Default layer, with at
        // most 64 hits each. Directions are drawn from a cube, and Ray normalises them.
        for (int rayIndex = 0; rayIndex < raysCount; ++rayIndex) {
            //generate ray in random direction
            var direction = new Vector3((float)(random.NextDouble() * 2 - 1), (float)(random.NextDouble() * 2 - 1), (float)(random.NextDouble() * 2 - 1));

            var ray = new Ray(camera.transform.position, direction);

            //raycast all collisions with limit
            var hitCount = Physics.RaycastNonAlloc(ray, hits, 100f, (int)PhysicsLayers.Default);
            for (int i = 0; i < hitCount; ++i) {
                //add point to batch
                var index = random.Next(0, 300000) * 3;
                scannerPointsBatch.points[index] = hits[i].point.x;
                scannerPointsBatch.points[index + 1] = hits[i].point.y;
                scannerPointsBatch.points[index + 2] = hits[i].point.z;
            }
        }

        scannerPointsBatch.scannerPointSizeInPx = scannerPointSizeInPx;

        scannerPointsBatch.draw(context);
    }

    /// <summary>
    /// Draws into the cleared offscreen buffer: a line for each directed connection, then for each
    /// qualifying prop a wireframe plus spheres for its connected points. Finally it requests the
    /// readback of the centre square. Every batch is started before the prop loop and ended after
    /// it, so all props are gathered before anything is drawn.
    /// </summary>
    private unsafe void renderPipesAndMachines(PassData data, RasterGraphContext context) {
        //Render machines and pipes in white
        //renders pipes with line style shader and only a few line meshes
        context.cmd.ClearRenderTarget(RTClearFlags.All, new Color(0, 0, 0, 0), 1, 0);

        pipeLinesBatch.lineWidthInPx = lineWidthInPx;
        pipeLinesBatch.start();

        // Lines are gathered between start and end, and end draws them.
        foreach (var cp in PiperMain.p.game.world.directedConnections) {
            pipeLinesBatch.strokeLineWorld(cp.a, cp.b);
        }

        pipeLinesBatch.end(context);

        // Batches from earlier frames are restarted here before the prop loop adds to them.
        foreach (var (_, indieProp) in wireframeBoxBatches) {
            indieProp.lineWidthInPx = lineWidthInPx;
            indieProp.start();
        }
        foreach (var (_, indieProp) in wireframeBatches) {
            indieProp.lineWidthInPx = lineWidthInPx;
            indieProp.start();
        }

        connectionPointSphereBatch.start();

        for (var slabI = 0; slabI < PiperMain.p.game.world.props.slabs.size; ++slabI) {
            var prop = PiperMain.p.game.world.props.slabs.get(slabI);
            // Slab slots can be free, and only allocated props are drawn.
            if (!prop->slabHeader.allocated) continue;

            if (prop->prototypeId == PropPrototypeId.IntermediatePipeSphere) continue; //dont draw this kind of pipe support

            //only render machines which were once connected to piping system
            var wasConnectedBefore = false;
            // The search stops at the first connection point with a non-null connectedTo. A prop
            // with none is skipped.
            for (int nodeI = 0; nodeI < prop->nodeCount; ++nodeI) {
                var node = prop->getNode(nodeI);
                for (int cpI = 0; cpI < node.p->connectionPointCount; cpI++) {
                    var cp = node.p->getConnectionPoint(cpI);
                    if (cp.p->connectedTo != null) {
                        wasConnectedBefore = true;
                        break;
                    }
                }
                if (wasConnectedBefore) {
                    break;
                }
            }
            if (!wasConnectedBefore) {
                continue;
            }

            var position = (Vector3)prop->position;
            var rotation = Quaternion.Euler(prop->eulerRotation);

            var prototypeId = prop->prototypeId;
            var prototype = PropPrototypes.instance[prototypeId];

            WireframeBatch wireframeBatch = null;

            // A prop closer than 100 units whose prototype has a triangle mesh gets the detailed
            // wireframe. Every other prop gets a box built from the prototype bounds.
            const float distanceToUseSimpleOutlineThresholdSqr = 100 * 100;
            if (prototype.wireframeTriangleMesh != null && (position - camera.transform.position).sqrMagnitude < distanceToUseSimpleOutlineThresholdSqr) {
                // A batch is created on first use of a prototype and kept in the dictionary for
                // later frames.
                wireframeBatches.TryGetValue(prop->prototypeId, out wireframeBatch);
                if (wireframeBatch == null) {
                    wireframeBatch = new WireframeBatch();
                    wireframeBatch.lineWidthInPx = lineWidthInPx;
                    wireframeBatch.setMesh(prototype.wireframeComplexMesh, prototype.wireframeTriangleMesh);
                    wireframeBatches[prop->prototypeId] = wireframeBatch;
                }
            } else {
                wireframeBoxBatches.TryGetValue(prop->prototypeId, out wireframeBatch);
                if (wireframeBatch == null) {
                    wireframeBatch = new WireframeBatch();
                    wireframeBatch.lineWidthInPx = lineWidthInPx;
                    wireframeBatch.setMeshFromPropBounds(prototype.bounds);
                    wireframeBoxBatches[prop->prototypeId] = wireframeBatch;
                }
            }

            // base colors for buildings with status
            Color32 baseColor = new Color32(0, 0, 0, 255);
            Color32 baseColor2 = Color.cyan;
            // Only node 0 decides the status. When it is unsatisfied, the colour blinks on a 0.5 s
            // sawtooth: at 10.25 s, fmod gives 0.25, lerp is 0.5 and red is 0.65. Brightness falls
            // from 1.0 to 0.3, then jumps back.
            if (!prop->getNode(0).p->satisfied) {
                var surfacePipeSecondsPerBlink = 0.5f;
                var lerp = (float)Utils.fmod(Time.realtimeSinceStartupAsDouble, surfacePipeSecondsPerBlink) / surfacePipeSecondsPerBlink;
                baseColor = new Color(Mathf.Lerp(0.3f, 1.0f, 1.0f - lerp), 0, 0);
                baseColor2 = new Color(Mathf.Lerp(0.3f, 1.0f, 1.0f - lerp), 0.2f, 0.2f, 255f);
            }

            // The model matrix is translation times rotation, so the mesh turns about its own
            // origin before being moved to the prop position.
            wireframeBatch.add(prop->getHandleToSelf(), Matrix4x4.Translate(position) * Matrix4x4.Rotate(rotation), baseColor, baseColor2);


            for (int nodeI = 0; nodeI < prop->nodeCount; ++nodeI) {
                NodeHandle node = prop->getNode(nodeI);
                for (int cpI = 0; cpI < node.p->connectionPointCount; cpI++) {
                    var cp = node.p->getConnectionPoint(cpI);
                    if (cp.p->connectedTo != null) {
                        float radius = 0;
                        int minRadius = 0;
                        // Sphere size depends on pipe type, and any other type fails the release
                        // assert.
                        switch (cp.p->pipeType) {
                            case PipeType.Normal:
                                radius = mediumConnectionPointRadiusInMetres;
                                minRadius = mediumConnectionPointMinRadiusInPx;
                                break;
                            case PipeType.Small:
                                radius = smallConnectionPointRadiusInMetres;
                                minRadius = smallConnectionPointMinRadiusInPx;
                                break;
                            default:
                                SUtil.ReleaseAssert(false);
                                break;
                        }
                        // The sphere colour comes from the fluid prototype of the point's
                        // staticItemType.
                        var rgb = (Vector3)FluidPrototypes.instance[cp.p->staticItemType].color;
                        var pos = cp.p->getPosition(PiperMain.p.game.world);

                        connectionPointSphereBatch.add(cp, pos, new Color(rgb.x, rgb.y, rgb.z), radius, minRadius);
                    }
                }

            }
        }

        // Spheres are drawn first, then the detailed wireframes, then the boxes.
        connectionPointSphereBatch.end(context);

        foreach (var (_, indieProp) in wireframeBatches) {
            indieProp.end(context);
        }
        foreach (var (_, indieProp) in wireframeBoxBatches) {
            indieProp.end(context);
        }

        // Only a square of side tooltipSelectRadiusPx around the screen centre is requested,
        // clamped to the screen. At 1920x1080 with a radius of 32, that is x 944 to 976 and y 524
        // to 556, a 32x32 region.
        var centerPixelOffset = new Vector2Int(currentWidth, currentHeight) / 2;
        var minSelectPoint = Math.Max(centerPixelOffset.x - (tooltipSelectRadiusPx / 2), 0);
        var maxSelectPoint = Math.Min(centerPixelOffset.x + (tooltipSelectRadiusPx / 2), currentWidth);
        var minSelectLine = Math.Max(centerPixelOffset.y - (tooltipSelectRadiusPx / 2), 0);
        var maxSelectLine = Math.Min(centerPixelOffset.y + (tooltipSelectRadiusPx / 2), currentHeight);

        // Issued from the render function, so the region holds what this pass has just drawn.
        // onReadbackComplete runs when the data arrives, and the next RecordRenderGraph waits for
        // it.
        currentReadbackRequest = AsyncGPUReadback.Request(renderBufferRTHandle, 0, minSelectPoint, maxSelectPoint - minSelectPoint, minSelectLine, maxSelectLine - minSelectLine, 0, 1, onReadbackComplete);
    }

    /// <summary>
    /// Waits for any pending readback before releasing the buffer it reads, then frees the material
    /// and every batch.
    /// </summary>
    public void Dispose() {
        currentReadbackRequest.WaitForCompletion();

        renderBufferRTHandle?.Release();
        UnityEngine.Object.Destroy(resolveColorsMaterial);

        connectionPointSphereBatch.Dispose();
        pipeLinesBatch.Dispose();
        scannerPointsBatch.Dispose();
        foreach (var indieProps in wireframeBatches) {
            indieProps.Value.Dispose();
        }
        foreach (var indieProps in wireframeBoxBatches) {
            indieProps.Value.Dispose();
        }
    }

    /// <summary>
    /// Scales a pixel size given for a 3840-wide screen to the current width, rounding up and never
    /// going below min.
    /// </summary>
    private int px(int refValueAt4k, int min = 1) => Math.Max(min, (int)Mathf.Ceil(refValueAt4k / 3840f * currentWidth));

    private class PassData {
        public TextureHandle renderBuffer;
    }
}

/// <summary>
/// Attaches the pass to the camera on this GameObject. The pass is created once and kept across
/// disable and enable; only OnDestroy disposes it.
/// </summary>
public class PipeVision : MonoBehaviour {
    Camera thisCamera;
    public PipeVisionRenderPass renderPass { get; private set; }


    public void OnEnable() {
        if (renderPass == null)
            renderPass = new PipeVisionRenderPass();
        thisCamera = GetComponent<Camera>();
        // Subscribed on each enable and unsubscribed in OnDisable, so no pass is enqueued while
        // the component is disabled.
        RenderPipelineManager.beginCameraRendering += InjectRenderPass;
    }

    void OnDisable() {
        RenderPipelineManager.beginCameraRendering -= InjectRenderPass;
    }

    void OnDestroy() {
        renderPass?.Dispose();
    }

    // Inject render pass per camera
    void InjectRenderPass(ScriptableRenderContext context, Camera camera) {
        // beginCameraRendering fires for every camera, so other cameras are ignored here.
        if (camera != thisCamera) return;
        var cameraData = camera.GetUniversalAdditionalCameraData();
        cameraData.scriptableRenderer.EnqueuePass(renderPass);
    }
}
