// Stand-in for Unity.Collections (Unity package, not on this machine): NativeArray<T> and Allocator.
// The elements live in a pinned block outside the moving heap, so their address stays put until Dispose.
using System;
using System.Runtime.CompilerServices;

namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4,
    }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] m_Buffer;

        public NativeArray(int length, Allocator allocator)
        {
            if (RuntimeHelpers.IsReferenceOrContainsReferences<T>())
                throw new InvalidOperationException($"{typeof(T)} used in NativeArray<{typeof(T)}> must be unmanaged (contain no managed types).");
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            m_Buffer = GC.AllocateArray<T>(length, pinned: true);
        }

        public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator)
        {
            Array.Copy(array, m_Buffer, array.Length);
        }

        public int Length => buffer.Length;

        public T this[int index]
        {
            get => buffer[index];
            set => buffer[index] = value;
        }

        private T[] buffer => m_Buffer ?? throw new ObjectDisposedException("The NativeArray has been deallocated, it is not allowed to access it");

        public void Dispose()
        {
            m_Buffer = null;
        }
    }
}
