using System;
using UnityEngine.InputSystem;

/// <summary>
/// The input actions of the PlayerControls asset, written by hand in the shape of the class Unity
/// generates from an .inputactions file: one map per input mode, each enabled on its own, with
/// callbacks bound through SetCallbacks.
///
/// Bindings (keyboard and mouse / gamepad):
///   Move          Gameplay, BuildMode     W A S D, arrow keys     left stick
///   Interact      Gameplay, BuildMode     E (held)                West (X / Square)
///   Place         Gameplay, BuildMode     Space, left mouse       South (A / Cross)
///   Drop          Gameplay                Q                       North (Y / Triangle)
///   Dash          Gameplay, BuildMode     Left Shift              East (B / Circle)
///   Inventory     BuildMode               I (held)                left trigger
///   Shop          BuildMode               B (held)                right trigger
///   NextItem      BuildMode               X                       right shoulder
///   PreviousItem  BuildMode               Z                       left shoulder
///   Rotate        BuildMode               R                       North (Y / Triangle)
///   Pause         Gameplay, BuildMode, UI Escape                  Start
///   Back          UI                      Backspace               East (B / Circle)
/// </summary>
public class PlayerControls
{
    public PlayerControls()
    {
        PlayerGameplay = new PlayerGameplayActions();
        PlayerBuildMode = new PlayerBuildModeActions();
        UI = new UIActions();
    }

    public PlayerGameplayActions PlayerGameplay { get; }

    public PlayerBuildModeActions PlayerBuildMode { get; }

    /// <summary>The map is named "UI"; InputReader tells a menu pause apart by that name.</summary>
    public UIActions UI { get; }

    public void Disable()
    {
        PlayerGameplay.Disable();
        PlayerBuildMode.Disable();
        UI.Disable();
    }

    public interface IPlayerGameplayActions
    {
        void OnMove(InputAction.CallbackContext context);
        void OnInteract(InputAction.CallbackContext context);
        void OnPlace(InputAction.CallbackContext context);
        void OnDrop(InputAction.CallbackContext context);
        void OnDash(InputAction.CallbackContext context);
        void OnPause(InputAction.CallbackContext context);
    }

    public interface IPlayerBuildModeActions
    {
        void OnMove(InputAction.CallbackContext context);
        void OnInteract(InputAction.CallbackContext context);
        void OnPlace(InputAction.CallbackContext context);
        void OnDash(InputAction.CallbackContext context);
        void OnInventory(InputAction.CallbackContext context);
        void OnShop(InputAction.CallbackContext context);
        void OnNextItem(InputAction.CallbackContext context);
        void OnPreviousItem(InputAction.CallbackContext context);
        void OnRotate(InputAction.CallbackContext context);
        void OnPause(InputAction.CallbackContext context);
    }

    public interface IUIActions
    {
        void OnPause(InputAction.CallbackContext context);
        void OnBack(InputAction.CallbackContext context);
    }

    /// <summary>
    /// One action map and the callbacks instance its actions report to.
    /// </summary>
    public abstract class ActionMap<TCallbacks> where TCallbacks : class
    {
        protected readonly InputActionMap map;
        private TCallbacks callbacks;

        protected ActionMap(string name)
        {
            map = new InputActionMap(name);
        }

        public void Enable() => map.Enable();

        public void Disable() => map.Disable();

        /// <summary>Replaces the previous instance's callbacks with this one's (null removes them).</summary>
        public void SetCallbacks(TCallbacks instance)
        {
            if (callbacks != null)
            {
                Register(callbacks, false);
            }

            callbacks = instance;

            if (instance != null)
            {
                Register(instance, true);
            }
        }

        protected abstract void Register(TCallbacks instance, bool add);
    }

    public class PlayerGameplayActions : ActionMap<IPlayerGameplayActions>
    {
        public PlayerGameplayActions() : base("PlayerGameplay")
        {
            Move = AddMove(map);
            Interact = AddButton(map, "Interact", "<Keyboard>/e", "<Gamepad>/buttonWest");
            Place = AddButton(map, "Place", "<Keyboard>/space", "<Mouse>/leftButton", "<Gamepad>/buttonSouth");
            Drop = AddButton(map, "Drop", "<Keyboard>/q", "<Gamepad>/buttonNorth");
            Dash = AddButton(map, "Dash", "<Keyboard>/leftShift", "<Gamepad>/buttonEast");
            Pause = AddButton(map, "Pause", "<Keyboard>/escape", "<Gamepad>/start");
        }

