/*
 * Small shared helpers: assertions that throw, an in-place shuffle, bit access on int and byte
 * flags, the startup order of the shared prototype tables, and a holder for allocator data.
 */
using System;
using System.Collections.Generic;

public class SUtil
{
    public static void ReleaseAssert(bool condition, string message = "")
    {
        if (!condition)
        {
            // Throws in every build; an empty message leaves just "assertion failed".
            throw new Exception("assertion failed" + (message.Length == 0 ? "" : ": " + message));
        }
    }
    public static void ReleaseAssertEqual(int expected, int actual)
    {
        if(expected != actual)
        {
            throw new Exception("assertion failed, expected: " + expected + ", actual: " + actual);
        }
    }
    public static void DebugAssert(bool condition, string message = "")
    {
        // Same body as ReleaseAssert, so it also throws in every build.
        if (!condition)
            throw new Exception("assertion failed" + (message.Length == 0 ? "" : ": " + message));
    }

    /// <summary>
    /// Fisher–Yates shuffle: walks n down from the end and swaps each slot with a random one at or
    /// before it. Lists of 0 or 1 items are left unchanged.
    /// </summary>
    public static void shuffle<T>(IList<T> list, Random random)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = random.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
}

public static class Bit
{
    public static void set(ref int bits, int i, bool value)
    {
        SUtil.DebugAssert(i < 32);
        if (value) bits |= (1 << i);
        else bits &= ~(1 << i);
    }
    public static bool get(int bits, int i)
    {
        SUtil.DebugAssert(i < 32);
        return (bits & (1 << i)) != 0;
    }

    public static void set(ref byte bits, int i, bool value)
    {
        SUtil.DebugAssert(i < 8);
        if (value) bits |= (byte)(1 << i);
        else bits &= (byte)~(1 << i);
    }
    public static bool get(byte bits, int i)
    {
        SUtil.DebugAssert(i < 8);
        return (bits & (1 << i)) != 0;
    }
}
public static class SystemInit
{
    public static void init()
    {

        // InventoryItemPrototypes is created before PropPrototypes because Builder.build can write
        // into it.
        InventoryItemPrototypes.instance = new InventoryItemPrototypes();
        FluidPrototypes.instance = new FluidPrototypes();
        PropPrototypes.instance = new PropPrototypes();
    }
}

public class AllocatorContext
{
    public AllocatorContextData data;
}
