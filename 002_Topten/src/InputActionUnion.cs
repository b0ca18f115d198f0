/*
 * Puts every action's payload struct at offset zero, so one fixed-size field can carry whichever
 * payload the action needs, and the union is as large as its largest member. The implicit
 * operators on the payload structs fill exactly one member and set the InputAction type to match
 * it. Only the member named by that type holds meaningful data; reading any other member
 * reinterprets the same bytes.
 */
using System.Runtime.InteropServices;

/// <summary>
/// Explicit layout is what lets FieldOffset place every member at the same address, so writing one
/// member overwrites all the others.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
public struct InputActionUnion
{
    [FieldOffset(0)] public BuyItemData buyItem;
    [FieldOffset(0)] public DisintegrateData disintegrate;
    [FieldOffset(0)] public PlacePropWithCostData placePropWithCost;
    [FieldOffset(0)] public PlacePropData placeProp;
    [FieldOffset(0)] public RemovePropWithCraftCostRefundData removePropWithCraftCostRefund;
    [FieldOffset(0)] public DeletePropData deleteProp;
    [FieldOffset(0)] public OpenDoorData openDoor;
    [FieldOffset(0)] public CollectPartData collectPart;
    [FieldOffset(0)] public SetPropUpgradeSlotData setPropUpgradeSlot;
    [FieldOffset(0)] public SlotCrafterSlotInteractionData slotCrafterSlotInteraction;
    [FieldOffset(0)] public SlotCrafterSuperSlotInteractionData slotCrafterSuperSlotInteraction;
    [FieldOffset(0)] public SlotCrafterChangeRecipeData slotCrafterChangeRecipe;
    [FieldOffset(0)] public CollectMakerOutputData collectMakerOutput;
    [FieldOffset(0)] public InsertMakerInputData insertMakerInput;
    [FieldOffset(0)] public CollectCollectableData collectCollectable;
    [FieldOffset(0)] public CycleGoalSinkInputData cycleGoalSinkInput;
    [FieldOffset(0)] public CollectSubstrateData collectSubstrate;
    [FieldOffset(0)] public RequestFishData requestFish;
    [FieldOffset(0)] public RespawnData respawn;
    [FieldOffset(0)] public DisconnectPipeData disconnectPipe;
    [FieldOffset(0)] public PlacePipeData placePipe;
    [FieldOffset(0)] public PlacePlatformData placePlatform;
    [FieldOffset(0)] public MovePropData moveProp;
}
