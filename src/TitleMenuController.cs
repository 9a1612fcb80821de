/*
 * Title menu that frees and shows the cursor when enabled and enables Continue only when zone 2 or
 * later is unlocked. New Game requests zone 1 and Continue requests the unlocked zone in
 * GameProgress, and both then load the gameplay scene by name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TitleMenuController : MonoBehaviour
{
    [SerializeField] string gameplaySceneName;

    [SerializeField] Button continueButton;

    void OnEnable()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    void Start()
    {
        RefreshContinueButton();
    }

    void RefreshContinueButton()
    {
        if (continueButton == null)
        {
            return;
        }

        int unlockedZone = GameProgress.GetUnlockedZone();

        // Zone1だけなら無効
        continueButton.interactable = unlockedZone >= 2;
    }

    public void StartNewGame()
    {
        GameProgress.RequestStartZone(1);
        LoadGameplayScene();
    }

    public void ContinueGame()
    {
        // Continue starts from whatever zone GetUnlockedZone returns, with no clamping here.
        GameProgress.RequestStartZone(GameProgress.GetUnlockedZone());
        LoadGameplayScene();
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    void LoadGameplayScene()
    {
        // With no scene name, the start-zone request is already recorded, but no scene loads.
        if (string.IsNullOrEmpty(gameplaySceneName))
        {
            Debug.LogError(
                "[TitleMenu] gameplaySceneName が未設定です",
                this
            );
            return;
        }

        SceneManager.LoadScene(gameplaySceneName);
    }
}