        public InputAction Move { get; }
        public InputAction Interact { get; }
        public InputAction Place { get; }
        public InputAction Drop { get; }
        public InputAction Dash { get; }
        public InputAction Pause { get; }

        protected override void Register(IPlayerGameplayActions instance, bool add)
        {
            Bind(Move, instance.OnMove, add);
            Bind(Interact, instance.OnInteract, add);
            Bind(Place, instance.OnPlace, add);
            Bind(Drop, instance.OnDrop, add);
            Bind(Dash, instance.OnDash, add);
            Bind(Pause, instance.OnPause, add);
        }
    }

    public class PlayerBuildModeActions : ActionMap<IPlayerBuildModeActions>
    {
        public PlayerBuildModeActions() : base("PlayerBuildMode")
        {
            Move = AddMove(map);
            Interact = AddButton(map, "Interact", "<Keyboard>/e", "<Gamepad>/buttonWest");
            Place = AddButton(map, "Place", "<Keyboard>/space", "<Mouse>/leftButton", "<Gamepad>/buttonSouth");
            Dash = AddButton(map, "Dash", "<Keyboard>/leftShift", "<Gamepad>/buttonEast");
            Inventory = AddButton(map, "Inventory", "<Keyboard>/i", "<Gamepad>/leftTrigger");
            Shop = AddButton(map, "Shop", "<Keyboard>/b", "<Gamepad>/rightTrigger");
            NextItem = AddButton(map, "NextItem", "<Keyboard>/x", "<Gamepad>/rightShoulder");
            PreviousItem = AddButton(map, "PreviousItem", "<Keyboard>/z", "<Gamepad>/leftShoulder");
            Rotate = AddButton(map, "Rotate", "<Keyboard>/r", "<Gamepad>/buttonNorth");
            Pause = AddButton(map, "Pause", "<Keyboard>/escape", "<Gamepad>/start");
        }

        public InputAction Move { get; }
        public InputAction Interact { get; }
        public InputAction Place { get; }
        public InputAction Dash { get; }
        public InputAction Inventory { get; }
        public InputAction Shop { get; }
        public InputAction NextItem { get; }
        public InputAction PreviousItem { get; }
        public InputAction Rotate { get; }
        public InputAction Pause { get; }

        protected override void Register(IPlayerBuildModeActions instance, bool add)
        {
            Bind(Move, instance.OnMove, add);
            Bind(Interact, instance.OnInteract, add);
            Bind(Place, instance.OnPlace, add);
            Bind(Dash, instance.OnDash, add);
            Bind(Inventory, instance.OnInventory, add);
            Bind(Shop, instance.OnShop, add);
            Bind(NextItem, instance.OnNextItem, add);
            Bind(PreviousItem, instance.OnPreviousItem, add);
            Bind(Rotate, instance.OnRotate, add);
            Bind(Pause, instance.OnPause, add);
        }
    }

    public class UIActions : ActionMap<IUIActions>
    {
        public UIActions() : base("UI")
        {
            Pause = AddButton(map, "Pause", "<Keyboard>/escape", "<Gamepad>/start");
            Back = AddButton(map, "Back", "<Keyboard>/backspace", "<Gamepad>/buttonEast");
        }

        public InputAction Pause { get; }
        public InputAction Back { get; }

        protected override void Register(IUIActions instance, bool add)
        {
            Bind(Pause, instance.OnPause, add);
            Bind(Back, instance.OnBack, add);
        }
    }

    /// <summary>
    /// Move is a Vector2 value: WASD and the arrow keys as two 2D-vector composites, and the left
    /// stick.
    /// </summary>
    private static InputAction AddMove(InputActionMap map)
    {
        InputAction move = map.AddAction("Move", InputActionType.Value);
        move.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s")
            .With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
        move.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/upArrow").With("Down", "<Keyboard>/downArrow")
            .With("Left", "<Keyboard>/leftArrow").With("Right", "<Keyboard>/rightArrow");
        move.AddBinding("<Gamepad>/leftStick");
        return move;
    }

    private static InputAction AddButton(InputActionMap map, string name, params string[] paths)
    {
        InputAction action = map.AddAction(name, InputActionType.Button);

        foreach (string path in paths)
        {
            action.AddBinding(path);
        }

        return action;
    }

    /// <summary>
    /// Every phase goes to the same method, as in the generated class; the callee reads the phase.
    /// </summary>
    private static void Bind(InputAction action, Action<InputAction.CallbackContext> callback, bool add)
    {
        if (add)
        {
            action.started += callback;
            action.performed += callback;
            action.canceled += callback;
            return;
        }

        action.started -= callback;
        action.performed -= callback;
        action.canceled -= callback;
    }
}
