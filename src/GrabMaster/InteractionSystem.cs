/*
 * Each frame casts a ray from the main camera's screen centre, calls Interact on a hit
 * IInteractable when the grab input fires, and raises an event only when the in-range status
 * flips.
 */
using UnityEngine;

namespace GrabMaster
{
    [RequireComponent(typeof(IGrabInput))]
    public class InteractionSystem : MonoBehaviour
    {
        [Header("Interact Settings")]
        [SerializeField] LayerMask interactableLayer;
        [SerializeField] float maxDistance = 3f;

        IGrabInput inputHandler;
        bool lastInRange = false;

        void Awake()
        {
            inputHandler = GetComponent<IGrabInput>();
        }

        void Update()
        {
            bool inRange = false;
            if (Physics.Raycast(Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f)),
                                out var hit, maxDistance, interactableLayer))
            {
                if (hit.collider.TryGetComponent<IInteractable>(out var interactable))
                {
                    inRange = true;

                    // Uses the grab press, so the same key grabs and interacts.
                    if (inputHandler.GrabPressed())
                        interactable.Interact();
                }
            }

            // Comparing with the last frame keeps listeners from hearing the same state every
            // frame.
            if (inRange != lastInRange)
            {
                lastInRange = inRange;
                GrabEvents.RaiseInteractableInRangeChanged(inRange);
            }
        }
    }
}
