/*
 * Shows a hint panel when the player enters the trigger and hides it again on exit unless
 * hideOnExit is off. On each entry the label text is looked up again through localization. The
 * entry also sets a hint objective, either once or on every entry depending on oneShotObjective.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Zone3 通路の分岐付近で壁画ヒントUIを表示する。
/// プレイヤーがトリガーに入ると UI を有効化。
/// トリガーコライダー（isTrigger）を配置して使う。
/// </summary>
[RequireComponent(typeof(Collider))]
public class Zone3HintTrigger : MonoBehaviour
{
    [Header("Hint UI")]
    [SerializeField] private GameObject hintUI;
    [SerializeField] private TextMeshProUGUI hintLabel;
    [TextArea(2, 6)]
    [SerializeField] private string hintText =
        "壁画を見ろ。\n右（南）の通路が正しい道。\n真っ直ぐは行き止まりだ。";

    [Header("Options")]
    [SerializeField] private bool hideOnExit = true;

    [Header("Objective")]
    [SerializeField] private ObjectiveManager objectiveManager;
    [SerializeField] private string objectiveOnHint = "ヒントを頼りに進め";
    [SerializeField] private bool oneShotObjective = true;

    private bool objectiveApplied;
    private Collider triggerCol;

    private void Awake()
    {
        triggerCol = GetComponent<Collider>();
        if (triggerCol != null)
            triggerCol.isTrigger = true;

        // Starts hidden so the panel appears only through the trigger.
        if (hintUI != null)
            hintUI.SetActive(false);

        if (objectiveManager == null)
            objectiveManager = ObjectiveManager.Instance;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        if (hintLabel != null)
        {
            // The fallback is the Inspector text if it is set, and otherwise whatever the label
            // already shows, so a missing localization key never blanks the label.
            string fallback = !string.IsNullOrEmpty(hintText) ? hintText : hintLabel.text;
            hintLabel.text = LanguageManager.GetString("Tutorial", "ZONE3_MURAL_HINT", fallback);
        }

        if (hintUI != null)
            hintUI.SetActive(true);

        // With oneShotObjective off the flag is never set, so every entry overwrites whatever
        // objective is current.
        if (!objectiveApplied && !string.IsNullOrEmpty(objectiveOnHint))
        {
            if (objectiveManager == null)
                objectiveManager = ObjectiveManager.Instance;
            if (objectiveManager != null)
                objectiveManager.SetObjective("UI", "OBJECTIVE_FOLLOW_HINT", objectiveOnHint);

            if (oneShotObjective)
                objectiveApplied = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // With hideOnExit off, the panel stays visible after the player leaves.
        if (!hideOnExit)
            return;
        if (!other.CompareTag("Player"))
            return;

        if (hintUI != null)
            hintUI.SetActive(false);
    }
}
