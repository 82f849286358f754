// Stand-in for the Unity engine (no rendering): button and key controls.
namespace UnityEngine.InputSystem.Controls
{
    /// <summary>
    /// A button, key or trigger. Host API: <see cref="Press"/> and <see cref="Release"/>; the
    /// change shows from the next frame's input step. A press and release made between two frames
    /// still counts as a press in that next frame.
    /// </summary>
    public class ButtonControl : InputControl
    {
        private bool hostPressed;
        private bool hostPressSeen;

        internal ButtonControl(string name) : base(name)
        {
        }

        public bool isPressed { get; internal set; }

        /// <summary>True during the frame whose input step first saw the press.</summary>
        public bool wasPressedThisFrame { get; internal set; }

        /// <summary>Host API: holds the button down.</summary>
        public void Press()
        {
            if (!hostPressed)
            {
                hostPressSeen = true;
            }

            hostPressed = true;
        }

        /// <summary>Host API: lets the button go.</summary>
        public void Release()
        {
            hostPressed = false;
        }

        internal override void Commit()
        {
            isPressed = hostPressed;
            wasPressedThisFrame = hostPressSeen;
            hostPressSeen = false;
        }

        internal override void EndFrame()
        {
            wasPressedThisFrame = false;
        }

        internal override void ResetState()
        {
            hostPressed = false;
            hostPressSeen = false;
            isPressed = false;
            wasPressedThisFrame = false;
        }
    }

    /// <summary>A keyboard key.</summary>
    public class KeyControl : ButtonControl
    {
        internal KeyControl(Key key) : base(char.ToLowerInvariant(key.ToString()[0]) + key.ToString().Substring(1))
        {
            keyCode = key;
        }

        public Key keyCode { get; }
    }
}
