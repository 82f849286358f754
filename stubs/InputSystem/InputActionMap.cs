// Stand-in for the Unity engine (no rendering): a named set of actions enabled together.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>A named group of actions; actions are added with <c>map.AddAction(...)</c>.</summary>
    public sealed class InputActionMap
    {
        internal readonly List<InputAction> actions = new List<InputAction>();

        public InputActionMap(string name)
        {
            this.name = name;
        }

        public string name { get; }

        /// <summary>True while any of its actions is enabled.</summary>
        public bool enabled => actions.Exists(action => action.enabled);

        public void Enable()
        {
            foreach (InputAction action in actions)
            {
                action.Enable();
            }
        }

        /// <summary>Disables every action; one in progress raises canceled.</summary>
        public void Disable()
        {
            foreach (InputAction action in actions)
            {
                action.Disable();
            }
        }
    }
}
