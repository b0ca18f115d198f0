/*
 * Exposes public methods that take no argument or one int, the form Unity animation events can
 * call. They play, stop or clear one particle system by index or every system in the array; an
 * out-of-range index throws.
 */
using UnityEngine;

public class AnimationParticleEvent : MonoBehaviour
{
    public ParticleSystem[] systems;
    public void StartParticle(int index)
    {
        systems[index].Play();
    }

    public void StartParticles()
    {
        foreach (var sys in systems)
        {
            sys.Play();
        }
    }

    public void StopParticle(int index)
    {
        systems[index].Stop();
    }

    public void StopParticles()
    {
        foreach (var sys in systems)
        {
            sys.Stop();
        }
    }

    public void ClearParticles()
    {
        foreach (var sys in systems)
        {
            sys.Clear();
        }
    }
}
