// Stand-in for DOTween Pro (DG.Tweening, tweening library, not on this machine): DOTweenPath, the path component
// as far as the game reaches it (its tween and restarting it).
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenPath : MonoBehaviour
    {
        public Tween tween;

        public void DORestart()
        {
            if (tween == null || !tween.active || tween.isSequenced)
                return;
            tween.rewind(true);
            tween.isPlaying = true;
        }
    }
}
