/*
 * Slot on a prop that inserts or removes the item for one upgrade slot, chosen by upgradeIndex in
 * the prop prototype's upgradeSlots. Interact queues a SetPropUpgradeSlotData action that flips
 * the slot's upgraded flag instead of changing it directly. hasItem is a cached copy of that flag,
 * refreshed in UpdateVisuals and resetVisualization; with latching on, a filled socket stops
 * offering any action.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ItemSocket : MachinePart, IInteractable, IGetHighlighted {
    public string customInsertText = "";
    public int upgradeIndex = 0;
    public ResearchId requiredResearch = ResearchId.Base;
    public BaseIndicator lockedOnIndicator;
    public BaseIndicator lockedOffIndicator;
    public BaseIndicator filledIndicator;
    public GameObject highlightGO;
    public bool latching = false;
    private bool hasItem = false;
    public BaseIndicator couldPutIndicator;
    /// <summary>
    /// Text and state are built in layers, with later ones overriding earlier ones. First comes
    /// Take or Put plus the item name, then customInsertText with {itemName} replaced (for example,
    /// "Insert {itemName}" with item Fuse gives "Insert Fuse"). Next, the raw customInsertText is
    /// used when the slot has no item type, and the text is empty when the socket is latched and
    /// filled. An empty inventory count disables the action; missing research disables it last, so
    /// its message wins.
    /// </summary>
    public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
        actionEnabled = true;
        text = "";
        errorMessage = "";

        World world = PiperMain.p.game.world;
        Prop* prop = world.get(owner.GetComponent<PropBehaviour>().propHandle);
        InventoryItemPrototypeId id = PropPrototypes.instance[prop->prototypeId].upgradeSlots[upgradeIndex]
            .itemType;
        string itemName = "";
        if (id != InventoryItemPrototypeId.None)
            itemName = InventoryItemPrototypes.instance[id].name;
        bool hasThisUpgrade = prop->getUpgraded(upgradeIndex);
        text = hasThisUpgrade ? "Take " + itemName : "Put " + itemName;
        if (customInsertText != "") {
            text = customInsertText.Replace("{itemName}", itemName);
        }

        if (id == InventoryItemPrototypeId.None) {
            text = customInsertText;
        }

        if (hasItem && latching) {
            text = "";
            errorMessage = "";
        }

        if (!hasThisUpgrade && id != InventoryItemPrototypeId.None &&
            PiperMain.p.game.world.data.inventory.getCount(id) == 0) {
            actionEnabled = false;
            errorMessage = "Not enough " + itemName;
        }

        if (!world.data.researchData.getUnlocked(requiredResearch)) {
            actionEnabled = false;
            errorMessage = $"Requires research {requiredResearch}";
        }

    }

    public unsafe void Interact(InteractionMode interactionMode) {
        // Uses the cached hasItem, so latching only takes effect after UpdateVisuals or
        // resetVisualization has read the slot.
        if (hasItem && latching)
            return;
        World world = PiperMain.p.game.world;
        if (!world.data.researchData.getUnlocked(requiredResearch))
            return;
        Prop* prop = world.get(owner.GetComponent<PropBehaviour>().propHandle);
        bool hasThisUpgrade = prop->getUpgraded(upgradeIndex);
        // upgraded is the inverse of the current flag, so the same press puts the item in when the
        // slot is empty and takes it out when filled.
        PiperMain.p.game.inputActionManager.add(
            new SetPropUpgradeSlotData {
                prop = new PropNetworkIdentifier(this.owner.GetComponent<PropBehaviour>()),
                index = upgradeIndex,
                upgraded = !hasThisUpgrade
            }
        );
    }

    public bool IsInteractable(InteractionMode interactionMode) {
        if (hasItem && latching)
            return false;
        return true;
    }

    public void HighlightOn() {
        if (highlightGO != null) {
            highlightGO.SetActive(true);
        }
    }

    public void HighlightOff() {
        if (highlightGO != null) {
            highlightGO.SetActive(false);
        }
    }

    public GameObject GetGameObject() {
        return gameObject;
    }

    public unsafe void UpdateVisuals() {
        Prop* prop = PiperMain.p.game.world.get(owner.GetComponent<PropBehaviour>().propHandle);
        InventoryItemPrototypeId id = PropPrototypes.instance[prop->prototypeId].upgradeSlots[upgradeIndex]
            .itemType;
        hasItem = prop->getUpgraded(upgradeIndex);
        if (filledIndicator != null)
            filledIndicator.SetState(hasItem, false);
        // Lights when the slot is filled or at least one of its item is in the inventory; slots
        // with no item type leave this indicator untouched.
        if (couldPutIndicator != null && id != InventoryItemPrototypeId.None) {
            couldPutIndicator.SetState(hasItem || PiperMain.p.game.world.data.inventory.getCount(id) > 0, false);
        }
    }

    public override unsafe void resetVisualization() {
        base.resetVisualization();
        if (couldPutIndicator != null) {
            couldPutIndicator.Init(false);
        }
        if (filledIndicator == null)
            return;
        Prop* prop = PiperMain.p.game.world.get(owner.GetComponent<PropBehaviour>().propHandle);
        hasItem = prop->getUpgraded(upgradeIndex);
        filledIndicator.Init(hasItem);

        if (highlightGO != null) {
            foreach (var ind in highlightGO.GetComponentsInChildren<BaseIndicator>()) {
                ind.Init(false);
            }
        }
    }
}
