// Stand-in for the Unity engine (no rendering): EngineLoop, the player loop the host drives.
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Host API: advances the world frame by frame. Order of a frame: pending Start calls; fixed
    /// steps (FixedUpdate, FixedStep, WaitForFixedUpdate resumes) while the fixed time is behind the
    /// scaled frame time; InputUpdate; Update; coroutines; Invoke; LateUpdate; end-of-frame destroys
    /// and a pending scene load; FrameEnd.
    /// </summary>
    public static class EngineLoop
    {
        /// <summary>Raised once per fixed step, after the behaviours' FixedUpdate (physics).</summary>
        internal static event Action FixedStep;

        /// <summary>Raised each frame before Update (the input system evaluates devices and actions).</summary>
        internal static event Action InputUpdate;

        /// <summary>Raised at the very end of each frame (input resets its per-frame flags).</summary>
        internal static event Action FrameEnd;

        /// <summary>Raised at the end of Reset, after every object is gone, so stand-in parts can clear their static state.</summary>
        internal static event Action WorldReset;

        /// <summary>Advances one frame of deltaTime unscaled seconds.</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            World.frameCount++;
            Time.BeginFrame(deltaTime);

            World.RunStarts();

            while (Time.BeginFixedStep())
            {
                World.fixedStepCount++;
                World.CallOnStarted("FixedUpdate");
                Action fixedStep = FixedStep;
                if (fixedStep != null)
                    fixedStep();
                World.ResumeFixedStepCoroutines();
            }
            Time.EndFixedSteps();

            Action inputUpdate = InputUpdate;
            if (inputUpdate != null)
                inputUpdate();

            World.CallOnStarted("Update");
            World.ResumeFrameCoroutines();
            World.RunInvokes();
            World.CallOnStarted("LateUpdate");

            World.ProcessDestroyQueue();
            SceneManager.ProcessPendingLoad();
            World.ProcessDestroyQueue();

            Action frameEnd = FrameEnd;
            if (frameEnd != null)
                frameEnd();
        }

        /// <summary>Steps frames of deltaTime until seconds of unscaled time have passed.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            int frames = (int)Math.Ceiling(seconds / deltaTime - 1e-4);
            for (int i = 0; i < frames; i++)
                Step(deltaTime);
        }

        /// <summary>
        /// A fresh empty world: destroys every object (scene, DontDestroyOnLoad, prefabs and
        /// ScriptableObjects; live behaviours get OnDisable and OnDestroy), drops coroutines, invokes
        /// and a pending scene load, clears sceneLoaded listeners and the PlayerPrefs cache, puts
        /// Time back to 0 with timeScale 1 and the active scene back to "Untitled". Registered
        /// scenes and the internal hooks stay.
        /// </summary>
        public static void Reset()
        {
            World.DestroyEverything();
            Time.ResetState();
            SceneManager.ResetState();
            PlayerPrefs.ResetCache();

            Action worldReset = WorldReset;
            if (worldReset != null)
                worldReset();
        }
    }
}
