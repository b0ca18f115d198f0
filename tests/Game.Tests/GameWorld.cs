using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fresh World installed as PiperMain.p.game.world, where handles resolve, without starting the engine; and the
/// in-process engine's frames and scene clearing for the tests that run it.
/// </summary>
public static unsafe class GameWorld
{
    public static AllocatorContext allocator = new();

    public static World fresh()
    {
        if (PiperMain.p == null)
            PiperMain.p = new GameObject("PiperMain").AddComponent<PiperMain>();
        if (PiperMain.p.game == null)
            PiperMain.p.game = new GameObject("SystemHolder").AddComponent<PiperGame>();
        return PiperMain.p.game.world = new World();
    }

    public static NodeHandle node(World world, params (ConnectionPointType type, FluidPrototypeId fluid)[] points)
    {
        var prototypes = new List<ConnectionPointPrototype>();
        foreach (var point in points)
            prototypes.Add(new ConnectionPointPrototype { connectionType = point.type, staticItemType = point.fluid });
        return NodeLogic.addNode(world, prototypes, allocator);
    }

    public static NodeHandle sphere(World world) => node(world,
        (ConnectionPointType.IntermediateConnection, FluidPrototypeId.None),
        (ConnectionPointType.IntermediateConnection, FluidPrototypeId.None));

    public static void frames(int n)
    {
        for (int i = 0; i < n; i++)
            EngineHost.RunFrame();
    }

    public static void clearScene()
    {
        foreach (var old in Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            if (old && old.transform.parent == null)
                Object.DestroyImmediate(old);
    }

    public static ConnectionPoint* point(World world, NodeHandle node, int index) =>
        world.get(world.get(node)->getConnectionPoint(index));
}
