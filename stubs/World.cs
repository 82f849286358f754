// Stand-in for the Unity engine (no rendering): World, the static state of every live object and the lifecycle rules.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Every GameObject, behaviour, asset, coroutine and pending Invoke, in creation order, and the
    /// rules that send Awake / OnEnable / Start / OnDisable / OnDestroy. Reset by EngineLoop.Reset.
    /// </summary>
    internal static class World
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<ScriptableObject> assets = new List<ScriptableObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        private static readonly List<Object> destroyQueue = new List<Object>();

        internal static int frameCount;
        internal static long fixedStepCount;

        // ----- creation -----

        internal static void Register(GameObject go)
        {
            gameObjects.Add(go);
        }

        /// <summary>An instance built by its parameterless constructor (private allowed), or left uninitialized when there is none.</summary>
        internal static object CreateInstanceOf(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        internal static Component CreateComponent(Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
                throw new ArgumentException("AddComponent: " + type.Name + " can't be added as a component.");
            return (Component)CreateInstanceOf(type);
        }

        /// <summary>Puts component on go without any message.</summary>
        internal static void Attach(Component component, GameObject go)
        {
            component.owner = go;
            go.components.Add(component);
            Behaviour behaviour = component as Behaviour;
            if ((object)behaviour != null)
                behaviours.Add(behaviour);
        }

        internal static void SetSceneKind(GameObject go, SceneKind kind)
        {
            go.sceneKind = kind;
            List<Transform> children = go.transform.children;
            for (int i = 0; i < children.Count; i++)
                SetSceneKind(children[i].gameObject, kind);
        }

        // ----- lifecycle -----

        /// <summary>In the scene (not a prefab), not destroyed, active in the hierarchy.</summary>
        internal static bool IsLive(GameObject go)
        {
            return !go.isDestroyed && go.sceneKind != SceneKind.Prefab && go.activeInHierarchy;
        }

        /// <summary>
        /// Brings a behaviour in line with its GameObject's state and its enabled flag: Awake on
        /// first activation, then OnEnable / OnDisable as the state changes. Coroutines of a
        /// MonoBehaviour stop when its GameObject stops being active.
        /// </summary>
        internal static void SyncState(Behaviour behaviour)
        {
            if (behaviour.isDestroyed)
                return;

            GameObject go = behaviour.owner;
            if (!IsLive(go))
            {
                if (behaviour.live)
                {
                    behaviour.live = false;
                    Messages.Call(behaviour, "OnDisable");
                }
                MonoBehaviour script = behaviour as MonoBehaviour;
                if ((object)script != null && !IsLive(go))
                    script.StopAllCoroutines();
                return;
            }

            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Messages.Call(behaviour, "Awake");
                if (behaviour.isDestroyed || !IsLive(go))
                    return;
            }

            if (behaviour.enabledValue && !behaviour.live)
            {
                behaviour.live = true;
                Messages.Call(behaviour, "OnEnable");
            }
            else if (!behaviour.enabledValue && behaviour.live)
            {
                behaviour.live = false;
                Messages.Call(behaviour, "OnDisable");
            }
        }

        /// <summary>SyncState for every behaviour of root and its descendants, parents first.</summary>
        internal static void SyncHierarchy(GameObject root)
        {
            List<Behaviour> found = new List<Behaviour>();
            CollectBehaviours(root, found);
            for (int i = 0; i < found.Count; i++)
                SyncState(found[i]);
        }

        private static void CollectBehaviours(GameObject go, List<Behaviour> found)
        {
            for (int i = 0; i < go.components.Count; i++)
            {
                Behaviour behaviour = go.components[i] as Behaviour;
                if ((object)behaviour != null)
                    found.Add(behaviour);
            }
            List<Transform> children = go.transform.children;
            for (int i = 0; i < children.Count; i++)
                CollectBehaviours(children[i].gameObject, found);
        }

        // ----- player loop phases -----

        /// <summary>Start for every live behaviour that has not started, existing when the phase begins.</summary>
        internal static void RunStarts()
        {
            Behaviour[] snapshot = behaviours.ToArray();
            for (int i = 0; i < snapshot.Length; i++)
            {
                Behaviour behaviour = snapshot[i];
                if (behaviour.isDestroyed || behaviour.started || !behaviour.live)
                    continue;
                behaviour.started = true;
                Messages.Call(behaviour, "Start");
            }
        }

        /// <summary>Sends message to every live behaviour that has started.</summary>
        internal static void CallOnStarted(string message)
        {
            Behaviour[] snapshot = behaviours.ToArray();
            for (int i = 0; i < snapshot.Length; i++)
            {
                Behaviour behaviour = snapshot[i];
                if (behaviour.isDestroyed || !behaviour.live || !behaviour.started)
                    continue;
                if (Messages.Find(behaviour.GetType(), message) == null)
                    continue;
                Messages.Call(behaviour, message);
            }
        }

        internal static void ResumeFixedStepCoroutines()
        {
            Coroutine[] snapshot = coroutines.ToArray();
            for (int i = 0; i < snapshot.Length; i++)
                snapshot[i].ResumeForFixedStep();
            coroutines.RemoveAll(c => !c.running);
        }

        internal static void ResumeFrameCoroutines()
        {
            Coroutine[] snapshot = coroutines.ToArray();
            for (int i = 0; i < snapshot.Length; i++)
                snapshot[i].ResumeForFrame();
            coroutines.RemoveAll(c => !c.running);
        }

        /// <summary>Calls every Invoke that is due (scheduled in an earlier frame, its time reached).</summary>
        internal static void RunInvokes()
        {
            PendingInvoke[] snapshot = invokes.ToArray();
            for (int i = 0; i < snapshot.Length; i++)
            {
                PendingInvoke pending = snapshot[i];
                if (!invokes.Contains(pending))
                    continue;
                if (!Object.IsAlive(pending.owner))
                {
                    invokes.Remove(pending);
                    continue;
                }
                if (pending.frame >= frameCount || Time.CurrentTime < pending.dueTime)
                    continue;

                invokes.Remove(pending);
                if (!Messages.Call(pending.owner, pending.methodName))
                    Debug.LogError("Trying to Invoke method: " + pending.owner.GetType().Name + "." + pending.methodName + " couldn't be called.");
            }
        }

        // ----- destroy -----

        internal static void QueueDestroy(Object obj)
        {
            if (obj.destroyQueued)
                return;
            obj.destroyQueued = true;
            destroyQueue.Add(obj);
        }

        /// <summary>Destroys everything queued (including what OnDisable / OnDestroy queue meanwhile).</summary>
        internal static void ProcessDestroyQueue()
        {
            while (destroyQueue.Count > 0)
            {
                Object obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
            Compact();
        }

        private static void Compact()
        {
            gameObjects.RemoveAll(g => g.isDestroyed);
            behaviours.RemoveAll(b => b.isDestroyed);
            assets.RemoveAll(a => a.isDestroyed);
            coroutines.RemoveAll(c => !c.running);
            invokes.RemoveAll(p => p.owner.isDestroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.isDestroyed)
                return;

            GameObject go = obj as GameObject;
            if ((object)go != null)
            {
                DestroyGameObject(go);
                return;
            }

            Component component = obj as Component;
            if ((object)component != null)
            {
                DestroyComponent(component);
                return;
            }

            Messages.Call(obj, "OnDisable");
            Messages.Call(obj, "OnDestroy");
            obj.isDestroyed = true;
        }

        /// <summary>OnDisable for the live behaviours of the hierarchy, then OnDestroy for the awoken ones; then all is gone.</summary>
        private static void DestroyGameObject(GameObject root)
        {
            List<Behaviour> found = new List<Behaviour>();
            CollectBehaviours(root, found);

            for (int i = 0; i < found.Count; i++)
            {
                if (found[i].live && !found[i].isDestroyed)
                {
                    found[i].live = false;
                    Messages.Call(found[i], "OnDisable");
                }
            }

            for (int i = 0; i < found.Count; i++)
            {
                if (found[i].awoken && !found[i].isDestroyed)
                    Messages.Call(found[i], "OnDestroy");
            }

            MarkDestroyed(root);

            Transform parent = root.transform.parentTransform;
            if ((object)parent != null)
                parent.children.Remove(root.transform);
        }

        private static void MarkDestroyed(GameObject go)
        {
            for (int i = 0; i < go.components.Count; i++)
            {
                Component component = go.components[i];
                component.isDestroyed = true;
                MonoBehaviour script = component as MonoBehaviour;
                if ((object)script != null)
                    script.StopAllCoroutines();
            }
            go.isDestroyed = true;

            List<Transform> children = go.transform.children;
            for (int i = 0; i < children.Count; i++)
                MarkDestroyed(children[i].gameObject);
        }

        private static void DestroyComponent(Component component)
        {
            Behaviour behaviour = component as Behaviour;
            if ((object)behaviour != null)
            {
                if (behaviour.live)
                {
                    behaviour.live = false;
                    Messages.Call(behaviour, "OnDisable");
                }
                if (behaviour.awoken)
                    Messages.Call(behaviour, "OnDestroy");
            }

            // Nothing here refuses a Transform, unlike Unity, which won't destroy the Transform of
            // a GameObject and logs an error instead.
            component.isDestroyed = true;
            MonoBehaviour script = component as MonoBehaviour;
            if ((object)script != null)
                script.StopAllCoroutines();
            component.owner.components.Remove(component);
        }

        // ----- scenes and reset -----

        /// <summary>Destroys every root GameObject of the active scene (not DontDestroyOnLoad ones, not prefabs).</summary>
        internal static void UnloadSceneObjects()
        {
            GameObject[] snapshot = gameObjects.ToArray();
            for (int i = 0; i < snapshot.Length; i++)
            {
                GameObject go = snapshot[i];
                if (!go.isDestroyed && (object)go.transform.parentTransform == null && go.sceneKind == SceneKind.Active)
                    DestroyNow(go);
            }
            ProcessDestroyQueue();
        }

        /// <summary>Destroys every object (behaviours get OnDisable / OnDestroy) and empties all lists.</summary>
        internal static void DestroyEverything()
        {
            GameObject[] roots = gameObjects.ToArray();
            for (int i = 0; i < roots.Length; i++)
            {
                if (!roots[i].isDestroyed && (object)roots[i].transform.parentTransform == null)
                    DestroyNow(roots[i]);
            }

            ScriptableObject[] assetSnapshot = assets.ToArray();
            for (int i = 0; i < assetSnapshot.Length; i++)
                DestroyNow(assetSnapshot[i]);

            ProcessDestroyQueue();

            // Whatever the callbacks above created goes too, without further messages.
            for (int i = 0; i < gameObjects.Count; i++)
                MarkDestroyed(gameObjects[i]);
            for (int i = 0; i < assets.Count; i++)
                assets[i].isDestroyed = true;
            for (int i = 0; i < coroutines.Count; i++)
                coroutines[i].running = false;

            gameObjects.Clear();
            behaviours.Clear();
            assets.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            frameCount = 0;
            fixedStepCount = 0;
        }

        // ----- find -----

        /// <summary>Objects of type T on live GameObjects (the GameObjects themselves when T is GameObject), in creation order.</summary>
        internal static void FindAll<T>(List<T> found, bool firstOnly) where T : class
        {
            int count = gameObjects.Count;
            for (int i = 0; i < count; i++)
            {
                GameObject go = gameObjects[i];
                if (!IsLive(go))
                    continue;

                T asGameObject = go as T;
                if (asGameObject != null)
                {
                    found.Add(asGameObject);
                    if (firstOnly)
                        return;
                    continue;
                }

                for (int c = 0; c < go.components.Count; c++)
                {
                    T match = go.components[c] as T;
                    if (match == null || go.components[c].isDestroyed)
                        continue;
                    found.Add(match);
                    if (firstOnly)
                        return;
                }
            }
        }
    }
}
