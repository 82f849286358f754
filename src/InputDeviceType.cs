/// <summary>
/// The family of device the player last used, which picks the prompt icons shown.
/// </summary>
public enum InputDeviceType
{
    KeyboardMouse,
    PlayStation,
    Xbox
}
