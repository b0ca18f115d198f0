/*
 * Bobs the object forever between its recorded local position and a point bounceAmount along its
 * own rotated up axis; for example, bounceAmount 0.2 swings it 0.2 units and back.
 */
using DG.Tweening;
using UnityEngine;

public class ConstantAxisBounce : MonoBehaviour
{
    public float bounceAmount;
    public float duration = 0.5f;
    public Ease bounceEase = Ease.InBounce;
    
    private Tween bounceTween;
    
    private Vector3 startingPosition;
    
    void Awake()
    {
        startingPosition = transform.localPosition;
    }

    void OnEnable()
    {
        var t = transform;
        // Resetting first stops a tween killed midway in OnDisable from shifting the bounce's base
        // point.
        transform.localPosition = startingPosition;
        bounceTween = t
            .DOLocalMove(
                startingPosition + t.localRotation * Vector3.up * bounceAmount,
                duration
                , false)
            .SetLoops(-1, LoopType.Yoyo)
            .SetEase(bounceEase);
        bounceTween.Play();
    }

    void OnDisable()
    {
        bounceTween.Kill(false);
    }
}
