/*
 * Derives repeatable pseudo-random numbers from a position. The position's float bits and a salt
 * are hashed FNV-style into a seed, and a PCG-style step produces values from that seed. The same
 * position and salt always give the same output.
 */
using System;
using System.Runtime.CompilerServices;

public static class StableRandom
{
    public static int[] GetStableRandom(Vec3f position, int length, uint salt = 0)
    {
        uint state = HashPosition(position, salt);
        var values = new int[length];
        for (int i = 0; i < length; i++)
            values[i] = (int)(PCGNext(ref state) % 101);
        return values;
    }

    public static int GetStableRange(Vec3f position, int min, int max, bool inclusive = true, uint salt = 0)
    {
        uint state = HashPosition(position, salt);
        // With min 3 and max 5, inclusive gives a range of 3 and results 3, 4 or 5, while
        // exclusive gives 3 or 4.
        uint range = (uint)(max - min + (inclusive ? 1 : 0));
        return min + (int)(PCGNext(ref state) % range);
    }

    private static uint HashPosition(Vec3f position, uint salt)
    {
        uint hash = 2166136261;
        hash = FNVMixFloat(hash, position.x, 16777619);
        hash = FNVMixFloat(hash, position.y, 16777619);
        hash = FNVMixFloat(hash, position.z, 16777619);
        hash ^= salt;
        hash *= 16777619;
        return hash;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static uint FNVMixFloat(uint hash, float value, uint prime)
    {
        // Hashes the raw bit pattern one byte at a time, so 0.0 and -0.0 give different seeds.
        uint bits = (uint)BitConverter.SingleToInt32Bits(value);
        hash ^= bits & 0xff;
        hash *= prime;
        hash ^= (bits >> 8) & 0xff;
        hash *= prime;
        hash ^= (bits >> 16) & 0xff;
        hash *= prime;
        hash ^= (bits >> 24) & 0xff;
        hash *= prime;
        return hash;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static uint PCGNext(ref uint state)
    {
        uint oldState = state;
        state = oldState * 747796405u + 2891336453u;
        uint word = ((oldState >> ((int)(oldState >> 28) + 4)) ^ oldState) * 277803737u;
        return (word >> 22) ^ word;
    }
}
