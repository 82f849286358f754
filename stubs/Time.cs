// Stand-in for the Unity engine (no rendering): Time, the clock the player loop advances.
namespace UnityEngine
{
    /// <summary>
    /// Frame and fixed-step time. deltaTime is the frame's time scaled by timeScale; inside
    /// FixedUpdate (and the fixed step) deltaTime is fixedDeltaTime and time is the fixed time.
    /// </summary>
    public static class Time
    {
        private const float DefaultFixedDeltaTime = 0.02f;

        private static double frameTime;
        private static double fixedTime;
        private static float frameDeltaTime;
        private static readonly float fixedStepDeltaTime = DefaultFixedDeltaTime;
        private static float scale = 1f;
        private static bool inFixedStep;

        public static float deltaTime
        {
            get { return inFixedStep ? fixedStepDeltaTime : frameDeltaTime; }
        }

        /// <summary>Length of a fixed step (0.02 s).</summary>
        public static float fixedDeltaTime
        {
            get { return fixedStepDeltaTime; }
        }

        /// <summary>Scaled seconds since the start (the fixed time inside a fixed step).</summary>
        public static float time
        {
            get { return (float)CurrentTime; }
        }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        internal static double CurrentTime
        {
            get { return inFixedStep ? fixedTime : frameTime; }
        }

        /// <summary>Starts a frame of unscaled length dt.</summary>
        internal static void BeginFrame(float dt)
        {
            frameDeltaTime = dt * scale;
            frameTime += frameDeltaTime;
        }

        /// <summary>Enters the next fixed step if the fixed time is behind the frame time.</summary>
        internal static bool BeginFixedStep()
        {
            inFixedStep = false;
            if (fixedTime + fixedStepDeltaTime > frameTime + 1e-7)
                return false;
            fixedTime += fixedStepDeltaTime;
            inFixedStep = true;
            return true;
        }

        internal static void EndFixedSteps()
        {
            inFixedStep = false;
        }

        internal static void ResetState()
        {
            frameTime = 0.0;
            fixedTime = 0.0;
            frameDeltaTime = 0f;
            scale = 1f;
            inFixedStep = false;
        }
    }
}
