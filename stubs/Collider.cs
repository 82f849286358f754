// Stand-in for the Unity engine (no physics engine): Collider, the base of the shapes physics checks.
namespace UnityEngine
{
    /// <summary>
    /// A shape for trigger checks and raycasts. The base shape is an empty box at the object's
    /// position; <see cref="BoxCollider"/> gives a real box.
    /// </summary>
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>A trigger reports OnTriggerEnter / OnTriggerExit instead of blocking.</summary>
        public bool isTrigger
        {
            get { return m_IsTrigger; }
            set { m_IsTrigger = value; }
        }

        /// <summary>World-space axis-aligned box of the shape.</summary>
        public Bounds bounds
        {
            get { return GetWorldBounds(); }
        }

        internal virtual Bounds GetWorldBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }
    }
}
