// Stand-in for the Unity engine (no rendering): Material, a named asset renderers point at.
namespace UnityEngine
{
    /// <summary>A material asset. Nothing is drawn; renderers only record which materials they hold.</summary>
    public class Material : Object
    {
        /// <summary>Host API: makes a material asset with the given name.</summary>
        public Material(string name)
        {
            this.name = name;
        }
    }
}
