// Stand-in for the Unity engine (no rendering): GameObject, a named node holding components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A node of the scene hierarchy. Its first component is always its Transform.
    /// Host API: <see cref="CreatePrefab"/> makes a template that is not in the scene.
    /// </summary>
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelfValue = true;
        [NonSerialized] internal SceneKind sceneKind;
        [NonSerialized] private string objectTag = "Untagged";
        [NonSerialized] private readonly Transform ownTransform;

        /// <summary>A new active GameObject in the active scene.</summary>
        public GameObject(string name) : this(name, SceneKind.Active)
        {
        }

        internal GameObject(string name, SceneKind kind)
        {
            SetName(name);
            sceneKind = kind;
            ownTransform = new Transform();
            ownTransform.owner = this;
            components.Add(ownTransform);
            World.Register(this);
        }

        /// <summary>
        /// Host API: a new prefab root. A prefab is a template outside the scene: its behaviours
        /// get no messages and Find* does not see it. GameObjects parented under it (SetParent)
        /// become part of the prefab; parent them before adding behaviours, or those behaviours
        /// get Awake/OnEnable while still in the scene.
        /// </summary>
        public static GameObject CreatePrefab(string name)
        {
            return new GameObject(name, SceneKind.Prefab);
        }

        public Transform transform
        {
            get { return ownTransform; }
        }

        public bool activeSelf
        {
            get { return activeSelfValue; }
        }

        /// <summary>Active itself and all its parents (and not destroyed).</summary>
        public bool activeInHierarchy
        {
            get
            {
                if (isDestroyed || !activeSelfValue)
                    return false;
                Transform parent = ownTransform.parentTransform;
                return (object)parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        /// <summary>Activates or deactivates; behaviours below get OnEnable / OnDisable (Awake on first activation).</summary>
        public void SetActive(bool value)
        {
            if (activeSelfValue == value)
                return;
            activeSelfValue = value;
            World.SyncHierarchy(this);
        }

        public string tag
        {
            get { return objectTag; }
            set { objectTag = value ?? "Untagged"; }
        }

        /// <summary>
        /// Adds a component. Types named by [RequireComponent] are added first when missing.
        /// A behaviour on an active GameObject gets Awake, then OnEnable, at once.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            object[] requirements = type.GetCustomAttributes(typeof(RequireComponent), true);
            for (int i = 0; i < requirements.Length; i++)
            {
                Type required = ((RequireComponent)requirements[i]).m_Type0;
                if ((object)required != null && (object)GetComponentOfType(required) == null)
                    AddComponent(required);
            }

            Component component = World.CreateComponent(type);
            World.Attach(component, this);

            Behaviour behaviour = component as Behaviour;
            if ((object)behaviour != null)
                World.SyncState(behaviour);
            return component;
        }

        public T GetComponent<T>()
        {
            for (int i = 0; i < components.Count; i++)
            {
                if (components[i] is T)
                    return (T)(object)components[i];
            }
            return default(T);
        }

        internal Component GetComponentOfType(Type type)
        {
            for (int i = 0; i < components.Count; i++)
            {
                if (type.IsInstanceOfType(components[i]))
                    return components[i];
            }
            return null;
        }

        /// <summary>First T on this object or its descendants, depth first; inactive ones only with includeInactive.</summary>
        internal T GetComponentInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectInChildren(found, includeInactive, true);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        /// <summary>Every T on this object and its descendants, depth first; inactive ones only with includeInactive.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectInChildren(found, includeInactive, false);
            return found.ToArray();
        }

        /// <summary>First T on this object or one of its parents.</summary>
        internal T GetComponentInParent<T>()
        {
            Transform current = ownTransform;
            while ((object)current != null)
            {
                T found = current.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
                current = current.parentTransform;
            }
            return default(T);
        }

        private bool CollectInChildren<T>(List<T> found, bool includeInactive, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy)
                return false;

            for (int i = 0; i < components.Count; i++)
            {
                if (components[i] is T)
                {
                    found.Add((T)(object)components[i]);
                    if (firstOnly)
                        return true;
                }
            }

            List<Transform> children = ownTransform.children;
            for (int i = 0; i < children.Count; i++)
            {
                if (children[i].gameObject.CollectInChildren(found, includeInactive, firstOnly) && firstOnly)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// For the stand-in's physics: calls method(arg) on every behaviour of this GameObject that
        /// has a one-parameter method of that name (private included), disabled behaviours too (as
        /// Unity does for trigger messages). Nothing happens while the GameObject is inactive or a prefab.
        /// </summary>
        internal void SendMessageToBehaviours(string method, object arg)
        {
            if (isDestroyed || sceneKind == SceneKind.Prefab || !activeInHierarchy)
                return;

            Component[] snapshot = components.ToArray();
            for (int i = 0; i < snapshot.Length; i++)
            {
                Behaviour behaviour = snapshot[i] as Behaviour;
                if ((object)behaviour == null || behaviour.isDestroyed || !behaviour.awoken)
                    continue;
                Messages.Send(behaviour, method, arg);
            }
        }
    }
}
