/// <summary>
/// Invalid is 0, so zeroed action slots read as "no action".
/// </summary>
public enum InputActionType
{
    Invalid = 0,
    BuyItem,
    Disintegrate,
    PlacePropWithCost,
    PlaceProp,
    RemovePropWithCraftCostRefund,
    DeleteProp,
    OpenDoor,
    CollectPart,
    SetPropUpgradeSlot,
    SlotCrafterSlotInteraction,
    SlotCrafterSuperSlotInteraction,
    SlotCrafterChangeRecipe,
    CollectMakerOutput,
    InsertMakerInput,
    CollectCollectable,
    CycleGoalSinkInput,
    CollectSubstrate,
    RequestFish,
    Respawn,
    DisconnectPipe,
    PlacePipe,
    PlacePlatform,
    MoveProp,
}
