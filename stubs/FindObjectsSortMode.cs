// Stand-in for the Unity engine (no rendering): FindObjectsSortMode.
namespace UnityEngine
{
    /// <summary>Order of FindObjectsByType results (None: the stand-in returns creation order).</summary>
    public enum FindObjectsSortMode
    {
        None
    }
}
