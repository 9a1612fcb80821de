/*
 * Tracks the total mass of rigidbodies inside its trigger, counting each body once however many of
 * its colliders overlap, and each frame compares that total with activationWeight. Rising to it
 * fires the activate event, moves the visual down and plays a sound; dropping below reverses all
 * three. Each change replaces the running visual coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace GrabMaster
{
    public class PressurePlate : MonoBehaviour
    {
        [SerializeField] Vector3 pressedOffset = new Vector3(0f, -0.1f, 0f);
        [SerializeField] float moveSpeed = 5f;
        [Header("Visual Settings")]
        [SerializeField, Tooltip("The plate visual that will move when pressed")]
        private Transform plateVisual;

        [Header("Pressure Plate Audio")]
        [SerializeField] AudioEventPlayer audioPlayer;
        [SerializeField] AudioClipSettings pressSound;
        [SerializeField] AudioClipSettings releaseSound;

        [Header("Activation Weight")]
        [SerializeField, Tooltip("Minimum total weight to activate the plate")]
        private float activationWeight = 5f;

        [Header("Activations")]
        [SerializeField] private UnityEvent onPlateActivated;
        [SerializeField] private UnityEvent onPlateDeactivated;
        private Vector3 initialLocalPos;

        private Coroutine visualMoveRoutine;
        /// <summary>
        /// Sum of the tracked bodies' masses, kept in step with the list by the trigger handlers.
        /// </summary>
        private float currentWeight = 0f;
        private bool isActive = false;

        /// <summary>
        /// Holds a body once per overlapping collider, which tells the exit handler when its last
        /// collider left.
        /// </summary>
        private List<Rigidbody> trackedRigidbodies = new List<Rigidbody>();


        void Start()
        {
            // Without a visual this stays zero, but then nothing moves.
            if (plateVisual != null)
            {
                initialLocalPos = plateVisual.localPosition;
            }
        }

        void OnTriggerEnter(Collider other)
        {
            Rigidbody rb = other.attachedRigidbody;
            // The list holds the body once per collider inside, and its mass counts once.
            if (rb != null)
            {
                // For a body with two colliders, the first entry adds its mass and the second only
                // adds a list entry.
                if (!trackedRigidbodies.Contains(rb))
                    currentWeight += rb.mass;
                trackedRigidbodies.Add(rb);
            }
        }

        void OnTriggerExit(Collider other)
        {
            Rigidbody rb = other.attachedRigidbody;
            // Only tracked bodies are subtracted, and only when their last collider leaves,
            // keeping the weight from going below the sum of bodies present.
            if (rb != null && trackedRigidbodies.Remove(rb) && !trackedRigidbodies.Contains(rb))
            {
                currentWeight -= rb.mass;
            }
        }

        void Update()
        {
            CheckPlateActivation();
        }

        private void CheckPlateActivation()
        {
            // With the default 5: bodies of mass 3 and 3 total 6 and activate; when one leaves, 3
            // is below 5 and the plate deactivates.
            if (!isActive && currentWeight >= activationWeight)
            {
                ActivatePlate();
            }
            else if (isActive && currentWeight < activationWeight)
            {
                DeactivatePlate();
            }
        }

        private void ActivatePlate()
        {
            isActive = true;
            onPlateActivated?.Invoke();

            // Animate visual
            AnimatePlateVisual(true);
            // Play press sound
            audioPlayer?.PlayClip(pressSound);
        }

        private void DeactivatePlate()
        {
            isActive = false;
            onPlateDeactivated?.Invoke();

            // Animate visual back to rest
            AnimatePlateVisual(false);
            // Play release sound
            audioPlayer?.PlayClip(releaseSound);
        }

        private void AnimatePlateVisual(bool pressed)
        {
            if (plateVisual == null)
                return;

            Vector3 targetPos = pressed
                ? initialLocalPos + pressedOffset
                : initialLocalPos;

            // Stopping the old move lets a quick press-release reversal start from the current
            // position instead of two coroutines moving the visual.
            if (visualMoveRoutine != null)
            {
                StopCoroutine(visualMoveRoutine);
            }
            visualMoveRoutine = StartCoroutine(MovePlateVisual(targetPos));
        }

        IEnumerator MovePlateVisual(Vector3 targetPos)
        {
            if (plateVisual == null) yield break;

            while (Vector3.Distance(plateVisual.localPosition, targetPos) > 0.001f)
            {
                plateVisual.localPosition =
                    Vector3.Lerp(plateVisual.localPosition, targetPos, Time.deltaTime * moveSpeed);
                yield return null;
            }

            // The loop ends within 0.001, so this snaps to the exact target.
            plateVisual.localPosition = targetPos;
        }
    }
}
