/*
 * Waits for an external SetGameOverState call, then shows the hidden prompt and loads
 * nextSceneName when Q is pressed. The prompt label is set once to the localized GAMEOVER_PRESS_Q
 * string, with its current text as the fallback. That happens on the first of the WhenReady
 * callback or SetGameOverState that finds LanguageManager initialized.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class TransitionToGameOver : MonoBehaviour
{
    [Header("ゲームオーバー案内")]
    [SerializeField] private GameObject gameOverPromptUI; // 「Press Q」の画像やテキスト

    [Header("Settings")]
    [Tooltip("移動先のシーン名を正確に入力")]
    [SerializeField] private string nextSceneName = "HobgoblinGameOver"; // ゲームオーバー画面のシーン名

    private bool isReady = false; // Qキー入力待ち状態かどうか
    private TextMeshProUGUI gameOverPromptText; // GAMEOVER_PRESS_Q の翻訳済み文
    private bool promptLocalized = false; // 翻訳済み文に差し替え済みか

    private void Start()
    {
        Debug.Log($"✅ TransitionToGameOver is active in this scene. (Scene={SceneManager.GetActiveScene().name})");
        // 最初はPressQを隠す（言語設定が確定してから翻訳済みの文に差し替える）
        if (gameOverPromptUI != null)
        {
            gameOverPromptUI.SetActive(false);
        }
        // ApplyGameOverPromptText returns early if LanguageManager is not initialized. In that
        // case SetGameOverState gets another chance to replace the text.
        LanguageManager.WhenReady(ApplyGameOverPromptText);
    }

    private void Update()
    {
        // ゲームオーバー状態になり、かつQキーが押されたら遷移
        if (isReady && Input.GetKeyDown(KeyCode.Q))
        {
            Debug.Log($"🚀 Q pressed -> Loading GameOver Scene... ({nextSceneName})");
            // timeScale is global, so resetting it here keeps the next scene from starting with a
            // paused or slowed clock.
            Time.timeScale = 1f; // 一応戻しておく
            SceneManager.LoadScene(nextSceneName);
        }
    }

    // 外部呼び出し用のメソッド
    public void SetGameOverState()
    {
        Debug.Log("💀 GameOver state received. Waiting for Q key...");
        isReady = true;
        ApplyGameOverPromptText(); // 表示直前に翻訳済みへ
        if (gameOverPromptUI != null)
        {
            gameOverPromptUI.SetActive(true); // Q案内を表示
        }

        // 時間は止めない
        Time.timeScale = 1f;
    }

    // Qキー案内の文言を、そのプレイヤー言語の文字列で表示する
    private void ApplyGameOverPromptText()
    {
        // Once the text has been swapped, later calls stop here, so a language change afterwards
        // does not update the prompt.
        if (promptLocalized)
        {
            return;
        }

        if (!LanguageManager.IsInitialized)
        {
            return;
        }

        TextMeshProUGUI label = ResolvePromptText();
        if (label == null)
        {
            return;
        }

        label.text = LanguageManager.GetString(
            "UI",
            "GAMEOVER_PRESS_Q",
            label.text);
        promptLocalized = true;
    }

    private TextMeshProUGUI ResolvePromptText()
    {
        if (gameOverPromptText != null)
        {
            return gameOverPromptText;
        }

        if (gameOverPromptUI == null)
        {
            return null;
        }

        // Inactive children are searched too, which matters because Start hides the prompt object.
        // The result is cached for later calls.
        gameOverPromptText = gameOverPromptUI.GetComponentInChildren<TextMeshProUGUI>(true);
        return gameOverPromptText;
    }
}
