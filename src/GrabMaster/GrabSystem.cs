/*
 * Lets the player pick up, carry, zoom, turn, throw and push physics objects aimed at through the
 * centre of the main camera. Each frame, Update reads an IGrabInput on the same GameObject. It
 * reports through GrabEvents when a GrabbableObject enters or leaves the aim ray, and sends
 * presses to grabbing, releasing, a throw-charging coroutine, zooming, rotating or pushing.
 * FixedUpdate steers the held Rigidbody toward a point in front of the camera by setting its
 * velocity, and drops it when it lags too far behind. The held-object reference is the shared
 * state: grabbing sets it, while releasing or finishing a throw clears it and restores hold
 * distance, rotation offset and rotate mode.
 */
using UnityEngine;
using UnityEngine.Events;


namespace GrabMaster
{
    public class GrabSystem : MonoBehaviour
    {
        [Header("Hold Point Settings")]
        [SerializeField] private float holdDistance = 2f;
        [SerializeField] private Vector3 holdOffset = Vector3.zero;

        [Header("Zoom Controls")]
        [SerializeField] private float minHoldDistance = 0.5f;
        [SerializeField] private float maxHoldDistance = 4f;
        [SerializeField] private float scrollSpeed = 2f;

        /// <summary>
        /// The tether check drops the object once its pivot is more than holdDistance plus this
        /// value from the hold point, e.g. 2 + 1 = 3 units.
        /// </summary>
        [Tooltip("Extra distance allowed between camera and held object before it's forcefully dropped (e.g., stuck behind collider)")]
        [SerializeField] private float dropTolerance = 1f;

        [Header("Throw Settings")]
        [SerializeField] private float maxChargeTime = 2f;
        /// <summary>
        /// How far the hold point is pulled toward the camera at full charge, as a wind-up.
        /// </summary>
        [SerializeField] private float maxPullDistance = 0.5f;

        [Header("Grab Settings")]
        [SerializeField] private float maxGrabDistance = 4f;
        /// <summary>
        /// Gain used both for the pull velocity and for the per-step rotation Slerp.
        /// </summary>
        [SerializeField] private float holdSmoothSpeed = 12f;

        [Header("Rotation Settings")]
        [SerializeField] private float baseSpeed = 200f;
        [SerializeField, Range(0.1f, 10f)] private float sensitivity = 1f;

        [Header("References")]
        [SerializeField] private LayerMask grabbableLayer;

        /// <summary>
        /// Besides the rotate key's press and release, false is also sent on every release and
        /// throw, even when rotation mode was not on.
        /// </summary>
        [Header("Player Events")]
        [Tooltip("Invoked with 'true' when rotation mode starts, 'false' when it ends - Add FPSController disabling here")]
        [SerializeField] private UnityEvent<bool> onRotateModeChanged;   // automatically passes the bool

        /// <summary>
        /// Extra rotation on top of the camera's rotation that root-pivoted objects are steered to;
        /// it is identity after each grab, release and throw, so a new grab turns the object to
        /// match the camera's orientation.
        /// </summary>
        private Quaternion rotationOffset = Quaternion.identity;

        /// <summary>
        /// Last reported in-range state, so GrabEvents hears only changes.
        /// </summary>
        private bool lastDetectionState = false;
        private GrabbableObject heldObject;
        private IGrabInput inputHandler;
        private Transform referenceTransform;
        private bool wasRotating = false;
        private float chargeTime;
        /// <summary>
        /// Hold distance as serialized, captured before Awake clamps the working value; resets and
        /// the throw wind-up start from it.
        /// </summary>
        private float baseHoldDistance;
        /// <summary>
        /// Non-null while a throw is charging, which keeps a second charge from starting; the
        /// coroutine clears it when done.
        /// </summary>
        private Coroutine _throwRoutine;

        private void Awake()
        {
            // The input source must sit on this same GameObject; without it Update returns at once
            // and nothing else runs.
            inputHandler = GetComponent<IGrabInput>();
            if (inputHandler == null)
                Debug.LogError("No IGrabInput found on GrabSystem GameObject.");

            // The hold point and the throw and push directions all use this transform, taken from
            // the camera tagged MainCamera.
            if (referenceTransform == null && Camera.main != null)
                referenceTransform = Camera.main.transform;

            baseHoldDistance = holdDistance;
            holdDistance = Mathf.Clamp(holdDistance, minHoldDistance, maxHoldDistance);


        }

        private void Update()
        {
            if (inputHandler == null) return;

            // 🔁 Check if any grabbable is in range
            CheckGrabbableDetection();

            // 🔹 Grab/release input
            if (inputHandler.GrabPressed())
            {
                if (heldObject == null)
                    TryGrab();
                else
                    ReleaseObject();
            }

            // 🔹 Throw hold
            if (heldObject != null && inputHandler.ThrowPressed() && _throwRoutine == null)
            {
                // From here the coroutine tracks ThrowHeld each frame, so pressing starts the
                // charge and letting go throws.
                _throwRoutine = StartCoroutine(ChargeAndThrow());
            }



            // 🔹 Zooming by scroll
            if (heldObject != null)
                ZoomObject();

            // 🔹 Rotation input
            if (heldObject != null)
                RotateObject();

            // 🔹 Push input
            if (heldObject == null && inputHandler.PushPressed())
                TryPush();
        }

