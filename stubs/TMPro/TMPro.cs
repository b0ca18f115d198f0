// Stand-in for TMPro (TextMesh Pro package, not on this machine): only imported by the game.
namespace TMPro
{
    public abstract class TMP_Text : UnityEngine.MonoBehaviour
    {
    }
}
