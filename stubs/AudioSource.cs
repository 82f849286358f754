// Stand-in for the Unity engine (no sound): AudioSource, which records what the game asked it to play.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A sound emitter. Nothing is heard: Play marks the source playing until Stop (or until the
    /// source is disabled), and PlayOneShot records the clip in <see cref="OneShotsPlayed"/>.
    /// </summary>
    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private float m_SpatialBlend;
        [SerializeField] private float m_MinDistance = 1f;
        [SerializeField] private float m_MaxDistance = 500f;
        [SerializeField] private AudioRolloffMode m_RolloffMode = AudioRolloffMode.Logarithmic;

        [NonSerialized] private bool playing;
        [NonSerialized] private List<AudioClip> oneShots;

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        /// <summary>Volume, clamped to 0..1.</summary>
        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        /// <summary>When set, the clip starts as soon as the source becomes enabled and active.</summary>
        public bool playOnAwake
        {
            get { return m_PlayOnAwake; }
            set { m_PlayOnAwake = value; }
        }

        /// <summary>0 is 2D, 1 is fully 3D; clamped to 0..1.</summary>
        public float spatialBlend
        {
            get { return m_SpatialBlend; }
            set { m_SpatialBlend = Mathf.Clamp01(value); }
        }

        public float minDistance
        {
            get { return m_MinDistance; }
            set { m_MinDistance = Mathf.Max(0f, value); }
        }

        public float maxDistance
        {
            get { return m_MaxDistance; }
            set { m_MaxDistance = Mathf.Max(m_MinDistance, value); }
        }

        public AudioRolloffMode rolloffMode
        {
            get { return m_RolloffMode; }
            set { m_RolloffMode = value; }
        }

        /// <summary>True after Play (with a clip, on an active and enabled source) until Stop or disable.</summary>
        public bool isPlaying
        {
            get { return playing; }
        }

        /// <summary>Host API: every clip passed to PlayOneShot, oldest first.</summary>
        public IReadOnlyList<AudioClip> OneShotsPlayed
        {
            get { return oneShots ?? (oneShots = new List<AudioClip>()); }
        }

        /// <summary>Starts (or restarts) the clip. A disabled or inactive source, or one with no clip, does not play.</summary>
        public void Play()
        {
            if (!enabled || !gameObject.activeInHierarchy || m_Clip == null)
                return;

            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        /// <summary>Plays a clip over whatever is playing, without changing clip or isPlaying.</summary>
        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null || !enabled || !gameObject.activeInHierarchy)
                return;

            if (oneShots == null)
                oneShots = new List<AudioClip>();

            oneShots.Add(clip);
        }

        private void OnEnable()
        {
            if (m_PlayOnAwake)
                Play();
        }

        private void OnDisable()
        {
            playing = false;
        }
    }
}
