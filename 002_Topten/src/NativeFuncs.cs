using System;
using System.Runtime.InteropServices;

public static unsafe class NativeFuncs
{
    public static IntPtr GetCurrentProcess()
    {
        return (IntPtr)Environment.ProcessId;
    }

    /// <summary>
    /// Only the current process can be ended; it exits at once with the given code.
    /// </summary>
    public static bool TerminateProcess(IntPtr process, uint exitCode)
    {
        SUtil.ReleaseAssert(process == GetCurrentProcess(), "can only terminate the current process");
        Environment.Exit((int)exitCode);
        return true;
    }

    public static IntPtr memcpy(IntPtr dst, IntPtr src, long count)
    {
        Buffer.MemoryCopy((void*)src, (void*)dst, count, count);
        return dst;
    }

    public static IntPtr memset(IntPtr dst, int value, UIntPtr count)
    {
        NativeMemory.Fill((void*)dst, (nuint)count, (byte)value);
        return dst;
    }
}
