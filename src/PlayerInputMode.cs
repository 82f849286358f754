/// <summary>
/// The player-side input map last enabled; InputReader returns to it when UI input ends.
/// </summary>
public enum PlayerInputMode
{
    Gameplay,
    BuildMode
}
