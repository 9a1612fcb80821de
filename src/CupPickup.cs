/*
 * Lets an empty-handed player pick up a cup through the interaction system. Pickup sets the
 * carried item to EmptyCup and moves the objective to the water-filling text. The prompt string is
 * cached from LanguageManager, refreshed whenever the language changes, and reloaded lazily if it
 * is still empty when asked for.
 */
using UnityEngine;

public class CupPickup : MonoBehaviour, IInteractable
{
    [SerializeField] private bool destroyOnPickup = true;

    private const string InteractFallback = "E : Get Cup";
    private string localizedInteractText;

    private void OnEnable()
    {
        // The handler is removed again in OnDisable, so a disabled or destroyed cup stops
        // refreshing.
        LanguageManager.LanguageChanged += OnLanguageChanged;
        LanguageManager.WhenReady(RefreshLocalizedInteractText);
    }

    private void OnDisable()
    {
        LanguageManager.LanguageChanged -= OnLanguageChanged;
    }

    private void OnLanguageChanged(string language)
    {
        RefreshLocalizedInteractText();
    }

    private void RefreshLocalizedInteractText()
    {
        // The third argument is the text used when no localized entry is returned.
        localizedInteractText = LanguageManager.GetString("Interaction", "GET_CUP", InteractFallback);
    }

    public bool CanInteract(PlayerInteractor interactor)
    {
        if (interactor == null) return false;
        if (interactor.CarryState == null) return false;

        // A null interactor or carry state returns false, and only an empty hand allows pickup.
        return interactor.CarryState.CurrentItem == PlayerCarryState.CarryItemType.None;
    }

    public string GetInteractText(PlayerInteractor interactor)
    {
        if (string.IsNullOrEmpty(localizedInteractText))
        {
            RefreshLocalizedInteractText();
        }

        return localizedInteractText;
    }

    public void Interact(PlayerInteractor interactor)
    {
        // The check is repeated so a direct call cannot overwrite an item already being carried.
        if (!CanInteract(interactor)) return;

        interactor.CarryState.SetItem(PlayerCarryState.CarryItemType.EmptyCup);

        if (ObjectiveManager.Instance != null)
        {
            ObjectiveManager.Instance.SetObjective(
                "UI",
                "OBJECTIVE_FILL_WATER",
                "水源で水を汲もう"
            );
        }

        if (destroyOnPickup)
        {
            // Destroying the cup removes it for good, while deactivating keeps the object around
            // for later reactivation.
            Destroy(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
