// Stand-in for the Unity engine (no rendering): MonoBehaviour, the base of the game's scripts.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A script component: lifecycle messages, coroutines and Invoke.</summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>
        /// Runs routine up to its first yield at once, then resumes it from the player loop.
        /// Refused (null, with an error) while the GameObject is inactive. Coroutines stop when
        /// the GameObject is deactivated or destroyed, not when the behaviour is disabled.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                return null;

            if (isDestroyed || gameObject.sceneKind == SceneKind.Prefab || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }

            Coroutine coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            World.coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null || routine.owner != this)
                return;
            routine.Stop();
        }

        public void StopAllCoroutines()
        {
            Coroutine[] snapshot = coroutines.ToArray();
            for (int i = 0; i < snapshot.Length; i++)
                snapshot[i].Stop();
        }

        /// <summary>Calls the named method (private included) after time seconds of scaled time.</summary>
        public void Invoke(string methodName, float time)
        {
            World.invokes.Add(new PendingInvoke(this, methodName, Time.CurrentTime + time, World.frameCount));
        }

        /// <summary>Cancels every pending Invoke of methodName on this behaviour.</summary>
        public void CancelInvoke(string methodName)
        {
            World.invokes.RemoveAll(p => ReferenceEquals(p.owner, this) && p.methodName == methodName);
        }
    }
}
