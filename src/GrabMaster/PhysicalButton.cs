/*
 * An interactable button that fires its event on each press, or only on the first when repeats are
 * off, and animates its visual down by an offset, pauses and eases back.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace GrabMaster
{
    public class PhysicalButton : MonoBehaviour, IInteractable
    {
        [Header("Trigger Settings")]
        [SerializeField, Tooltip("Whether this button can be pressed more than once")]
        private bool allowMultiplePresses = true;

        [SerializeField] Vector3 pressedOffset = new Vector3(0f, -0.02f, 0f);
        [SerializeField] float moveSpeed = 10f;


        [Header("Visual Settings")]
        [SerializeField, Tooltip("Visual movement when pressed")]
        private Transform buttonVisual;

        [Header("Events")]
        [SerializeField] private UnityEvent onButtonPressed;


        private bool isPressed = false;
        private Vector3 initialLocalPos;


        void Awake()
        {
            // Without an assigned visual, the button's own transform moves.
            if (buttonVisual == null)
            {
                buttonVisual = transform;
            }
            initialLocalPos = buttonVisual.localPosition;

        }

        public void Interact()
        {
            PressButton();
        }

        public void PressButton()
        {
            // isPressed is never reset, so with repeats off only the very first press counts.
            if (isPressed && !allowMultiplePresses)
                return;

            isPressed = true;

            onButtonPressed?.Invoke();

            // Stopping the running animation lets a repeat press restart it from wherever the
            // visual is now.
            StopAllCoroutines();
            StartCoroutine(AnimateButtonDown());
        }

        IEnumerator AnimateButtonDown()
        {
            Vector3 pressed = initialLocalPos + pressedOffset;

            // Lerp with t = deltaTime × moveSpeed closes a fixed fraction per frame: at 60 fps and
            // speed 10, about a sixth of the remaining gap, until within 0.001.
            while (Vector3.Distance(buttonVisual.localPosition, pressed) > 0.001f)
            {
                buttonVisual.localPosition =
                    Vector3.Lerp(buttonVisual.localPosition, pressed, Time.deltaTime * moveSpeed);
                yield return null;
            }

            yield return new WaitForSeconds(0.1f);

            while (Vector3.Distance(buttonVisual.localPosition, initialLocalPos) > 0.001f)
            {
                buttonVisual.localPosition =
                    Vector3.Lerp(buttonVisual.localPosition, initialLocalPos, Time.deltaTime * moveSpeed);
                yield return null;
            }
        }

    }
}
