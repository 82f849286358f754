// Stand-in for the Unity engine (no rendering): Scene, a handle to a loaded scene.
namespace UnityEngine.SceneManagement
{
    /// <summary>A loaded scene, known by its name.</summary>
    public struct Scene
    {
        private readonly string sceneName;

        internal Scene(string name)
        {
            sceneName = name;
        }

        public string name
        {
            get { return sceneName ?? ""; }
        }
    }
}
