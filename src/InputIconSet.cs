/*
 * Holds a table mapping each prompt action to one sprite per device family. InputIconSet finds the
 * row for an action, and that row picks the sprite for the device.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "InputIconSet", menuName = "Dish Dash/Input/Input Icon Set")]
public class InputIconSet : ScriptableObject
{
    [SerializeField] private InputIconEntry[] icons;

    public Sprite GetIcon(InputActionIconType actionType, InputDeviceType deviceType)
    {
        if (icons == null)
        {
            return null;
        }

        // The first non-null entry with the matching action wins, even if its sprite for this
        // device is empty, so later duplicates are never reached.
        for (int i = 0; i < icons.Length; i++)
        {
            InputIconEntry entry = icons[i];

            if (entry == null)
            {
                continue;
            }

            if (entry.ActionType != actionType)
            {
                continue;
            }

            return entry.GetIcon(deviceType);
        }

        return null;
    }
}

[System.Serializable]
public class InputIconEntry
{
    [SerializeField] private InputActionIconType actionType;

    [SerializeField] private Sprite keyboardMouseIcon;
    [SerializeField] private Sprite playStationIcon;
    [SerializeField] private Sprite xboxIcon;

    public InputActionIconType ActionType => actionType;

    public Sprite GetIcon(InputDeviceType deviceType)
    {
        switch (deviceType)
        {
            case InputDeviceType.PlayStation:
                return playStationIcon;

            case InputDeviceType.Xbox:
                return xboxIcon;

            case InputDeviceType.KeyboardMouse:
            // Any device value not listed above falls back to the keyboard and mouse sprite.
            default:
                return keyboardMouseIcon;
        }
    }
}
