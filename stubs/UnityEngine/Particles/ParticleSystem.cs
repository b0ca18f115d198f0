// Stand-in for UnityEngine (Unity engine, not on this machine): ParticleSystem. No particles exist; the modules write through to the system, which keeps what is set (bursts are not kept) and whether it is playing.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }

            public float constant { get; set; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { this.color = color; }

            public Color color { get; set; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct Burst
        {
            public Burst(float _time, MinMaxCurve _count) { }
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
            public MinMaxCurve startLifetime => system.startLifetime;
            public float startLifetimeMultiplier { get => system.startLifetime.constant; set => system.startLifetime.constant = value; }
            public float startSizeMultiplier { get => system.startSize; set => system.startSize = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public MinMaxCurve rateOverTime { get => system.rateOverTime; set => system.rateOverTime = value; }

            public void SetBurst(int index, Burst burst) { }
        }

        private MinMaxGradient startColor = new MinMaxGradient(Color.white);
        private MinMaxCurve startLifetime = new MinMaxCurve(5f);
        private float startSize = 1f;
        private MinMaxCurve rateOverTime = new MinMaxCurve(10f);
        private bool playing;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public bool isPlaying => playing;

        public void Play()
        {
            foreach (var ps in systems(true)) ps.playing = true;
        }

        public void Stop() => Stop(true);

        public void Stop(bool withChildren)
        {
            foreach (var ps in systems(withChildren)) ps.playing = false;
        }

        // No particles are alive here, so clearing has nothing to remove.
        public void Clear() { }

        /// <summary>
        /// Unity emits particles from the sub-emitter at this index; here nothing happens.
        /// </summary>
        public void TriggerSubEmitter(int subEmitterIndex) { }

        private ParticleSystem[] systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }
}
