// Stand-in for UnityEngine.Experimental.Rendering (Unity engine, not on this machine): imported by the game, nothing of it is used; one empty type makes the namespace exist.
namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
    }
}
