// The scenes' stand-in: Unity's scene files are not in the repository, so for any scene name this creates the
// objects that the game's code looks up in its scenes and wires what the scene would wire.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public static class SceneBuilder
{
    /// <summary>
    /// Objects are created in a fixed order, and each component's fields are set only after
    /// AddComponent returns; on an active GameObject Unity runs Awake and OnEnable inside
    /// AddComponent, so those fields are in place by Start but not during Awake or OnEnable.
    /// </summary>
    public static void build(string scene)
    {
        new GameObject("RespawnTransform").AddComponent<RespawnTransform>();

        var ui = new GameObject("UI");
        // The HUD and all four menu components share this one GameObject, and with it this
        // UIDocument; the selector's uiRoot below points at the same document.
        var document = ui.AddComponent<UIDocument>();
        document.visualTreeAsset = Resources.Load<VisualTreeAsset>("UI/GameHud");
        ui.AddComponent<ScreenUIHolder>();
        ui.AddComponent<GameHud>();
        ui.AddComponent<DebugMenu>();
        ui.AddComponent<MainMenu>();
        ui.AddComponent<EscapeMenu>();

        var player = new GameObject("Player");
        // Layer 2 is Unity's built-in Ignore Raycast layer, so raycasts that use Unity's default
        // layer mask skip the player's own collider.
        player.layer = 2;
        player.AddComponent<CharacterController>();
        var camera = new GameObject("Camera");
        camera.tag = "MainCamera";
        camera.transform.SetParent(player.transform, false);
        camera.transform.localPosition = new Vector3(0, 1.6f, 0);
        // characterCamera is assigned after AddComponent, so the controller's Awake and OnEnable
        // run while it is still null.
        var controller = player.AddComponent<FirstPersonController>();
        controller.characterCamera = camera.AddComponent<Camera>();
        // Deactivating the camera first means AddComponent on it runs no Awake or OnEnable. When
        // the camera is reactivated, PipeVision gets Awake but not OnEnable, because it is already
        // disabled.
        camera.SetActive(false);
        camera.AddComponent<PipeVision>().enabled = false;
        camera.SetActive(true);

        var selector = player.AddComponent<InteractionModeSelector>();
        selector.uiRoot = document;
        var pipe = player.AddComponent<PipeInteraction>();
        pipe.mainCamera = controller.characterCamera;
        pipe.placementMarker = new GameObject("PlacementMarker").transform;
        // The hologram template stays inactive, so its components do not run. Its only child,
        // PipeMesh, is child 0, which the next lines rely on.
        pipe.pipeHologramPrefab = new GameObject("PipeHologram");
        pipe.pipeHologramPrefab.SetActive(false);
        new GameObject("PipeMesh").transform.SetParent(pipe.pipeHologramPrefab.transform, false);
        pipe.pipeHologramPrefab.AddComponent<FakePipeBody>().pipeMesh = pipe.pipeHologramPrefab.transform.GetChild(0);
        pipe.pipeHologramPrefab.transform.GetChild(0).gameObject.AddComponent<MeshRenderer>();
        var superTool = player.AddComponent<SuperTool>();
        // The order of this list matters: controlledModes below takes allModes[1], so
        // FingerInteraction must stay second.
        selector.allModes = new List<InteractionMode>
        {
            superTool,
            player.AddComponent<FingerInteraction>(),
            pipe,
            player.AddComponent<ObjectPlacerInteraction>(),
            player.AddComponent<DistanceBasedOPI>(),
            player.AddComponent<RemovePropInteraction>(),
            player.AddComponent<LightPlacerInteraction>(),
            player.AddComponent<DisintegratorTool>(),
            player.AddComponent<PlatformInteraction>(),
            player.AddComponent<MoveObjectInteraction>(),
            player.AddComponent<PipePaintTool>(),
            player.AddComponent<PipeVisionInteractionMode>(),
        };
        // The placers and the remove mode are entered from the props that trigger them, pipe vision with V.
        foreach (var mode in selector.allModes)
            mode.visibleOnToolbar = !(mode is PipeVisionInteractionMode || mode is ObjectPlacerBase || mode is RemovePropInteraction || mode is PipePaintTool);
        // Each placer on the player gets its own hologram object, named from its runtime type name
        // plus "Hologram". These objects are created at the origin and have no parent.
        foreach (var placer in player.GetComponents<ObjectPlacerBase>())
            placer.hologramInstance = new GameObject(placer.GetType().Name + "Hologram").AddComponent<HologramProp>().gameObject;
        player.GetComponent<RemovePropInteraction>().hologramInstance = new GameObject("RemoveHologram").AddComponent<HologramProp>().gameObject;
        player.GetComponent<PlatformInteraction>().interactorTransform = camera.transform;
        player.GetComponent<MoveObjectInteraction>().hologramInstance = new GameObject("MoveHologram").AddComponent<HologramProp>().gameObject;
        // List.Find returns null when no mode matches, so removing MoveObjectInteraction from
        // allModes leaves a null entry here.
        superTool.controlledModes = new InteractionMode[] { selector.allModes[1], pipe, selector.allModes.Find(m => m is MoveObjectInteraction) };

        // The level is not in the repository: a floor to stand on, build on and lay pipes on.
        var floor = new GameObject("Floor");
        // NameToLayer returns -1 when the project defines no layer named Terrain.
        floor.layer = LayerMask.NameToLayer("Terrain");
        floor.transform.position = new Vector3(0, -0.5f, 0);
        // Centred at y = -0.5 with height 1, the box's top face lies at y = 0, and it spans -100
        // to 100 on x and z.
        floor.AddComponent<BoxCollider>().size = new Vector3(200, 1, 200);
        floor.AddComponent<PlacementTargetProvider>().AllowedPlacementTypes = PlacementTargetProvider.PlacementTypes.Pipes | PlacementTargetProvider.PlacementTypes.Buildings;

        var locations = new GameObject("Locations");
        locations.AddComponent<LocationChangeTracker>();
        // The deck's box spans x -10..10, y -1..3, z 2..12. The storage box spans x -3..3, y
        // -1..3, z 2..6, so it lies wholly inside the deck and is marked as a sub-location.
        location(locations, "Habitation Deck", false, new Vector3(0, 1, 7), new Vector3(20, 4, 10));
        location(locations, "Cryogenic Storage", true, new Vector3(0, 1, 4), new Vector3(6, 4, 4));

        var cutscene = new GameObject("CutsceneCameras");
        // The parent stays inactive until every child is built and configured, so no Awake or
        // OnEnable on these components sees index, copyFrom or duration unset.
        cutscene.SetActive(false);
        cutscene.AddComponent<CameraSwitcherPiperspace>();
        for (int i = 0; i < 2; i++)
        {
            // Shot i is placed at (4i, 3, -4) and its target 8 units further along z: (0, 3, -4)
            // looks towards (0, 3, 4), and (4, 3, -4) towards (4, 3, 4). Each target is a sibling
            // of its shot, not its child.
            var shot = new GameObject("CutsceneCamera" + i);
            shot.transform.SetParent(cutscene.transform, false);
            shot.transform.position = new Vector3(4 * i, 3, -4);
            // A disabled Camera does not render, so these shots leave the main camera's view alone
            // until something enables them.
            shot.AddComponent<Camera>().enabled = false;
            shot.AddComponent<CutsceneCamera>().index = i;
            var tweener = shot.AddComponent<SinglePointOTT>();
            tweener.copyFrom = new GameObject("CutsceneCamera" + i + "Target").transform;
            tweener.copyFrom.SetParent(cutscene.transform, false);
            tweener.copyFrom.position = shot.transform.position + new Vector3(0, 0, 8);
            tweener.duration = 1;
        }
        // Children are added as shot 0, target 0, shot 1, target 1, so child 0 is CutsceneCamera0.
        // Its PipeVision is disabled before activation, so it gets Awake but not OnEnable.
        cutscene.transform.GetChild(0).gameObject.AddComponent<PipeVision>().enabled = false;
        cutscene.transform.GetChild(0).gameObject.AddComponent<CutscenePipeVisionController>();
        cutscene.SetActive(true);

        new GameObject("PiperMainMaker").AddComponent<PiperMainMaker>();
    }

    /// <summary>
    /// The position is set after SetParent in world space. This gives the same result as local
    /// space only because the Locations parent stays at the origin.
    /// </summary>
    static void location(GameObject parent, string name, bool isSubLocation, Vector3 center, Vector3 size)
    {
        var area = new GameObject(name);
        area.transform.SetParent(parent.transform, false);
        area.transform.position = center;
        area.AddComponent<BoxCollider>().size = size;
        var tracked = area.AddComponent<TrackedLocation>();
        tracked.locationName = name;
        tracked.isSubLocation = isSubLocation;
    }
}
