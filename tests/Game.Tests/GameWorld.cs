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

    // the Player's start in process: SceneBuilder's loading scene up to the main menu
    public static void mainMenu()
    {
        clearScene();
        PiperMain.p = null;
        EngineHost.resourcesPath = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources");
        EngineHost.sceneBuilder = SceneBuilder.build;
        UnityEngine.SceneManagement.SceneManager.LoadScene("LoadingScene");
        frames(2);
    }

    // a new game from the main menu, in the game's own PiperMain, PiperGame, scene objects and World
    public static World newGame()
    {
        mainMenu();
        UnityEngine.UIElements.UIDevice.Click(UnityEngine.UIElements.UIDevice.FindClickable("New Game"));
        frames(5);
        return PiperMain.p.game.world;
    }

    public static void endGame()
    {
        clearScene();
        EngineHost.sceneBuilder = null;
    }

    public static int allocated<T>(SlabAllocator<T> allocator) where T : unmanaged
    {
        int n = 0;
        for (int i = 0; i < allocator.slabs.size; i++)
            if (((SlabHeader*)allocator.slabs.get(i))->allocated) n++;
        return n;
    }

    public static ConnectionPoint* point(World world, NodeHandle node, int index) =>
        world.get(world.get(node)->getConnectionPoint(index));
}
