// Part of the stand-in for the Unity engine: UnityEngine.Time, advanced by Engine.Frame (1/60 s a
// frame). realtimeSinceStartup follows the frames too, so a run not paced at real time stays consistent.
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD, unscaledTimeD, fixedTimeD, realtimeD;
        static float m_DeltaTime, m_UnscaledDeltaTime;

        public static float time => inFixedTimeStep ? (float)fixedTimeD : (float)timeD;
        public static float deltaTime => inFixedTimeStep ? fixedDeltaTime : m_DeltaTime;
        public static float unscaledTime => (float)unscaledTimeD;
        public static float unscaledDeltaTime => m_UnscaledDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)realtimeD;
        public static float timeScale { get; set; } = 1f;
        public static bool inFixedTimeStep { get; internal set; }

        internal static void Advance(double dt)
        {
            frameCount++;
            m_UnscaledDeltaTime = (float)dt;
            m_DeltaTime = (float)(dt * timeScale);
            unscaledTimeD += dt;
            realtimeD += dt;
            timeD += dt * timeScale;
        }
    }
}
