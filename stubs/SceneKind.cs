// Stand-in for the Unity engine (no rendering): SceneKind, where a GameObject lives.
namespace UnityEngine
{
    /// <summary>Where a GameObject lives: the active scene, the DontDestroyOnLoad scene, or a prefab (outside any scene).</summary>
    internal enum SceneKind
    {
        Active,
        DontDestroy,
        Prefab
    }
}
