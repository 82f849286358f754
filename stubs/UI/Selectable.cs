// Stand-in for the Unity engine (no rendering): the base of selectable UI controls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>A UI control that can be selected for keyboard or gamepad navigation.</summary>
    public class Selectable : MonoBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        /// <summary>Makes this the current event system's selected object.</summary>
        public virtual void Select()
        {
            if (EventSystem.current == null)
            {
                return;
            }

            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }
}
