/*
 * Rigidbody-backed object that GrabSystem drives. Awake sets the mass from weight. OnGrab turns
 * off gravity, freezes rotation, turns on interpolation and raises drag to 10 while remembering
 * the old drag; OnRelease and OnThrow put gravity, rotation and drag back. OnThrow and OnPush add
 * force along a given direction, each gated by its own flag. Each action plays its configured clip
 * through an optional AudioEventPlayer and raises its UnityEvent where one exists, while GrabPivot
 * lets a child transform stand in for the origin as the held point.
 */
using UnityEngine;
using UnityEngine.Events;


namespace GrabMaster
{
    [RequireComponent(typeof(Rigidbody))]
    public class GrabbableObject : MonoBehaviour, IGrabbable
    {
        [Header("Settings")]
        [SerializeField, Min(0.01f)] private float weight = 1f;
        [SerializeField] private bool canRotate = true;

        [Header("Throw Settings (per object)")]
        [SerializeField] private bool canThrow = true;
        [SerializeField] private float minThrowForce = 10f;
        [SerializeField] private float maxThrowForce = 30f;
        /// <summary>
        /// VelocityChange ignores mass while Impulse divides by it: a force of 20 on a mass of 2
        /// adds 20 or 10 units per second.
        /// </summary>
        [SerializeField] private bool ignoreMassOnThrow;

        [Header("Push Settings")]
        [SerializeField] private bool canPush = true;
        [SerializeField] private float pushForce = 5f;

        [Header("Optional grab point")]
        [Tooltip("If set, we align this point to the hold-point instead of the object's origin")]
        [SerializeField] private Transform grabPivot;
        /// <summary>
        /// Falls back to the object's own transform; GrabSystem compares the two to choose between
        /// steered rotation and orbiting the pivot.
        /// </summary>
        public Transform GrabPivot => grabPivot != null ? grabPivot : transform;
        public bool CanRotate => canRotate;

        [Header("Audio")]
        [SerializeField] private AudioClipSettings grabSound;
        [SerializeField] private AudioClipSettings releaseSound;
        [SerializeField] private AudioClipSettings throwSound;
        [SerializeField] private AudioClipSettings pushSound;
        [SerializeField] private AudioClipSettings rotateSound;
        [SerializeField] private AudioEventPlayer audioPlayer;

        [Header("Events")]
        [SerializeField] private UnityEvent onGrab;
        [SerializeField] private UnityEvent onRelease;
        [SerializeField] private UnityEvent onThrow;

        /// <summary>
        /// Public so GrabSystem can set velocity, position and rotation directly.
        /// </summary>
        [HideInInspector] public Rigidbody rb;
        private float dragBeforeGrab;

        private void Awake()
        {
            rb = GetComponent<Rigidbody>();
            rb.mass = weight;
        }

        public void OnGrab()
        {
            rb.useGravity = false;
            rb.freezeRotation = true;
            rb.interpolation = RigidbodyInterpolation.Interpolate;
            dragBeforeGrab = rb.drag;
            // Heavy drag damps drift while the object is carried; the earlier value is stored
            // first so release can restore it.
            rb.drag = 10f;

            onGrab?.Invoke();
            audioPlayer?.PlayClip(grabSound);
        }

        public void OnRelease()
        {
            rb.useGravity = true;
            // Drag goes back to its value before the grab; interpolation stays on.
            rb.freezeRotation = false;
            rb.drag = dragBeforeGrab;

            onRelease?.Invoke();
            audioPlayer?.PlayClip(releaseSound);
        }

        public void OnThrow(Vector3 forceDirection, float chargeT)
        {
            // With throwing off, this returns before any physics change, sound or event.
            if (!canThrow || rb == null) return;

            rb.useGravity = true;
            rb.freezeRotation = false;
            rb.drag = dragBeforeGrab;

            // Charge picks a force between the two limits: 10 to 30 at 0.5 gives 20, and Lerp
            // clamps the fraction to 0..1.
            float baseForce = Mathf.Lerp(minThrowForce, maxThrowForce, chargeT);

            if (ignoreMassOnThrow)
                rb.AddForce(forceDirection * baseForce, ForceMode.VelocityChange);
            else
                rb.AddForce(forceDirection * baseForce, ForceMode.Impulse);

            audioPlayer?.PlayClip(throwSound);
            onThrow?.Invoke();
        }

        public void OnPush(Vector3 direction)
        {
            if (!canPush || rb == null) return;

            rb.AddForce(direction * pushForce, ForceMode.Impulse);
            audioPlayer?.PlayClip(pushSound);
        }

        /// <summary>
        /// The delta is unused; this only plays the rotate clip, so the clip repeats on every call.
        /// </summary>
        public void OnRotate(Vector2 delta)
        {
            audioPlayer?.PlayClip(rotateSound);
        }
    }
}
