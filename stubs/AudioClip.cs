// Stand-in for the Unity engine (no rendering, no sound): AudioClip, a named sound asset.
namespace UnityEngine
{
    /// <summary>A sound asset. Nothing is heard; audio sources only record which clips they were asked to play.</summary>
    public class AudioClip : Object
    {
        /// <summary>Host API: makes a clip asset with the given name.</summary>
        public AudioClip(string name)
        {
            this.name = name;
        }
    }
}
