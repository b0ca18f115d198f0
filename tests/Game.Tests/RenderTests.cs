/*
 * Each test fills a batch or pass from a scene or world it builds itself, then reads the resulting
 * per-instance and indirect-argument buffers back into structs that share the buffers' layout. The
 * pipe vision test places props through the prototype loader and renders one camera frame. The
 * light culling test cycles the four visible-flag buffers and pumps engine frames until their
 * readbacks complete. The pipe spline syncer, the corner-rounding spline tool and the placement
 * distance arcs are checked through the scene objects they create. Private batch and pass fields
 * are reached by name through reflection, so renaming those fields breaks these tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;
using UnityEngine.Splines;
using Xunit;

/// <summary>
/// The render helpers and passes on data the tests build. No shader runs, so what a pass hands the GPU is read back
/// from its buffers, and the tests write what a shader would have written.
/// </summary>
public unsafe class RenderTests
{
    /// <summary>
    /// Mirrors one per-instance element of a wireframe batch buffer. Field order and sizes must
    /// match the buffer's stride, because contents reads count times Marshal.SizeOf bytes and
    /// reinterprets them as this struct.
    /// </summary>
    struct WireframeInstance { public Matrix4x4 objectMatrix; public Vec4u extra; }
    /// <summary>
    /// One line instance: two end positions, then the extra words. In the pipe vision test extra.x
    /// holds the handle value of the pair's first point and extra.z holds the packed pipe colour.
    /// </summary>
    struct LineInstance { public Vector4 posA, posB; public Vec4u extra; }
    /// <summary>
    /// One connection-point sphere; the pipe vision test checks objectPos with w of 1, extra.x and
    /// radiusInMetres.
    /// </summary>
    struct SphereInstance { public Vector4 objectPos; public Vec4u extra; public float radiusInMetres, minRadiusInPixels; }
    /// <summary>
    /// One light as the culling pass uploads it: a position, then a radius. The test expects the
    /// radius to be the light's range times 1.1, so 10 becomes 11 and 20 becomes 22.
    /// </summary>
    struct LightData { public float x, y, z, radius; }

    /// <summary>The pipeline's part: a renderer records the light culling pass for its camera.</summary>
    class LightCullingCaller : ScriptableRenderPass
    {
        /// <summary>
        /// The culling test enqueues a new instance before every Render, so the static pass records
        /// once per frame.
        /// </summary>
        public override void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData) =>
            LightCullingForShadowmapGenerationPass.Render(renderGraph, frameData);
    }

    /// <summary>
    /// Reads a field of any visibility by name. An unknown name gives a null FieldInfo and the
    /// GetValue call throws, which fails the test at that point.
    /// </summary>
    static object field(object o, string name) =>
        o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

    /// <summary>
    /// Reads the first count elements of a graphics buffer synchronously. The request covers count
    /// times the managed struct size from offset 0, WaitForCompletion blocks until the data is
    /// back, and the native array is copied into a managed array so the data outlives the request.
    /// </summary>
    static T[] contents<T>(GraphicsBuffer buffer, int count) where T : struct
    {
        var request = AsyncGPUReadback.Request(buffer, count * Marshal.SizeOf<T>(), 0);
        request.WaitForCompletion();
        var data = request.GetData<T>();
        return Enumerable.Range(0, data.Length).Select(i => data[i]).ToArray();
    }

    /// <summary>
    /// Packs r, g and b into the top three bytes, leaves the low byte zero and drops alpha. For
    /// example, Color32(10, 20, 30) becomes 0x0A141E00, the same packing the wireframe batch writes
    /// into extra.z and extra.w.
    /// </summary>
    static uint packed(Color32 c) => (uint)c.r << 24 | (uint)c.g << 16 | (uint)c.b << 8;

    static World worldWithPrototypes()
    {
        // The resources path is set before initialisation so the prototype load finds the
        // Resources folder beside the test binaries.
        EngineHost.resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        // Initialisation runs once per process; later calls reuse the loaded prototypes and only
        // get a fresh world.
        if (PropPrototypes.instance == null)
            SystemInit.init();
        return GameWorld.fresh();
    }

    /// <summary>
    /// Allocates a prop and sets its prototype, position and Euler rotation before setupProp runs,
    /// so the prop is set up for that prototype and placement.
    /// </summary>
    static Prop* prop(World world, PropPrototypeId id, Vector3 position, Vector3 rotation = default)
    {
        var prop = world.get(world.props.allocate(GameWorld.allocator));
        prop->prototypeId = id;
        prop->position = (Vec3f)position;
        prop->eulerRotation = (Vec3f)rotation;
        PropLogic.setupProp(world, prop, GameWorld.allocator);
        return prop;
    }

    /// <summary>
    /// Resolves the node at the given index, then the connection point at the given index within
    /// that node, and returns a pointer into the world.
    /// </summary>
    static ConnectionPoint* point(World world, Prop* prop, int node, int index) =>
        world.get(world.get(prop->getNode(node))->getConnectionPoint(index));

    [Fact]
    public void objTextBecomesAWireframeDrawnOnceForEveryPropAdded()
    {
        var complex = new ComplexPolygonMesh();
        // The OBJ text includes a comment, a normal, a texture coordinate and a face mixing index
        // forms. Only positions and the face are kept: z is negated (0.5 becomes -0.5) and the
        // one-based indices 1 to 4 become 0 to 3.
        complex.loadFromObjString("# a quad\nv 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0.5\nvn 0 0 1\nvt 0 1\nf 1/1/1 2//1 3 4\n");
        Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, -0.5f) }, complex.vertices);
        Assert.Equal(new short[] { 0, 1, 2, 3 }, complex.faces.Single());

        var triangles = new Mesh();
        triangles.SetVertices(new List<Vector3> { Vector3.zero, Vector3.right, Vector3.up });
        triangles.SetIndices(new List<int> { 0, 1, 2 }, MeshTopology.Triangles, 0, true);
        var batch = new WireframeBatch();
        batch.setMesh(complex, triangles);
        // Each handle's v and _playerIndexAndGeneration end up in extra.x and extra.y of its
        // instance, as checked below.
        var first = new PropHandle { real = { v = 5, _playerIndexAndGeneration = 7 } };
        var second = new PropHandle { real = { v = 9, _playerIndexAndGeneration = 1 } };
        var matrix = Matrix4x4.Translate(new Vector3(1, 2, 3));
        // start opens a batch, each add appends one instance and end takes the command buffer; the
        // buffers are read only after end has run.
        batch.start();
        batch.add(first, matrix, new Color32(10, 20, 30, 255), new Color32(40, 50, 60, 255));
        batch.add(second, Matrix4x4.identity, new Color32(0, 0, 0, 255), new Color32(0, 255, 255, 255));
        batch.end(new RasterGraphContext { cmd = new RasterCommandBuffer() });

        var args = contents<GraphicsBuffer.IndirectDrawIndexedArgs>((GraphicsBuffer)field(batch, "bufferWithArgs"), 1)[0];
        // The expected index count per instance, written as 4 × 6 + 3 = 27, goes with the
        // four-cornered face and the triangle mesh's three indices.
        Assert.Equal(4u * 6 + 3, args.indexCountPerInstance);
        Assert.Equal(2u, args.instanceCount);
        var instances = contents<WireframeInstance>((GraphicsBuffer)field(batch, "perInstanceBuffer"), 2);
        Assert.Equal(matrix, instances[0].objectMatrix);
        // The first instance's two colours pack as 0x0A141E00 and, for (40, 50, 60), 0x28323C00.
        // Alpha is stored nowhere.
        Assert.Equal(new Vec4u { x = 5, y = 7, z = 0x0A141E00, w = 0x28323C00 }, instances[0].extra);
        Assert.Equal(new Vec4u { x = 9, y = 1, z = 0, w = 0x00FFFF00 }, instances[1].extra);

        // Replacing the mesh with a prop-bounds box and starting again resets the instance count.
        // One add then leaves instanceCount at 1, and indexCountPerInstance becomes 6 × 4 × 6 + 36
        // = 180.
        batch.setMeshFromPropBounds(new PropBounds { xMin = -1, xMax = 1, yMin = 0, yMax = 2, zMin = -1, zMax = 1 });
        batch.start();
        batch.add(first, matrix, new Color32(0, 0, 0, 255), new Color32(0, 0, 0, 255));
        batch.end(new RasterGraphContext { cmd = new RasterCommandBuffer() });
        args = contents<GraphicsBuffer.IndirectDrawIndexedArgs>((GraphicsBuffer)field(batch, "bufferWithArgs"), 1)[0];
        Assert.Equal(6u * 4 * 6 + 36, args.indexCountPerInstance);
        Assert.Equal(1u, args.instanceCount);
        batch.Dispose();
    }

    [Fact]
    public void pipeVisionDrawsTheConnectedPipesMachinesAndPointsOfTheWorld()
    {
        // Two sparks are placed. Only the one at x = 10, turned 90 degrees, is connected to a pipe
        // sphere; the spark batch below holds a single instance.
        var world = worldWithPrototypes();
        var source = prop(world, PropPrototypeId.SourceSpark, new Vector3(10, 0, 0), new Vector3(0, 90, 0));
        var sphere = prop(world, PropPrototypeId.IntermediatePipeSphere, new Vector3(10, 0, 5));
        prop(world, PropPrototypeId.SourceSpark, new Vector3(-10, 0, 0));
        var from = point(world, source, 0, 0);
        NodeLogic.connect(world, from, point(world, sphere, 0, 0));
        // The directed connection list is rebuilt after connecting, because the line check below
        // reads world.directedConnections.
        NodeLogic.recalculateDirectedConnectionList(world);

        var cameraObject = new GameObject("PipeVisionCamera");
        var camera = cameraObject.AddComponent<Camera>();
        var pipeVision = cameraObject.AddComponent<PipeVision>();
        try
        {
            // One Render runs the PipeVision pass, which fills the batches and starts the
            // pick-window readback checked at the end.
            camera.Render();
            var pass = pipeVision.renderPass;

            // Exactly one directed pair exists. Its first point's position, handle and fluid
            // colour feed the single line instance.
            var pair = world.directedConnections.Single();
            var lines = contents<LineInstance>((GraphicsBuffer)field(field(pass, "pipeLinesBatch"), "perInstanceBuffer"), 1);
            var colour = FluidPrototypes.instance[world.get(pair.a)->currentItemType].pipeViewColor;
            Assert.Equal((Vector4)world.get(pair.a)->getPosition(world), lines[0].posA);
            Assert.Equal((Vector4)world.get(pair.b)->getPosition(world), lines[0].posB);
            Assert.Equal((uint)pair.a.real.v, lines[0].extra.x);
            // The expected colour is built as a Color, and Unity's implicit conversion to Color32
            // scales it to bytes before packed runs.
            Assert.Equal(packed(new Color(colour.x, colour.y, colour.z)), lines[0].extra.z);

            var boxes = (Dictionary<PropPrototypeId, WireframeBatch>)field(pass, "wireframeBoxBatches");
            // Only the spark prototype has a box batch; the pipe sphere has no entry.
            Assert.Equal(new[] { PropPrototypeId.SourceSpark }, boxes.Keys);
            var machine = contents<WireframeInstance>((GraphicsBuffer)field(boxes[PropPrototypeId.SourceSpark], "perInstanceBuffer"), 1)[0];
            // The object matrix is translation times rotation, so the box is turned about the
            // prop's origin and then moved to (10, 0, 0).
            Assert.Equal(Matrix4x4.Translate(new Vector3(10, 0, 0)) * Matrix4x4.Rotate(Quaternion.Euler(0, 90, 0)), machine.objectMatrix);
            Assert.Equal((uint)source->getHandleToSelf().real.v, machine.extra.x);
            var args = contents<GraphicsBuffer.IndirectDrawIndexedArgs>((GraphicsBuffer)field(boxes[PropPrototypeId.SourceSpark], "bufferWithArgs"), 1)[0];
            Assert.Equal(1u, args.instanceCount);

            // Only the first sphere instance is checked: the source's point 0. Its radius is 0.1 m
            // for a small pipe and 0.2 m otherwise.
            var spheres = contents<SphereInstance>((GraphicsBuffer)field(field(pass, "connectionPointSphereBatch"), "perInstanceBuffer"), 1);
            var at = from->getPosition(world);
            Assert.Equal(new Vector4(at.x, at.y, at.z, 1), spheres[0].objectPos);
            Assert.Equal((uint)from->getHandleToSelf().real.v, spheres[0].extra.x);
            Assert.Equal(from->pipeType == PipeType.Small ? 0.1f : 0.2f, spheres[0].radiusInMetres);

            // The pick window around the screen centre is read back; nothing was drawn into it, so nothing is picked.
            var readback = (AsyncGPUReadbackRequest)field(pass, "currentReadbackRequest");
            readback.WaitForCompletion();
            // The pick window is 32 by 32 pixels.
            Assert.Equal((32, 32), (readback.width, readback.height));
            Assert.True(pass.lookingAtProp == PropHandle.Null && pass.lookingAtPipe.Equals(ConnectionPair.Null));
        }
        finally
        {
            // DestroyImmediate removes the camera and its PipeVision at once, even when an
            // assertion fails, so later tests do not render through them.
            UnityEngine.Object.DestroyImmediate(cameraObject);
        }
    }

    [Fact]
    public void lightCullingCyclesFourFlagBuffersAndKeepsOnlyTheNewestResult()
    {
        // The culling state belongs to the camera's additional data. Two point lights are placed
        // with ranges 10 and 20.
        var cameraObject = new GameObject("LightCullingCamera");
        var camera = cameraObject.AddComponent<Camera>();
        var cameraData = cameraObject.AddComponent<UniversalAdditionalCameraData>();
        LightCullingCameraState state = cameraData.lightCullingState;
        var near = new GameObject("NearLight").AddComponent<Light>();
        near.type = LightType.Point;
        near.range = 10;
        near.transform.position = new Vector3(1, 2, 3);
        var far = new GameObject("FarLight").AddComponent<Light>();
        far.type = LightType.Point;
        far.range = 20;
        far.transform.position = new Vector3(-4, 5, 6);
        // Each frame enqueues a new culling pass on the camera's renderer and renders once.
        void frame()
        {
            cameraData.scriptableRenderer.EnqueuePass(new LightCullingCaller());
            camera.Render();
        }
        try
        {
            // Four frames use all four flag buffers: the counter reaches 4, the index rests on
            // buffer 3 and every buffer is in flight. A fifth frame finds no free buffer and
            // leaves the counter at 4.
            for (int i = 0; i < 4; i++)
                frame();
            Assert.Equal(4, state.sequenceCounter);
            Assert.Equal(3, state.flagsBufferIndex);
            Assert.All(state.flagsBuffersInFlight, Assert.True);
            frame();
            Assert.Equal(4, state.sequenceCounter);

            // The test does not fix the order of lights in the buffer, so both sides are sorted by
            // x before comparing, and nearIndex finds the slot of the light at x = 1.
            var lights = contents<LightData>(state.lightsBuffer, 2);
            Assert.Equal(new[] { (1f, 2f, 3f, 11f), (-4f, 5f, 6f, 22f) }.OrderBy(l => l.Item1),
                lights.Select(l => (l.x, l.y, l.z, l.radius)).OrderBy(l => l.Item1));
            int nearIndex = lights[0].x == 1 ? 0 : 1;
            // What the compute shader would find: the near light in frames 1 to 3, the far one in frames 3 and 4.
            uint[] flags(bool nearSeen, bool farSeen)
            {
                // Builds one flag per light, 1 or 0, at that light's slot.
                var f = new uint[2];
                f[nearIndex] = nearSeen ? 1u : 0;
                f[1 - nearIndex] = farSeen ? 1u : 0;
                return f;
            }
            state.visibleFlagsBuffers[0].SetData(flags(true, false));
            state.visibleFlagsBuffers[1].SetData(flags(true, false));
            state.visibleFlagsBuffers[2].SetData(flags(true, true));
            // Buffer 3 was filled by the newest frame and flags only the far light. That is the
            // result kept, so the older buffers that flag the near light do not count.
            state.visibleFlagsBuffers[3].SetData(flags(false, true));
            // The readbacks complete on the frame after the one that follows their request.
            EngineHost.RunFrame();
            EngineHost.RunFrame();
            // After the two frames every readback has completed, sequence 4 is the latest
            // processed and all buffers are free again.
            Assert.Equal(4, state.latestProcessedSequence);
            Assert.Equal(new HashSet<int> { far.GetInstanceID() }, state.latestVisibleInstanceIDs);
            Assert.All(state.flagsBuffersInFlight, Assert.False);

            // Once the camera sees no light, none is reported visible.
            frame();
            // The next frame wraps round to buffer 0 and takes sequence 5.
            Assert.Equal(5, state.sequenceCounter);
            Assert.Equal(0, state.flagsBufferIndex);
            state.visibleFlagsBuffers[0].SetData(flags(false, false));
            EngineHost.RunFrame();
            EngineHost.RunFrame();
            Assert.Equal(5, state.latestProcessedSequence);
            Assert.Empty(state.latestVisibleInstanceIDs);

            frame();
            // Frame 6 takes buffer 1 with sequence 6. Raising latestProcessedSequence to 7 first
            // makes that result older than the newest one processed, so its far-light flag is
            // ignored while the buffer is still released.
            state.latestProcessedSequence = 7;
            state.visibleFlagsBuffers[1].SetData(flags(false, true));
            EngineHost.RunFrame();
            EngineHost.RunFrame();
            Assert.Empty(state.latestVisibleInstanceIDs);
            Assert.False(state.flagsBuffersInFlight[1]);
        }
        finally
        {
            // The camera and both light objects are destroyed even on failure, so later renders do
            // not see these lights.
            foreach (var o in new UnityEngine.Object[] { cameraObject, near.gameObject, far.gameObject })
                UnityEngine.Object.DestroyImmediate(o);
        }
    }

    [Fact]
    public void pipeSyncerSpawnsOneSplinePerPipeLineEndingWhereItsPointsEndAndANewBodyWhenThePipeTypeChanges()
    {
        // HOME is kept so leaveGame can restore it after the game this test starts.
        var oldHome = Environment.GetEnvironmentVariable("HOME");
        var world = InteractionTests.game();
        var source = prop(world, PropPrototypeId.SourceSpark, Vector3.zero);
        var sphere = prop(world, PropPrototypeId.IntermediatePipeSphere, new Vector3(0, 0, 9));
        NodeLogic.connect(world, point(world, source, 0, 0), point(world, sphere, 0, 0));
        try
        {
            // One frame lets the syncer build scene objects for the pipe line the connection
            // created.
            GameWorld.frames(1);

            var spline = PiperMain.p.game.liveListObject.GetComponentsInChildren<PipeSplineBehaviour>().Single();
            // The spline behaviour holds the world's own pipe line object, the same instance
            // rather than an equal one.
            Assert.Same(world.pipeLines.Single(), spline.pipeLine);
            Assert.Equal(3, spline.pipeLine.points.Count);
            var rings = Enumerable.Range(0, spline.transform.childCount).Select(i => spline.transform.GetChild(i)).ToList();
            // The open end gets its end ring, and rings follow every 2 m between the ends.
            var openEnd = point(world, sphere, 0, 1)->getPosition(world);
            Assert.Equal(1, rings.Count(r => r.name.StartsWith("PipeEndRing")));
            Assert.True((rings.Single(r => r.name.StartsWith("PipeEndRing")).position - openEnd).magnitude < 1e-3f);
            // The source and the sphere stand 9 m apart in z, so at least three rings are expected
            // along the pipe.
            Assert.True(rings.Count(r => r.name.StartsWith("PipeRing")) >= 3);

            // A pipe whose type changes gets a new body in place of the old one.
            var body = PiperMain.p.game.liveListObject.GetComponentsInChildren<PipeBody>().Single();
            // Both ends are switched to small pipes before the next frame, and the syncer then
            // puts a different body object in place of the old one.
            point(world, source, 0, 0)->pipeType = PipeType.Small;
            point(world, sphere, 0, 0)->pipeType = PipeType.Small;
            GameWorld.frames(1);
            Assert.NotSame(body, PiperMain.p.game.liveListObject.GetComponentsInChildren<PipeBody>().Single());
        }
        finally
        {
            InteractionTests.leaveGame(oldHome);
        }
    }

    [Fact]
    public void cornersAreRoundedAndTheTestSplineRebuildsFromItsPoints()
    {
        var points = new List<Vector3> { new(0, 0, 0), new(0, 0, 0.001f), new(4, 0, 0), new(4, 0, 4) };
        // generate changes the list it is given: the point 0.001 away from the first is dropped,
        // leaving three points. The one interior corner at (4, 0, 0) is cut 0.4 back along both
        // legs, giving knots at (3.6, 0, 0) and (4, 0, 0.4) around a middle knot, five with the
        // two ends.
        var knots = SmoothCornerSplineTool.generate(points, 0.4f, 0.1f);
        Assert.Equal(3, points.Count);
        Assert.Equal(5, knots.Count);
        Assert.Equal(new Vector3(0, 0, 0), (Vector3)knots[0].Position);
        Assert.True(((Vector3)knots[1].Position - new Vector3(3.6f, 0, 0)).magnitude < 1e-5f);
        Assert.True(((Vector3)knots[3].Position - new Vector3(4, 0, 0.4f)).magnitude < 1e-5f);
        Assert.Equal(new Vector3(4, 0, 4), (Vector3)knots[4].Position);

        var holder = new GameObject("TestSpline");
        // The holder stays inactive while components are added and points assigned. The container
        // and the extrude start disabled, and the test expects both enabled once the holder is
        // activated.
        holder.SetActive(false);
        var container = holder.AddComponent<SplineContainer>();
        container.enabled = false;
        holder.AddComponent<SplineExtrude>().enabled = false;
        var script = holder.AddComponent<TestSplineScript>();
        script.points = points.Select(p => new GameObject("SplinePoint") { transform = { position = p } }).ToArray();
        holder.SetActive(true);
        try
        {
            Assert.True(container.enabled && holder.GetComponent<SplineExtrude>().enabled);
            // Update is private, so it is called through reflection once real time since startup
            // reaches 0.1 s.
            var update = typeof(TestSplineScript).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic);
            while (Time.realtimeSinceStartupAsDouble < 0.1)
                System.Threading.Thread.Sleep(10);
            update.Invoke(script, null);
            var rebuilt = container.Spline.Select(k => (Vector3)k.Position).ToList();
            Assert.Equal(5, rebuilt.Count);
            // The rebuilt spline's second knot sits script.off back from the corner at (4, 0, 0),
            // the script's own cut distance.
            Assert.True((rebuilt[1] - new Vector3(4 - script.off, 0, 0)).magnitude < 1e-5f);
            Assert.Equal(UpVectorCalcType.GeometricSpline, container.Spline.UpVectorCalcType);
        }
        finally
        {
            // The point objects are separate root objects, so each one is destroyed on its own.
            UnityEngine.Object.DestroyImmediate(holder);
            foreach (var p in script.points)
                UnityEngine.Object.DestroyImmediate(p);
        }
    }

    [Fact]
    public void placementDrawsArcsToTheAvoidedPropAndTheAnchorAndIsRefusedTooFarFromIt()
    {
        worldWithPrototypes();
        // The sink's placement settings drive both the arcs and the distance rule.
        var settings = Constants.propPlacementSettings[PropPrototypeId.EndGoalSink];
        // Each prop object gets its behaviour component and a BoxCollider at the given position.
        GameObject propAt<T>(Vector3 position) where T : Component
        {
            var o = new GameObject(typeof(T).Name);
            o.transform.position = position;
            o.AddComponent<T>();
            o.AddComponent<BoxCollider>();
            return o;
        }
        var sink = propAt<EndGoalSinkBehaviour>(new Vector3(100, 0, 0));
        var anchor = propAt<SubstrateMakerBehaviour>(new Vector3(120, 0, 0));
        var parent = new GameObject("Placer");
        var visuals = new PropPlacementDistanceVisuals();
        visuals.Initialize(parent.transform);
        try
        {
            // At x = 103 the cursor is 3 m from the sink and 17 m from the substrate maker. Two
            // line renderers appear, and the first has 21 positions.
            visuals.Update(new Vector3(103, 0, 0), Vector3.up, settings);
            var lines = parent.GetComponentsInChildren<LineRenderer>();
            Assert.Equal(2, lines.Length);
            Assert.Equal(21, lines[0].positionCount);

            // the anchor is found but stands beyond its reach
            visuals.Update(new Vector3(92, 0, 0), Vector3.up, settings);
            // At x = 92 the anchor is 28 m away, so placement is refused and the reason names the
            // substrate maker prototype.
            Assert.False(visuals.IsPlacementAllowed(new Vector3(92, 0, 0), settings, out var reason));
            Assert.Equal("Too far from " + PropPrototypes.instance[PropPrototypeId.SubstrateMaker].name, reason);
        }
        finally
        {
            foreach (var o in new[] { sink, anchor, parent })
                UnityEngine.Object.DestroyImmediate(o);
        }
    }
}
