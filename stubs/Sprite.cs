// Stand-in for the Unity engine (no rendering): Sprite, a named image asset.
namespace UnityEngine
{
    /// <summary>An image asset. Nothing is drawn; UI only records which sprite it shows.</summary>
    public class Sprite : Object
    {
        /// <summary>Host API: makes a sprite asset with the given name.</summary>
        public Sprite(string name)
        {
            this.name = name;
        }
    }
}
