// Stand-in for Unity.Collections (Unity package, not on this machine): NativeArray<T>, here an array of the elements, and Allocator.
namespace Unity.Collections
{
    public enum Allocator
    {
        Temp,
    }

    public struct NativeArray<T> where T : struct
    {
        private readonly T[] items;

        public NativeArray(T[] array, Allocator allocator) { items = array; }

        public int Length => items.Length;

        public T this[int index] => items[index];
    }
}
