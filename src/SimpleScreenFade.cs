/*
 * Fades a full-screen Image's alpha between 0 and 1 through coroutines that callers yield on.
 * FadeOut turns raycastTarget on before darkening so the panel blocks clicks. FadeIn turns it off
 * only after the panel is clear.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SimpleScreenFade : MonoBehaviour
{
    [Header("黒いパネルを指定")]
    [SerializeField] private Image fadePanel; // FadePanelを入れる

    void Awake()
    {
        if (fadePanel)
        {
            SetAlpha(0f); // 最初は見えない
            fadePanel.raycastTarget = false;
        }
    }

    // --- フェードアウト（画面を黒くする） ---
    public IEnumerator FadeOut(float duration)
    {
        if (!fadePanel) yield break;

        fadePanel.raycastTarget = true; // クリック防止
        yield return FadeRoutine(0f, 1f, duration);
    }

    // --- フェードイン（画面を明るくする） ---
    public IEnumerator FadeIn(float duration)
    {
        if (!fadePanel) yield break;

        yield return FadeRoutine(1f, 0f, duration);
        fadePanel.raycastTarget = false;
    }

    // 中身の計算処理
    private IEnumerator FadeRoutine(float start, float end, float duration)
    {
        float time = 0f;
        // With a duration of 0 or less the loop is skipped and the alpha jumps straight to end.
        while (time < duration)
        {
            // Unscaled time keeps the fade moving when Time.timeScale is 0. The last step may pass
            // duration, but Lerp clamps and SetAlpha(end) pins the exact value.
            time += Time.unscaledDeltaTime; // ポーズ中でも動かす設定
            SetAlpha(Mathf.Lerp(start, end, time / duration));
            yield return null;
        }
        SetAlpha(end);
    }

    private void SetAlpha(float alpha)
    {
        if (fadePanel)
        {
            Color c = fadePanel.color;
            c.a = alpha;
            fadePanel.color = c;
        }
    }
}
