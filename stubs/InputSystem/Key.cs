// Stand-in for the Unity engine (no rendering): keyboard keys.
namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Keyboard keys. A key's control name, as used in binding paths, is its name with a lower-case
    /// first letter ("&lt;Keyboard&gt;/leftShift").
    /// </summary>
    public enum Key
    {
        None,
        Space, Enter, Tab, Escape, Backspace,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl,
        LeftArrow, RightArrow, UpArrow, DownArrow
    }
}
