// Stand-in for Unity's navigation (UnityEngine.AI); not Unity. There is no NavMesh: every point is
// on it, paths are complete at once, and an agent walks straight to its destination at its speed.

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>The source point itself is on the NavMesh.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // Unity returns the nearest NavMesh point within maxDistance, or false when there is
            // none; this stub always returns the source point and true, ignoring maxDistance and
            // areaMask.
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        private Vector3 target;
        private bool hasPathNow;

        public float speed { get; set; } = 3.5f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public bool autoBraking { get; set; } = true;
        public bool isStopped { get; set; }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public Vector3 velocity { get; set; }
        public Vector3 desiredVelocity => velocity;
        public bool isOnNavMesh => isActiveAndEnabled;
        public bool pathPending => false;
        public NavMeshPathStatus pathStatus => NavMeshPathStatus.PathComplete;
        /// <summary>The agent's own position while it has no path, as in Unity.</summary>
        public Vector3 destination => hasPathNow ? target : transform.position;
        public float remainingDistance => hasPathNow ? Vector3.Distance(transform.position, target) : 0f;

        static NavMeshAgent()
        {
            Engine.BeforeUpdate += dt =>
            {
                foreach (NavMeshAgent a in Object.FindObjectsOfType<NavMeshAgent>())
                    if (a.enabled) a.Step(dt);
            };
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            this.target = target;
            hasPathNow = true;
            return true;
        }

        public void ResetPath()
        {
            hasPathNow = false;
            velocity = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        private void Step(float dt)
        {
            if (!hasPathNow || isStopped || !updatePosition || dt <= 0f)
            {
                velocity = Vector3.zero;
                return;
            }
            Vector3 to = target - transform.position;
            float left = to.magnitude;
            if (left <= 1e-4f)
            {
                velocity = Vector3.zero;
                return;
            }
            // The stub moves straight at full speed and ignores acceleration, stoppingDistance and
            // autoBraking, whereas Unity's agent follows a path, accelerates and stops within
            // stoppingDistance.
            Vector3 step = to.normalized * Mathf.Min(speed * dt, left);
            transform.position += step;
            velocity = step / dt;
            var flat = new Vector3(step.x, 0f, step.z);
            if (updateRotation && flat.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.LookRotation(flat);
        }
    }

    /// <summary>Keeps its carving flag; nothing is carved.</summary>
    public class NavMeshObstacle : Behaviour
    {
        public bool carving { get; set; }
    }
}
