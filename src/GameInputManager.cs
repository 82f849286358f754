/*
 * Tracks which kind of input device the player last used and serves the matching prompt icon. A
 * single persistent instance polls every frame: keyboard or mouse activity selects KeyboardMouse,
 * and activity on a gamepad selects PlayStation or Xbox from the pad's names. SetDeviceType raises
 * OnInputDeviceChanged only when the type actually differs. GetIcon looks up the icon set with
 * whatever type is current, so listeners re-query after each change.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

public class GameInputManager : MonoBehaviour
{
    [Header("Input Icons")]
    [SerializeField] private InputIconSet inputIconSet;

    [Header("Default")]
    [SerializeField] private InputDeviceType currentDeviceType;

    [Header("Detection")]
    [SerializeField] private float gamepadStickThreshold = 0.45f;
    /// <summary>
    /// Mouse delta is also compared squared: with 3, a delta of (2, 2) gives 8 &lt; 9 and is
    /// ignored, while (3, 0) gives exactly 9 and counts.
    /// </summary>
    [SerializeField] private float mouseMoveThreshold = 3f;
    /// <summary>
    /// Only the vertical scroll component is tested against this.
    /// </summary>
    [SerializeField] private float mouseScrollThreshold = 0.1f;

    public static GameInputManager Instance { get; private set; }

    public event Action<InputDeviceType> OnInputDeviceChanged;

    public InputDeviceType CurrentDeviceType => currentDeviceType;

    private void Awake()
    {
        // A second manager destroys its whole GameObject, so only the first one stays as Instance,
        // and that survivor persists across scene loads.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Update()
    {
        // Keyboard and mouse are checked before gamepads, so if both show activity in the same
        // frame the gamepad type is set last and wins.
        DetectKeyboardMouseInput();
        DetectGamepadInput();
    }

    public Sprite GetIcon(InputActionIconType actionType)
    {
        if (inputIconSet == null)
        {
            return null;
        }

        return inputIconSet.GetIcon(actionType, currentDeviceType);
    }

    public void SetDeviceType(InputDeviceType deviceType)
    {
        // Repeated calls with the current type return here, so listeners hear only real changes.
        if (currentDeviceType == deviceType)
        {
            return;
        }

        currentDeviceType = deviceType;
        OnInputDeviceChanged?.Invoke(currentDeviceType);
    }

    private void DetectKeyboardMouseInput()
    {
        bool hasKeyboardMouseInput = false;

        if (Keyboard.current != null && Keyboard.current.anyKey.wasPressedThisFrame)
        {
            hasKeyboardMouseInput = true;
        }

        // Mouse checks run only when no key was pressed, and are skipped entirely when no mouse is
        // present.
        if (!hasKeyboardMouseInput && Mouse.current != null)
        {
            Vector2 mouseDelta = Mouse.current.delta.ReadValue();
            Vector2 mouseScroll = Mouse.current.scroll.ReadValue();

            hasKeyboardMouseInput =
                Mouse.current.leftButton.wasPressedThisFrame ||
                Mouse.current.rightButton.wasPressedThisFrame ||
                Mouse.current.middleButton.wasPressedThisFrame ||
                Mouse.current.forwardButton.wasPressedThisFrame ||
                Mouse.current.backButton.wasPressedThisFrame ||
                mouseDelta.sqrMagnitude >= mouseMoveThreshold * mouseMoveThreshold ||
                Mathf.Abs(mouseScroll.y) >= mouseScrollThreshold;
        }

        if (hasKeyboardMouseInput)
        {
            SetDeviceType(InputDeviceType.KeyboardMouse);
        }
    }

    private void DetectGamepadInput()
    {
        var gamepads = Gamepad.all;

        if (gamepads.Count <= 0)
        {
            return;
        }

        // The first gamepad with activity decides the type and ends the scan, so later pads are
        // not checked this frame.
        for (int i = 0; i < gamepads.Count; i++)
        {
            Gamepad gamepad = gamepads[i];

            if (gamepad == null)
            {
                continue;
            }

            if (HasGamepadInput(gamepad))
            {
                SetDeviceType(GetGamepadDeviceType(gamepad));
                return;
            }
        }
    }

    /// <summary>
    /// Returns true on the first face, menu, shoulder, trigger or d-pad button pressed this frame,
    /// and otherwise on a stick at or beyond the threshold. Buttons count only on their press
    /// frame. Sticks are read as held values, so a stick kept tilted reports input every frame.
    /// </summary>
    private bool HasGamepadInput(Gamepad gamepad)
    {
        if (gamepad.buttonSouth.wasPressedThisFrame)
        {
            return true;
        }

        if (gamepad.buttonEast.wasPressedThisFrame)
        {
            return true;
        }

        if (gamepad.buttonNorth.wasPressedThisFrame)
        {
            return true;
        }

        if (gamepad.buttonWest.wasPressedThisFrame)
        {
            return true;
        }

        if (gamepad.startButton.wasPressedThisFrame)
        {
            return true;
        }

        if (gamepad.selectButton.wasPressedThisFrame)
        {
            return true;
        }

        if (gamepad.leftShoulder.wasPressedThisFrame)
        {
            return true;
        }

        if (gamepad.rightShoulder.wasPressedThisFrame)
        {
            return true;
        }

        if (gamepad.leftTrigger.wasPressedThisFrame)
        {
            return true;
        }

        if (gamepad.rightTrigger.wasPressedThisFrame)
        {
            return true;
        }

        if (gamepad.dpad.up.wasPressedThisFrame)
        {
            return true;
        }

        if (gamepad.dpad.down.wasPressedThisFrame)
        {
            return true;
        }

        if (gamepad.dpad.left.wasPressedThisFrame)
        {
            return true;
        }

        if (gamepad.dpad.right.wasPressedThisFrame)
        {
            return true;
        }

        Vector2 leftStick = gamepad.leftStick.ReadValue();
        Vector2 rightStick = gamepad.rightStick.ReadValue();

        if (leftStick.sqrMagnitude >= gamepadStickThreshold * gamepadStickThreshold)
        {
            return true;
        }

        if (rightStick.sqrMagnitude >= gamepadStickThreshold * gamepadStickThreshold)
        {
            return true;
        }

        return false;
    }

    private InputDeviceType GetGamepadDeviceType(Gamepad gamepad)
    {
        // Joins the name, display name, product, manufacturer and layout into one lowercase
        // string, so a keyword in any of them matches.
        string deviceName = string.Concat(
            gamepad.name,
            " ",
            gamepad.displayName,
            " ",
            gamepad.description.product,
            " ",
            gamepad.description.manufacturer,
            " ",
            gamepad.layout
        ).ToLower();

        // Any of these substrings marks the pad as PlayStation, and every other gamepad, whatever
        // its make, is treated as Xbox.
        bool isPlayStation =
            deviceName.Contains("dualshock") ||
            deviceName.Contains("dualsense") ||
            deviceName.Contains("playstation") ||
            deviceName.Contains("sony") ||
            deviceName.Contains("wireless controller");

        if (isPlayStation)
        {
            return InputDeviceType.PlayStation;
        }

        return InputDeviceType.Xbox;
    }
}
