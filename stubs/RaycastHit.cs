// Stand-in for the Unity engine (no physics engine): RaycastHit.
namespace UnityEngine
{
    /// <summary>One collider a ray met: where and how far along the ray.</summary>
    public struct RaycastHit
    {
        private Collider m_Collider;
        private Vector3 m_Point;
        private float m_Distance;

        internal RaycastHit(Collider collider, Vector3 point, float distance)
        {
            m_Collider = collider;
            m_Point = point;
            m_Distance = distance;
        }

        public Collider collider
        {
            get { return m_Collider; }
        }

        public Vector3 point
        {
            get { return m_Point; }
        }

        public float distance
        {
            get { return m_Distance; }
        }

        /// <summary>The transform of the hit body: the collider's rigidbody when it has one in its parents, else the collider's.</summary>
        public Transform transform
        {
            get
            {
                if (m_Collider == null)
                    return null;

                Rigidbody body = m_Collider.GetComponentInParent<Rigidbody>();
                return body != null ? body.transform : m_Collider.transform;
            }
        }
    }
}
