// Stand-in for the Unity engine (no rendering): YieldInstruction, WaitForSeconds, WaitForFixedUpdate.
namespace UnityEngine
{
    /// <summary>Base of the values a coroutine may yield to wait.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>Resumes the coroutine once the given seconds of scaled time have passed.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>Resumes the coroutine after the next fixed step (after FixedUpdate and physics).</summary>
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }
}
