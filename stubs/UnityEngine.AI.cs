// Stand-in for the engine's navigation (UnityEngine.AI): agents move straight to their destination, no navigation mesh; not the real engine.
using System.Linq;

namespace UnityEngine.AI
{
    /// <summary>Each frame an enabled agent moves its transform straight toward its destination at speed, facing its way.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        private Vector3 m_Destination;
        private bool hasDestination;

        public Vector3 destination { get => m_Destination; set => SetDestination(value); }

        public bool SetDestination(Vector3 target)
        {
            m_Destination = target;
            hasDestination = true;
            return true;
        }

        internal static void MoveAll(float dt)
        {
            foreach (NavMeshAgent agent in Object.FindObjectsOfType<NavMeshAgent>().Where(a => a.enabled && a.hasDestination))
            {
                Transform t = agent.transform;
                Vector3 to = agent.m_Destination - t.position;
                float dist = to.magnitude, step = Mathf.Max(0, agent.speed) * dt;
                if (dist < 1e-4f || step <= 0)
                    continue;
                t.position = dist <= step ? agent.m_Destination : t.position + to * (step / dist);
                Vector3 flat = new Vector3(to.x, 0, to.z);
                if (flat.sqrMagnitude > 1e-6f)
                    t.rotation = Quaternion.LookRotation(flat, Vector3.up);
            }
        }
    }
}
