// Stand-in for UnityEngine's Time: fixed frames of 1/30 s advanced by HeadlessPlayer, scaled by timeScale.
namespace UnityEngine
{
    public sealed class Time
    {
        internal const float FrameSeconds = 1f / 30f;
        static float s_Time, s_Realtime, s_FixedAccumulator, s_TimeScale = 1f, s_FixedDeltaTime = 0.02f;
        static int s_FrameCount;
        internal static bool s_InFixedStep;

        public static float time => s_Time;
        public static float timeSinceLevelLoad => s_Time;
        public static float deltaTime => s_InFixedStep ? s_FixedDeltaTime : FrameSeconds * s_TimeScale;
        public static float fixedDeltaTime { get => s_FixedDeltaTime; set => s_FixedDeltaTime = value; }
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = value < 0 ? 0 : value; }
        /// <summary>
        /// Advances a fixed 1/30 s per frame here. Unity reads it from the wall clock.
        /// </summary>
        public static float realtimeSinceStartup => s_Realtime;
        public static int frameCount => s_FrameCount;

        internal static void NextFrame()
        {
            s_FrameCount++;
            s_Realtime += FrameSeconds;
            s_Time += FrameSeconds * s_TimeScale;
            s_FixedAccumulator += FrameSeconds * s_TimeScale;
        }
        // True while another fixed step of fixedDeltaTime fits in the scaled time that has passed.
        internal static bool TakeFixedStep()
        {
            if (s_FixedDeltaTime <= 0 || s_FixedAccumulator < s_FixedDeltaTime) return false;
            s_FixedAccumulator -= s_FixedDeltaTime;
            return true;
        }
        internal static void Reset()
        {
            s_Time = s_Realtime = s_FixedAccumulator = 0;
            s_TimeScale = 1f; s_FixedDeltaTime = 0.02f; s_FrameCount = 0;
        }
    }
}
