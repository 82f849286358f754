// Stand-in for the Unity engine (no rendering): the mouse.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// The one mouse. Host API: <c>Mouse.current.leftButton.Press()</c>,
    /// <c>Mouse.current.delta.Set(v)</c> (delta and scroll last one frame).
    /// </summary>
    public class Mouse : InputDevice
    {
        /// <summary>
        /// Unlike Unity's Mouse, this one adds no position control, so a binding such as
        /// "&lt;Mouse&gt;/position" finds nothing here.
        /// </summary>
        internal Mouse() : base("Mouse")
        {
            leftButton = AddControl(new ButtonControl("leftButton"));
            rightButton = AddControl(new ButtonControl("rightButton"));
            middleButton = AddControl(new ButtonControl("middleButton"));
            forwardButton = AddControl(new ButtonControl("forwardButton"));
            backButton = AddControl(new ButtonControl("backButton"));
            delta = AddControl(new Vector2Control("delta", true));
            scroll = AddControl(new Vector2Control("scroll", true));
        }

        public static Mouse current => InputSystem.mouse;

        public ButtonControl leftButton { get; }

        public ButtonControl rightButton { get; }

        public ButtonControl middleButton { get; }

        public ButtonControl forwardButton { get; }

        public ButtonControl backButton { get; }

        public Vector2Control delta { get; }

        public Vector2Control scroll { get; }
    }
}
