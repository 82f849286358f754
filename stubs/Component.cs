// Stand-in for the Unity engine (no rendering): Component, anything attached to a GameObject.
using System;

namespace UnityEngine
{
    /// <summary>A part of a GameObject. Its name is the GameObject's name.</summary>
    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner.transform; }
        }

        internal override string GetName()
        {
            return owner.name;
        }

        internal override void SetName(string value)
        {
            owner.name = value;
        }

        public bool CompareTag(string tag)
        {
            return owner.tag == tag;
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return owner.GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return owner.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }

        /// <summary>
        /// Walks this object and its parents with no activity check, so components on inactive
        /// GameObjects are found too, unlike Unity, which skips inactive GameObjects by default.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            return owner.GetComponentInParent<T>();
        }
    }
}
