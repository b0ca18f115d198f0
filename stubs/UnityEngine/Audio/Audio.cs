// Stand-in for UnityEngine (Unity engine, not on this machine): audio. No sound is made; a source plays for as long as its clip lasts, by game time.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public AudioClip() { }

        public float length { get; internal set; }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private float m_SpatialBlend;
        private bool playing;
        private float startedAt;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = value; }

        public bool isPlaying {
            get {
                if (!playing || m_Clip == null || m_Clip.length <= 0f) return false;
                return m_Loop || Time.time - startedAt < m_Clip.length;
            }
        }

        public float time {
            get {
                if (!playing || m_Clip == null || m_Clip.length <= 0f) return 0f;
                float t = Time.time - startedAt;
                return m_Loop ? t % m_Clip.length : Mathf.Min(t, m_Clip.length);
            }
            set => startedAt = Time.time - value;
        }

        public void Play()
        {
            playing = true;
            startedAt = Time.time;
        }

        public void Stop() => playing = false;
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
