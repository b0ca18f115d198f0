/// <summary>
/// Per-prop slot crafter state: the next make tick, the recipe and the slot count. inputBits and
/// outputBits hold one bit per slot index, read and set through Bit.
/// </summary>
public struct SlotCrafterExtraData
{
    public ulong nextMakeTick;
    public InventoryItemPrototypeId recipe;
    public int slotCount;
    public int inputBits;
    public int outputBits;

    public bool getInput(int index)
    {
        return Bit.get(inputBits, index);
    }

    public void setInput(int index, bool value)
    {
        Bit.set(ref inputBits, index, value);
    }

    public bool getOutput(int index)
    {
        return Bit.get(outputBits, index);
    }

    public void setOutput(int index, bool value)
    {
        Bit.set(ref outputBits, index, value);
    }
}
