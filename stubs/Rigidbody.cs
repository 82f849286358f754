// Stand-in for the Unity engine (no physics engine): Rigidbody, moved by its velocity each fixed step.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A body moved by physics. There is no gravity and no collision response: each fixed step a
    /// non-kinematic body moves its transform by linearVelocity and turns it by angularVelocity;
    /// MoveRotation takes effect at the next fixed step.
    /// </summary>
    public class Rigidbody : Component
    {
        [SerializeField] private bool m_IsKinematic;

        [NonSerialized] private Vector3 velocity;
        [NonSerialized] private Vector3 angular;
        [NonSerialized] private bool hasPendingRotation;
        [NonSerialized] private Quaternion pendingRotation;

        public Vector3 linearVelocity
        {
            get { return velocity; }
            set { velocity = value; }
        }

        /// <summary>Angular velocity in radians per second.</summary>
        public Vector3 angularVelocity
        {
            get { return angular; }
            set { angular = value; }
        }

        public bool isKinematic
        {
            get { return m_IsKinematic; }
            set { m_IsKinematic = value; }
        }

        /// <summary>The body's rotation (its transform's world rotation).</summary>
        public Quaternion rotation
        {
            get { return transform.rotation; }
            set
            {
                transform.rotation = value;
                hasPendingRotation = false;
            }
        }

        /// <summary>Turns the body to rot at the next fixed step.</summary>
        public void MoveRotation(Quaternion rot)
        {
            pendingRotation = rot.Normalized();
            hasPendingRotation = true;
        }

        /// <summary>One fixed step of motion, called by the physics step.</summary>
        internal void Simulate(float deltaTime)
        {
            if (hasPendingRotation)
            {
                hasPendingRotation = false;
                transform.rotation = pendingRotation;
            }

            if (m_IsKinematic)
                return;

            if (velocity.sqrMagnitude > 0f)
                transform.position = transform.position + velocity * deltaTime;

            float speed = angular.magnitude;
            if (speed > 0f)
            {
                Vector3 axis = angular / speed;
                double half = speed * deltaTime * 0.5;
                float s = (float)Math.Sin(half);
                Quaternion turn = new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
                transform.rotation = (turn * transform.rotation).Normalized();
            }
        }
    }
}