        private void FixedUpdate()
        {
            if (heldObject != null)
            {
                // Hold point: with holdDistance 2 and no offset it sits 2 units straight ahead of
                // the camera; holdOffset is in camera-local axes, so it moves with the view.
                Vector3 targetWorld =
                    referenceTransform.position
                    + referenceTransform.forward * holdDistance
                    + referenceTransform.TransformVector(holdOffset);

                Transform pivot = heldObject.GrabPivot;
                // The grab pivot, not the root, is the point pulled onto the hold point.
                Vector3 pivotToTarget = targetWorld - pivot.position;

                // Drop if tether exceeded
                if (pivotToTarget.magnitude > holdDistance + dropTolerance)
                {
                    ReleaseObject();
                    return;
                }

                // Smooth position
                float massFactor = holdSmoothSpeed / Mathf.Max(heldObject.rb.mass, 1f);
                // Velocity is the gap times a gain divided by mass, with masses under 1 counted as
                // 1: speed 12 and mass 4 give a factor of 3, so a 0.5 unit gap yields 1.5 units
                // per second and heavier objects trail further behind.
                heldObject.rb.velocity = pivotToTarget * massFactor;

                bool pivotIsRoot = heldObject.GrabPivot == heldObject.transform;

                // Only root-pivoted objects are turned here, toward camera rotation times
                // rotationOffset; with the default 0.02 s step the Slerp covers 12 × 0.02 = 24% of
                // the remaining angle each step.
                if (pivotIsRoot)
                {
                    Quaternion targetRot = referenceTransform.rotation * rotationOffset;
                    heldObject.rb.MoveRotation(
                        Quaternion.Slerp(
                            heldObject.rb.rotation,
                            targetRot,
                            holdSmoothSpeed * Time.fixedDeltaTime
                        )
                    );
                }
            }





        }

        private void TryGrab()
        {
            // Aims from the middle of the viewport, up to maxGrabDistance and only on
            // grabbableLayer; the hit collider's own GameObject must carry GrabbableObject.
            Ray ray = Camera.main.ViewportPointToRay(
                new Vector3(0.5f, 0.5f, 0f));

            if (Physics.Raycast(ray, out var hit, maxGrabDistance, grabbableLayer))
            {
                if (hit.collider.TryGetComponent(out GrabbableObject obj))
                {
                    // Auto-leave any socket this object is parented to
                    ObjectSocket parentSocket = obj.transform.parent != null &&
                                                obj.transform.parent.TryGetComponent<ObjectSocket>(out var ps)
                                            ? ps : null;

                    if (parentSocket != null)          // object is docked
                        parentSocket.ReleaseObject();  // undocks + frees socket for later

                    heldObject = obj;
                    heldObject.OnGrab();
                    rotationOffset = Quaternion.identity;

                    GrabEvents.RaiseHoldingChanged(true);   // ⬅ fire the event
                }
            }



        }

        /// <summary>
        /// Public way for other code to drop the held object; it does nothing when nothing is held.
        /// </summary>
        public void ForceRelease()
        {
            if (heldObject != null)
                ReleaseObject();
        }

        /// <summary>
        /// Calls OnRelease before dropping the reference so the object's physics are restored, then
        /// resets distance, rotation offset and rotate mode, sending rotate-mode false even if it
        /// was already off.
        /// </summary>
        private void ReleaseObject()
        {
            if (heldObject != null)
            {


                heldObject.OnRelease();
                heldObject = null;
                ResetHoldDistance();

                GrabEvents.RaiseHoldingChanged(false);
                wasRotating = false;
                rotationOffset = Quaternion.identity;
                onRotateModeChanged?.Invoke(false);
            }
        }

        private void ZoomObject()
        {
            float scroll = inputHandler.GetScrollDelta();
            // Ignores tiny scroll values as noise.
            if (Mathf.Abs(scroll) > 0.01f)
            {
                // Scroll is scaled by frame time: a delta of 1 at 60 fps moves about 1 × 2 ×
                // 0.0167 ≈ 0.033 units, and the result stays between 0.5 and 4 by default.
                holdDistance += scroll * scrollSpeed * Time.deltaTime;
                holdDistance = Mathf.Clamp(holdDistance, minHoldDistance, maxHoldDistance);
            }
        }

