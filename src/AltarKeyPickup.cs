/*
 * Handles a one-time key pickup. When a player interactor uses it, it reports the key to the zone
 * 2 puzzle state, replaces the current objective, can start a forced chase on an enemy, and can
 * hide itself. The prompt text follows the current language through LanguageManager events.
 * Missing references are looked up again at interaction time in case Awake found nothing.
 */
using UnityEngine;

/// <summary>
/// ゾーン2 祭壇の鍵の取得処理。
/// 取得時にパズル状態を更新し、次の目標を表示して追跡を開始する。
/// </summary>
public class AltarKeyPickup : MonoBehaviour, IInteractable
{
    [Header("Zone2 State")]
    [SerializeField] private Zone2PuzzleState puzzleState;

    [Header("Chase (Optional)")]
    [SerializeField] private EnemyEventChase chaseEnemy;

    [Header("Objective (Optional)")]
    [SerializeField] private ObjectiveManager objectiveManager;

    [Header("Pickup")]
    [SerializeField] private bool deactivateOnPickup = true;
    [SerializeField] private string objectiveAfterPickup = "鍵を使って扉を開ける";

    // LanguageManager から取得できない場合の表示
    private const string InteractFallback = "E : Get Key";
    /// <summary>
    /// Set on the first successful Interact and never cleared, so CanInteract rejects every later
    /// attempt.
    /// </summary>
    private bool pickedUp;

    // ローカライズ済みの表示テキスト
    private string localizedInteractText;

    void OnEnable()
    {
        LanguageManager.LanguageChanged += OnLanguageChanged;
        LanguageManager.WhenReady(RefreshLocalizedInteractText);
    }

    void OnDisable()
    {
        LanguageManager.LanguageChanged -= OnLanguageChanged;
    }

    void OnLanguageChanged(string lang)
    {
        RefreshLocalizedInteractText();
    }

    void RefreshLocalizedInteractText()
    {
        localizedInteractText = LanguageManager.GetString("Interaction", "GET_KEY", InteractFallback);
    }

    void Awake()
    {
        if (puzzleState == null)
        {
            puzzleState = Zone2PuzzleState.Instance != null
                ? Zone2PuzzleState.Instance
                : FindObjectOfType<Zone2PuzzleState>();
        }

        if (objectiveManager == null)
        {
            objectiveManager = ObjectiveManager.Instance;
        }
    }

    public bool CanInteract(PlayerInteractor interactor)
    {
        return !pickedUp && interactor != null;
    }

    public string GetInteractText(PlayerInteractor interactor)
    {
        // This lazy refresh covers a prompt requested before any language callback has filled in
        // the text.
        if (string.IsNullOrEmpty(localizedInteractText)) RefreshLocalizedInteractText();
        return localizedInteractText;
    }

    public void Interact(PlayerInteractor interactor)
    {
        if (!CanInteract(interactor)) return;

        // Marked before any side effect, so a repeated call during the same pickup fails the
        // CanInteract check.
        pickedUp = true;

        // ゾーン2 状態に鍵の取得を通知
        if (puzzleState == null)
        {
            // Same lookup as Awake, repeated because the puzzle state may not have existed yet
            // when Awake ran.
            puzzleState = Zone2PuzzleState.Instance != null
                ? Zone2PuzzleState.Instance
                : FindObjectOfType<Zone2PuzzleState>();
        }

        if (puzzleState != null)
        {
            puzzleState.AcquireAltarKey();
        }
        else
        {
            Debug.LogWarning("[AltarKeyPickup] Zone2PuzzleState が未設定です", this);
        }

        // 次のゴール表示
        if (!string.IsNullOrEmpty(objectiveAfterPickup))
        {
            if (objectiveManager == null)
            {
                objectiveManager = ObjectiveManager.Instance;
            }

            if (objectiveManager != null)
            {
                // An empty objectiveAfterPickup skips this block, so the previous objective stays
                // on screen.
                objectiveManager.SetObjective("UI", "OBJECTIVE_USE_KEY", objectiveAfterPickup);
            }
        }

        // 鍵取得と同時に強制追跡開始
        if (chaseEnemy != null)
        {
            chaseEnemy.StartForcedChase();
        }

        if (deactivateOnPickup)
        {
            // Deactivating also runs OnDisable, which detaches the language handler.
            gameObject.SetActive(false);
        }
    }
}
