// Stand-in for UnityEngine's AudioClip and AudioSource: silent, but a source plays for its clip's length of game time.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal AudioClip(string name, float length, int frequency) { this.name = name; this.length = length; this.frequency = frequency; }
        public float length { get; }
        public int frequency { get; }
    }

    public sealed class AudioSource : Behaviour
    {
        bool m_Playing;
        float m_StartedAt, m_Offset;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;

        /// <summary>
        /// A pitch of zero or below is taken as 1, so time always runs forward; in Unity a negative
        /// pitch plays the clip backward.
        /// </summary>
        float Elapsed => (Time.time - m_StartedAt) * (pitch > 0 ? pitch : 1f);
        public bool isPlaying
        {
            get
            {
                if (m_Playing && !loop && (clip == null || Elapsed + m_Offset >= clip.length)) m_Playing = false;
                return m_Playing;
            }
        }
        public float time
        {
            get
            {
                if (!isPlaying || clip == null || clip.length <= 0) return m_Offset;
                float t = Elapsed + m_Offset;
                return loop ? t % clip.length : t;
            }
            set { m_Offset = value; m_StartedAt = Time.time; }
        }

        public void Play() => Play(0UL);
        // delay is in samples at 44.1 kHz.
        public void Play(ulong delay)
        {
            if (clip == null) return;
            m_Playing = true;
            m_Offset = -(float)delay / 44100f;
            m_StartedAt = Time.time;
        }
        public void Pause()
        {
            if (!isPlaying) return;
            m_Offset = time;
            m_Playing = false;
        }
        public void Stop()
        {
            m_Playing = false;
            m_Offset = 0;
        }
        internal override void Activated()
        {
            if (playOnAwake && m_Enabled && !isPlaying) Play();
        }
        internal override void Deactivated() => Stop();
    }
}
