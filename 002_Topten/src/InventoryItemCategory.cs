/// <summary>
/// Category an inventory item prototype is sorted under; Building is the default zero.
/// </summary>
public enum InventoryItemCategory
{
    Building,
    SpecialBuilding,
    UpgradeSlate,
}
