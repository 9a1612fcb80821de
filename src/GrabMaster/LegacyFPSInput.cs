/*
 * Supplies movement, look, jump, crouch and sprint from the legacy Input Manager, reading the
 * named axes and buttons and the fixed keys.
 */
using UnityEngine;

namespace GrabMaster
{
    public class LegacyFPSInput : MonoBehaviour, IFPSInput
    {
        [Header("Movement Axis Names")]
        [SerializeField] private string horizontalAxis = "Horizontal";
        [SerializeField] private string verticalAxis = "Vertical";

        [Header("Look Axis Names")]
        [SerializeField] private string mouseX = "Mouse X";
        [SerializeField] private string mouseY = "Mouse Y";

        [Header("Action Input Names")]
        [SerializeField] private string jumpButton = "Jump";

        [Header("Keys")]
        [SerializeField] KeyCode crouchKey = KeyCode.LeftControl;
        [SerializeField] KeyCode sprintKey = KeyCode.LeftShift;

        /// <summary>
        /// Keyboard axes give -1..1 per component, smoothed by the Input Manager's axis settings.
        /// </summary>
        public Vector2 GetMoveInput() =>
            new Vector2(
                Input.GetAxis(horizontalAxis),
                Input.GetAxis(verticalAxis)
            );

        /// <summary>
        /// Mouse axes give this frame's movement scaled by sensitivity, not clamped to -1..1.
        /// </summary>
        public Vector2 GetLookInput() =>
            new Vector2(
                Input.GetAxis(mouseX),
                Input.GetAxis(mouseY)
            );

        /// <summary>
        /// Jump and crouch are true only on the frame of the press, while sprint stays true as long
        /// as its key is held.
        /// </summary>
        public bool JumpPressed() => Input.GetButtonDown(jumpButton);

        public bool CrouchPressed() => Input.GetKeyDown(crouchKey);
        public bool IsSprinting() => Input.GetKey(sprintKey);
    }
}
