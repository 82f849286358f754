// Stand-in for the Unity engine (no rendering): a TextMeshPro text.
using UnityEngine;

namespace TMPro
{
    /// <summary>Records the text the game sets; nothing is drawn. Concrete here, so it can be added.</summary>
    public class TMP_Text : MonoBehaviour
    {
        [SerializeField] private string m_text = string.Empty;

        public string text
        {
            get { return m_text; }
            set { m_text = value; }
        }
    }
}
