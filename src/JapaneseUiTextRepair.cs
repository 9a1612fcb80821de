/*
 * At scene start, Awake picks one TextMeshPro font and applies it to a fixed set of UI texts found
 * by GameObject name, so that mixed Japanese text renders with a single font. The font comes from
 * the serialized field, then two Resources paths, then the font already on the ObjectiveText
 * object. After the fonts are set, two QTE labels are handed to LanguageManager.WhenReady to
 * receive localized strings. Each fallback is the label's current text, read before any change.
 * Every name lookup rescans all TextMeshProUGUI components in the scene.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// BakeryTest シーンで QTE の日本語が泣き別れ（混在）しないようフォントをシーン開始時に強制する。
/// ・確認方法: ゲーム開始後に「[ Space ] 連打で抵抗」が表示されるか（□だけにならない）。
/// </summary>
public class JapaneseUiTextRepair : MonoBehaviour
{
    // テキストが空欄のときはこの値
    private const string TutorialQteText = "[ Space ] 連打で抵抗";

    /// <summary>
    /// Optional; when left empty, Awake falls back to Resources and then to the font of
    /// ObjectiveText.
    /// </summary>
    [SerializeField] private TMP_FontAsset japaneseFont;

    [Tooltip("BakeryTest の CameraSwitchText_QTE（TextMeshProUGUI）を割り当てる")]
    [SerializeField] private TextMeshProUGUI cameraSwitchText;

    private void Awake()
    {
        TMP_FontAsset font = japaneseFont;
        if (font == null)
        {
            font = Resources.Load<TMP_FontAsset>("NotoSansJP_Dynamic");
        }
        if (font == null)
        {
            font = Resources.Load<TMP_FontAsset>("JP_Dynamic SDF");
        }

        if (font == null)
        {
            TextMeshProUGUI donor = FindTmpByName("ObjectiveText");
            if (donor != null)
            {
                font = donor.font;
            }
        }

        // Runs even when no font was found, so TutorialText_Basic always loses word wrapping; only
        // the font swap inside ApplyFontTo is skipped.
        ApplyTutorialBasicFontOnly(font);

        TextMeshProUGUI qte = FindTmpByName("TutorialText_QTE");
        ApplyFontTo(qte, font);
        // The fallback is captured now, before the callback can replace the text, so the scene's
        // own wording is kept when it is not empty.
        ApplyLocalizedWhenReady(qte, "UI", "QTE_MASH_SPACE", ResolveFallback(qte, TutorialQteText));

        ApplyFontTo(cameraSwitchText, font);
        // When cameraSwitchText is unassigned, the empty fallback is never used, because
        // ApplyLocalizedWhenReady returns on a null component.
        ApplyLocalizedWhenReady(cameraSwitchText, "UI", "QTE_CAMERA_SWITCH", cameraSwitchText != null ? cameraSwitchText.text : string.Empty);

        // These three objects keep their text; only their font and material change.
        ApplyFontOnly("BodyText", font);
        ApplyFontOnly("NextText", font);
        ApplyFontOnly("ObjectiveText", font);
    }

    private static void ApplyLocalizedWhenReady(TextMeshProUGUI tmp, string table, string key, string fallback)
    {
        if (tmp == null)
        {
            return;
        }

        LanguageManager.WhenReady(delegate
        {
            // A destroyed Unity object compares equal to null, so the check is repeated in case
            // the callback runs after the component is gone.
            if (tmp == null)
            {
                return;
            }

            tmp.text = LanguageManager.GetString(table, key, fallback);
        });
    }

    private static string ResolveFallback(TextMeshProUGUI tmp, string lastResort)
    {
        if (tmp != null && !string.IsNullOrEmpty(tmp.text))
        {
            return tmp.text;
        }

        return lastResort;
    }

    /// <summary>レイアウト検証用の TutorialText_Basic には文言を触らずフォントだけ合わせる。</summary>
    private static void ApplyTutorialBasicFontOnly(TMP_FontAsset font)
    {
        TextMeshProUGUI basicText = FindTmpByName("TutorialText_Basic");
        if (basicText == null)
        {
            return;
        }

        // With wrapping off and Overflow mode, long lines extend past the rect instead of breaking
        // or being cut.
        basicText.enableWordWrapping = false;
        basicText.overflowMode = TextOverflowModes.Overflow;
        ApplyFontTo(basicText, font);
    }

    private static void ApplyFontOnly(string objectName, TMP_FontAsset font)
    {
        if (font == null)
        {
            return;
        }

        ApplyFontTo(FindTmpByName(objectName), font);
    }

    private static void ApplyFontTo(TextMeshProUGUI tmp, TMP_FontAsset font)
    {
        if (tmp == null || font == null)
        {
            return;
        }

        tmp.font = font;
        if (font.material != null)
        {
            // When the font asset has no material, the text keeps its current shared material.
            tmp.fontSharedMaterial = font.material;
        }
    }

    private static TextMeshProUGUI FindTmpByName(string objectName)
    {
        // Passing true includes inactive objects. The first component whose GameObject name
        // matches exactly is returned, so with duplicate names the pick depends on the order this
        // call returns.
        TextMeshProUGUI[] all = FindObjectsOfType<TextMeshProUGUI>(true);
        for (int i = 0; i < all.Length; i++)
        {
            if (all[i] != null && all[i].gameObject.name == objectName)
            {
                return all[i];
            }
        }

        return null;
    }
}
