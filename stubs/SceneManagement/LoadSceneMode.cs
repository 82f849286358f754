// Stand-in for the Unity engine (no rendering): LoadSceneMode.
namespace UnityEngine.SceneManagement
{
    /// <summary>How a scene was loaded (the stand-in only replaces the scene: Single).</summary>
    public enum LoadSceneMode
    {
        Single
    }
}
