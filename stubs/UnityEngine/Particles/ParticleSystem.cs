// Stand-in for UnityEngine (Unity engine, not on this machine): ParticleSystem. No particles exist; the modules write through to the system, which keeps what is set and whether it is playing.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            private float m_Constant;

            public MinMaxCurve(float constant) { m_Constant = constant; }

            public float constant { get => m_Constant; set => m_Constant = value; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            private Color m_Color;

            public MinMaxGradient(Color color) { m_Color = color; }

            public Color color { get => m_Color; set => m_Color = value; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct Burst
        {
            private float m_Time;
            private MinMaxCurve m_Count;

            public Burst(float _time, MinMaxCurve _count)
            {
                m_Time = _time;
                m_Count = _count;
            }

            public float time { get => m_Time; set => m_Time = value; }
            public MinMaxCurve count { get => m_Count; set => m_Count = value; }
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_ParticleSystem;

            internal MainModule(ParticleSystem particleSystem) { m_ParticleSystem = particleSystem; }

            public MinMaxGradient startColor { get => m_ParticleSystem.m_StartColor; set => m_ParticleSystem.m_StartColor = value; }
            public MinMaxCurve startLifetime { get => m_ParticleSystem.m_StartLifetime; set => m_ParticleSystem.m_StartLifetime = value; }
            public float startLifetimeMultiplier { get => m_ParticleSystem.m_StartLifetime.constant; set => m_ParticleSystem.m_StartLifetime.constant = value; }
            public MinMaxCurve startSize { get => m_ParticleSystem.m_StartSize; set => m_ParticleSystem.m_StartSize = value; }
            public float startSizeMultiplier { get => m_ParticleSystem.m_StartSize.constant; set => m_ParticleSystem.m_StartSize.constant = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_ParticleSystem;

            internal EmissionModule(ParticleSystem particleSystem) { m_ParticleSystem = particleSystem; }

            public MinMaxCurve rateOverTime { get => m_ParticleSystem.m_RateOverTime; set => m_ParticleSystem.m_RateOverTime = value; }

            public void SetBurst(int index, Burst burst)
            {
                var bursts = m_ParticleSystem.m_Bursts;
                if (index >= bursts.Length) System.Array.Resize(ref bursts, index + 1);
                else bursts = (Burst[])bursts.Clone();
                bursts[index] = burst;
                m_ParticleSystem.m_Bursts = bursts;
            }
        }

        [SerializeField] private MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        [SerializeField] private MinMaxCurve m_StartLifetime = new MinMaxCurve(5f);
        [SerializeField] private MinMaxCurve m_StartSize = new MinMaxCurve(1f);
        [SerializeField] private MinMaxCurve m_RateOverTime = new MinMaxCurve(10f);
        [SerializeField] private Burst[] m_Bursts = new Burst[0];
        private bool playing;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public bool isPlaying => playing;

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (var ps in systems(withChildren)) ps.playing = true;
        }

        public void Stop() => Stop(true);

        public void Stop(bool withChildren)
        {
            foreach (var ps in systems(withChildren)) ps.playing = false;
        }

        // No particles are alive here, so clearing has nothing to remove.
        public void Clear() { }

        public void TriggerSubEmitter(int subEmitterIndex) { }

        private ParticleSystem[] systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }
}
