/*
 * Acts as an interactable door that checks the Zone2 puzzle state for the altar key each time it
 * is used. GetInteractText shows one of two localized prompts depending on the key, and these are
 * cached and refreshed whenever the language changes. Interact without the key only sets an
 * objective and leaves the door usable. With the key, OpenDoor deactivates the listed objects
 * once, sets the next objective, and the isOpen flag then blocks all further interaction.
 */
using UnityEngine;

/// <summary>
/// Zone2 祭壇鍵を所持していれば、E キーで鍵付き扉（KeyDoor）を開ける。
/// 鍵がなければ案内テキストを表示するだけ。
/// 扉オブジェクトは Inspector で設定（後から Animation に差し替えやすいよう配列）。
/// </summary>
public class Zone2KeyDoorController : MonoBehaviour, IInteractable
{
    [Header("Zone2 State")]
    [SerializeField] private Zone2PuzzleState puzzleState;

    [Header("Door (Blockout)")]
    [Tooltip("開錠時に SetActive(false) する扉オブジェクト。後から Animation 差し替えしやすいよう配列にする")]
    [SerializeField] private GameObject[] doorObjectsToDisable;

    [Header("Prompt Text")]
    [SerializeField] private string lockedInteractText = "E : Examine Door";
    [SerializeField] private string unlockedInteractText = "E : Open Door";

    [Header("Objective (Optional)")]
    [SerializeField] private ObjectiveManager objectiveManager;
    [SerializeField] private string lockedObjectiveText = "扉を開けるには鍵が必要だ";
    [SerializeField] private string openedObjectiveText = "先へ進もう";

    /// <summary>
    /// This is never reset, so once the door opens CanInteract stays false for the life of the
    /// component.
    /// </summary>
    private bool isOpen;
    private string localizedLockedText;
    private string localizedUnlockedText;

    private void OnEnable()
    {
        LanguageManager.LanguageChanged += OnLanguageChanged;
        // RefreshLocalizedInteractTexts is also handed to LanguageManager.WhenReady, so the cache
        // can be filled without waiting for a language change.
        LanguageManager.WhenReady(RefreshLocalizedInteractTexts);
    }

    private void OnDisable()
    {
        LanguageManager.LanguageChanged -= OnLanguageChanged;
    }

    private void OnLanguageChanged(string _)
    {
        RefreshLocalizedInteractTexts();
    }

    private void RefreshLocalizedInteractTexts()
    {
        localizedLockedText = LanguageManager.GetString("Interaction", "EXAMINE_DOOR", lockedInteractText);
        localizedUnlockedText = LanguageManager.GetString("Interaction", "OPEN_DOOR", unlockedInteractText);
    }

    private void Awake()
    {
        // The shared Instance is preferred over a scene search. HasKey repeats this lookup because
        // the state may not exist yet when Awake runs.
        if (puzzleState == null)
            puzzleState = Zone2PuzzleState.Instance != null ? Zone2PuzzleState.Instance : FindObjectOfType<Zone2PuzzleState>();
        if (objectiveManager == null)
            objectiveManager = ObjectiveManager.Instance;
    }

    public bool CanInteract(PlayerInteractor interactor)
    {
        return !isOpen && interactor != null;
    }

    public string GetInteractText(PlayerInteractor interactor)
    {
        // Refills the cache if either text is still empty, which covers prompts requested before
        // any refresh has run.
        if (string.IsNullOrEmpty(localizedLockedText) || string.IsNullOrEmpty(localizedUnlockedText))
            RefreshLocalizedInteractTexts();

        return HasKey() ? localizedUnlockedText : localizedLockedText;
    }

    public void Interact(PlayerInteractor interactor)
    {
        if (!CanInteract(interactor))
            return;

        // The door stays closed and interactable here, so each attempt without the key sets the
        // objective again.
        if (!HasKey())
        {
            if (!string.IsNullOrEmpty(lockedObjectiveText))
                SetObjective("UI", "OBJECTIVE_NEED_KEY", lockedObjectiveText);
            Debug.Log("[Zone2KeyDoor] 鍵がないため開かない", this);
            return;
        }

        OpenDoor();
    }

    private bool HasKey()
    {
        if (puzzleState == null)
            puzzleState = Zone2PuzzleState.Instance != null ? Zone2PuzzleState.Instance : FindObjectOfType<Zone2PuzzleState>();
        return puzzleState != null && puzzleState.HasAltarKey;
    }

    private void OpenDoor()
    {
        // The second guard keeps the objects and objective from being processed twice if OpenDoor
        // is reached again.
        if (isOpen)
            return;

        isOpen = true;

        if (doorObjectsToDisable != null)
        {
            for (int i = 0; i < doorObjectsToDisable.Length; i++)
            {
                // Null slots in the array are skipped, so gaps in the Inspector list do no harm.
                if (doorObjectsToDisable[i] != null)
                    doorObjectsToDisable[i].SetActive(false);
            }
        }

        if (!string.IsNullOrEmpty(openedObjectiveText))
            SetObjective("UI", "OBJECTIVE_PROCEED", openedObjectiveText);

        Debug.Log("[Zone2KeyDoor] 鍵扉を開けた", this);
    }

    private void SetObjective(string table, string key, string fallback)
    {
        if (string.IsNullOrEmpty(key) && string.IsNullOrEmpty(fallback))
            return;

        // The manager is looked up again here in case it did not exist yet when Awake ran.
        if (objectiveManager == null)
            objectiveManager = ObjectiveManager.Instance;
        if (objectiveManager != null)
            objectiveManager.SetObjective(table, key, fallback);
    }
}
