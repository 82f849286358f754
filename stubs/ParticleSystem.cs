// Stand-in for the Unity engine (no rendering): ParticleSystem, which records whether it is playing.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A particle effect. Nothing is emitted: Play marks it playing (only on an active object),
    /// Stop marks it stopped. withChildren applies the call to the systems below it as well.
    /// </summary>
    public class ParticleSystem : Component
    {
        [NonSerialized] private bool playing;

        public bool isPlaying
        {
            get { return playing; }
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Targets(withChildren))
            {
                // A system on an inactive object does not start.
                if (system.gameObject.activeInHierarchy)
                    system.playing = true;
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem system in Targets(withChildren))
                system.playing = false;
        }

        /// <summary>Removes live particles; with nothing simulated there is no state to change.</summary>
        public void Clear(bool withChildren = true)
        {
        }

        private ParticleSystem[] Targets(bool withChildren)
        {
            if (!withChildren)
                return new ParticleSystem[] { this };

            return GetComponentsInChildren<ParticleSystem>(true);
        }
    }
}
