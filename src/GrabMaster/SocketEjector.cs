/*
 * Launches the item held by the sibling ObjectSocket: the socket hands over the object when it
 * snaps, and Eject clears the socket, unparents the item, restores its physics and applies an
 * impulse along a local direction, optionally jittered.
 */
using UnityEngine;
using UnityEngine.Events;

namespace GrabMaster
{
    [RequireComponent(typeof(ObjectSocket))]
    public class SocketEjector : MonoBehaviour
    {
        [Header("Force Settings")]
        [SerializeField] private float ejectForce = 2f;
        [SerializeField] private Vector3 ejectDirection = Vector3.up;

        [Header("Randomization Settings")]
        [SerializeField, Tooltip("Enable to add a bit of random spread to the eject direction")]
        private bool randomizeDirection = false;
        [SerializeField, Tooltip("Maximum angle (in degrees) to deviate each axis from the base direction")]
        private float maxAngleDeviation = 15f;

        [Header("Events")]
        [SerializeField, Tooltip("Fires after the object has been ejected and un-parented")]
        private UnityEvent onEjected;

        private GameObject objectToEject;

        public void SetObject(GameObject target) =>
            objectToEject = target;

        public void Eject()
        {
            if (objectToEject == null)
            {
                Debug.LogWarning("[SocketEjector] No object assigned to eject.");
                return;
            }

            Rigidbody rb = objectToEject.GetComponent<Rigidbody>();
            if (rb == null)
            {
                Debug.LogWarning("[SocketEjector] Target has no Rigidbody.");
                return;
            }

            // Clearing first switches the socket trigger off for its cooldown, so the item cannot
            // snap back as it leaves.
            if (TryGetComponent<ObjectSocket>(out var socket))
                socket.ClearSocket();

            // Unparent & re-enable physics
            objectToEject.transform.SetParent(null);
            rb.isKinematic = false;
            rb.useGravity = true;
            rb.drag = 0f;
            // With velocity zeroed, the launch speed comes only from the impulse below.
            rb.velocity = Vector3.zero;

            Vector3 baseDir = ejectDirection.normalized;
            Vector3 finalDir = baseDir;
            if (randomizeDirection)
            {
                // Generate a small random rotation of the base direction
                float yaw = Random.Range(-maxAngleDeviation, maxAngleDeviation);
                float pitch = Random.Range(-maxAngleDeviation, maxAngleDeviation);
                float roll = Random.Range(-maxAngleDeviation, maxAngleDeviation);
                // Each angle is drawn within ±maxAngleDeviation degrees; with the default up
                // direction, yaw turns about that same axis and changes nothing, so only pitch and
                // roll tilt it.
                Quaternion wiggle = Quaternion.Euler(pitch, yaw, roll);
                finalDir = wiggle * baseDir;
            }
            // Transform from local space to world space (so +Y is socket's up)
            Vector3 worldDir = transform.TransformDirection(finalDir);

            // An impulse changes velocity by force over mass: 2 on a 0.5 kg body gives 4 m/s.
            rb.AddForce(worldDir * ejectForce, ForceMode.Impulse);
            onEjected?.Invoke();
            // Cleared so a second Eject warns instead of launching again.
            objectToEject = null;
        }
    }
}
