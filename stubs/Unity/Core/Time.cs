// Part of the stand-in for the Unity engine: UnityEngine.Time, advanced by Engine.Frame (1/60 s a
// frame). realtimeSinceStartup follows the frames too, so a run not paced at real time stays consistent.
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD, unscaledTimeD, fixedTimeD, realtimeD;
        static float m_DeltaTime, m_UnscaledDeltaTime;
        static float levelLoadTime;

        public static float time => inFixedTimeStep ? (float)fixedTimeD : (float)timeD;
        public static double timeAsDouble => inFixedTimeStep ? fixedTimeD : timeD;
        public static float deltaTime => inFixedTimeStep ? fixedDeltaTime : m_DeltaTime;
        public static float smoothDeltaTime => m_DeltaTime;
        public static float unscaledTime => (float)unscaledTimeD;
        public static double unscaledTimeAsDouble => unscaledTimeD;
        public static float unscaledDeltaTime => m_UnscaledDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float fixedTime => (float)fixedTimeD;
        public static double fixedTimeAsDouble => fixedTimeD;
        public static float fixedUnscaledTime => (float)fixedTimeD;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)realtimeD;
        public static double realtimeSinceStartupAsDouble => realtimeD;
        public static float timeScale { get; set; } = 1f;
        public static float timeSinceLevelLoad => time - levelLoadTime;
        public static bool inFixedTimeStep { get; internal set; }
        public static int captureFramerate { get; set; }

        internal static void Advance(double dt)
        {
            frameCount++;
            m_UnscaledDeltaTime = (float)dt;
            m_DeltaTime = (float)(dt * timeScale);
            unscaledTimeD += dt;
            realtimeD += dt;
            timeD += dt * timeScale;
        }
        internal static void LevelLoaded() => levelLoadTime = (float)timeD;
        internal static void Reset()
        {
            timeD = unscaledTimeD = fixedTimeD = realtimeD = 0;
            m_DeltaTime = m_UnscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            levelLoadTime = 0f;
            inFixedTimeStep = false;
        }
    }
}
