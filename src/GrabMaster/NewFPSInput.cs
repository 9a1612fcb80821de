/*
 * Supplies FPS movement, look, jump, crouch and sprint from Input System actions, and reports
 * which device last drove look. Awake caches the actions, OnEnable enables them and hooks the
 * sprint callback, and OnDisable undoes both; sprint toggles on gamepad presses but works as a
 * hold elsewhere.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace GrabMaster
{
    public class NewFPSInput : MonoBehaviour, IFPSInput, ILookDeviceInput
    {
        [SerializeField] private InputActionReference moveAction;
        [SerializeField] private InputActionReference lookAction;
        [SerializeField] private InputActionReference jumpAction;
        [SerializeField] private InputActionReference crouchAction;
        [SerializeField] private InputActionReference sprintAction;
        InputAction _move, _look, _jump, _crouch, _sprint;

        private void Awake()
        {
            _move = moveAction?.action;
            _look = lookAction?.action;
            _jump = jumpAction?.action;
            _crouch = crouchAction?.action;
            _sprint = sprintAction?.action;
        }

        void OnEnable()
        {
            _move?.Enable();
            _look?.Enable();
            _jump?.Enable();
            _crouch?.Enable();
            _sprint?.Enable();

            // Added here and removed in OnDisable, so repeated enable cycles never stack
            // subscriptions.
            if (_sprint != null)
                _sprint.performed += OnSprintPerformed;
        }

        void OnDisable()
        {
            if (_sprint != null)
                _sprint.performed -= OnSprintPerformed;

            _move?.Disable();
            _look?.Disable();
            _jump?.Disable();
            _crouch?.Disable();
            _sprint?.Disable();
        }


        public Vector2 GetMoveInput() =>
            _move.ReadValue<Vector2>();

        public Vector2 GetLookInput() => _look.ReadValue<Vector2>();
        public UnityEngine.InputSystem.InputDevice GetCurrentLookDevice()
        {
            // activeControl is null while no control drives look, so this then returns null.
            return lookAction.action.activeControl?.device;
        }

        /// <summary>
        /// triggered is true only in the update in which the action performed.
        /// </summary>
        public bool JumpPressed() => _jump.triggered;

        public bool CrouchPressed() => _crouch.triggered;

        private bool sprintToggled = false;

        private void OnSprintPerformed(InputAction.CallbackContext ctx)
        {
            // Only a gamepad press flips the toggle; other devices rely on IsPressed below.
            if (ctx.control.device is Gamepad)
                sprintToggled = !sprintToggled;
        }

        public bool IsSprinting()
        {

            // Once toggled on, sprint reports true regardless of the button until another gamepad
            // press clears it.
            if (sprintToggled)
                return true;

            return _sprint.IsPressed();
        }
    }
}
