// Stand-in for the Unity engine (no rendering): the base of every input control and device.
namespace UnityEngine.InputSystem
{
    /// <summary>
    /// A named part of a device (a key, a button, a stick) or a device itself. The host writes a
    /// control's state at any time; the control shows it from the next frame's input step on.
    /// </summary>
    public abstract class InputControl
    {
        internal InputControl(string name)
        {
            this.name = name;
            displayName = name;
            layout = GetType().Name.Replace("Control", string.Empty);
        }

        public string name { get; }

        public string displayName { get; internal set; }

        public string layout { get; internal set; }

        public InputDevice device { get; internal set; }

        /// <summary>Takes the state the host wrote since the last input step.</summary>
        internal virtual void Commit()
        {
        }

        /// <summary>Clears what only lasts one frame.</summary>
        internal virtual void EndFrame()
        {
        }

        /// <summary>Back to released / zero, at once.</summary>
        internal virtual void ResetState()
        {
        }
    }
}
