/*
 * Implements the grab input on Input System actions assigned in the inspector. Awake resolves each
 * reference to its action, OnEnable and OnDisable switch all of them on and off together, and
 * every query returns false, zero or Vector2.zero when its reference was not assigned, so partial
 * setups still run.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace GrabMaster
{
    public class NewGrabInput : MonoBehaviour, IGrabInput
    {
        [Header("Action References (assign in Inspector)")]
        [SerializeField, Tooltip("Trigger this to grab/release objects")]
        InputActionReference grabAction;

        [SerializeField, Tooltip("Trigger this to start a throw")]
        InputActionReference throwAction;

        [SerializeField, Tooltip("Same as throwAction, but used to check IsPressed() for charge")]
        InputActionReference throwHeldAction;

        [SerializeField, Tooltip("Hold to rotate the object")]
        InputActionReference rotateHeldAction;

        [SerializeField, Tooltip("Read Vector2 deltas from this for in-hand rotation")]
        InputActionReference rotationDeltaAction;

        [SerializeField, Tooltip("Trigger this to push objects")]
        InputActionReference pushAction;

        [SerializeField, Tooltip("Read a float from this for scroll zoom (e.g. Mouse ScrollWheel)")]
        InputActionReference scrollAction;

        InputAction _grab;
        InputAction _throw;
        InputAction _throwHeld;
        InputAction _rotateHeld;
        InputAction _rotationDelta;
        InputAction _push;
        InputAction _scroll;

        /// <summary>
        /// Runs before OnEnable, so the cached actions exist by the time they are enabled.
        /// </summary>
        private void Awake()
        {
            _grab = grabAction?.action;
            _throw = throwAction?.action;
            _throwHeld = throwHeldAction?.action;
            _rotateHeld = rotateHeldAction?.action;
            _rotationDelta = rotationDeltaAction?.action;
            _push = pushAction?.action;
            _scroll = scrollAction?.action;
        }

        /// <summary>
        /// Actions only report values while enabled, so disabling this component silences every
        /// query.
        /// </summary>
        void OnEnable()
        {
            _grab?.Enable();
            _throw?.Enable();
            _throwHeld?.Enable();
            _rotateHeld?.Enable();
            _rotationDelta?.Enable();
            _push?.Enable();
            _scroll?.Enable();
        }

        void OnDisable()
        {
            _grab?.Disable();
            _throw?.Disable();
            _throwHeld?.Disable();
            _rotateHeld?.Disable();
            _rotationDelta?.Disable();
            _push?.Disable();
            _scroll?.Disable();
        }

        /// <summary>
        /// triggered holds for one update after the action performs, giving press-once behaviour.
        /// </summary>
        public bool GrabPressed() => _grab != null && _grab.triggered;

        public bool ThrowPressed() => _throw != null && _throw.triggered;

        /// <summary>
        /// IsPressed follows the actuation threshold, so it stays true across frames while the
        /// control is held.
        /// </summary>
        public bool ThrowHeld() => _throwHeld != null && _throwHeld.IsPressed();

        public bool RotateHeldPressed() => _rotateHeld != null && _rotateHeld.IsPressed();

        /// <summary>
        /// Returns the action's current Vector2, e.g. this frame's mouse delta, for in-hand
        /// rotation.
        /// </summary>
        public Vector2 GetRotationInput()
        {
            if (_rotationDelta == null) return Vector2.zero;
            return _rotationDelta.ReadValue<Vector2>();
        }

        public bool PushPressed() => _push != null && _push.triggered;

        /// <summary>
        /// Returns 0 when unassigned, the same value as no scrolling.
        /// </summary>
        public float GetScrollDelta()
        {
            if (_scroll == null) return 0f;
            return _scroll.ReadValue<float>();
        }
    }
}
