// Stand-in for UnityEngine's Animation, AnimationState and AnimationClip: named clips that play for their length of game time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        internal AnimationClip(string name, float length) { this.name = name; this.length = length; }
        public float length { get; }
    }

    public class TrackedReference
    {
        public static bool operator ==(TrackedReference x, TrackedReference y) => ReferenceEquals(x, y);
        public static bool operator !=(TrackedReference x, TrackedReference y) => !ReferenceEquals(x, y);
    }

    public sealed class AnimationState : TrackedReference
    {
        bool m_Playing;
        float m_Time, m_Since, m_Speed = 1f;
        internal AnimationState(AnimationClip clip) { this.clip = clip; name = clip.name; }
        public AnimationClip clip { get; }
        public string name { get; set; }
        public float length => clip.length;
        public float speed { get => m_Speed; set { m_Time = time; m_Since = Time.time; m_Speed = value; } }
        public float time
        {
            get => m_Playing ? m_Time + (Time.time - m_Since) * m_Speed : m_Time;
            set { m_Time = value; m_Since = Time.time; }
        }
        // Plays once: at the end the state stops and its time goes back to the start.
        internal bool playing
        {
            get
            {
                // No wrap mode is kept, so a state always stops at its end, unlike Unity, where a
                // looping clip keeps playing.
                if (m_Playing && (m_Speed >= 0 ? time >= length : time <= 0)) { m_Playing = false; m_Time = 0; }
                return m_Playing;
            }
            set { if (value != m_Playing) { m_Time = time; m_Since = Time.time; m_Playing = value; } }
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        AnimationClip[] clips = new AnimationClip[0];
        List<AnimationState> m_States;
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public Bounds localBounds { get; set; }

        List<AnimationState> States
        {
            get
            {
                if (m_States != null) return m_States;
                m_States = new List<AnimationState>();
                if (clip != null) m_States.Add(new AnimationState(clip));
                foreach (var c in clips) if (c != null && this[c.name] == null) m_States.Add(new AnimationState(c));
                return m_States;
            }
        }

        public AnimationState this[string name] => States.Find(s => s.name == name);
        public int GetClipCount() => States.Count;
        public IEnumerator GetEnumerator() => States.ToArray().GetEnumerator();
        public bool isPlaying => States.Exists(s => s.playing);
        public bool IsPlaying(string name) => this[name]?.playing ?? false;

        public bool Play() => clip != null && Play(clip.name);
        public bool Play(string animation)
        {
            var state = this[animation];
            if (state == null) return false;
            foreach (var s in States) if (s != state) s.playing = false;
            if (!state.playing) { state.time = 0; state.playing = true; }
            return true;
        }
        /// <summary>
        /// fadeLength is ignored and the switch is immediate, where Unity blends the states over
        /// fadeLength seconds.
        /// </summary>
        public void CrossFade(string animation, float fadeLength) => Play(animation);
        public void Stop()
        {
            foreach (var s in States) { s.playing = false; s.time = 0; }
        }
        public void Rewind()
        {
            foreach (var s in States) s.time = 0;
        }

        internal override void Activated()
        {
            if (playAutomatically && m_Enabled) Play();
        }
        // A copy builds its own states.
        internal override void CopyTo(Component clone, Func<object, object> refs) { base.CopyTo(clone, refs); ((Animation)clone).m_States = null; }
    }
}