        /// <summary>
        /// Each frame the throw stays held, charge grows by frame time up to maxChargeTime and the
        /// hold point slides toward the camera: base 2, pull 0.5 and one second of a two-second
        /// charge give t = 0.5 and holdDistance 1.75. This overwrites any zoom while charging. On
        /// letting go, a still-held object is thrown along the camera's forward axis with the
        /// charge fraction; if it was dropped meanwhile, only the distance is restored.
        /// </summary>
        private System.Collections.IEnumerator ChargeAndThrow()
        {
            chargeTime = 0f;

            while (inputHandler.ThrowHeld() && heldObject != null)
            {
                chargeTime = Mathf.Min(chargeTime + Time.deltaTime, maxChargeTime);
                float t = chargeTime / maxChargeTime;
                holdDistance = baseHoldDistance - t * maxPullDistance;
                yield return null;
            }

            if (heldObject != null)
            {
                float chargeT = Mathf.Clamp01(chargeTime / maxChargeTime);
                Vector3 throwDirection = referenceTransform.forward;

                heldObject.OnThrow(throwDirection, chargeT); // ✅ Uses the object's throw config
                // Clears the held object without calling OnRelease; the hold-changed event is
                // raised after this reset.
                ResetAfterThrow();

                GrabEvents.RaiseHoldingChanged(false);
            }
            else
            {
                ResetHoldDistance();
            }

            // Cleared last, so a new charge can start on the next press.
            _throwRoutine = null;

        }

        private void RotateObject()
        {
            // Objects that cannot rotate get no turning and no rotate-mode events.
            if (!heldObject.CanRotate)
                return;

            bool isRotating = inputHandler.RotateHeldPressed();

            // Fires only on changes of the rotate key, once on press and once on release.
            if (isRotating != wasRotating)
            {
                // 🔹 Raise event when rotate pressed or released
                onRotateModeChanged?.Invoke(isRotating);
                wasRotating = isRotating;
            }

            if (isRotating)
            {
                // With base 200 and sensitivity 1, an input of 1 turns 200 degrees per second.
                float finalSpeed = baseSpeed * sensitivity;
                Vector2 rotInput = inputHandler.GetRotationInput();

                // Vertical input pitches about the camera's right axis with its sign flipped;
                // horizontal input yaws about world up.
                Quaternion pitchRot = Quaternion.AngleAxis(
                    -rotInput.y * finalSpeed * Time.deltaTime, referenceTransform.right);

                Quaternion yawRot = Quaternion.AngleAxis(
                    rotInput.x * finalSpeed * Time.deltaTime, Vector3.up);

                // Yaw is applied after pitch.
                Quaternion totalRot = yawRot * pitchRot;

                Transform pivot = heldObject.GrabPivot;

                // An offset pivot makes the object orbit the pivot and spin by the same rotation.
                // This runs in Update while FixedUpdate sets the velocity, so the pose is set at
                // once: each frame's turn then starts from the last one, between physics steps too.
                if (pivot != heldObject.transform)
                {
                    // 🔸 ROTATE AROUND OFFSET PIVOT
                    Vector3 pivotPos = pivot.position;

                    // Vector from pivot to current object position
                    Vector3 offset = heldObject.rb.position - pivotPos;

                    // Rotate that offset
                    Vector3 rotatedOffset = totalRot * offset;

                    // New object position (same distance from pivot)
                    Vector3 newPos = pivotPos + rotatedOffset;

                    // Apply translation
                    heldObject.rb.position = newPos;

                    // Also rotate the object so it visually spins
                    heldObject.rb.rotation = totalRot * heldObject.rb.rotation;
                }
                else
                {
                    // 🔹 ROTATE WHOLE OBJECT
                    rotationOffset = totalRot * rotationOffset;
                    // Only this branch plays the rotate sound, and it does so every frame the key
                    // is held.
                    heldObject.OnRotate(rotInput);
                }


            }

        }

        // Detection Logic
        private void CheckGrabbableDetection()
        {
            // Uses the same centre-of-view ray and filters as TryGrab, so the in-range signal
            // matches what a grab press would pick; it runs every frame, whether or not anything
            // is held.
            bool currentDetection = false;

            Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f));
            if (Physics.Raycast(ray, out var hit, maxGrabDistance, grabbableLayer))
            {
                if (hit.collider.TryGetComponent(out GrabbableObject _))
                {
                    currentDetection = true;
                }
            }

            if (currentDetection != lastDetectionState)
            {
                lastDetectionState = currentDetection;
                GrabEvents.RaiseGrabbableInRangeChanged(currentDetection);
            }
        }


        /// <summary>
        /// Runs only when nothing is held, and pushes the hit object along the camera's forward
        /// axis.
        /// </summary>
        private void TryPush()
        {
            Ray ray = Camera.main.ViewportPointToRay(
                new Vector3(0.5f, 0.5f, 0f));

            if (Physics.Raycast(ray, out var hit, maxGrabDistance, grabbableLayer))
            {
                if (hit.collider.TryGetComponent(out GrabbableObject obj))
                {
                    obj.OnPush(referenceTransform.forward);
                }
            }
        }

        /// <summary>
        /// Does the same resets as ReleaseObject but skips OnRelease and the hold-changed event,
        /// which ChargeAndThrow raises itself.
        /// </summary>
        private void ResetAfterThrow()
        {
            chargeTime = 0f;
            ResetHoldDistance();
            wasRotating = false;
            rotationOffset = Quaternion.identity;

            // 🔓 Tell world: stop rotation mode (re-enable movement / lock cursor)
            onRotateModeChanged?.Invoke(false);

            heldObject = null;

        }

        private void ResetHoldDistance()
        {
            holdDistance = baseHoldDistance; // Reset to the serialized base value
        }
    }
}
