/*
 * Each enable tweens scale from zero to targetScale over 0.5 seconds; disabling kills the tween
 * and snaps scale back to zero.
 */
using DG.Tweening;
using UnityEngine;

public class ScaleToOnEnable : MonoBehaviour
{
    public Vector3 targetScale;
    Tween tween;
    void Awake(){
        transform.localScale = Vector3.zero;
    }

    void OnDisable(){
        tween.Kill();
        transform.localScale = Vector3.zero;
    }

    void OnEnable()
    {
        tween = transform.DOScale(targetScale, 0.5f);
        tween.SetEase(Ease.InElastic);
    }
}
