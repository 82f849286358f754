// Stand-in for the Unity engine (no rendering): the UI event system (selection only).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Tracks the selected UI object. <see cref="current"/> is the first enabled event system.
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> active = new List<EventSystem>();

        [NonSerialized] private GameObject selected;

        public static EventSystem current
        {
            get
            {
                active.RemoveAll(system => system == null);
                return active.Count > 0 ? active[0] : null;
            }
        }

        public GameObject currentSelectedGameObject => selected;

        public void SetSelectedGameObject(GameObject selectedObject)
        {
            selected = selectedObject;
        }

        private void OnEnable()
        {
            active.Add(this);
        }

        private void OnDisable()
        {
            active.Remove(this);
        }
    }
}
