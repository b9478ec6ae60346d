// Unity engine stand-in: Time, driven by EngineLoop (a fixed 1/60 s frame scaled by timeScale).
namespace UnityEngine
{
    /// <summary>
    /// Advances only through Advance, by a fixed frame, so realtimeSinceStartup counts frames
    /// rather than Unity's wall-clock time.
    /// </summary>
    public static class Time
    {
        static double s_Time, s_Unscaled;
        static int s_FrameCount;
        static float s_TimeScale = 1f;

        public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = value < 0 ? 0 : value; } }
        public static float deltaTime { get { return EngineLoop.FrameSeconds * s_TimeScale; } }
        public static float unscaledDeltaTime { get { return EngineLoop.FrameSeconds; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get { return (float)s_Time; } }
        public static float realtimeSinceStartup { get { return (float)s_Unscaled; } }
        public static int frameCount { get { return s_FrameCount; } }

        internal static void Advance()
        {
            s_FrameCount++;
            s_Time += (double)EngineLoop.FrameSeconds * s_TimeScale;
            s_Unscaled += EngineLoop.FrameSeconds;
        }

        internal static void ResetState()
        {
            s_Time = s_Unscaled = 0;
            s_FrameCount = 0;
            s_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
