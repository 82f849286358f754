// Stand-in for the Unity engine (no rendering): the Input System's device list and per-frame update.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Holds the devices (one keyboard, one mouse, the gamepads the host added) and the enabled
    /// actions. Each frame, in the engine loop's input step, every control takes the state the host
    /// gave it since the last frame, then every enabled action is evaluated and fires its callbacks.
    /// At the end of the frame the "this frame" flags are cleared. <see cref="EngineLoop.Reset"/>
    /// also resets input (see <see cref="Reset"/>).
    /// </summary>
    public static class InputSystem
    {
        internal static readonly Keyboard keyboard;
        internal static readonly Mouse mouse;
        internal static readonly List<Gamepad> gamepads = new List<Gamepad>();
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();

        static InputSystem()
        {
            keyboard = new Keyboard();
            mouse = new Mouse();
            EngineLoop.InputUpdate += Update;
            EngineLoop.FrameEnd += EndFrame;
            EngineLoop.WorldReset += Reset;
        }

        /// <summary>
        /// Host API, also run by <see cref="EngineLoop.Reset"/>: releases every key and button, zeroes
        /// every stick and mouse value, removes every gamepad and disables every enabled action
        /// without raising callbacks.
        /// </summary>
        public static void Reset()
        {
            foreach (InputAction action in enabledActions.ToArray())
            {
                action.DisableSilently();
            }

            gamepads.Clear();
            keyboard.ResetState();
            mouse.ResetState();
        }

        private static IEnumerable<InputDevice> Devices()
        {
            yield return keyboard;
            yield return mouse;

            foreach (Gamepad gamepad in gamepads)
            {
                yield return gamepad;
            }
        }

        /// <summary>
        /// Resolves a binding path such as "&lt;Keyboard&gt;/e", "&lt;Gamepad&gt;/leftStick" or
        /// "&lt;Gamepad&gt;/dpad/up" to the matching control of every device of that layout.
        /// </summary>
        internal static List<InputControl> FindControls(string path)
        {
            List<InputControl> found = new List<InputControl>();
            int slash = path.IndexOf('/');
            string deviceLayout = path.Substring(0, slash).Trim('<', '>');
            string controlPath = path.Substring(slash + 1);

            foreach (InputDevice device in Devices())
            {
                if (device.GetType().Name != deviceLayout)
                {
                    continue;
                }

                InputControl control = device.FindControl(controlPath);

                if (control != null)
                {
                    found.Add(control);
                }
            }

            return found;
        }

        private static void Update()
        {
            foreach (InputDevice device in Devices())
            {
                device.Commit();
            }

            // Callbacks may enable or disable maps: a snapshot is walked and actions disabled on
            // the way are skipped; actions enabled on the way are first evaluated next frame.
            foreach (InputAction action in enabledActions.ToArray())
            {
                if (action.enabled)
                {
                    action.Evaluate();
                }
            }
        }

        private static void EndFrame()
        {
            foreach (InputDevice device in Devices())
            {
                device.EndFrame();
            }
        }
    }
}
