// Stand-in for the Unity engine (no rendering): Object, the base of everything the engine owns.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base of engine objects. A destroyed object compares equal to null ("fake null") and converts
    /// to false, as in Unity. Also holds the static Instantiate / Destroy / Find helpers.
    /// </summary>
    public class Object
    {
        private static int nextInstanceId = 1;

        [NonSerialized] private readonly int instanceId;
        [NonSerialized] private string objectName = "";

        /// <summary>True once the engine side of the object is gone (end of the frame of Destroy).</summary>
        [NonSerialized] internal bool isDestroyed;

        /// <summary>True once Destroy was called (the object lives on until the end of the frame).</summary>
        [NonSerialized] internal bool destroyQueued;

        public Object()
        {
            instanceId = nextInstanceId++;
        }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return objectName;
        }

        internal virtual void SetName(string value)
        {
            objectName = value ?? "";
        }

        /// <summary>Alive: not null and not destroyed.</summary>
        internal static bool IsAlive(Object o)
        {
            return (object)o != null && !o.isDestroyed;
        }

        public override string ToString()
        {
            return isDestroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
                return false;
            return CompareObjects(this, other as Object);
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public static bool operator ==(Object x, Object y)
        {
            return CompareObjects(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !CompareObjects(x, y);
        }

        public static implicit operator bool(Object exists)
        {
            return IsAlive(exists);
        }

        private static bool CompareObjects(Object x, Object y)
        {
            bool xNull = (object)x == null;
            bool yNull = (object)y == null;
            if (xNull && yNull)
                return true;
            if (yNull)
                return x.isDestroyed;
            if (xNull)
                return y.isDestroyed;
            return ReferenceEquals(x, y);
        }

        // ----- Instantiate -----

        /// <summary>Clones original at its own world position and rotation, as a root scene object.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = CloneSource(original);
            return (T)ObjectCloner.Clone(original, source, null, source.transform.position, source.transform.rotation, true);
        }

        /// <summary>Clones original under parent, keeping the original's local position, rotation and scale.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = CloneSource(original);
            return (T)ObjectCloner.Clone(original, source, parent, Vector3.zero, Quaternion.identity, false);
        }

        /// <summary>Clones original as a root scene object at the given world position and rotation.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = CloneSource(original);
            return (T)ObjectCloner.Clone(original, source, null, position, rotation, true);
        }

        /// <summary>Clones original under parent, at the given world position and rotation.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            GameObject source = CloneSource(original);
            return (T)ObjectCloner.Clone(original, source, parent, position, rotation, true);
        }

        private static GameObject CloneSource(Object original)
        {
            if (!IsAlive(original))
                throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject go = original as GameObject;
            if ((object)go != null)
                return go;

            Component component = original as Component;
            if ((object)component != null)
                return component.gameObject;

            throw new NotSupportedException("The stand-in only instantiates GameObjects and Components: " + original.GetType().Name);
        }

        // ----- Destroy -----

        /// <summary>
        /// Destroys a GameObject (with its children), a component or a ScriptableObject at the end
        /// of the current frame. Until then the object is still alive and still found by searches.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!IsAlive(obj))
                return;

            if (obj is Transform)
            {
                Debug.LogError("Destroying the Transform component is not permitted. Destroy the GameObject instead.");
                return;
            }

            World.QueueDestroy(obj);
        }

        /// <summary>Keeps the root GameObject of target across scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            if (!IsAlive(target))
                return;

            GameObject go = target as GameObject;
            Component component = target as Component;
            if ((object)go == null && (object)component != null)
                go = component.gameObject;
            if ((object)go == null)
                return;

            Transform root = go.transform;
            while ((object)root.parentTransform != null)
                root = root.parentTransform;

            if (root.gameObject.sceneKind == SceneKind.Prefab)
                return;

            World.SetSceneKind(root.gameObject, SceneKind.DontDestroy);
        }

        // ----- Find -----

        /// <summary>
        /// Every object of type T on active GameObjects of the loaded scenes (prefabs excluded),
        /// disabled components included, in creation order.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            List<T> found = new List<T>();
            World.FindAll(found, false);
            return found.ToArray();
        }

        /// <summary>The first object FindObjectsByType would return, or null.</summary>
        public static T FindFirstObjectByType<T>() where T : Object
        {
            List<T> found = new List<T>();
            World.FindAll(found, true);
            return found.Count > 0 ? found[0] : null;
        }
    }
}
