// The scenes' stand-in: Unity's scene files are not in the repository, so for any scene name this creates the
// objects that the game's code looks up in its scenes and wires what the scene would wire.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public static class SceneBuilder
{
    public static void build(string scene)
    {
        new GameObject("RespawnTransform").AddComponent<RespawnTransform>();

        var ui = new GameObject("UI");
        var document = ui.AddComponent<UIDocument>();
        document.visualTreeAsset = Resources.Load<VisualTreeAsset>("UI/GameHud");
        ui.AddComponent<ScreenUIHolder>();
        ui.AddComponent<GameHud>();
        ui.AddComponent<DebugMenu>();
        ui.AddComponent<MainMenu>();
        ui.AddComponent<EscapeMenu>();

        var player = new GameObject("Player");
        player.AddComponent<CharacterController>();
        var camera = new GameObject("Camera");
        camera.tag = "MainCamera";
        camera.transform.SetParent(player.transform, false);
        camera.transform.localPosition = new Vector3(0, 1.6f, 0);
        var controller = player.AddComponent<FirstPersonController>();
        controller.characterCamera = camera.AddComponent<Camera>();

        var modes = new GameObject("InteractionModes");
        var selector = modes.AddComponent<InteractionModeSelector>();
        selector.uiRoot = document;
        selector.allModes = new List<InteractionMode>
        {
            modes.AddComponent<FingerInteraction>(),
            modes.AddComponent<PipeInteraction>(),
            modes.AddComponent<ObjectPlacerInteraction>(),
            modes.AddComponent<DistanceBasedOPI>(),
            modes.AddComponent<RemovePropInteraction>(),
            modes.AddComponent<LightPlacerInteraction>(),
            modes.AddComponent<DisintegratorTool>(),
            modes.AddComponent<PlatformInteraction>(),
            modes.AddComponent<MoveObjectInteraction>(),
            modes.AddComponent<PipePaintTool>(),
            modes.AddComponent<SuperTool>(),
            modes.AddComponent<PipeVisionInteractionMode>(),
        };
        foreach (var mode in selector.allModes)
            mode.visibleOnToolbar = !(mode is PipeVisionInteractionMode);

        new GameObject("PiperMainMaker").AddComponent<PiperMainMaker>();
    }
}
