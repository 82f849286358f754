// Stand-in for the Unity engine (no rendering): PendingInvoke, one MonoBehaviour.Invoke waiting to fire.
namespace UnityEngine
{
    /// <summary>A method call that MonoBehaviour.Invoke scheduled on scaled time.</summary>
    internal sealed class PendingInvoke
    {
        internal readonly MonoBehaviour owner;
        internal readonly string methodName;
        internal readonly double dueTime;
        internal readonly int frame;

        internal PendingInvoke(MonoBehaviour owner, string methodName, double dueTime, int frame)
        {
            this.owner = owner;
            this.methodName = methodName;
            this.dueTime = dueTime;
            this.frame = frame;
        }
    }
}
