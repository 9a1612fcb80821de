/*
 * Shows one of three crosshairs based on whether a grabbable or interactable is in range and
 * whether something is held, keeping those flags from the static GrabEvents events. It subscribes
 * in OnEnable, unsubscribes in OnDisable, and can survive scene loads as a single instance.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GrabMaster
{
    public class UIManager : MonoBehaviour
    {
        [Header("Crosshair Sprites")]
        [SerializeField] private GameObject defaultCrosshair;
        [SerializeField] private GameObject openHandCrosshair;
        [SerializeField] private GameObject closedHandCrosshair;

        [Header("Persistence")]
        [SerializeField, Tooltip("Keep this UIManager alive across scene loads?")]
        private bool persistBetweenScenes = false;

        private bool isInRange;
        private bool isHolding;
        private bool isInteractable;
        /// <summary>
        /// Only set when persistBetweenScenes is on; otherwise several managers may coexist.
        /// </summary>
        private static UIManager _instance;
        private void Awake()
        {
            if (persistBetweenScenes)
            {
                if (_instance == null)
                {
                    _instance = this;
                    DontDestroyOnLoad(gameObject);
                }
                else if (_instance != this)
                {
                    // A later persistent copy removes itself, so the first one and its crosshair
                    // references stay.
                    Destroy(gameObject);
                    return;
                }

            }
        }

        private void OnEnable()
        {
            GrabEvents.OnGrabbableInRangeChanged += HandleRangeChanged;
            GrabEvents.OnHoldingChanged += HandleHoldingChanged;
            GrabEvents.OnInteractableInRangeChanged += HandleInteractableChanged;
            // Applying the stored flags here makes the crosshairs correct right after enabling,
            // before any event arrives.
            UpdateCursor();
        }

        private void OnDisable()
        {
            // The events are static and outlive this object, so attached handlers would keep
            // calling into a disabled or destroyed manager.
            GrabEvents.OnGrabbableInRangeChanged -= HandleRangeChanged;
            GrabEvents.OnHoldingChanged -= HandleHoldingChanged;
            GrabEvents.OnInteractableInRangeChanged -= HandleInteractableChanged;
            
        }

        private void HandleRangeChanged(bool inRange)
        {
            isInRange = inRange;
            UpdateCursor();
        }

        private void HandleHoldingChanged(bool holding)
        {
            isHolding = holding;
            UpdateCursor();
        }
        private void HandleInteractableChanged(bool canInteract)
        {
            isInteractable = canInteract;
            UpdateCursor();
        }

        /// <summary>
        /// Exactly one crosshair is active in each case: holding shows closed; otherwise being in
        /// range of either kind shows open; with no flag set, default.
        /// </summary>
        private void UpdateCursor()
        {
            // Default
            defaultCrosshair.SetActive(!isInRange && !isHolding && !isInteractable);
            // Open when in‐range but not holding (or is a lever)
            openHandCrosshair.SetActive((isInRange || isInteractable) && !isHolding);
            // Closed when actually holding
            closedHandCrosshair.SetActive(isHolding);
        }
    }
}
