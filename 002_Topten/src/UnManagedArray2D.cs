/*
 * Fixed width×height grid of unmanaged T in native memory, freed by the finalizer. get
 * bounds-checks through isPointValid before indexing.
 */
using System.Runtime.InteropServices;

public unsafe class UnManagedArray2D<T> where T : unmanaged
{
    private T* bytes;
    public int width;
    public int height;

    public UnManagedArray2D(int width, int height)
    {
        this.width = width;
        this.height = height;
        // At least one byte is allocated, so a zero-sized grid still gets a real block.
        bytes = (T*)NativeMemory.Alloc((nuint)System.Math.Max(1, width * height * sizeof(T)));
    }

    ~UnManagedArray2D()
    {
        NativeMemory.Free(bytes);
    }

    public bool isPointValid(int x, int y)
    {
        return x >= 0 && y >= 0 && x < width && y < height;
    }

    public T* get(int x, int y)
    {
        SUtil.ReleaseAssert(isPointValid(x, y));
        // Row-major order: in a grid of width 4, point (2, 1) is element 1*4+2 = 6.
        return bytes + (y * width + x);
    }

    public void zeroMemory()
    {
        NativeMemory.Clear(bytes, (nuint)(width * height * sizeof(T)));
    }
}
