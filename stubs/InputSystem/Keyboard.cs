// Stand-in for the Unity engine (no rendering): the keyboard.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// The one keyboard. Host API: <c>Keyboard.current[Key.E].Press()</c> / <c>.Release()</c>.
    /// </summary>
    public class Keyboard : InputDevice
    {
        private readonly List<KeyControl> keys = new List<KeyControl>();

        internal Keyboard() : base("Keyboard")
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key != Key.None)
                {
                    keys.Add(AddControl(new KeyControl(key)));
                }
            }

            anyKey = AddControl(new ButtonControl("anyKey"));
        }

        public static Keyboard current => InputSystem.keyboard;

        /// <summary>Pressed while any key is held; pressed this frame when any key was.</summary>
        public ButtonControl anyKey { get; }

        public KeyControl this[Key key] => keys.Find(k => k.keyCode == key);

        internal override void Commit()
        {
            base.Commit();
            anyKey.isPressed = keys.Exists(k => k.isPressed);
            anyKey.wasPressedThisFrame = keys.Exists(k => k.wasPressedThisFrame);
        }
    }
}
