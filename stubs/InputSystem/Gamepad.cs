// Stand-in for the Unity engine (no rendering): gamepads.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Layouts;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// A gamepad. None exists until the host adds one with <see cref="Add"/>; then e.g.
    /// <c>pad.buttonSouth.Press()</c>, <c>pad.leftStick.Set(new Vector2(0f, 1f))</c>.
    /// Binding paths: buttonSouth/East/North/West, start, select, leftShoulder, rightShoulder,
    /// leftTrigger, rightTrigger, dpad/up|down|left|right, leftStick, rightStick.
    /// </summary>
    public class Gamepad : InputDevice
    {
        private Gamepad(string name) : base(name)
        {
            buttonSouth = AddControl(new ButtonControl("buttonSouth"));
            buttonEast = AddControl(new ButtonControl("buttonEast"));
            buttonNorth = AddControl(new ButtonControl("buttonNorth"));
            buttonWest = AddControl(new ButtonControl("buttonWest"));
            startButton = AddControl(new ButtonControl("start"));
            selectButton = AddControl(new ButtonControl("select"));
            leftShoulder = AddControl(new ButtonControl("leftShoulder"));
            rightShoulder = AddControl(new ButtonControl("rightShoulder"));
            leftTrigger = AddControl(new ButtonControl("leftTrigger"));
            rightTrigger = AddControl(new ButtonControl("rightTrigger"));
            dpad = AddControl(new DpadControl());
            leftStick = AddControl(new StickControl("leftStick"));
            rightStick = AddControl(new StickControl("rightStick"));
        }

        /// <summary>Every connected gamepad, in the order added.</summary>
        public static IReadOnlyList<Gamepad> all => InputSystem.gamepads.AsReadOnly();

        public ButtonControl buttonSouth { get; }

        public ButtonControl buttonEast { get; }

        public ButtonControl buttonNorth { get; }

        public ButtonControl buttonWest { get; }

        public ButtonControl startButton { get; }

        public ButtonControl selectButton { get; }

        public ButtonControl leftShoulder { get; }

        public ButtonControl rightShoulder { get; }

        public ButtonControl leftTrigger { get; }

        public ButtonControl rightTrigger { get; }

        public DpadControl dpad { get; }

        public StickControl leftStick { get; }

        public StickControl rightStick { get; }

        /// <summary>
        /// Host API: connects a gamepad. displayName is the product when given, else the name;
        /// layout defaults to the name (e.g. "DualSenseGamepadHID").
        /// </summary>
        public static Gamepad Add(string name, string product = "", string manufacturer = "", string layout = null)
        {
            Gamepad gamepad = new Gamepad(name);
            gamepad.displayName = string.IsNullOrEmpty(product) ? name : product;
            gamepad.layout = layout ?? name;
            gamepad.description = new InputDeviceDescription { product = product, manufacturer = manufacturer };
            InputSystem.gamepads.Add(gamepad);
            return gamepad;
        }
    }
}
