// Stand-in for the A* Pathfinding Project's AIPath; not the package. There is no graph and no path
// search: while it can move, the agent walks straight to its destination at its maximum speed,
// facing where it walks.
using UnityEngine;

namespace Pathfinding
{
    public class AIPath : MonoBehaviour
    {
        public float maxSpeed = 1f;
        public bool canMove = true;
        /// <summary>Infinite (no destination) until a script sets one, as in A*.</summary>
        public Vector3 destination { get; set; } = Vector3.positiveInfinity;
        public Vector3 velocity { get; private set; }

        private void Update()
        {
            Vector3 start = transform.position;
            if (canMove && !float.IsInfinity(destination.x))
                transform.position = Vector3.MoveTowards(start, destination, maxSpeed * Time.deltaTime);
            velocity = Time.deltaTime > 0f ? (transform.position - start) / Time.deltaTime : Vector3.zero;
            var flat = new Vector3(velocity.x, 0f, velocity.z);
            if (flat.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.LookRotation(flat);
        }
    }
}
