// Stand-in for the Unity engine (no navmesh): UnityEngine.AI.NavMeshAgent, walking straight to its destination.
using System;

namespace UnityEngine.AI
{
    /// <summary>
    /// A walking agent without a navmesh: SetDestination makes it walk in a straight line to the
    /// point at <see cref="speed"/> each frame, turning to face where it walks, until it is within
    /// <see cref="stoppingDistance"/>. Paths are found at once, so pathPending is always false.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        /// <summary>Turning speed in degrees per second (Unity's default angular speed).</summary>
        private const float TurnSpeed = 120f;

        [SerializeField] private float m_Speed = 3.5f;
        [SerializeField] private float m_StoppingDistance;

        [NonSerialized] private bool pathSet;
        [NonSerialized] private Vector3 destinationPoint;
        [NonSerialized] private bool stopped;
        [NonSerialized] private Vector3 currentVelocity;

        /// <summary>Top walking speed in units per second.</summary>
        public float speed
        {
            get { return m_Speed; }
            set { m_Speed = value; }
        }

        /// <summary>The agent stops this far from its destination.</summary>
        public float stoppingDistance
        {
            get { return m_StoppingDistance; }
            set { m_StoppingDistance = value; }
        }

        /// <summary>True while the agent has a destination (from SetDestination until ResetPath).</summary>
        public bool hasPath
        {
            get { return pathSet; }
        }

        /// <summary>Always false: straight paths are ready at once.</summary>
        public bool pathPending
        {
            get { return false; }
        }

        /// <summary>When set the agent holds still but keeps its path.</summary>
        public bool isStopped
        {
            get { return stopped; }
            set
            {
                stopped = value;
                if (stopped)
                    currentVelocity = Vector3.zero;
            }
        }

        /// <summary>Straight-line distance left to the destination; 0 without a path.</summary>
        public float remainingDistance
        {
            get { return pathSet ? (destinationPoint - transform.position).magnitude : 0f; }
        }

        /// <summary>The velocity of the last frame's movement.</summary>
        public Vector3 velocity
        {
            get { return currentVelocity; }
        }

        /// <summary>Sets the point to walk to. Returns true, as every point is reachable.</summary>
        public bool SetDestination(Vector3 target)
        {
            destinationPoint = target;
            pathSet = true;
            return true;
        }

        /// <summary>Clears the path; the agent stops where it is.</summary>
        public void ResetPath()
        {
            pathSet = false;
            currentVelocity = Vector3.zero;
        }

        private void Update()
        {
            float deltaTime = Time.deltaTime;
            if (!pathSet || stopped || deltaTime <= 0f)
            {
                currentVelocity = Vector3.zero;
                return;
            }

            Vector3 position = transform.position;
            Vector3 toTarget = destinationPoint - position;
            float distance = toTarget.magnitude;
            float travel = Mathf.Min(m_Speed * deltaTime, distance - m_StoppingDistance);

            // Float residue under a tenth of a millimetre counts as arrived.
            if (travel <= 1e-4f)
            {
                currentVelocity = Vector3.zero;
                return;
            }

            Vector3 direction = toTarget / distance;
            transform.position = travel >= distance ? destinationPoint : position + direction * travel;
            currentVelocity = direction * (travel / deltaTime);

            Vector3 flat = new Vector3(direction.x, 0f, direction.z);
            if (flat.sqrMagnitude > 1e-8f)
            {
                transform.rotation = Quaternion.RotateTowards(
                    transform.rotation, Quaternion.LookRotation(flat), TurnSpeed * deltaTime);
            }
        }
    }
}
