// Stand-in for the Unity engine (no physics engine): QueryTriggerInteraction.
namespace UnityEngine
{
    /// <summary>Whether a physics query reports trigger colliders.</summary>
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }
}
