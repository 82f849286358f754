// Stand-in for the Unity engine (no physics engine): BoxCollider.
namespace UnityEngine
{
    /// <summary>A box given in the object's local space by center and size (a unit cube by default).</summary>
    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        /// <summary>The local box scaled, rotated and moved by the transform, as an axis-aligned world box.</summary>
        internal override Bounds GetWorldBounds()
        {
            return Bounds.FromLocalBox(transform, m_Center, m_Size);
        }
    }
}
