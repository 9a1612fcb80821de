using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

/// <summary>
/// The player's language ("en" or "ja"): follows the selected Unity locale, keeps it in PlayerPrefs
/// for the next start (SavedLocaleSelector) and gives the LocalizationCatalog text in it.
/// </summary>
public static class LanguageManager
{
    private const string LanguageKey = "Language";

    private static LocalizationSettings boundSettings;
    private static event Action<string> languageChanged;

    /// <summary>Raised with the new language code when the selected locale changes.</summary>
    public static event Action<string> LanguageChanged
    {
        add { Bind(); languageChanged += value; }
        remove { languageChanged -= value; }
    }

    /// <summary>The selected locale's code, or the saved one before a locale is selected.</summary>
    public static string CurrentLanguage
    {
        get
        {
            Bind();
            Locale locale = LocalizationSettings.SelectedLocale;
            return locale != null ? locale.Identifier.Code : PlayerPrefs.GetString(LanguageKey, LanguageCodes.English);
        }
    }

    /// <summary>Without Localization settings there is nothing to wait for.</summary>
    public static bool IsInitialized
    {
        get
        {
            Bind();
            return !LocalizationSettings.HasSettings || LocalizationSettings.InitializationOperation.IsDone;
        }
    }

    public static void WhenReady(Action action)
    {
        if (IsInitialized)
        {
            action();
            return;
        }

        LocalizationSettings.InitializationOperation.Completed += _ => action();
    }

    public static CustomYieldInstruction WaitUntilInitialized()
    {
        return new WaitUntil(() => IsInitialized);
    }

    /// <summary>Catalog text in the current language; the fallback for an unknown table or key.</summary>
    public static string GetString(string table, string key, string fallback)
    {
        LocalizationCatalog.Entry[] entries = LocalizationCatalog.GetEntries(table);
        if (entries == null)
        {
            return fallback;
        }

        bool japanese = CurrentLanguage == LanguageCodes.Japanese;
        foreach (LocalizationCatalog.Entry entry in entries)
        {
            if (entry.Key == key)
            {
                return japanese ? entry.Japanese : entry.English;
            }
        }

        return fallback;
    }

    /// <summary>The locale for the saved language, or null when none is saved.</summary>
    public static Locale SelectSavedLocale(ILocalesProvider availableLocales)
    {
        Bind();
        string saved = PlayerPrefs.GetString(LanguageKey, string.Empty);
        if (string.IsNullOrEmpty(saved))
        {
            return null;
        }

        return availableLocales.GetLocale(saved);
    }

    // Follows the locale changes of the settings in use (a new start brings new settings).
    private static void Bind()
    {
        if (!LocalizationSettings.HasSettings || boundSettings == LocalizationSettings.Instance)
        {
            return;
        }

        boundSettings = LocalizationSettings.Instance;
        LocalizationSettings.SelectedLocaleChanged += OnSelectedLocaleChanged;
    }

    private static void OnSelectedLocaleChanged(Locale locale)
    {
        if (locale == null)
        {
            return;
        }

        string code = locale.Identifier.Code;
        PlayerPrefs.SetString(LanguageKey, code);
        PlayerPrefs.Save();
        Debug.Log($"[LanguageManager] Language changed: {code}");
        languageChanged?.Invoke(code);
    }
}
