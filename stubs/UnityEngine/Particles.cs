// Stand-in for UnityEngine's ParticleSystem and ParticleEmitter: play state and time only, no particles are drawn.
namespace UnityEngine
{
    public sealed class ParticleEmitter : Component
    {
        /// <summary>
        /// Empty here, so no particles are spawned. Unity's ParticleEmitter.Emit spawns particles.
        /// </summary>
        public void Emit() { }
    }

    public sealed class ParticleSystem : Component
    {
        bool m_Playing;
        float m_Time, m_Since;
        /// <summary>
        /// Fixed at 5 seconds and read-only here. Unity takes the duration from the system's
        /// settings.
        /// </summary>
        public float duration { get; } = 5f;
        public bool loop { get; set; } = true;
        /// <summary>
        /// Stored but not used by time or isPlaying here. In Unity, playback starts only after this
        /// delay.
        /// </summary>
        public float startDelay { get; set; }
        public bool playOnAwake { get; set; } = true;

        // Scaled time since Play, wrapping when looping, held at duration otherwise.
        public float time
        {
            get
            {
                float t = m_Playing ? m_Time + Time.time - m_Since : m_Time;
                if (duration <= 0) return 0;
                return loop ? t % duration : t < duration ? t : duration;
            }
        }
        public bool isPlaying => m_Playing && (loop || time < duration);

        public void Play() => Play(true);
        public void Play(bool withChildren) => Each(withChildren, p => { if (!p.m_Playing) { p.m_Playing = true; p.m_Since = Time.time; } });
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => Each(withChildren, p => { p.m_Playing = false; p.m_Time = 0; });
        public void Pause() => Each(true, p => { p.m_Time = p.time; p.m_Playing = false; });
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { }
        // Moves the system on by t seconds and leaves it paused.
        public void Simulate(float t, bool withChildren) => Each(withChildren, p => { p.m_Time = p.time + t; p.m_Playing = false; });

        void Each(bool withChildren, System.Action<ParticleSystem> act)
        {
            if (!withChildren || gameObject == null) { act(this); return; }
            foreach (var p in gameObject.GetComponentsInChildren<ParticleSystem>(true)) act(p);
        }
        internal override void Activated()
        {
            if (playOnAwake) Play(false);
        }
    }
}
