// Stand-in for the Unity engine (no rendering): two-axis controls (sticks, mouse delta and scroll).
namespace UnityEngine.InputSystem.Controls
{
    /// <summary>
    /// A two-axis value. Host API: <see cref="Set"/>; the value shows from the next frame's input
    /// step. No dead zone is applied. Per-frame controls (mouse delta, scroll) show a set value for
    /// one frame, then read zero again.
    /// </summary>
    public class Vector2Control : InputControl
    {
        private readonly bool perFrame;
        private Vector2 hostValue;
        private Vector2 value;

        internal Vector2Control(string name, bool perFrame = false) : base(name)
        {
            this.perFrame = perFrame;
        }

        public Vector2 ReadValue()
        {
            return value;
        }

        /// <summary>Host API: moves the stick (or the mouse) to this value.</summary>
        public void Set(Vector2 newValue)
        {
            hostValue = newValue;
        }

        internal override void Commit()
        {
            value = hostValue;

            if (perFrame)
            {
                hostValue = Vector2.zero;
            }
        }

        internal override void EndFrame()
        {
            if (perFrame)
            {
                value = Vector2.zero;
            }
        }

        internal override void ResetState()
        {
            hostValue = Vector2.zero;
            value = Vector2.zero;
        }
    }

    /// <summary>A thumbstick.</summary>
    public class StickControl : Vector2Control
    {
        internal StickControl(string name) : base(name)
        {
        }
    }
}
