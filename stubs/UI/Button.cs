// Stand-in for the Unity engine (no rendering): a UI button.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// A button; the host clicks it with <c>button.onClick.Invoke()</c>. Listeners are not copied
    /// by Instantiate: a clone starts with none.
    /// </summary>
    public class Button : Selectable
    {
        [NonSerialized] private ButtonClickedEvent m_OnClick;

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick ?? (m_OnClick = new ButtonClickedEvent()); }
            set { m_OnClick = value; }
        }

        public class ButtonClickedEvent : UnityEvent
        {
        }
    }
}
