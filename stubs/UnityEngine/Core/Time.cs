// Stand-in for the engine's Time: a deterministic clock advanced by 1/60 s per frame of the engine loop.
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's clock, only Advance moves time, by a fixed 1/60 s; realtimeSinceStartup stays
    /// equal to unscaledTime.
    /// </summary>
    public static class Time
    {
        private const double FrameStep = 1.0 / 60.0;
        private static double scaledTime;
        private static double unscaledTimeValue;

        public static float time => (float)scaledTime;

        public static float unscaledTime => (float)unscaledTimeValue;

        public static float realtimeSinceStartup => (float)unscaledTimeValue;

        public static float timeScale { get; set; } = 1f;

        public static float deltaTime => (float)(FrameStep * timeScale);

        public static float unscaledDeltaTime => (float)FrameStep;

        public static float smoothDeltaTime => deltaTime;

        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            unscaledTimeValue += FrameStep;
            scaledTime += FrameStep * timeScale;
        }

        internal static void Reset()
        {
            frameCount = 0;
            unscaledTimeValue = 0;
            scaledTime = 0;
            timeScale = 1f;
        }
    }
}
