using System.Runtime.InteropServices;

/// <summary>
/// Per-type state of a prop. Only the member that belongs to the prop's type is meaningful.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
public struct PropExtraData
{
    [FieldOffset(0)] public RefreshableItemExtraData refreshable;
    [FieldOffset(0)] public JunkExtraData junk;
    [FieldOffset(0)] public ItemMakerExtraData itemMaker;
    [FieldOffset(0)] public SlotCrafterExtraData slotCrafter;
    [FieldOffset(0)] public MultiPartExtraData multiPart;
    [FieldOffset(0)] public ResearchNodeExtraData researchNode;
    [FieldOffset(0)] public CollectableExtraData collectable;
    [FieldOffset(0)] public PassthroughExtraData passthrough;
    [FieldOffset(0)] public DoorExtraData door;
    [FieldOffset(0)] public TelepadExtraData telepad;
    [FieldOffset(0)] public PlatformExtraData platform;
}
