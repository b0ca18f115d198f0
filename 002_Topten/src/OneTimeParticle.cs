using UnityEngine;

public class OneTimeParticle : MonoBehaviour
{
  private ParticleSystem[] systems;
  private void Awake()
  {
    systems = GetComponentsInChildren<ParticleSystem>();
  }

  /// <summary>
  /// The object destroys itself on the first frame where none of its child systems is playing. With
  /// no child systems, that is the first Update.
  /// </summary>
  private void Update()
  {
    // are any of the particle systems still playing?
    // if not, destroy this object
    foreach (var system in systems)
    {
      if (system.isPlaying)
        return;
    }

    // none of the particle systems are playing, destroy this object
    Destroy(gameObject);
  }
}
