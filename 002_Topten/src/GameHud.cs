/*
 * Builds and drives the in-game HUD on the UI Toolkit document held by the scene's ScreenUIHolder.
 * Setup must run first: it resets the style sheets, adds the three crosshair pieces and fills the
 * six screen regions found by name in the loaded layout. In main-menu mode it adds only the
 * crosshair pieces, with the crosshair hidden, and leaves the regions empty. doUpdate refreshes
 * inventory, location, compass, quest log, status readouts, tooltips and the debug panel from the
 * game world, and uses elements that Setup creates only outside main-menu mode. The remaining
 * public methods are thin setters onto elements kept in fields or found again with Q.
 */
using DG.Tweening;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.UIElements;


public class GameHud : MonoBehaviour
{
    /// <summary>
    /// Only toggleHud flips this; it starts true because Setup builds the regions visible.
    /// </summary>
    public bool visible { get; private set; } = true;

    private bool testSet = false;

    /// <summary>
    /// The root visual element of the UIDocument; later type lookups and the style sheet swaps in
    /// SetPipeGUIStyle all go through it.
    /// </summary>
    private VisualElement uiRoot;

    /// <summary>
    /// Region containers fetched by name in Setup; toggleHud hides and shows all six together.
    /// </summary>
    private VisualElement topLeft;
    private VisualElement topRight;
    private VisualElement topCenter;

    private VisualElement bottomLeft;
    private VisualElement bottomRight;
    private VisualElement bottomCenter;

    /// <summary>
    /// Both are created in Setup on either side of the crosshair; the left one holds the three
    /// mouse prompts and the right one holds the tooltip manager.
    /// </summary>
    private VisualElement crosshairRight;
    private VisualElement crosshairLeft;

    private CrosshairElement crosshair;

    public QuestLogElement questLog;

    private CompassElement compassElement;

    // Status shortcuts so players can read the two main timers without
    // opening the log
    private Label substrateProgressLabel;
    /// <summary>
    /// Each of these is the value half of a readout, and its parent is the readout container whose
    /// display doUpdate switches.
    /// </summary>
    private Label lifeSupportLabel;

    private TooltipManagerElement tooltipManager;

    /// <summary>
    /// This stays null in main-menu mode, which is why doUpdate checks it before use.
    /// </summary>
    public DebugHudPanelElement debugHudPanel;

    public StyleSheet gameStyle;

    /// <summary>
    /// Serialized data stored under the name pipeCiewStyle is loaded into this field.
    /// </summary>
    [FormerlySerializedAs("pipeCiewStyle")] public StyleSheet pipeViewStyle;

    private bool pipeViewOn = false;

