// Stand-in for the Unity engine (no sound): UnityEngine.Audio.AudioMixerGroup. src/ imports the
// UnityEngine.Audio namespace without calling into it; this type keeps the namespace present.
namespace UnityEngine.Audio
{
    /// <summary>A mixer group asset (no members used by the game).</summary>
    public class AudioMixerGroup : Object
    {
    }
}
