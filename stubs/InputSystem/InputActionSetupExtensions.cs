// Stand-in for the Unity engine (no rendering): building action maps in code.
using System;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Adds actions to maps and bindings to actions. Binding paths name a device layout and a
    /// control: "&lt;Keyboard&gt;/w", "&lt;Mouse&gt;/leftButton", "&lt;Gamepad&gt;/leftStick".
    /// </summary>
    public static class InputActionSetupExtensions
    {
        public static InputAction AddAction(this InputActionMap map, string name,
            InputActionType type = InputActionType.Value, string binding = null)
        {
            InputAction action = new InputAction(name, type);
            action.actionMap = map;
            map.actions.Add(action);

            if (binding != null)
            {
                action.AddBinding(binding);
            }

            return action;
        }

        public static void AddBinding(this InputAction action, string path)
        {
            action.bindings.Add(new[] { path });
        }

        /// <summary>Only the "2DVector" composite (parts up, down, left, right) is known.</summary>
        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite)
        {
            string[] parts = new string[CompositeSyntax.PartNames.Length];
            action.bindings.Add(parts);
            return new CompositeSyntax(parts);
        }

        /// <summary>Fills the parts of a composite binding.</summary>
        public struct CompositeSyntax
        {
            internal static readonly string[] PartNames = { "up", "down", "left", "right" };

            private readonly string[] parts;

            internal CompositeSyntax(string[] parts)
            {
                this.parts = parts;
            }

            public CompositeSyntax With(string name, string binding)
            {
                parts[Array.IndexOf(PartNames, name.ToLowerInvariant())] = binding;
                return this;
            }
        }
    }
}
