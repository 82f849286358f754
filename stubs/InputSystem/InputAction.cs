// Stand-in for the Unity engine (no rendering): an action bound to device controls.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// An action evaluated in each frame's input step while enabled. A Button action raises
    /// started then performed when one of its buttons is newly pressed, and canceled once none is
    /// held. A Value action (Vector2: sticks, and "2DVector" composites of buttons, normalized)
    /// takes the largest value among its bindings; it raises started then performed when that
    /// leaves zero, performed on each change, and canceled with zero when it returns to zero.
    /// Disabling an action in progress raises canceled.
    /// </summary>
    public class InputAction
    {
        /// <summary>Each entry is one path, or the four part paths of a composite.</summary>
        internal readonly List<string[]> bindings = new List<string[]>();

        private bool inProgress;
        private Vector2 lastValue;

        public InputAction(string name = null, InputActionType type = InputActionType.Value)
        {
            this.name = name;
            this.type = type;
        }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public string name { get; }

        public InputActionType type { get; }

        public InputActionMap actionMap { get; internal set; }

        public bool enabled { get; private set; }

        public void Enable()
        {
            if (enabled)
            {
                return;
            }

            enabled = true;
            inProgress = false;
            lastValue = Vector2.zero;
            InputSystem.enabledActions.Add(this);
        }

        public void Disable()
        {
            bool wasInProgress = inProgress;
            DisableSilently();

            if (wasInProgress)
            {
                Raise(canceled, InputActionPhase.Canceled, ZeroValue());
            }
        }

        internal void DisableSilently()
        {
            enabled = false;
            inProgress = false;
            InputSystem.enabledActions.Remove(this);
        }

        internal void Evaluate()
        {
            if (type == InputActionType.Button)
            {
                EvaluateButton();
            }
            else
            {
                EvaluateValue();
            }
        }

        private void EvaluateButton()
        {
            bool held = false;
            bool pressedThisFrame = false;

            foreach (string[] binding in bindings)
            {
                foreach (InputControl control in InputSystem.FindControls(binding[0]))
                {
                    ButtonControl button = control as ButtonControl;
                    held |= button != null && button.isPressed;
                    pressedThisFrame |= button != null && button.wasPressedThisFrame;
                }
            }

            // A callback may disable this action, which cancels it; nothing more is raised then.
            if (!inProgress && pressedThisFrame)
            {
                inProgress = true;
                Raise(started, InputActionPhase.Started, 1f);

                if (inProgress)
                {
                    Raise(performed, InputActionPhase.Performed, 1f);
                }
            }

            if (inProgress && !held)
            {
                inProgress = false;
                Raise(canceled, InputActionPhase.Canceled, 0f);
            }
        }

        private void EvaluateValue()
        {
            Vector2 value = Vector2.zero;

            foreach (string[] binding in bindings)
            {
                Vector2 bindingValue = binding.Length == 1 ? ReadStick(binding[0]) : ReadComposite(binding);

                if (bindingValue.sqrMagnitude > value.sqrMagnitude)
                {
                    value = bindingValue;
                }
            }

            if (value == lastValue)
            {
                return;
            }

            lastValue = value;

            if (value == Vector2.zero)
            {
                if (inProgress)
                {
                    inProgress = false;
                    Raise(canceled, InputActionPhase.Canceled, value);
                }

                return;
            }

            if (!inProgress)
            {
                inProgress = true;
                Raise(started, InputActionPhase.Started, value);

                if (!inProgress)
                {
                    return;
                }
            }

            Raise(performed, InputActionPhase.Performed, value);
        }

        private static Vector2 ReadStick(string path)
        {
            Vector2 value = Vector2.zero;

            foreach (InputControl control in InputSystem.FindControls(path))
            {
                Vector2Control stick = control as Vector2Control;

                if (stick != null && stick.ReadValue().sqrMagnitude > value.sqrMagnitude)
                {
                    value = stick.ReadValue();
                }
            }

            return value;
        }

        private static Vector2 ReadComposite(string[] parts)
        {
            Vector2 value = new Vector2(
                IsHeld(parts[3]) - IsHeld(parts[2]),
                IsHeld(parts[0]) - IsHeld(parts[1]));
            return value.normalized;
        }

        private static float IsHeld(string path)
        {
            if (path == null)
            {
                return 0f;
            }

            foreach (InputControl control in InputSystem.FindControls(path))
            {
                ButtonControl button = control as ButtonControl;

                if (button != null && button.isPressed)
                {
                    return 1f;
                }
            }

            return 0f;
        }

        private object ZeroValue()
        {
            return type == InputActionType.Button ? (object)0f : Vector2.zero;
        }

        private void Raise(Action<CallbackContext> callback, InputActionPhase phase, object value)
        {
            if (callback != null)
            {
                callback(new CallbackContext(this, phase, value));
            }
        }

        /// <summary>What a started, performed or canceled callback receives.</summary>
        public struct CallbackContext
        {
            private readonly object value;

            internal CallbackContext(InputAction action, InputActionPhase phase, object value)
            {
                this.action = action;
                this.phase = phase;
                this.value = value;
            }

            public InputAction action { get; }

            public InputActionPhase phase { get; }

            public bool started => phase == InputActionPhase.Started;

            public bool performed => phase == InputActionPhase.Performed;

            public bool canceled => phase == InputActionPhase.Canceled;

            /// <summary>
            /// A Button action's value is a float (1 pressed, 0 released); a Value action's a
            /// Vector2. Reading another type throws, as in Unity.
            /// </summary>
            public TValue ReadValue<TValue>() where TValue : struct
            {
                if (value is TValue typed)
                {
                    return typed;
                }

                throw new InvalidOperationException(
                    "Cannot read value of type " + typeof(TValue).Name + " from action '" + action.name + "'");
            }
        }
    }
}
