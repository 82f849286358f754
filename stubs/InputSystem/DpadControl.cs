// Stand-in for the Unity engine (no rendering): a gamepad's d-pad.
namespace UnityEngine.InputSystem.Controls
{
    /// <summary>The four d-pad buttons, bound as "&lt;Gamepad&gt;/dpad/up" and so on.</summary>
    public class DpadControl : InputControl
    {
        internal DpadControl() : base("dpad")
        {
            up = new ButtonControl("up");
            down = new ButtonControl("down");
            left = new ButtonControl("left");
            right = new ButtonControl("right");
        }

        public ButtonControl up { get; }

        public ButtonControl down { get; }

        public ButtonControl left { get; }

        public ButtonControl right { get; }
    }
}
