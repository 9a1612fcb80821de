using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

/// <summary>
/// Restores the player's last-selected Unity Localization locale at startup.
/// </summary>
[Serializable]
public class SavedLocaleSelector : IStartupLocaleSelector
{
    /// <summary>
    /// Called by Unity Localization at startup; returning null lets the next selector in the list
    /// decide.
    /// </summary>
    public Locale GetStartupLocale(ILocalesProvider availableLocales)
    {
        return LanguageManager.SelectSavedLocale(availableLocales);
    }
}
