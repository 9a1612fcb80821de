/*
 * Plays the demo ending once BeginDemoEnd is called. A coroutine locks player input, freezes the
 * event enemy, disables the listed objects, clears the objective and fills in localized texts. It
 * then fades in a blackout and a message, and waits for Enter or a timeout before loading the
 * title scene. Fades and the timer use unscaled time, so they still advance while Time.timeScale
 * is zero. The time scale is reset to 1 just before the scene load.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DemoEndController : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private Canvas demoEndCanvas;
    [SerializeField] private CanvasGroup blackoutGroup;
    [SerializeField] private CanvasGroup messageGroup;
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text fullVersionText;
    [SerializeField] private TMP_Text returnText;

    [Header("Timing")]
    [SerializeField] private float blackoutDuration = 1f;
    [SerializeField] private float messageFadeDuration = 0.5f;
    [SerializeField] private float autoReturnDelay = 6f;
    [SerializeField] private string titleSceneName = "TitleScene";

    [Header("Player / Enemy")]
    [SerializeField] private PlayerStateController playerState;
    [SerializeField] private EnemyEventChase eventEnemy;
    [SerializeField] private GameObject[] disableOnEnd;

    private bool started;

    private void Awake()
    {
        if (demoEndCanvas != null)
        {
            // The canvas stays hidden until the ending sequence turns it on.
            demoEndCanvas.gameObject.SetActive(false);
        }
    }

    public void BeginDemoEnd()
    {
        // Repeated calls are ignored, so only one ending coroutine ever runs.
        if (started) return;
        started = true;
        StartCoroutine(DemoEndRoutine());
    }

    private IEnumerator DemoEndRoutine()
    {
        // Defers all of the work to the frame after BeginDemoEnd is called.
        yield return null;

        LockPlayer();

        if (eventEnemy != null)
        {
            eventEnemy.FreezeCompletely();
        }

        DisableRegisteredObjects();

        if (ObjectiveManager.Instance != null)
        {
            ObjectiveManager.Instance.ClearObjective();
        }

        ApplyLocalizedTexts();
        // Both alphas are zeroed before the canvas is activated, so it never shows a frame at the
        // alphas it last had.
        ResetCanvasGroups();

        if (demoEndCanvas != null)
        {
            demoEndCanvas.gameObject.SetActive(true);
        }

        // The fades run one after the other: with the defaults, the message starts fading in after
        // the 1s blackout and is fully shown at 1.5s.
        yield return FadeCanvasGroup(blackoutGroup, 0f, 1f, blackoutDuration);
        yield return FadeCanvasGroup(messageGroup, 0f, 1f, messageFadeDuration);

        float elapsed = 0f;
        // A negative delay is clamped to zero, which skips the loop and loads the title
        // immediately after the fades.
        float delay = Mathf.Max(0f, autoReturnDelay);

        while (elapsed < delay)
        {
            // Enter is checked before time is added, so a press on the first frame returns without
            // waiting.
            if (WasEnterPressed())
            {
                break;
            }

            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        Time.timeScale = 1f;
        // A null or empty scene name falls back to "TitleScene".
        SceneManager.LoadScene(string.IsNullOrEmpty(titleSceneName) ? "TitleScene" : titleSceneName);
    }

    private void LockPlayer()
    {
        if (playerState == null) return;

        playerState.SetCanMove(false);
        playerState.SetCanLook(false);
        playerState.SetCanHeadBob(false);
    }

    private void DisableRegisteredObjects()
    {
        if (disableOnEnd == null) return;

        for (int i = 0; i < disableOnEnd.Length; i++)
        {
            if (disableOnEnd[i] != null)
            {
                disableOnEnd[i].SetActive(false);
            }
        }
    }

    private void ApplyLocalizedTexts()
    {
        if (titleText != null)
        {
            titleText.text = LanguageManager.GetString(
                "Ending",
                "ENDING_DEMO_TITLE",
                "デモ版はここまでです"
            );
        }

        if (fullVersionText != null)
        {
            fullVersionText.text = LanguageManager.GetString(
                "Ending",
                "ENDING_DEMO_FULL_VERSION",
                "続きは製品版でお楽しみください"
            );
        }

        if (returnText != null)
        {
            returnText.text = LanguageManager.GetString(
                "Ending",
                "ENDING_DEMO_RETURN",
                "Enterでタイトルへ戻る"
            );
        }
    }

    private void ResetCanvasGroups()
    {
        SetGroupAlpha(blackoutGroup, 0f);
        SetGroupAlpha(messageGroup, 0f);
    }

    private static void SetGroupAlpha(CanvasGroup group, float alpha)
    {
        if (group == null) return;
        group.alpha = alpha;
    }

    private static IEnumerator FadeCanvasGroup(CanvasGroup group, float from, float to, float duration)
    {
        if (group == null) yield break;

        // A zero or negative duration snaps to the end value in the same frame and avoids dividing
        // by zero.
        if (duration <= 0f)
        {
            group.alpha = to;
            yield break;
        }

        group.alpha = from;

        float time = 0f;
        while (time < duration)
        {
            time += Time.unscaledDeltaTime;
            // Clamp01 keeps the blend within range when time overshoots; for example, a duration
            // of 0.5 and a time of 0.52 gives 1.04, which is clamped to 1.
            group.alpha = Mathf.Lerp(from, to, Mathf.Clamp01(time / duration));
            yield return null;
        }

        group.alpha = to;
    }

    private static bool WasEnterPressed()
    {
        Keyboard keyboard = Keyboard.current;
        if (keyboard == null) return false;

        // Either Enter key counts, and with no keyboard present only the timeout ends the wait.
        return keyboard.enterKey.wasPressedThisFrame ||
               keyboard.numpadEnterKey.wasPressedThisFrame;
    }
}
