/*
 * Keeps the font of the TMP_Text on the same object matched to the active language. While enabled,
 * it listens for selected-locale changes and, when a localized font reference is set, for that
 * asset's loads. It also applies the current language once LanguageManager is ready. Each path
 * ends in ApplyFont, which swaps the font only when it differs.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;
using TMPro;
using UnityEngine.Localization;

/// <summary>
/// Applies the correct font variant when the Unity Localization Locale changes.
///
/// English uses one TMP font asset and Japanese another; the font is chosen
/// per label.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(TMP_Text))]
public class LocalizedTmpFontSwitcher : MonoBehaviour
{
    /// <summary>
    /// When set, the asset it loads is applied directly; the two language fields are used when it
    /// is empty or yields null.
    /// </summary>
    [SerializeField] private LocalizedAsset<TMP_FontAsset> localizedFont = new LocalizedAsset<TMP_FontAsset>();
    [SerializeField] private TMP_FontAsset englishFont;
    [SerializeField] private TMP_FontAsset japaneseFont;

    private TMP_Text tmp;
    /// <summary>
    /// Lets OnDisable remove only a handler that OnEnable actually added.
    /// </summary>
    private bool localizedAssetBound;

    private void Awake()
    {
        tmp = GetComponent<TMP_Text>();
    }

    private void OnEnable()
    {
        if (tmp == null)
        {
            tmp = GetComponent<TMP_Text>();
        }

        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        LanguageManager.WhenReady(ApplyCurrent);

        if (HasLocalizedFontReference())
        {
            // Adding a handler makes the localization package load the asset and call back when it
            // is ready and again after locale changes.
            localizedFont.AssetChanged += OnLocalizedFontChanged;
            localizedAssetBound = true;
        }
    }

    private void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        if (localizedAssetBound)
        {
            localizedFont.AssetChanged -= OnLocalizedFontChanged;
            localizedAssetBound = false;
        }
    }

    public void SetLocalizedText(string value)
    {
        // Awake does not run on an object that has never been active, so the component is fetched
        // here if needed; null is shown as empty text.
        if (tmp == null)
        {
            tmp = GetComponent<TMP_Text>();
        }

        if (tmp != null)
        {
            tmp.text = value ?? string.Empty;
        }
    }

    private void OnLocaleChanged(Locale locale)
    {
        ApplyFontForLocale(locale);
    }

    private void OnLocalizedFontChanged(TMP_FontAsset font)
    {
        if (font != null)
        {
            ApplyFont(font);
            return;
        }

        ApplyCurrent();
    }

    private void ApplyCurrent()
    {
        if (LocalizationSettings.HasSettings)
        {
            ApplyFontForLocale(LocalizationSettings.SelectedLocale);
        }
        else
        {
            ApplyFontForCode(LanguageManager.CurrentLanguage);
        }
    }

    private void ApplyFontForLocale(Locale locale)
    {
        string code = locale != null ? locale.Identifier.Code : LanguageManager.CurrentLanguage;
        ApplyFontForCode(code);
    }

    private void ApplyFontForCode(string localeCode)
    {
        // This is a case-insensitive prefix test: "ja-JP" or "JA" picks the Japanese font, while
        // "en", an empty code or null picks English.
        TMP_FontAsset font = !string.IsNullOrEmpty(localeCode) && localeCode.StartsWith("ja", System.StringComparison.OrdinalIgnoreCase)
            ? japaneseFont
            : englishFont;

        if (font == null)
        {
            // The Japanese font is tried first, then English; if both are unassigned, ApplyFont
            // does nothing.
            font = japaneseFont != null ? japaneseFont : englishFont;
        }

        ApplyFont(font);
    }

    private void ApplyFont(TMP_FontAsset font)
    {
        if (tmp == null || font == null)
        {
            return;
        }

        if (tmp.font == font)
        {
            return;
        }

        tmp.font = font;
        // This keeps the shared material consistent with the new font; if the font has no
        // material, the current one is kept.
        if (font.material != null)
        {
            tmp.fontSharedMaterial = font.material;
        }
    }

    private bool HasLocalizedFontReference()
    {
        return localizedFont != null && !localizedFont.IsEmpty;
    }
}
