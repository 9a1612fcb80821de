/*
 * Holds one item in a trigger socket: an entering item of the accepted type is pinned to the snap
 * point and parented here, then sound, events, the puzzle group and any SocketEjector are told.
 * ClearSocket only resets state and leaves the item to its caller, while ReleaseObject also frees
 * it; both switch the socket collider off for ejectCooldown seconds so the item cannot snap
 * straight back.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace GrabMaster
{
    public class ObjectSocket : MonoBehaviour
    {
        [Header("Socket Settings")]
        [SerializeField, Tooltip("Which type this socket accepts")]
        private SocketType acceptedSocketType;
        [SerializeField, Tooltip("Where the object will snap to")]
        private Transform snapPoint;

        [Header("Cooldown (seconds)")]
        [SerializeField, Tooltip("How long to ignore re-snaps after an eject")]
        private float ejectCooldown = 0.2f;

        [Header("Events")]
        [SerializeField, Tooltip("Called when a valid object is snapped into place")]
        private UnityEvent onObjectSnapped;
        [SerializeField, Tooltip("Called when an object is removed from the socket")]
        private UnityEvent onObjectRemoved;

        [Header("Audio / Visual")]
        [SerializeField] AudioEventPlayer audioPlayer;
        [SerializeField] AudioClipSettings snapSound;
        [SerializeField] AudioClipSettings removeSound;

        [Header("Puzzle Chaining")]
        [SerializeField, Tooltip("Optional: link this socket to a puzzle controller to notify when filled/cleared")]
        private PuzzleSocketGroup puzzleGroup;

        /// <summary>
        /// Gates snapping, so a filled socket ignores further items until cleared.
        /// </summary>
        private bool hasObject = false;
        private GameObject snappedObject;
        private Rigidbody snappedRB;
        private Collider socketCollider;
        private bool disableSnap;

        void Awake()
        {
            // This collider is the trigger switched off during the cooldown.
            socketCollider = GetComponent<Collider>();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (hasObject) return;

            if (!other.TryGetComponent(out SocketableItem item)) return;
            if (item.type != acceptedSocketType) return;

            // attachedRigidbody is the body the entering collider belongs to, which may sit on a
            // parent object.
            SnapObject(other.gameObject, other.attachedRigidbody);
        }

        void OnTriggerExit(Collider other) { }

        public void SnapObject(GameObject obj, Rigidbody rb)
        {
            rb.isKinematic = true;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;

            obj.transform.position = snapPoint.position;
            obj.transform.rotation = snapPoint.rotation;
            obj.transform.SetParent(this.transform);

            // State is set before notifying, so the puzzle group's IsFilled check already sees
            // this socket as filled.
            hasObject = true;
            snappedObject = obj;
            snappedRB = rb;

            audioPlayer?.PlayClip(snapSound);
            onObjectSnapped?.Invoke();
            puzzleGroup?.NotifySocketChanged();

            // The ejector stores the object to push when Eject is called later.
            GetComponent<SocketEjector>()?.SetObject(obj);
        }

        /// <summary>
        /// Leaves the item's transform and physics alone; SocketEjector calls this first and then
        /// unparents and launches the item itself. No remove sound plays here.
        /// </summary>
        public void ClearSocket()
        {
            if (!hasObject) return;
            // Cleared before the group is notified, so its check treats this socket as empty.
            hasObject = false;
            snappedObject = null;
            snappedRB = null;

            onObjectRemoved?.Invoke();
            puzzleGroup?.NotifySocketChanged();
            // With the trigger off, the still-overlapping item cannot retrigger OnTriggerEnter
            // until the cooldown ends, 0.2 seconds by default.
            socketCollider.enabled = false;
            StartCoroutine(ReenableAfterCooldown());
        }
        private IEnumerator ReenableAfterCooldown()
        {
            yield return new WaitForSeconds(ejectCooldown);
            socketCollider.enabled = true;
        }

        // Press or interact to release the object
        public void ReleaseObject()
        {
            if (!hasObject) return;
            socketCollider.enabled = false;
            StartCoroutine(ReenableAfterCooldown());
            // Re-enable physics
            if (snappedRB != null)
            {
                snappedRB.isKinematic = false;
                snappedRB.useGravity = true;
                snappedRB.drag = 0f;
                snappedRB.freezeRotation = false;
            }

            // Unparenting stops the item from following the socket's transform.
            snappedObject.transform.SetParent(null);

            hasObject = false;
            snappedObject = null;
            snappedRB = null;
            // The ejector lets go too, so it no longer pushes an item taken out by hand.
            GetComponent<SocketEjector>()?.SetObject(null);

            audioPlayer?.PlayClip(removeSound);
            onObjectRemoved?.Invoke();
            puzzleGroup?.NotifySocketChanged();
        }

        /// <summary>
        /// Read by PuzzleSocketGroup whenever a socket reports a change.
        /// </summary>
        public bool IsFilled()
        {
            return hasObject;
        }
    }
}
