// Stand-in for the Unity engine (no physics engine): Physics, box raycasts and the fixed-step
// rigidbody motion and trigger enter/exit.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Plain physics over collider bounds. Each fixed step (after FixedUpdate) non-kinematic bodies
    /// move by their velocity, then every trigger whose bounds start or stop overlapping another
    /// collider sends OnTriggerEnter / OnTriggerExit.
    /// </summary>
    public static class Physics
    {
        /// <summary>Trigger pairs overlapping at the last fixed step, each stored once.</summary>
        private static readonly HashSet<(Collider, Collider)> overlapping = new HashSet<(Collider, Collider)>(new PairComparer());

        /// <summary>Runs when the stand-in assembly loads, so the fixed-step and reset hooks are always in place.</summary>
#pragma warning disable CA2255 // A library module initializer is intended here.
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void HookIntoLoop()
        {
            EngineLoop.FixedStep += Step;
            EngineLoop.WorldReset += overlapping.Clear;
        }

        /// <summary>
        /// Every enabled collider (triggers skipped with QueryTriggerInteraction.Ignore) the ray
        /// enters within maxDistance, in no particular order. A collider that holds the origin is not
        /// hit. The layer mask is not used: the game always asks for every layer.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f)
                return hits.ToArray();

            Vector3 dir = direction.normalized;
            foreach (Collider collider in ActiveColliders())
            {
                if (collider.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)
                    continue;

                float distance;
                if (!collider.bounds.IntersectRay(origin, dir, out distance))
                    continue;

                if (distance < 0f || distance > maxDistance)
                    continue;

                hits.Add(new RaycastHit(collider, origin + dir * distance, distance));
            }

            return hits.ToArray();
        }

        /// <summary>One fixed step: rigidbody motion, then trigger enter/exit.</summary>
        private static void Step()
        {
            float deltaTime = Time.fixedDeltaTime;
            foreach (Rigidbody body in Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None))
            {
                if (body != null)
                    body.Simulate(deltaTime);
            }

            UpdateTriggers();
        }

        private static void UpdateTriggers()
        {
            List<Collider> colliders = ActiveColliders();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>(new PairComparer());
            List<(Collider, Collider)> entered = new List<(Collider, Collider)>();

            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i];
                    Collider b = colliders[j];
                    if (!a.isTrigger && !b.isTrigger)
                        continue;

                    // Parts of one object or of one body do not touch each other.
                    if (a.gameObject == b.gameObject)
                        continue;

                    Rigidbody bodyA = a.GetComponentInParent<Rigidbody>();
                    if (bodyA != null && bodyA == b.GetComponentInParent<Rigidbody>())
                        continue;

                    if (!a.bounds.Overlaps(b.bounds))
                        continue;

                    // A pair keeps the order it entered with, so its exit matches.
                    (Collider, Collider) pair = overlapping.Contains((b, a)) ? (b, a) : (a, b);
                    if (!overlapping.Contains(pair))
                        entered.Add(pair);

                    now.Add(pair);
                }
            }

            List<(Collider, Collider)> exited = new List<(Collider, Collider)>();
            foreach ((Collider, Collider) pair in overlapping)
            {
                if (!now.Contains(pair))
                    exited.Add(pair);
            }

            overlapping.Clear();
            overlapping.UnionWith(now);

            // A collider destroyed, disabled or deactivated while inside leaves without an exit
            // message, as in Unity.
            foreach ((Collider a, Collider b) in exited)
            {
                if (IsLive(a) && IsLive(b))
                    SendPair("OnTriggerExit", a, b);
            }

            foreach ((Collider a, Collider b) in entered)
            {
                if (IsLive(a) && IsLive(b))
                    SendPair("OnTriggerEnter", a, b);
            }
        }

        private static bool IsLive(Collider collider)
        {
            return collider != null && collider.enabled && collider.gameObject.activeInHierarchy;
        }

        /// <summary>Tells each side about the other.</summary>
        private static void SendPair(string message, Collider a, Collider b)
        {
            Send(message, a, b);
            Send(message, b, a);
        }

        /// <summary>
        /// As Unity: a trigger's own object and the body it belongs to get the message; a solid
        /// collider's body gets it (its own object when it has no body).
        /// </summary>
        private static void Send(string message, Collider receiver, Collider other)
        {
            Rigidbody body = receiver.GetComponentInParent<Rigidbody>();

            if (receiver.isTrigger || body == null)
                receiver.gameObject.SendMessageToBehaviours(message, other);

            if (body != null && (body.gameObject != receiver.gameObject || !receiver.isTrigger))
                body.gameObject.SendMessageToBehaviours(message, other);
        }

        /// <summary>Enabled colliders on active scene objects.</summary>
        private static List<Collider> ActiveColliders()
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider collider in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                if (IsLive(collider))
                    result.Add(collider);
            }

            return result;
        }

        /// <summary>Pairs compare by reference, so destroyed colliders (equal to null) stay distinct.</summary>
        private sealed class PairComparer : IEqualityComparer<(Collider, Collider)>
        {
            public bool Equals((Collider, Collider) x, (Collider, Collider) y)
            {
                return ReferenceEquals(x.Item1, y.Item1) && ReferenceEquals(x.Item2, y.Item2);
            }

            public int GetHashCode((Collider, Collider) pair)
            {
                return RuntimeHelpers.GetHashCode(pair.Item1) * 31 + RuntimeHelpers.GetHashCode(pair.Item2);
            }
        }
    }
}
