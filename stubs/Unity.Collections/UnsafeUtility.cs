// Stand-in for Unity.Collections (Unity package, not on this machine): the namespace
// Unity.Collections.LowLevel.Unsafe, which the game imports without calling anything in it.
namespace Unity.Collections.LowLevel.Unsafe
{
    public static class UnsafeUtility
    {
    }
}
