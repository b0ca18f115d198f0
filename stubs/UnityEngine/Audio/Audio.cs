// Stand-in for UnityEngine (Unity engine, not on this machine): audio. No sound is made, and the clips are blank placeholders that last no time, so a source has finished as soon as it starts: isPlaying is always false.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public AudioClip() { }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float time { get; set; }

        public bool isPlaying => false;

        public void Play() { }

        public void Stop() { }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
