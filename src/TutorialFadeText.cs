/*
 * Each time the object is enabled, fades its TextMeshProUGUI in, holds it for displayDuration,
 * fades it out and deactivates its own GameObject, so re-enabling replays the sequence. Any
 * running sequence is stopped and the alpha reset to 0 first. With useUnscaledTime, the timing
 * still advances while Time.timeScale is 0.
 */
using System.Collections;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TutorialFadeText : MonoBehaviour
{
    [SerializeField] private float fadeDuration = 0.5f;
    [SerializeField] private float displayDuration = 4.5f;
    [SerializeField] private bool useUnscaledTime = true;

    private TextMeshProUGUI textUI;
    private Coroutine routine;

    private void Awake()
    {
        textUI = GetComponent<TextMeshProUGUI>();
        SetAlpha(0f);
    }

    private void OnEnable()
    {
        if (textUI == null)
        {
            textUI = GetComponent<TextMeshProUGUI>();
        }

        if (routine != null)
        {
            StopCoroutine(routine);
        }

        SetAlpha(0f);
        routine = StartCoroutine(ShowRoutine());
    }

    private IEnumerator ShowRoutine()
    {
        yield return Fade(0f, 1f, fadeDuration);

        if (useUnscaledTime)
        {
            yield return new WaitForSecondsRealtime(displayDuration);
        }
        else
        {
            yield return new WaitForSeconds(displayDuration);
        }

        yield return Fade(1f, 0f, fadeDuration);
        gameObject.SetActive(false);
        routine = null;
    }

    private IEnumerator Fade(float from, float to, float duration)
    {
        // A zero or negative duration sets the end alpha at once instead of dividing by zero.
        if (duration <= 0f)
        {
            SetAlpha(to);
            yield break;
        }

        float t = 0f;
        while (t < duration)
        {
            // t can pass duration on the last frame; Lerp clamps and SetAlpha(to) pins the result.
            // For example, with 0.5 s and 0.2 s frames, a fade-in goes 0.4, 0.8, then 1.
            t += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            SetAlpha(Mathf.Lerp(from, to, t / duration));
            yield return null;
        }

        SetAlpha(to);
    }

    private void SetAlpha(float a)
    {
        if (textUI == null) return;
        Color c = textUI.color;
        c.a = Mathf.Clamp01(a);
        textUI.color = c;
    }
}
