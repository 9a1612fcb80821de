/*
 * Implements the grab input with legacy keys and axes: press-once events for grab, throw and push,
 * held state for throw and rotate, and raw axes for rotation and scroll.
 */
using UnityEngine;

namespace GrabMaster
{
    public class LegacyGrabInput : MonoBehaviour, IGrabInput
    {
        [Header("Interaction Keys")]
        [SerializeField] KeyCode grabKey = KeyCode.E;
        [SerializeField] KeyCode throwKey = KeyCode.Mouse0;
        [SerializeField] KeyCode rotateKey = KeyCode.Mouse1;
        [SerializeField] KeyCode pushKey = KeyCode.G;

        [Header("Mouse Input Axes")]
        [SerializeField] private string MouseX = "Mouse X";
        [SerializeField] private string MouseY = "Mouse Y";
        [SerializeField] private string MouseScroll = "Mouse ScrollWheel";

        public bool GrabPressed() => Input.GetKeyDown(grabKey);
        /// <summary>
        /// ThrowPressed fires once on the press frame and ThrowHeld stays true while that same key
        /// is down, so one key reports both.
        /// </summary>
        public bool ThrowPressed() => Input.GetKeyDown(throwKey);
        public bool ThrowHeld() => Input.GetKey(throwKey);
        public bool RotateHeldPressed() => Input.GetKey(rotateKey);
        public Vector2 GetRotationInput() => new Vector2(Input.GetAxis(MouseX), Input.GetAxis(MouseY));
        public bool PushPressed() => Input.GetKeyDown(pushKey);
        public float GetScrollDelta() => Input.GetAxis(MouseScroll);
    }
}
