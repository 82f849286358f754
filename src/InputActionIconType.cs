/// <summary>
/// The action whose button icon a prompt shows: the held interact, and one value per other
/// action of PlayerControls.
/// </summary>
public enum InputActionIconType
{
    HoldInteract,
    Place,
    Drop,
    Dash,
    Rotate,
    NextItem,
    PreviousItem,
    HoldInventory,
    HoldShop,
    Pause,
    Back
}