    /// <summary>
    /// This method builds the structure for the UI for the game based on the uxml files.
    /// </summary>
    public void Setup(bool mainMenu)
    {
        // Setup needs an active ScreenUIHolder carrying a UIDocument in the scene, or this line
        // throws.
        VisualElement root = FindObjectOfType<ScreenUIHolder>().GetComponent<UIDocument>().rootVisualElement;

        uiRoot = root;

        // Clearing first leaves gameStyle as the only sheet, even after a repeated Setup or an
        // earlier pipe-view swap.
        uiRoot.styleSheets.Clear();
        
        uiRoot.styleSheets.Add(gameStyle);
        
        // CrossHairLayer must exist in the layout; the pieces are added left, center, right, and
        // that order is their order inside the layer.
        var crosshairLayer = root.Q<VisualElement>("CrossHairLayer");

        crosshairLeft = new VisualElement{name = "crosshair-left"};
        
        crosshair = new CrosshairElement();
        
        crosshairRight = new VisualElement{name = "crosshair-right"};

        
        crosshairLayer.Add(crosshairLeft);
        crosshairLayer.Add(crosshair);
        crosshairLayer.Add(crosshairRight);

        // The main-menu crosshair stays in the tree but hidden.
        if (mainMenu)
            crosshair.style.display = DisplayStyle.None;

        
        // In main-menu mode the regions are still looked up but get no content, so methods that
        // query their children need the game layout.
        topLeft = root.Q<VisualElement>("top-left");
        if(!mainMenu) 
            topLeft.Add(new InventoryListElement()); 

        bottomLeft = root.Q<VisualElement>("bottom-left");
        
        topRight = root.Q<VisualElement>("top-right");
        if(!mainMenu)
        {
            questLog = new QuestLogElement();
            topRight.Add(questLog);
            // An empty label 10 pixels high spaces the quest log from the status readouts.
            topRight.Add(new Label{style = { height = 10 }});
            // Both readouts start hidden; doUpdate shows each one only when the quest log asks for
            // it.
            substrateProgressLabel = CreateStatusReadout("SUBSTRATE", topRight);
            lifeSupportLabel = CreateStatusReadout("LIFE SUPPORT", topRight);
        }

        bottomRight = root.Q<VisualElement>("bottom-right");
        if(!mainMenu)
        {
            tooltipManager = new TooltipManagerElement();
            crosshairRight.Add(tooltipManager);

            debugHudPanel = new DebugHudPanelElement();
            // Initial visibility comes from the saved settings flag, and absolute positioning pins
            // the panel to the bottom-right of its region.
            debugHudPanel.visible = PiperMain.p.settings.debugHudPanelOpen;
            debugHudPanel.style.position = Position.Absolute;
            debugHudPanel.style.right = 0;
            debugHudPanel.style.bottom = 0;
            bottomRight.Add(debugHudPanel);
        }

        topCenter = root.Q<VisualElement>("top-center");
        if(!mainMenu)
        {
            compassElement = new CompassElement();
            topCenter.Add(compassElement);

            // No field keeps this element; doUpdate and SetLocation find it again by type.
            topCenter.Add(new LocationDisplayElement());
        }


        bottomCenter = root.Q<VisualElement>("bottom-center");
        if(!mainMenu)
            BuildModeLabel();
    }

    /// <summary>
    /// Adds a key/value status readout (e.g. "SUBSTRATE" over the time remaining) to the
    /// top-right column and returns the value Label whose text the caller keeps updated.
    /// </summary>
    Label CreateStatusReadout(string key, VisualElement parent)
    {
        // The container starts with display None; callers reach it through the returned label's
        // parent to show or hide the pair.
        var readoutRoot = new VisualElement();
        readoutRoot.AddToClassList("hud-status-readout");
        readoutRoot.style.display = DisplayStyle.None;

        var keyLabel = new Label(key);
        keyLabel.AddToClassList("status-key");
        readoutRoot.Add(keyLabel);

        var valueLabel = new Label();
        valueLabel.AddToClassList("status-value");
        readoutRoot.Add(valueLabel);

        parent.Add(readoutRoot);

        return valueLabel;
    }

    /// <summary>
    /// Formats a remaining duration: whole seconds,
    /// or "&lt;N minutes/hours/days" for anything longer.
    /// </summary>
    string FormatStatusTime(float seconds)
    {
        // Seconds are truncated and longer spans rounded up: 45.7 gives "45 seconds", 61 gives "<2
        // minutes", 3600 gives "<1 hours", 90000 gives "<2 days". Negative input falls into the
        // first branch.
        if (seconds < 60) return $"{(int) seconds} seconds";
        if (seconds < 3600) return $"<{(int) System.Math.Ceiling(seconds / 60f)} minutes";
        if (seconds < 86400) return $"<{(int) System.Math.Ceiling(seconds / 3600f)} hours";
        return $"<{(int) System.Math.Ceiling(seconds / 86400f)} days";
    }

