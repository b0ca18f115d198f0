/*
 * Drives an objectives panel. Each update call rebuilds the quest items from world state by
 * running quest checks in a fixed order until one claims the panel, then animates if the heading
 * changed and sets the music state. A quest method returns false once its goal is met; otherwise
 * it writes the heading and appends items through addQuestItem, which reuses pooled
 * QuestItemElement children by index. On a heading change the new content is snapshotted and the
 * old content restored, so a DOTween sequence can slide old items off, swap the text, and slide
 * new ones on, while _isTransitioning holds off recomputation until it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine.UIElements;

public class QuestLogElement : VisualElement {
    new public class UxmlFactory : UxmlFactory<QuestLogElement> {}

    /// <summary>
    /// One sequence is shared by the objective swap and the visibility toggle; each kills the
    /// previous sequence before building its own, so one animation runs at a time.
    /// </summary>
    Sequence _tween;
    Label heading;
    Label substrateProgressLabel;
    Label machineMakerProgressLabel;
    World world => PiperMain.p.game.world;

    void SetHeading(string text) => heading.text = text.ToUpper();

    /// <summary>
    /// Records whether ToggleVisibility last slid the panel on; it starts false to match the
    /// offscreen class the constructor adds.
    /// </summary>
    bool visable = false;
    bool _isTransitioning = false;
    /// <summary>
    /// Pool of item elements that never shrinks; questItemsIndex is the next slot to fill during
    /// one updateInner pass and is reset to 0 at the start of each pass.
    /// </summary>
    List<QuestItemElement> questItems = new();
    int questItemsIndex = 0;
    public bool shouldShowSubstrateProgress = false;
    public bool shouldShowLifeSupportProgress = false;
    public bool musicStarted = false;

    public QuestLogElement() {
        var stuffYouGet = new Label { text = "OBJECTIVES" };
        stuffYouGet.AddToClassList("objectives-header");
        Add(stuffYouGet);

        heading = new Label { text = "", name = "quest-heading" };
        heading.AddToClassList("hudtext-large-bold");
        Add(heading);

        _tween = DOTween.Sequence();
        AddToClassList("offscreen");
    }

    /// <summary>
    /// The pool grows only when the index runs past its end, so elements are created once and
    /// reused on later passes. For example, with two pooled items, a third call in one pass adds a
    /// new child, and later passes reuse it.
    /// </summary>
    void addQuestItem(string title, string description = "", bool completed = false) {
        QuestItemElement newItem;

        if (questItemsIndex >= questItems.Count) {
            newItem = new QuestItemElement();
            questItems.Add(newItem);
            Add(newItem);
        }

        newItem = questItems[questItemsIndex];
        newItem.title = title;
        newItem.description = description;
        newItem.setCompleted(completed);
        newItem.style.display = DisplayStyle.Flex;
        questItemsIndex++;
    }

    /// <summary>
    /// Counts open doors of every listed kind at any access level. More than 3 open turns music on
    /// for this pass, and more than 2 ends this quest; with exactly 3 open, the quest returns false
    /// but music stays off.
    /// </summary>
    bool questOpenHackSpikeDoor() {
        int numOpened = getOpenedHackSpikeDoorCount();

        if (numOpened > 3) musicStarted = true;
        if (numOpened > 2) return false;

        SetHeading("Waking up");
        addQuestItem("Leave the cryogenic storage room", "", numOpened > 0);
        addQuestItem("Pass through decontamination", "", ShowerBypassed());
        return true;
    }

    /// <summary>
    /// Finished once all four pipe nodes counted by PipePuzzleCount are satisfied; the hatch item
    /// is marked complete at 5 of 5.
    /// </summary>
    bool questReplaceBrokenPipes() {
        if (PipePuzzleCount() == 4) return false;

        int numOpened = getOpenedHackSpikeDoorCount();

        SetHeading("Escape the Hab");
        addQuestItem($"Open service hatches ({HabHatchesOpened()}/5)", "", HabHatchesOpened() > 4);
        addQuestItem($"Build pipe connections ({PipePuzzleCount()}/4)", "", PipePuzzleCount() == 4);

        return true;
    }

    /// <summary>
    /// HabPanel1, 2, 3 and 8 count when part 0 is collected, and HabPanel4 counts when part 1 is
    /// collected, so each allocated matching prop adds at most one.
    /// </summary>
    unsafe int HabHatchesOpened() {
        int panelsOpened = 0;

        // Slab slots may be unallocated, and the header check skips them; the same check appears
        // in every scan below.
        for (int i = 0; i < world.props.slabs.size; i++) {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            if (prop->prototypeId == PropPrototypeId.HabPanel1 || prop->prototypeId == PropPrototypeId.HabPanel2 || prop->prototypeId == PropPrototypeId.HabPanel3 || prop->prototypeId == PropPrototypeId.HabPanel8) {
                if (prop->data.multiPart.getCollected(0)) panelsOpened++;
            }
            if (prop->prototypeId == PropPrototypeId.HabPanel4) {
                if (prop->data.multiPart.getCollected(1)) panelsOpened++;
            }
        }

        return panelsOpened;
    }

    /// <summary>
    /// Returns true at the first allocated HabPanel5 whose upgrade 0 is set.
    /// </summary>
    unsafe bool ShowerBypassed() {
        for (int i = 0; i < world.props.slabs.size; i++) {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            if (prop->prototypeId == PropPrototypeId.HabPanel5 && prop->getUpgraded(0)) return true;
        }
        return false;
    }

    /// <summary>
    /// Adds up the satisfied nodes 0 to 3 of every HabPanel3, so one such prop gives at most 4, the
    /// number the pipes quest compares against.
    /// </summary>
    unsafe int PipePuzzleCount() {
        int puzzleCount = 0;

        for (int i = 0; i < world.props.slabs.size; i++) {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            if (prop->prototypeId == PropPrototypeId.HabPanel3) {
                for (int j = 0; j < 4; j++) {
                    var node = world.get(prop->getNode(j));
                    if (node->satisfied) puzzleCount++;
                }
            }
        }

        return puzzleCount;
    }

    bool questGoToSubstrateMaker() {
        if (world.data.goalData.hasBeenToSubstrateMaker && world.data.inventory.getSeen(InventoryItemPrototypeId.Substrate)) return false;

        SetHeading("Unlock tech");
        addQuestItem("Go to the substrate maker", "", world.data.goalData.hasBeenToSubstrateMaker);
        addQuestItem("Take the Tech Substrate", "", world.data.inventory.getSeen(InventoryItemPrototypeId.Substrate));

        return true;
    }

    /// <summary>
    /// A neededId of None or Base counts every open door of these types; any other id counts only
    /// doors whose accessLevel equals it.
    /// </summary>
    unsafe int getOpenedHackSpikeDoorCount(ResearchId neededId = ResearchId.None) {
        int numDoorsOpen = 0;

        for (int i = 0; i < world.props.slabs.size; i++) {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            switch (prop->prototypeId) {
                case PropPrototypeId.DoorSingleItem:
                case PropPrototypeId.DoorMaint:
                case PropPrototypeId.DoorGarageItem:
                case PropPrototypeId.DoorHatch:
                case PropPrototypeId.DoorSingleGlass:
                case PropPrototypeId.DoorTriplePanel:
                    if (prop->data.door.doorOpen && (neededId == ResearchId.None || neededId == ResearchId.Base || prop->data.door.accessLevel == neededId)) numDoorsOpen++;
                    break;
            }
        }

        return numDoorsOpen;
    }

    /// <summary>
    /// Applies the same access filter as getOpenedHackSpikeDoorCount, but only to garage doors.
    /// </summary>
    unsafe int getOpenedGarageDoorCount(ResearchId neededId = ResearchId.None) {
        int numDoorsOpen = 0;

        for (int i = 0; i < world.props.slabs.size; i++) {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            switch (prop->prototypeId) {
                case PropPrototypeId.DoorGarageItem:
                    if (prop->data.door.doorOpen && (neededId == ResearchId.None || neededId == ResearchId.Base || prop->data.door.accessLevel == neededId)) numDoorsOpen++;
                    break;
            }
        }

        return numDoorsOpen;
    }

    bool questExplore() {
        if (getOpenedHackSpikeDoorCount(ResearchId.MaintenanceAccess) > 0) return false;

        SetHeading("The second Substrate");

        addQuestItem("Research Machine modification", "", world.data.researchData.getUnlocked(ResearchId.MachineModification));

        addQuestItem("Overclock the substrate maker", "Each overclocker that is connected will speed up the process of making a Substrate.", getSatisfiedOverclockers() > 0);

        addQuestItem("Research Maintenance Access", "", world.data.researchData.getUnlocked(ResearchId.MaintenanceAccess));
        addQuestItem("Gain access to the Maintenance bay", "", getOpenedHackSpikeDoorCount(ResearchId.MaintenanceAccess) > 0);

        return true;
    }

    /// <summary>
    /// Writes no heading, so the heading text left from the previous pass stays on screen.
    /// </summary>
    bool questExplore2() {
        if (getOpenedGarageDoorCount(ResearchId.WorkbenchAccess) > 0) return false;

        addQuestItem("Research Workshop Access", "", world.data.researchData.getUnlocked(ResearchId.WorkbenchAccess));
        addQuestItem("Craft a Hack spike", "Hack Spikes can be crafted in a Fabricator.", world.data.inventory.getSeen(InventoryItemPrototypeId.HackSpike));
        addQuestItem("Open up the second workshop", "", getOpenedGarageDoorCount(ResearchId.WorkbenchAccess) > 0);

        return true;
    }

    /// <summary>
    /// Counts EndGoalSink props whose node 0 is satisfied.
    /// </summary>
    unsafe int getSatisfiedOverclockers() {
        int numSatisfied = 0;

        for (int i = 0; i < world.props.slabs.size; i++) {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            if (prop->prototypeId == PropPrototypeId.EndGoalSink) {
                var node = world.get(prop->getNode(0));
                if (node->satisfied) numSatisfied++;
            }
        }

        return numSatisfied;
    }

    bool researchPowerCells() {
        if (world.data.researchData.getUnlocked(ResearchId.PowerCellMakerUnlock)) return false;

        SetHeading("Indie Game Fest Quest");

        addQuestItem("Research Fix foam harvesting", "Found in the tunnels above Fabrication.", world.data.researchData.getUnlocked(ResearchId.FixFoamHarvestingUnlock));
        addQuestItem("Research Organics processing", "Found in Green Conduits above Fabrication.", world.data.researchData.getUnlocked(ResearchId.SludgeScrubberMakerUnlock));
        addQuestItem("Research Nanite processing", "Found under the crane in Storage.", world.data.researchData.getUnlocked(ResearchId.NaniteMakerUnlock));
        addQuestItem("Research Power Cell manufacture", "", world.data.researchData.getUnlocked(ResearchId.PowerCellMakerUnlock));

        return true;
    }

    bool igfStorageQuest() {
        if (getOpenedHackSpikeDoorCount(ResearchId.StorageRoomAccess) > 0) return false;

        SetHeading("Taking inventory");

        addQuestItem("Gain access to the Storage area", "", world.data.researchData.getUnlocked(ResearchId.StorageRoomAccess));
        addQuestItem("Explore the Storage area", "", getOpenedHackSpikeDoorCount(ResearchId.StorageRoomAccess) > 2);

        return true;
    }

    /// <summary>
    /// Always returns true, and its single item is never marked complete.
    /// </summary>
    bool igfVictory() {
        SetHeading("Thank you for playing");

        addQuestItem("Ask for access to the public playtest", "", false);
        return true;
    }

    /// <summary>
    /// Finished once any life-support door is open or life support has been visited. The hack-spike
    /// item completes only when more than 5 doors of any access level are open.
    /// </summary>
    bool questUpdateOpenDoor() {
        if (getOpenedHackSpikeDoorCount(ResearchId.LifeSupportUnlock) > 0 || world.data.goalData.hasBeenToLifeSupport) return false;

        SetHeading("Tackling security");

        addQuestItem("Craft and use a Hack Spike", "Hack Spikes can be made in the Fabricator", getOpenedHackSpikeDoorCount() > 5);

        addQuestItem("Explore the Storage area", "", getOpenedHackSpikeDoorCount(ResearchId.StorageRoomAccess) > 2);
        addQuestItem("Get into the Security checkpoint", "", world.data.goalData.hasBeenToSecurity);
        addQuestItem("Gain access to Life Support", "", getOpenedHackSpikeDoorCount(ResearchId.LifeSupportUnlock) > 0);

        return true;
    }

    bool questUpdateActivateLifeSupport() {
        if (world.data.goalData.hasBeenToLifeSupport && world.data.goalData.lifeSupportHasBeenOverFirstThreshold) return false;

        SetHeading("Fix life support");
        addQuestItem("Go to the life support machine", "", world.data.goalData.hasBeenToLifeSupport);
        // Reaching the machine turns on the life-support progress flag for this pass. The second
        // item is never marked complete; its target is 3600 × 24 × 365 × 100 seconds, that is 100
        // years of 365 days.
        if (world.data.goalData.hasBeenToLifeSupport) shouldShowLifeSupportProgress = true;
        addQuestItem($"Raise life support to {Utils.formatSecondsAsTime(3600.0 * 24 * 365 * 100)}", "", false);

        return true;
    }

    void questUpdateFinal() {
        SetHeading("YOU'RE WINNER");
    }

    // ── State snapshot ───────────────────────────────────────────────

    struct ItemState {
        public string title, description;
        public bool   completed, visible;
    }

    /// <summary>
    /// One entry per pooled element, hidden ones included; visible means the display style is Flex.
    /// </summary>
    List<ItemState> SaveItemStates() {
        var states = new List<ItemState>();
        foreach (var item in questItems)
            states.Add(new ItemState {
                title       = item.title,
                description = item.description,
                completed   = item.isCompleted,
                visible     = item.style.display == DisplayStyle.Flex
            });
        return states;
    }

    /// <summary>
    /// Pool slots beyond the snapshot's length are hidden, which covers items added during the pass
    /// that produced the new content.
    /// </summary>
    void RestoreItemStates(List<ItemState> states) {
        for (int i = 0; i < questItems.Count; i++) {
            if (i < states.Count) {
                questItems[i].title       = states[i].title;
                questItems[i].description = states[i].description;
                questItems[i].setCompleted(states[i].completed);
                questItems[i].style.display = states[i].visible ? DisplayStyle.Flex : DisplayStyle.None;
            } else {
                questItems[i].style.display = DisplayStyle.None;
            }
        }
    }

    // ── Animation ────────────────────────────────────────────────────

    void AnimateObjectiveChange(string newHeading, List<ItemState> newItems) {
        // Kill(false) stops the running sequence without completing it, so callbacks it has not
        // yet reached do not fire.
        _tween.Kill(false);
        _tween = DOTween.Sequence();

        // 1. Exit old items in order
        float offExtra = 0f;
        foreach (var item in questItems) {
            if (item.style.display == DisplayStyle.Flex) {
                var captured = item;
                _tween.InsertCallback(offExtra, () => captured.SetOffScreen());
                offExtra += 0.08f;
            }
        }
        float hideAt = offExtra + 0.55f;

        // 2. Swap text, hide items that won't return
        _tween.InsertCallback(hideAt, () => {
            SetHeading(newHeading);
            for (int i = 0; i < questItems.Count; i++) {
                if (i < newItems.Count && newItems[i].visible) {
                    questItems[i].title       = newItems[i].title;
                    questItems[i].description = newItems[i].description;
                    questItems[i].setCompleted(newItems[i].completed);
                    questItems[i].style.display = DisplayStyle.Flex;
                    questItems[i].SetOffScreen(); // prime before animating on
                } else {
                    questItems[i].style.display = DisplayStyle.None;
                }
            }
        });

        // 3. Enter new items in order
        float onStart = hideAt + 0.15f;
        int   onIdx   = 0;
        for (int i = 0; i < newItems.Count; i++) {
            if (newItems[i].visible) {
                int   capturedIndex = i;
                float at            = onStart + onIdx * 0.08f;
                _tween.InsertCallback(at, () => {
                    // The index is checked against the pool's size when the callback runs.
                    if (capturedIndex < questItems.Count)
                        questItems[capturedIndex].SetOnScreen();
                });
                onIdx++;
            }
        }
        float unlockAt = onStart + onIdx * 0.08f + 0.55f;
        // Clearing the flag at the end of the sequence lets update recompute the quests again.
        _tween.InsertCallback(unlockAt, () => _isTransitioning = false);
        _tween.Play();
    }

    // ── Update ───────────────────────────────────────────────────────

    public void update() {
        bool oldStartedMusic = musicStarted;

        if (!_isTransitioning) {
            string oldHeading    = heading.text;
            var    oldItemStates = SaveItemStates();

            // updateInner writes the new heading and items straight into the live elements; the
            // branches below decide whether to keep them or roll them back for animation.
            updateInner();

            // ToggleVisibility(false) keeps the 0.5 s gaps between items. If the heading stays the
            // same, neither branch runs, and changed items just stay as updateInner left them,
            // without animation.
            if (oldHeading == "" && heading.text != "") {
                // Heading going from blank → filled: simple slide-on, no swap
                ToggleVisibility(false);
            } else if (oldHeading != "" && heading.text != oldHeading) {
                // Heading changing to a new objective: animate swap
                string newHeading    = heading.text;
                var    newItemStates = SaveItemStates();

                // The old heading and items go back on screen so they can slide out first; the new
                // content is applied by the middle callback of AnimateObjectiveChange.
                heading.text = oldHeading;
                RestoreItemStates(oldItemStates);

                _isTransitioning = true;
                AnimateObjectiveChange(newHeading, newItemStates);
            }
        }

        // updateInner recomputes musicStarted only when no swap is running. The first call on
        // which it turns true requests the first track, and every later call requests Playing;
        // otherwise Stopped is requested on each call.
        if (musicStarted) {
            if (!oldStartedMusic) PiperMain.p.game.musicManager.setState(MusicState.PlayFirstTrack);
            else                  PiperMain.p.game.musicManager.setState(MusicState.Playing);
        } else {
            PiperMain.p.game.musicManager.setState(MusicState.Stopped);
        }
    }

    /// <summary>
    /// Hides every pooled item and resets the fill index and flags, then runs the quests in order;
    /// the first one that returns true owns the panel. The substrate progress flag is set only once
    /// the first three quests are finished.
    /// </summary>
    void updateInner() {
        for (int i = 0; i < questItems.Count; i++)
            questItems[i].style.display = DisplayStyle.None;

        questItemsIndex = 0;

        shouldShowSubstrateProgress = false;
        shouldShowLifeSupportProgress = false;
        musicStarted = false;
        if (questOpenHackSpikeDoor()) return;
        if (questReplaceBrokenPipes()) return;
        if (questGoToSubstrateMaker()) return;

        shouldShowSubstrateProgress = true;

        if (questExplore()) return;
        if (questExplore2()) return;
        if (igfStorageQuest()) return;
        if (researchPowerCells()) return;
        if (igfVictory()) return;

        questUpdateFinal();
    }

    /// <summary>
    /// Flips visable and builds a new sequence. Showing slides the panel on first, then each
    /// QuestItemElement child in hierarchy order, hidden pool items included, with 0.5 s between
    /// them unless skip is set. Hiding goes the other way: items from last to first, then the
    /// panel.
    /// </summary>
    public void ToggleVisibility(bool skip = false) {
        _tween.Kill(false);
        _tween = DOTween.Sequence();

        // flip the display state
        visable = !visable;

        if (visable) {
            _tween.AppendCallback(() => SetOnScreen());

            foreach (var child in hierarchy.Children()) {
                if (!(child is QuestItemElement)) continue;
                if (!skip) _tween.AppendInterval(0.5f);
                _tween.AppendCallback(() => {
                    QuestItemElement item = child as QuestItemElement;
                    item.SetOnScreen();
                });
            }
            _tween.Play();
        }
        else {
            foreach (var child in hierarchy.Children().Reverse()) {
                if (!(child is QuestItemElement)) continue;
                _tween.AppendCallback(() => {
                    QuestItemElement item = child as QuestItemElement;
                    item.SetOffScreen();
                });
                if (!skip) _tween.AppendInterval(0.5f);
            }
            _tween.AppendCallback(() => SetOffScreen());
            _tween.Play();
        }
    }

    /// <summary>
    /// Adds the offscreen class, which the constructor also sets, so the panel starts hidden.
    /// </summary>
    public void SetOffScreen() {
        AddToClassList("offscreen");
    }

    public void SetOnScreen() {
        RemoveFromClassList("offscreen");
    }
}
