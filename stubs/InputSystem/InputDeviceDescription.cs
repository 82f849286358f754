// Stand-in for the Unity engine (no rendering): what a device reported about itself.
namespace UnityEngine.InputSystem.Layouts
{
    /// <summary>The product and manufacturer strings a device reported.</summary>
    public struct InputDeviceDescription
    {
        public string product { get; set; }

        public string manufacturer { get; set; }
    }
}
