// Stand-in for UnityEngine's coroutines and yield instructions: stepped by the frame loop in HeadlessPlayer.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public class AsyncOperation : YieldInstruction
    {
        internal int m_ReadyFrame;
        public bool isDone => Time.frameCount >= m_ReadyFrame;
        /// <summary>
        /// Progress here is only 0 or 1, while Unity reports fractional progress while the
        /// operation runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
    }

    public class Coroutine : YieldInstruction
    {
        enum Wait { Frame, Seconds, EndOfFrame, Child, Async, Web }
        static readonly List<Coroutine> s_Running = new List<Coroutine>();
        readonly MonoBehaviour m_Owner;
        readonly IEnumerator m_Routine;
        internal readonly string m_MethodName;
        bool m_Done, m_Stopped;
        Wait m_Wait;
        float m_Until;
        int m_Frame;
        object m_On;
        List<Coroutine> m_Waiters;

        Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner; m_Routine = routine; m_MethodName = methodName;
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            var go = owner.gameObject;
            if (Object.IsNull(go) || !go.Live)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine, methodName);
            owner.m_Coroutines.Add(co);
            s_Running.Add(co);
            co.Step();
            return co;
        }

        internal void Stop()
        {
            if (m_Done || m_Stopped) return;
            m_Stopped = true;
            m_Owner.m_Coroutines.Remove(this);
            s_Running.Remove(this);
        }

        void Step()
        {
            while (!m_Stopped && !m_Done)
            {
                bool more;
                try { more = m_Routine.MoveNext(); }
                catch (Exception e) { Messages.LogException(e); more = false; }
                if (m_Stopped) return;
                if (!more) { Finish(); return; }
                m_Frame = Time.frameCount;
                m_On = m_Routine.Current;
                switch (m_On)
                {
                    case Coroutine child:
                        if (child.m_Done) continue;
                        (child.m_Waiters ??= new List<Coroutine>()).Add(this);
                        m_Wait = Wait.Child;
                        return;
                    case WaitForSeconds w: m_Wait = Wait.Seconds; m_Until = Time.time + w.m_Seconds; return;
                    case WaitForEndOfFrame _: m_Wait = Wait.EndOfFrame; return;
                    case AsyncOperation _: m_Wait = Wait.Async; return;
                    case WWW _: m_Wait = Wait.Web; return;
                    default: m_Wait = Wait.Frame; return;
                }
            }
        }

        void Finish()
        {
            m_Done = true;
            m_Owner.m_Coroutines.Remove(this);
            s_Running.Remove(this);
            if (m_Waiters == null) return;
            foreach (var w in m_Waiters) if (w.m_Wait == Wait.Child && w.m_On == this) w.Step();
        }

        bool Ready(bool endOfFrame)
        {
            if (endOfFrame) return m_Wait == Wait.EndOfFrame;
            switch (m_Wait)
            {
                case Wait.Frame: return m_Frame < Time.frameCount;
                case Wait.Seconds: return m_Frame < Time.frameCount && Time.time >= m_Until;
                case Wait.Async: return ((AsyncOperation)m_On).isDone;
                case Wait.Web: return ((WWW)m_On).isDone;
                default: return false;
            }
        }

        // Resumes every coroutine whose wait is over: after Update (endOfFrame false) or at the end of the frame.
        internal static void ResumeAll(bool endOfFrame)
        {
            foreach (var co in s_Running.ToArray())
                if (!co.m_Stopped && !co.m_Done && co.Ready(endOfFrame)) co.Step();
        }

        internal static void StopEverything()
        {
            foreach (var co in s_Running.ToArray()) co.Stop();
        }
    }
}
