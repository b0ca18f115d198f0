/*
 * Flashes a Light to its starting intensity and eases it down to zero over falloffTime. Awake
 * stores the light's intensity, sets it to 0 and builds one reusable tween of progress. Flash
 * rewinds and replays that tween. Update copies progress into the light every frame.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class TweenLightIntensity : MonoBehaviour
{
    public float falloffTime = 0.5f;
    public Ease ease = Ease.OutQuad;

    private Light flasher;
    private Tween tween;
    private float progress = 1.0f;
    
    private float startingIntensity;
    List<int> triggers;

    void Awake()
    {
        triggers = new List<int>();
        flasher = GetComponent<Light>();
        startingIntensity = flasher.intensity;
        flasher.intensity = 0;
        // The tween moves progress, not the light, from startingIntensity to 0; for example, 2
        // falls to 0 over 0.5 s with the OutQuad curve.
        tween = DOTween.To((x) => progress = x, startingIntensity, 0, falloffTime);
        tween.SetEase(ease);
        // Kept alive after finishing so Flash can rewind and replay the same tween.
        tween.SetAutoKill(false);
        tween.Play();
    }
    
    /// <summary>
    /// Each trigger id alternates: the first call flashes and stores the id, the next call with
    /// that id only removes it without flashing, and the third flashes again.
    /// </summary>
    public void Flash(int trigger)
    {
        if (triggers.Contains(trigger))
        {
            triggers.Remove(trigger);
            return;
        }
        else
        {
            tween.Rewind();
            tween.PlayForward();
            triggers.Add(trigger);
        }
    }

    void Update()
    {
        flasher.intensity = progress;
    }
}
