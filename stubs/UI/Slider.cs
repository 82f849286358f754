// Stand-in for the Unity engine (no rendering): a UI slider.
namespace UnityEngine.UI
{
    /// <summary>A slider over the default range 0..1.</summary>
    public class Slider : Selectable
    {
        [SerializeField] private float m_Value;

        /// <summary>Clamped to 0..1.</summary>
        public float value
        {
            get { return m_Value; }
            set { m_Value = Mathf.Clamp01(value); }
        }
    }
}
