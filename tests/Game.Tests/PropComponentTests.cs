/*
 * Places self-running prop components into the in-process engine scene and checks their behaviour
 * through assertions: decks of child transforms drawn without repeats, a placer dealing prefabs
 * onto drawn positions, a deck of decks, random rotation, mesh and spawner components, and the
 * light and particle helpers driven by the W and K keys. Every object a test creates carries a
 * shared name prefix, so Dispose can find and destroy the leftover roots. A log hook gathers
 * warnings and errors that mention the tested component types, and most tests assert that list is
 * empty. Dispose releases the keys and runs one frame so the next test starts with W and K up. The
 * shared scene and key state rely on tests running one at a time, as set by the assembly
 * attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Components that work by themselves once placed (no scene of the game places them): the random placers, decks and
/// decorators, and the dev helpers keyed by W and K. Each test places them in the in-process scene.
/// </summary>
public class PropComponentTests : IDisposable
{
    /// <summary>
    /// Every object made here carries this prefix. Dispose destroys root objects whose names start
    /// with it, and clone names and asserted names are built from it.
    /// </summary>
    const string prefix = "h9c-";
    /// <summary>
    /// Type names searched for in a log message plus its stack trace. A non-Log entry that mentions
    /// any of them counts as an error from the tested components.
    /// </summary>
    static readonly string[] ours = { "PrefabRandomPlacer", "RandomTransformSelector", "RandomMeshOnStart",
        "RandomCompassRotationOnStart", "PrefabSpawner", "LightTestHelper", "InteractionParticleTest" };
    /// <summary>
    /// Filled by collect from the threaded log event. Tests assert it is empty, or that it contains
    /// one expected message.
    /// </summary>
    readonly List<string> errors = new List<string>();

    /// <summary>
    /// xUnit makes a fresh instance for each test, so the hook is added per test and removed again
    /// in Dispose.
    /// </summary>
    public PropComponentTests() => Application.logMessageReceivedThreaded += collect;

    void collect(string message, string stackTrace, LogType type)
    {
        // Warnings, errors, asserts and exceptions all count; plain Log entries never do. Whether
        // an entry counts depends only on its message or trace naming one of the listed types.
        if (type != LogType.Log && ours.Any(n => (message + stackTrace).Contains(n)))
            errors.Add(message);
    }

    public void Dispose()
    {
        Application.logMessageReceivedThreaded -= collect;
        // Releases both keys a test may have left held. The following frame lets the engine see
        // the release before the next test.
        foreach (var key in new[] { KeyCode.W, KeyCode.K })
            EngineHost.SetKey(key, false);
        EngineHost.RunFrame();
        // Inactive objects are included. Only roots with the prefix are destroyed, which takes
        // their children with them; the null check uses the engine's overloaded equality, so
        // children already destroyed along with their root earlier in this loop are skipped.
        foreach (var go in UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            if (go != null && go.transform.parent == null && go.name.StartsWith(prefix))
                UnityEngine.Object.DestroyImmediate(go);
    }

    /// <summary>
    /// The parent is set with worldPositionStays false and the world position is set afterwards.
    /// The given position is therefore the world position, whatever the parent.
    /// </summary>
    static GameObject make(string name, Transform parent = null, Vector3 position = default)
    {
        var go = new GameObject(prefix + name);
        if (parent != null)
            go.transform.SetParent(parent, false);
        go.transform.position = position;
        return go;
    }

    /// <summary>
    /// Builds a deck: a parent holding size children, child i placed at (x, 0, i) and turned 30*i
    /// degrees about y, with T added last. For example, deck("places", 3, 20) gives
    /// places0..places2 at z 0, 1, 2 with headings 0, 30 and 60.
    /// </summary>
    static T deck<T>(string name, int size, float x) where T : Component
    {
        var go = make(name);
        for (int i = 0; i < size; i++)
            make(name + i, go.transform, new Vector3(x, 0, i)).transform.rotation = Quaternion.Euler(0, 30 * i, 0);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// The engine names instantiated copies with a "(Clone)" suffix, so this finds every copy of
    /// one prefixed template, inactive ones included.
    /// </summary>
    static GameObject[] clones(string name) =>
        UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.None).Where(g => g.name == prefix + name + "(Clone)").ToArray();


    /// <summary>
    /// Compares only the y heading. DeltaAngle wraps the difference, so 359.995 and 0 still match.
    /// </summary>
    static bool sameRotation(Transform a, Transform b) => Mathf.Abs(Mathf.DeltaAngle(a.eulerAngles.y, b.eulerAngles.y)) < 0.01f;

    [Fact]
    public void aDeckDealsEachChildOnceAndThePlacerPutsItsPrefabsOnTheDrawnPositions()
    {
        var positions = deck<RandomTransformSelector>("deck", 3, 10);
        // A child added after the component does not join the deck: size stays 3.
        make("late", positions.transform);
        Assert.Equal(3, positions.size);
        // Two draws from three leave one undrawn. Adding the third draw and sorting by name shows
        // each child came out exactly once, and a fourth draw throws.
        var drawn = new[] { positions.DrawRandomTransform(), positions.DrawRandomTransform() };
        Assert.Equal(1, positions.GetUndrawn());
        drawn = drawn.Append(positions.DrawRandomTransform()).ToArray();
        Assert.Equal(new[] { "deck0", "deck1", "deck2" }.Select(n => prefix + n), drawn.Select(t => t.name).OrderBy(n => n));
        Assert.Throws<IndexOutOfRangeException>(() => positions.DrawRandomTransform());

        var prefabs = new[] { make("A"), make("B"), make("C") };
        var placer = make("sector").AddComponent<PrefabRandomPlacer>();
        placer.mode = PrefabRandomPlacer.PlaceMode.OneOfEach;
        placer.objectsToPlace = prefabs;
        placer.positionDeck = deck<RandomTransformSelector>("places", 3, 20);
        placer.Place();
        // OneOfEach is expected to make exactly one clone of each prefab, left at root level.
        var placed = new[] { "A", "B", "C" }.Select(n => Assert.Single(clones(n)).transform).ToArray();
        var spots = placer.positionDeck.GetTransforms().Select(d => d.transform).ToArray();
        Assert.All(placed, p => Assert.Null(p.parent));
        // The sorted z values 0, 1 and 2 match, so each clone sits on a distinct drawn spot. The x
        // of 20 and the heading of the spot with the same z show that both position and rotation
        // were copied.
        Assert.Equal(spots.Select(s => s.position.z).OrderBy(z => z), placed.Select(p => p.position.z).OrderBy(z => z));
        Assert.All(placed, p => Assert.True(p.position.x == 20 && sameRotation(p, spots.Single(s => s.position.z == p.position.z))));
        Assert.Equal(0, placer.positionDeck.GetUndrawn());

        // OneRandomChoice places a single clone of one of the three prefabs on the x = 30 deck.
        // That gives 4 clones in all (3 earlier plus 1), and only one of the three positions is
        // drawn.
        placer.mode = PrefabRandomPlacer.PlaceMode.OneRandomChoice;
        placer.positionDeck = deck<RandomTransformSelector>("choice", 3, 30);
        placer.Place();
        Assert.Single(new[] { "A", "B", "C" }.SelectMany(clones), c => c.transform.position.x == 30);
        Assert.Equal(4, new[] { "A", "B", "C" }.Sum(n => clones(n).Length));
        Assert.Equal(2, placer.positionDeck.GetUndrawn());
        Assert.Empty(errors);

        // Two positions for three prefabs: the placer is expected to log the shortage error and
        // then throw from the emptied deck.
        placer.mode = PrefabRandomPlacer.PlaceMode.OneOfEach;
        placer.positionDeck = deck<RandomTransformSelector>("short", 2, 40);
        Assert.Throws<IndexOutOfRangeException>(() => placer.Place());
        Assert.Contains("Not enough positions for all objects that " + prefix + "sector sector wants to place.", errors);
    }

    [Fact]
    public void theDeckOfDecksDrawsFromOtherMatchingDecksUntilTheyAreEmptyOrDrawnTooOften()
    {
        // Four decks of 40 positions each; three share the "wide" type and one has "else".
        var a = deck<RandomTransformSelector>("deckA", 40, 1);
        var b = deck<RandomTransformSelector>("deckB", 40, 2);
        var origin = deck<RandomTransformSelector>("origin", 40, 3);
        var other = deck<RandomTransformSelector>("other", 40, 4);
        foreach (var d in new[] { a, b, origin })
            d.deckType = prefix + "wide";
        other.deckType = prefix + "else";
        var selector = make("selector").AddComponent<RandomTransformSelectorSelector>();
        selector.deckType = prefix + "wide";
        // Each round resets with origin passed in. Two draws with times 0 then take one position
        // from a and one from b, never from origin or the "else" deck, and a third draw in the
        // last round throws. After 20 rounds, a and b each have 20 undrawn while origin and other
        // still have 40.
        for (int round = 0; round < 20; round++)
        {
            selector.ResetDecks(origin);
            var first = selector.DrawRandomTransformWithTimes(0).parent;
            var second = selector.DrawRandomTransformWithTimes(0).parent;
            Assert.Equal(new[] { a.transform, b.transform }, new[] { first, second }.OrderBy(t => t.name));
            if (round == 19)
                Assert.Throws<IndexOutOfRangeException>(() => selector.DrawRandomTransformWithTimes(0));
        }
        Assert.Equal(new[] { 20, 20, 40, 40 }, new[] { a, b, origin, other }.Select(d => d.GetUndrawn()));

        var c = deck<RandomTransformSelector>("deckC", 2, 5);
        var d5 = deck<RandomTransformSelector>("deckD", 3, 6);
        c.deckType = d5.deckType = prefix + "small";
        selector.deckType = prefix + "small";
        // ResetDecks(null) leaves no deck out. The two small decks hold 2 + 3 = 5 positions, all
        // five draws come out distinct, and a sixth throws once both are empty.
        selector.ResetDecks(null);
        var drawn = Enumerable.Range(0, 5).Select(i => selector.DrawRandomTransform().name).OrderBy(n => n);
        Assert.Equal(new[] { "deckC0", "deckC1", "deckD0", "deckD1", "deckD2" }.Select(n => prefix + n), drawn);
        Assert.Throws<IndexOutOfRangeException>(() => selector.DrawRandomTransform());
    }

    [Fact]
    public void randomRotationMeshAndSpawnerPickAmongTheirOptionsAndCleanUp()
    {
        var turned = make("compass");
        turned.transform.localEulerAngles = new Vector3(10, 20, 30);
        var rotator = turned.AddComponent<RandomCompassRotationOnStart>();
        var headings = new HashSet<int>();
        // Over 60 turns each one clears the initial x and z tilt of 10 and 30, and the headings
        // seen must be exactly the four quarter turns.
        for (int i = 0; i < 60; i++)
        {
            rotator.Rotate();
            var e = turned.transform.localEulerAngles;
            Assert.True(Mathf.Abs(Mathf.DeltaAngle(e.x, 0)) < 0.01f && Mathf.Abs(Mathf.DeltaAngle(e.z, 0)) < 0.01f);
            // Rounds the heading and folds it into 0..359, so a reported -90 counts as 270.
            headings.Add((Mathf.RoundToInt(e.y) % 360 + 360) % 360);
        }
        Assert.Equal(new[] { 0, 90, 180, 270 }, headings.OrderBy(h => h));

        var meshes = new[] { new Mesh { name = "m0" }, new Mesh { name = "m1" }, new Mesh { name = "m2" } };
        var holder = make("meshes");
        var filters = new List<MeshFilter>();
        // Forty objects, each with its own RandomMeshOnStart sharing the three meshes. After one
        // frame every component is expected to have removed itself, and together the filters must
        // use all three meshes.
        for (int i = 0; i < 40; i++)
        {
            var go = make("mesh" + i, holder.transform);
            filters.Add(go.AddComponent<MeshFilter>());
            var random = go.AddComponent<RandomMeshOnStart>();
            random.meshOptions = meshes;
            random.Generate();
        }
        GameWorld.frames(1);
        Assert.All(filters, f => Assert.Null(f.GetComponent<RandomMeshOnStart>()));
        Assert.Equal(meshes, filters.Select(f => f.mesh).Distinct().OrderBy(m => m.name));

        // The spawner stands at x = 5 with three old children. Generate plus one frame is expected
        // to destroy those children and leave three copies each of P and Q at the prefabs' own
        // world positions, not shifted by the spawner's x.
        var spawner = make("spawner", null, new Vector3(5, 0, 0));
        var old = new[] { make("old0", spawner.transform), make("old1", spawner.transform), make("old2", spawner.transform) };
        var p = make("P", null, new Vector3(1, 2, 3));
        var q = make("Q", null, new Vector3(0, 0, 7));
        var spawning = spawner.AddComponent<PrefabSpawner>();
        spawning.prefabs = new[] { p, q };
        spawning.quantityOfEach = 3;
        spawning.Generate();
        GameWorld.frames(1);
        // The overloaded == is true for destroyed engine objects, which is how destruction is
        // checked here.
        Assert.All(old, o => Assert.True(o == null));
        Assert.Equal(6, spawner.transform.childCount);
        var copies = Enumerable.Range(0, 6).Select(i => spawner.transform.GetChild(i)).ToArray();
        Assert.Equal(3, copies.Count(c => c.name == prefix + "P(Clone)" && c.position == new Vector3(1, 2, 3)));
        Assert.Equal(3, copies.Count(c => c.name == prefix + "Q(Clone)" && c.position == new Vector3(0, 0, 7)));
        Assert.Empty(errors);
    }

    [Fact]
    public void wTogglesEveryLightUnderTheLightTestHelper()
    {
        var root = make("lights");
        // The second light sits under a group, so the helper is expected to reach lights at any
        // depth.
        var lights = new List<Light> { make("l1", root.transform).AddComponent<Light>(),
            make("l2", make("group", root.transform).transform).AddComponent<Light>() };
        lights.ForEach(l => l.enabled = false);
        root.AddComponent<LightTestHelper>();
        GameWorld.frames(1);
        Assert.All(lights, l => Assert.True(l.enabled));
        // Holding W for three frames leaves the lights off, so a held key toggles them once, not
        // once per frame.
        EngineHost.SetKey(KeyCode.W, true);
        GameWorld.frames(3);
        Assert.All(lights, l => Assert.False(l.enabled));
        // A light added after the helper's start is still toggled by each release-and-press, along
        // with the others.
        lights.Add(make("late", root.transform).AddComponent<Light>());
        foreach (var expected in new[] { true, false })
        {
            EngineHost.SetKey(KeyCode.W, false);
            GameWorld.frames(1);
            EngineHost.SetKey(KeyCode.W, true);
            GameWorld.frames(1);
            Assert.All(lights, l => Assert.Equal(expected, l.enabled));
        }
        Assert.Empty(errors);
    }

    [Fact]
    public void holdingKRampsTheParticlesUntilTheyBurstAndReleasingEarlyCancels()
    {
        var root = make("particles");
        var mesh = root.AddComponent<MeshRenderer>();
        var test = root.AddComponent<InteractionParticleTest>();
        test.system = make("system", root.transform).AddComponent<ParticleSystem>();
        test.successSystem = make("success", root.transform).AddComponent<ParticleSystem>();
        // The rate of 450–500 expected after 30 frames is about half of maxParticles, i.e. the
        // ramp halfway through interactionTime.
        test.maxParticles = 1000;
        test.interactionTime = 1;
        mesh.enabled = false;
        // After one frame the mesh is on, the emission rate is 0 and the start colour is
        // half-transparent red.
        GameWorld.frames(1);
        Assert.True(mesh.enabled);
        Assert.Equal(0, test.system.emission.rateOverTime.constant);
        Assert.Equal(new Color(1, 0, 0, 0.5f), test.system.main.startColor.color);

        EngineHost.SetKey(KeyCode.K, true);
        GameWorld.frames(30);
        Assert.True(test.system.isPlaying);
        Assert.InRange(test.system.emission.rateOverTime.constant, 450, 500);
        var halfway = test.system.main.startColor.color;
        Assert.True(halfway.r == 1 && halfway.g > 0.9f && halfway.g < 1 && halfway.b == 0 && halfway.a == 0.5f);
        Assert.False(test.successSystem.isPlaying);

        // Thirty-five more frames (65 in all) finish the hold: the main system stops, the success
        // system plays, the mesh hides and the rate returns to 0.
        GameWorld.frames(35);
        Assert.False(test.system.isPlaying);
        Assert.True(test.successSystem.isPlaying);
        Assert.False(mesh.enabled);
        Assert.Equal(0, test.system.emission.rateOverTime.constant);
        // With the success burst stopped and K still held, nothing restarts. The mesh comes back
        // only after the key is released.
        test.successSystem.Stop();
        GameWorld.frames(10);
        Assert.False(test.successSystem.isPlaying || test.system.isPlaying || mesh.enabled);
        EngineHost.SetKey(KeyCode.K, false);
        GameWorld.frames(2);
        Assert.True(mesh.enabled);

        // Releasing after 20 frames, before the hold completes, cancels it: both systems stop, the
        // rate is 0 and the mesh stays visible.
        EngineHost.SetKey(KeyCode.K, true);
        GameWorld.frames(20);
        Assert.True(test.system.isPlaying && test.system.emission.rateOverTime.constant > 0);
        EngineHost.SetKey(KeyCode.K, false);
        GameWorld.frames(1);
        Assert.False(test.system.isPlaying || test.successSystem.isPlaying);
        Assert.Equal(0, test.system.emission.rateOverTime.constant);
        Assert.True(mesh.enabled);
        Assert.Empty(errors);
    }
}
