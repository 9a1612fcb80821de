/*
 * Keeps the table, key and fallback of the current objective so the label can be rebuilt later.
 * SetObjective stores them and calls Show, which looks the text up through
 * LanguageManager.GetString. While the component is enabled it listens for language changes and
 * rebuilds the text unless there is no key. Instance is set in Awake and cleared on destroy only
 * if it still points here.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Shows the current objective (a table key with a fallback) in its label, and shows it again in
/// the new language when the language changes.
/// </summary>
public class ObjectiveManager : MonoBehaviour
{
    public static ObjectiveManager Instance { get; private set; }

    [SerializeField] private TextMeshProUGUI headerText;
    [SerializeField] private TextMeshProUGUI objectiveText;

    private string currentTable;
    private string currentKey;
    private string currentFallback;

    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        LanguageManager.LanguageChanged += OnLanguageChanged;
    }

    private void OnDisable()
    {
        LanguageManager.LanguageChanged -= OnLanguageChanged;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void SetObjective(string table, string key, string fallback)
    {
        currentTable = table;
        currentKey = key;
        currentFallback = fallback;
        Show();
        Debug.Log($"[Objective] {objectiveText.text}");
    }

    public void ClearObjective()
    {
        currentKey = null;
        if (headerText != null) headerText.text = string.Empty;
        objectiveText.text = string.Empty;
    }

    private void OnLanguageChanged(string language)
    {
        // A null key means no objective has been set yet or it was cleared, so a language change
        // leaves the empty labels as they are.
        if (currentKey != null)
        {
            Show();
        }
    }

    private void Show()
    {
        // The header's own current text is its fallback, so a missing catalog entry leaves
        // whatever the header already showed.
        if (headerText != null) headerText.text = LanguageManager.GetString(LocalizationTables.UI, LocalizationKeys.ObjectiveHeader, headerText.text);
        objectiveText.text = LanguageManager.GetString(currentTable, currentKey, currentFallback);
    }
}