    private void BuildModeLabel()
    {
        // ChangeModeText finds this label again by the name "mode-label".
        var modeLabel = new Label{name = "mode-label"};
        modeLabel.AddToClassList("hudtext");
        bottomCenter.Add(modeLabel);
        
        // Resources.Load returns null when no sprite exists at a path, and the prompt then gets a
        // null icon.
        var leftClickIcon = Resources.Load<Sprite>("Glyphs/KeyboardMouse/mouse_left");
        var rightClickIcon = Resources.Load<Sprite>("Glyphs/KeyboardMouse/mouse_right");
        var scrollWheelIcon = Resources.Load<Sprite>("Glyphs/KeyboardMouse/mouse_scroll_vertical");
        
        // These names are the keys ChangeLeftClickPrompt, ChangeRightClickPrompt and
        // ChangeScrollWheelPrompt query; a mismatch makes their lookup return null.
        crosshairLeft.Add(new InteractionPromptElement{name = "prompt-left-click", icon = leftClickIcon});
        crosshairLeft.Add(new InteractionPromptElement{name = "prompt-right-click", icon = rightClickIcon});
        crosshairLeft.Add(new InteractionPromptElement{name = "prompt-scroll-wheel", icon = scrollWheelIcon});
    }

    public void doUpdate()
    {
        World world = PiperMain.p.game.world;
        var inventory = topLeft.Q<InventoryListElement>();
        // Items show up only once seen. The first time an id is seen, an element named "<id>-item"
        // is created and slid in; after that it is found by name, so each id gets at most one
        // element.
        foreach(var possibleItemName in System.Enum.GetValues(typeof(InventoryItemPrototypeId)))
        {
            var itemId = (InventoryItemPrototypeId) possibleItemName;

            if (itemId == InventoryItemPrototypeId.MAX_VALUE)
                continue;

            if (world.data.inventory.getSeen(itemId))
            {
                var element = inventory.Q<InventoryItemElement>($"{itemId}-item");
                if (element is null)
                {
                    element = new InventoryItemElement { name = $"{itemId}-item" };
                    inventory.Add(element);
                    element.SlideIn();
                }

                // Title and quantity are rewritten on every call, whether or not they changed.
                var proto = InventoryItemPrototypes.instance[itemId];
                element.title = proto.name;

                int quantity = world.data.inventory.getCount(itemId);
                element.quantity = quantity;
            }
        }

        inventory.UpdateElement();

        var location = topCenter.Q<LocationDisplayElement>();
        location.UpdateElement();

        compassElement.UpdateElement(PiperMain.p.game.playerObject.characterCamera.transform, PiperMain.p.game.world.data.goalData.hasBeenToSubstrateMaker);

        questLog.update();

        // Any available substrate shows READY; otherwise the label shows the time to the next one,
        // so 125 seconds becomes "<3 minutes".
        if (questLog.shouldShowSubstrateProgress)
        {
            int availableSubstrates = PropLogic.getAvailableSubstrates(world);
            substrateProgressLabel.text = availableSubstrates > 0
                ? "READY"
                : FormatStatusTime((float)PropLogic.GetSecondsUntilNextSubstrate(world));
            // The container was created hidden in CreateStatusReadout and is shown only while the
            // quest log keeps the flag set.
            substrateProgressLabel.parent.style.display = DisplayStyle.Flex;
        }
        else
        {
            substrateProgressLabel.parent.style.display = DisplayStyle.None;
        }

        if (questLog.shouldShowLifeSupportProgress)
        {
            lifeSupportLabel.text = FormatStatusTime((float)PropLogic.calculateLifeSupportSecondsRemaining(world));
            lifeSupportLabel.parent.style.display = DisplayStyle.Flex;
        }
        else
        {
            lifeSupportLabel.parent.style.display = DisplayStyle.None;
        }

        tooltipManager.update();

        if (debugHudPanel != null)
        {
            debugHudPanel.updateFromNetwork(PiperMain.p.game.networkManager);
            debugHudPanel.updateFromCamera(PiperMain.p.game.playerObject.characterCamera);
        }
    }
    
    public void toggleHud()
    {
        // Every region and all three crosshair pieces share one display value. Two calls restore
        // everything, and a main-menu crosshair that Setup hid then comes back visible.
        visible = !visible;

        var displayStyle = visible ? DisplayStyle.Flex : DisplayStyle.None;
        
        topLeft.style.display = displayStyle;
        topRight.style.display = displayStyle;
        topCenter.style.display = displayStyle;

        bottomLeft.style.display = displayStyle;
        bottomRight.style.display = displayStyle;
        bottomCenter.style.display = displayStyle;

        
        crosshairRight.style.display = displayStyle;
        crosshairLeft.style.display = displayStyle;
        crosshair.style.display = displayStyle;
    }

