public enum InventoryItemPrototypeId : byte
{
    None = 0,
    Obtainium,
    Platform,
    LightUnit,
    GreenSlate,
    Socket,
    OverrideModule,
    HackSpike,
    PowerCell,
    CapacityBottle,
    DisintegratorCharge,
    PlasmaCell,
    Substrate,
    /// <summary>
    /// End marker, above the 24 ids the prototype table holds; never a real item.
    /// </summary>
    MAX_VALUE = 25,
}
