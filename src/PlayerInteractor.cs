/*
 * Update runs FindTarget, the CanInteract check, ShowPrompt and the key check in that order every
 * frame. It passes this interactor to the target, so the target can read CarryState. ShowPrompt
 * hides the prompt object whenever the text is null or empty. A usable target that returns an
 * empty prompt therefore shows nothing but still responds to the key.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Finds the IInteractable the player's camera looks at within reach on the Interactable layer,
/// shows its prompt while it can be used, and calls Interact on the interact key.
/// </summary>
public class PlayerInteractor : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Camera playerCamera;
    [SerializeField] private PlayerCarryState carryState;
    [SerializeField] private TextMeshProUGUI promptText;

    [Header("Settings")]
    [SerializeField] private float interactDistance = 2.5f;
    [SerializeField] private Key interactKey = Key.E;

    private int interactableMask;

    public PlayerCarryState CarryState => carryState;

    private void Awake()
    {
        if (!playerCamera) playerCamera = GetComponentInChildren<Camera>();
        if (!carryState) carryState = GetComponentInParent<PlayerCarryState>();
        interactableMask = LayerMask.GetMask("Interactable");
        ShowPrompt(null);
    }

    private void Update()
    {
        IInteractable target = FindTarget();

        // 使えない対象はプロンプトも入力も無し
        if (target == null || !target.CanInteract(this))
        {
            ShowPrompt(null);
            return;
        }

        ShowPrompt(target.GetInteractText(this));

        if (Keyboard.current[interactKey].wasPressedThisFrame)
        {
            Debug.Log("[Interactor] Interact: " + ((Component)target).name);
            target.Interact(this);
        }
    }

    private IInteractable FindTarget()
    {
        Transform cam = playerCamera.transform;
        // The mask limits the ray to the Interactable layer, so colliders on other layers do not
        // block it. Trigger colliders are skipped, and only the nearest remaining hit counts.
        if (!Physics.Raycast(cam.position, cam.forward, out RaycastHit hit, interactDistance, interactableMask, QueryTriggerInteraction.Ignore))
        {
            return null;
        }
        // Searching the parents lets the collider sit on a child of the object that implements
        // IInteractable.
        return hit.collider.GetComponentInParent<IInteractable>();
    }

    private void ShowPrompt(string text)
    {
        if (promptText == null) return;
        promptText.text = text ?? string.Empty;
        promptText.gameObject.SetActive(!string.IsNullOrEmpty(text));
    }
}
