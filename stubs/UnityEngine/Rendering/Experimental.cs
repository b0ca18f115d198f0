// Stand-in for UnityEngine.Experimental.Rendering (Unity engine, not on this machine): only imported by the game.
namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
        R8G8B8A8_UNorm = 8,
        R32_SFloat = 49,
        R32G32B32A32_SFloat = 52,
    }
}