    /// <summary>
    /// These lookups search the whole UI root by type and act on the first match.
    /// </summary>
    public void ToggleInventoryNames()
    {
        uiRoot.Q<InventoryListElement>().ToggleNames();
    }

    public void ToggleQuestList(bool skip = false)
    {
        uiRoot.Q<QuestLogElement>().ToggleVisibility(skip);
    }

    public void SetLocation(string location)
    {
        // The text is stored upper-cased; a null string throws in ToUpper.
        uiRoot.Q<LocationDisplayElement>().location = location.ToUpper();
    }

    public void SetSubLocation(string subLocation)
    {
        uiRoot.Q<LocationDisplayElement>().subLocation = subLocation.ToUpper();
    }

    public void ChangeModeText(string text)
    {
        var modeText = bottomCenter.Q<Label>("mode-label");
        modeText.text = text;
    }

    /// <summary>
    /// With no arguments this passes empty text, enabled, no error and no hold interaction.
    /// </summary>
    public void ChangeLeftClickPrompt(string text = "", bool enabled = true, string errorMessage = "", bool isHoldInteraction = false)
    {
        var element = crosshairLeft.Q<InteractionPromptElement>("prompt-left-click");
        element.setAction(text, enabled, errorMessage, isHoldInteraction);
    }

    public void ChangeRightClickPrompt(string text = "", bool enabled = true, string errorMessage = "", bool isHoldInteraction = false)
    {
        var element = crosshairLeft.Q<InteractionPromptElement>("prompt-right-click");
        element.setAction(text, enabled, errorMessage, isHoldInteraction);
    }

    /// <summary>
    /// The scroll-wheel prompt has no hold-interaction option.
    /// </summary>
    public void ChangeScrollWheelPrompt(string text = "", bool enabled = true, string errorMessage = "")
    {
        var element = crosshairLeft.Q<InteractionPromptElement>("prompt-scroll-wheel");
        element.setAction(text, enabled, errorMessage);
    }
    
    public void ClearTooltip()
    {
        tooltipManager.ClearTooltip();
    }

    public void MarkTooltipDirty()
    {
        tooltipManager.MarkTooltipDirty();
    }

    /// <summary>
    /// The style sheet set ends with exactly one sheet, pipeViewStyle when the flag is on and
    /// gameStyle when it is off.
    /// </summary>
    public void SetPipeGUIStyle(bool pipeViewOn)
    {
        var sheetSet = uiRoot.styleSheets;
        sheetSet.Clear();

        sheetSet = uiRoot.styleSheets;
        sheetSet.Add(pipeViewOn? pipeViewStyle : gameStyle);
    }

    public void SetTooltipValues(bool canTipThroughWalls, float tipViewDistance, TooltipVisibilityFlags tipVisibilityFlags)
    {
        tooltipManager.canTipThroughWalls = canTipThroughWalls;
        tooltipManager.tipViewDistance = tipViewDistance;
        tooltipManager.currentVisibilityFlags = tipVisibilityFlags;
    }

    // Crosshair functions

    public CrosshairElement GetCrosshair() => crosshair;
    /// <summary>
    /// These forward to the CrosshairElement built in Setup, so Setup must have run first.
    /// </summary>
    public void SetCrosshairSprite(Sprite sprite) => crosshair.sprite = sprite;
    public void SetCrosshairImageSize(float size) => crosshair.imageSize = size;
    public void SetCrosshairSquareSize(float size) => crosshair.squareSize = size;
    public void SetCrosshairStyle(CrosshairStyle style) => crosshair.SetStyle(style);
    public void SetCrosshairProgress(float progress) => crosshair.SetProgress(progress);
    public void ClearCrosshairProgress() => crosshair.ClearProgress();
}
