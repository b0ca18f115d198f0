/*
 * Base for transform tweens: the first StartTween or KillTween captures the world position and
 * Euler angles as the start pose for subclasses. With startAutomatically set, Start begins the
 * tween with no callback.
 */
using System;
using UnityEngine;

public class ObjectTransformTweener : MonoBehaviour
{
    public bool startAutomatically = false;
    protected bool initialized = false;
    protected Vector3 startPos, startEuler;
    void Start()
    {
        if (startAutomatically) StartTween();
    }

    public void StartTween() => StartTween(null);
    public virtual void StartTween(Action onComplete)
    {
        if (!initialized) Initialize();
    }
    public virtual void KillTween()
    {
        if (!initialized) Initialize();
    }

    /// <summary>
    /// Public and virtual, so calling it again re-captures the current pose as the new start.
    /// </summary>
    public virtual void Initialize()
    {
        startEuler = transform.eulerAngles;
        startPos = transform.position;
        initialized = true;
    }
}
