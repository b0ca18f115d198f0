// Stand-in for Unity.Mathematics (Unity package, not on this machine): the math class, which the game imports
// with `using static` without calling anything in it.
#pragma warning disable CS8981
namespace Unity.Mathematics
{
    public static class math
    {
    }
}
