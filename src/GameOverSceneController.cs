/*
 * Controls leaving the game-over scene. Once OnIntroFinished is called, camera control is unlocked
 * and pressing Q restores normal time scale and loads the title scene. At start it also localizes
 * the control guide text as soon as the language manager is ready.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Playables;
using UnityEngine.InputSystem;
using TMPro;

public class GameOverSceneController : MonoBehaviour
{
    [SerializeField] private PlayableDirector director;

    [Header("Camera Switcher")]
    [SerializeField] private GameOverCameraSwitcher gameOverCameraSwitcher;

    [Header("操作案内")]
    [Tooltip("GameOver操作案内Canvas / GameOverControlGuide の TextMeshProUGUI を割り当てる")]
    [SerializeField] private TextMeshProUGUI controlGuideText;

    private bool canReturnToTitle = false;

    private void Start()
    {
        LanguageManager.WhenReady(ApplyControlGuideText);
    }

    private void ApplyControlGuideText()
    {
        if (controlGuideText == null) return;
        controlGuideText.text = LanguageManager.GetString("UI", "GAMEOVER_CONTROLS", controlGuideText.text);
    }

    public void OnIntroFinished()
    {
        if (gameOverCameraSwitcher != null)
        {
            gameOverCameraSwitcher.EnableCameraControl();
        }

        canReturnToTitle = true;
    }

    private void Update()
    {
        if (!canReturnToTitle) return;
        if (Keyboard.current == null) return;

        if (Keyboard.current.qKey.wasPressedThisFrame)
        {
            // Cleared first, so a press on a later frame can't start a second load.
            canReturnToTitle = false;

            // Time scale persists across scene loads, so it is reset here or the title scene would
            // start at whatever value the game over left.
            Time.timeScale = 1f;

            SceneManager.LoadScene("TitleScene");
        }
    }
}
