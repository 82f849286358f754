// Stand-in for the Unity engine (no rendering): the base of keyboard, mouse and gamepad.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Layouts;

namespace UnityEngine.InputSystem
{
    /// <summary>A device and its controls, found by binding path ("e", "leftStick", "dpad/up").</summary>
    public abstract class InputDevice : InputControl
    {
        private readonly Dictionary<string, InputControl> controls =
            new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        internal InputDevice(string name) : base(name)
        {
            layout = name;
        }

        public InputDeviceDescription description { get; internal set; }

        internal T AddControl<T>(T control) where T : InputControl
        {
            control.device = this;
            controls[control.name] = control;

            if (control is DpadControl dpad)
            {
                AddControl(dpad.up, "dpad/");
                AddControl(dpad.down, "dpad/");
                AddControl(dpad.left, "dpad/");
                AddControl(dpad.right, "dpad/");
            }

            return control;
        }

        private void AddControl(InputControl control, string prefix)
        {
            control.device = this;
            controls[prefix + control.name] = control;
        }

        /// <summary>
        /// Only an exact, case-insensitive path is found here, so a wildcard or usage path gives
        /// null in this stub, unlike Unity's control paths, which accept both.
        /// </summary>
        internal InputControl FindControl(string path)
        {
            InputControl control;
            return controls.TryGetValue(path, out control) ? control : null;
        }

        internal override void Commit()
        {
            foreach (InputControl control in controls.Values)
            {
                control.Commit();
            }
        }

        internal override void EndFrame()
        {
            foreach (InputControl control in controls.Values)
            {
                control.EndFrame();
            }
        }

        internal override void ResetState()
        {
            foreach (InputControl control in controls.Values)
            {
                control.ResetState();
            }
        }
    }
}
