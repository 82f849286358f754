// Stand-in for the Unity engine (no rendering): how an action treats its controls.
namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        /// <summary>A continuous value (here a Vector2): performed on each change.</summary>
        Value,

        /// <summary>A press: started and performed on press, canceled on release.</summary>
        Button
    }
}
