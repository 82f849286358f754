// Stand-in for the Unity engine (no rendering): SceneManager, scene loading from host-registered builders.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Scenes are built in code: the host registers a builder per scene name
    /// (<see cref="RegisterScene"/>). LoadScene takes effect at the end of the frame: every object
    /// not kept by DontDestroyOnLoad is destroyed, the builder runs, the active scene changes and
    /// sceneLoaded is raised.
    /// </summary>
    public static class SceneManager
    {
        internal const string DefaultSceneName = "Untitled";

        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static Scene activeScene = new Scene(DefaultSceneName);
        private static string pendingScene;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return activeScene;
        }

        /// <summary>Loads the registered scene at the end of the current frame.</summary>
        public static void LoadScene(string sceneName)
        {
            if (sceneName == null || !builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered (SceneManager.RegisterScene).");
                return;
            }
            pendingScene = sceneName;
        }

        /// <summary>Host API: the code that builds the scene's objects when sceneName is loaded.</summary>
        public static void RegisterScene(string sceneName, Action build)
        {
            builders[sceneName] = build;
        }

        /// <summary>Player loop: performs a pending LoadScene.</summary>
        internal static void ProcessPendingLoad()
        {
            if (pendingScene == null)
                return;

            string sceneName = pendingScene;
            pendingScene = null;

            World.UnloadSceneObjects();
            activeScene = new Scene(sceneName);

            Action build = builders[sceneName];
            if (build != null)
                build();

            Action<Scene, LoadSceneMode> handler = sceneLoaded;
            if (handler == null)
                return;

            // As in Unity, a listener that throws is logged and the others still run.
            Delegate[] listeners = handler.GetInvocationList();
            for (int i = 0; i < listeners.Length; i++)
            {
                try
                {
                    ((Action<Scene, LoadSceneMode>)listeners[i])(activeScene, LoadSceneMode.Single);
                }
                catch (Exception e)
                {
                    Messages.LogException(e);
                }
            }
        }

        /// <summary>EngineLoop.Reset: back to an empty default scene, no pending load, no listeners.</summary>
        internal static void ResetState()
        {
            pendingScene = null;
            activeScene = new Scene(DefaultSceneName);
            sceneLoaded = null;
        }
    }
}
