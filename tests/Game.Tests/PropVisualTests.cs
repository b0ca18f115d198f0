using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// The scene objects that stand for world props: spawned and pooled by PropSyncer, set up by resetVisualisation,
/// kept up by updateVisualisation and their indicators over frames; music and sound; the self-running components.
/// </summary>
public unsafe class PropVisualTests : IDisposable
{
    World world;
    PropSyncer syncer;
    readonly ITestOutputHelper log;

    public PropVisualTests(ITestOutputHelper log)
    {
        this.log = log;
        EngineHost.resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        if (PropPrototypes.instance == null)
            SystemInit.init();
        world = GameWorld.fresh();
        PiperMain.p.enabled = false;
        PiperMain.p.game.enabled = false;
        PiperMain.p.game.liveListObject = new GameObject("LiveList");
        PiperMain.p.game.freeListObject = new GameObject("FreeList");
        PiperMain.p.game.playerObject = new GameObject("Player").AddComponent<FirstPersonController>();
        PiperMain.p.game.playerObject.enabled = false;
        PiperMain.p.game.syncer = new SystemSync(world);
        syncer = PiperMain.p.game.syncer.propSyncer;
    }

    public void Dispose()
    {
        foreach (var o in new GameObject[] { PiperMain.p.game.liveListObject, PiperMain.p.game.freeListObject, PiperMain.p.game.playerObject.gameObject })
            UnityEngine.Object.DestroyImmediate(o);
    }

    Prop* prop(PropPrototypeId id, float x, float z = 0)
    {
        var prop = world.get(world.props.allocate(GameWorld.allocator));
        prop->prototypeId = id;
        prop->position = new Vec3f(x, 0, z);
        PropLogic.setupProp(world, prop, GameWorld.allocator);
        return prop;
    }

    void frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            world.update();
            syncer.sync(false);
            EngineHost.RunFrame();
        }
    }

    [Fact]
    public void scratchEveryPrototype()
    {
        var errors = new List<string>();
        string current = "";
        Application.logMessageReceived += (c, s, t) => { if (t != LogType.Log) { var k = c + " @ " + (s ?? "").Split('\n')[0]; if (!errors.Any(e => e.EndsWith(k))) errors.Add(current + " " + k); } };
        float x = 0;
        foreach (var proto in PropPrototypes.instance.prototypes.Where(p => p != null))
        {
            var id = proto.id; current = id.ToString(); try { prop(id, x += 3); frames(1); }
            catch (Exception e) { errors.Add(id + ": " + e.GetType().Name + " " + e.Message + "\n" + e.StackTrace.Split('\n')[0]); }
        }
        frames(5);
        File.WriteAllLines("/tmp/h9/errs.txt", errors.Distinct());
        Assert.Empty(errors);
    }
}
