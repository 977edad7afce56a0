// Stand-in for the Unity engine (UnityEngine): Time, advanced one frame at a time by UnityHost.Step.
namespace UnityEngine
{
    public static class Time
    {
        internal static double preciseTime;

        public static float time { get { return (float)preciseTime; } }
        public static float deltaTime { get; private set; } = 1f / 60f;
        public static float smoothDeltaTime { get; private set; } = 1f / 60f;
        public static int frameCount { get; private set; }

        // When above 0, every frame lasts 1 / captureFramerate seconds.
        public static int captureFramerate { get; set; }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            smoothDeltaTime += (dt - smoothDeltaTime) * 0.2f;
            preciseTime += dt;
            frameCount++;
        }

        internal static void Reset(float dt)
        {
            preciseTime = 0;
            deltaTime = smoothDeltaTime = dt;
            frameCount = 0;
            captureFramerate = 0;
        }
    }
}
