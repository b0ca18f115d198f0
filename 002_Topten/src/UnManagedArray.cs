/*
 * Keeps a resizable block of unmanaged T in NativeMemory, and the finalizer frees it. get
 * bounds-checks against size, realloc changes the element count and can zero the added tail, and
 * reallocInBytes converts a byte count into elements first.
 */
using System.Runtime.InteropServices;

/// <summary>
/// Array of T in native memory, so pointers into it stay valid until it is reallocated or freed.
/// </summary>
public unsafe class UnManagedArray<T> where T : unmanaged
{
    public T* bytes;
    public int size;

    public int sizeInBytes => size * sizeof(T);

    public UnManagedArray(int initialSize)
    {
        size = initialSize;
        // At least one byte is allocated, so a size of zero still gets a real block.
        bytes = (T*)NativeMemory.Alloc((nuint)System.Math.Max(1, initialSize * sizeof(T)));
    }

    ~UnManagedArray()
    {
        NativeMemory.Free(bytes);
    }

    public T* get(int index)
    {
        SUtil.ReleaseAssert(index >= 0 && index < size);
        return bytes + index;
    }

    public void zeroMemory()
    {
        NativeMemory.Clear(bytes, (nuint)sizeInBytes);
    }

    public void realloc(int newCount, bool zeroNew)
    {
        var oldCount = size;
        // Realloc may move the block, which invalidates every pointer from get or bytes taken
        // before.
        bytes = (T*)NativeMemory.Realloc(bytes, (nuint)System.Math.Max(1, newCount * sizeof(T)));
        size = newCount;
        // Only the added elements are zeroed. Growing from 3 to 5 clears elements 3 and 4, and
        // shrinking clears nothing.
        if (zeroNew && newCount > oldCount)
            NativeMemory.Clear(bytes + oldCount, (nuint)((newCount - oldCount) * sizeof(T)));
    }

    public void reallocInBytes(int byteCount, bool zeroNew)
    {
        // Must be whole elements: with an 8-byte T, 24 bytes gives 3 elements and 20 bytes fails.
        SUtil.ReleaseAssert(byteCount % sizeof(T) == 0);
        realloc(byteCount / sizeof(T), zeroNew);
    }
}
