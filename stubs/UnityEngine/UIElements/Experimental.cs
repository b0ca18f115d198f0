// Stand-in for UnityEngine.UIElements.Experimental (Unity UI Toolkit, not on this machine): imported by the game, nothing of it is used.
namespace UnityEngine.UIElements.Experimental
{
    internal static class Namespace
    {
    }
}
