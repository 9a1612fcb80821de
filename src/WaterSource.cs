/*
 * Lets the player turn a carried EmptyCup into a WaterCup by interacting. The interaction plays a
 * fill sound with a slightly random pitch and sets the altar objective. The prompt text is
 * localized and cached, and it is refreshed when the language is ready or changes.
 */
using UnityEngine;

/// <summary>
/// 水パイプ：アイテム不要の汎用共有ソース。空の容器を持っていれば受け取れる。
/// 空容器を持っていなければ何もしない。
/// </summary>
public class WaterSource : MonoBehaviour, IInteractable
{
    /// <summary>
    /// Prompt shown when the localized lookup has no entry.
    /// </summary>
    private const string InteractFallback = "E : Get Water";

    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip waterFillSE;
    /// <summary>
    /// Cached prompt. GetInteractText refills it if it is still empty.
    /// </summary>
    private string localizedInteractText;

    /// <summary>
    /// WhenReady fills the cached prompt once localization is available.
    /// </summary>
    private void OnEnable()
    {
        LanguageManager.LanguageChanged += OnLanguageChanged;
        LanguageManager.WhenReady(RefreshLocalizedInteractText);
    }

    private void OnDisable()
    {
        LanguageManager.LanguageChanged -= OnLanguageChanged;
    }

    private void OnLanguageChanged(string _)
    {
        RefreshLocalizedInteractText();
    }

    private void RefreshLocalizedInteractText()
    {
        localizedInteractText = LanguageManager.GetString(
            "Interaction",
            "GET_WATER",
            InteractFallback);
    }

    /// <summary>
    /// Makes sure an AudioSource exists, adding one if needed, and stops it from playing on load.
    /// </summary>
    private void Awake()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }
        }

        if (audioSource != null)
        {
            audioSource.playOnAwake = false;
        }
    }

    /// <summary>
    /// Only a carried EmptyCup allows interaction. A null interactor or carry state returns false.
    /// </summary>
    public bool CanInteract(PlayerInteractor interactor)
    {
        return interactor != null
            && interactor.CarryState != null
            && interactor.CarryState.HasItem(PlayerCarryState.CarryItemType.EmptyCup);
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
        if (!CanInteract(interactor))
        {
            return;
        }

        // The fill sound is skipped while the source is already playing, so repeated interactions
        // do not stack. The pitch varies by up to 5 percent either way.
        if (audioSource != null && waterFillSE != null && !audioSource.isPlaying)
        {
            audioSource.pitch = Random.Range(0.95f, 1.05f);
            audioSource.PlayOneShot(waterFillSE);
        }

        // Replaces the EmptyCup with a WaterCup. That makes CanInteract false until the player
        // holds an empty cup again.
        interactor.CarryState.SetItem(PlayerCarryState.CarryItemType.WaterCup);

        if (ObjectiveManager.Instance != null)
        {
            ObjectiveManager.Instance.SetObjective(
                "UI",
                "OBJECTIVE_DOUSE_ALTAR",
                "祭壇に水をかけよう");
        }
    }
}
