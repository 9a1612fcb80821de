using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityStandIn;
using Xunit;

public class LocalizationTests
{
    public LocalizationTests() => Host.Reset();

    /// <summary>The start-up selector after SavedLocaleSelector: the first locale (English).</summary>
    class FirstLocale : IStartupLocaleSelector
    {
        public Locale GetStartupLocale(ILocalesProvider locales) => locales.Locales[0];
    }

    /// <summary>Installs project settings with en and ja, as at a player start.</summary>
    static (Locale en, Locale ja) Start()
    {
        LocalizationSettings.Instance = ScriptableObject.CreateInstance<LocalizationSettings>();
        Locale en = Locale.CreateLocale("en"), ja = Locale.CreateLocale("ja");
        LocalizationSettings.AvailableLocales.AddLocale(en);
        LocalizationSettings.AvailableLocales.AddLocale(ja);
        LocalizationSettings.StartupLocaleSelectors.Add(new SavedLocaleSelector());
        LocalizationSettings.StartupLocaleSelectors.Add(new FirstLocale());
        return (en, ja);
    }

    [Fact]
    public void GetStringGivesTheCatalogTextOfTheSelectedLanguageAndSavesIt()
    {
        Assert.Equal("Run", LanguageManager.GetString("UI", "OBJECTIVE_RUN", "逃げろ"));
        Assert.Equal("fallback", LanguageManager.GetString("UI", "NO_SUCH_KEY", "fallback"));
        Assert.Equal("fallback", LanguageManager.GetString("Subtitle", "OBJECTIVE_RUN", "fallback"));

        var (_, ja) = Start();
        Host.Frame();
        var changes = new List<string>();
        LanguageManager.LanguageChanged += changes.Add;
        LocalizationSettings.SelectedLocale = ja;
        LocalizationSettings.SelectedLocale = ja;

        Assert.Equal(new[] { "ja" }, changes);
        Assert.Equal("ja", LanguageManager.CurrentLanguage);
        Assert.Equal("逃げろ", LanguageManager.GetString("UI", "OBJECTIVE_RUN", "Run!"));
        Assert.Same(ja, LanguageManager.SelectSavedLocale(LocalizationSettings.AvailableLocales));
    }

    [Fact]
    public void StartUpSelectsTheSavedLocaleAndWithNothingSavedLeavesItToTheNextSelector()
    {
        var (en, ja) = Start();
        Assert.Null(new SavedLocaleSelector().GetStartupLocale(LocalizationSettings.AvailableLocales));
        Assert.False(LanguageManager.IsInitialized);
        Host.Frame();
        Assert.True(LanguageManager.IsInitialized);
        Assert.Same(en, LocalizationSettings.SelectedLocale);

        LocalizationSettings.SelectedLocale = ja;
        (_, ja) = Start();
        Host.Frame();
        Assert.Same(ja, LocalizationSettings.SelectedLocale);
        Assert.Equal("ja", LanguageManager.CurrentLanguage);
    }

    [Fact]
    public void ObjectiveShowsInTheCurrentLanguageFollowsChangesAndClears()
    {
        var (_, ja) = Start();
        Host.Frame();
        var label = Scene.Add<TextMeshProUGUI>("ObjectiveText").With();
        Scene.Add<ObjectiveManager>("Objectives").With(("objectiveText", label));

        ObjectiveManager.Instance.SetObjective("Tutorial", "OBJECTIVE_FIND_FLASHLIGHT", "懐中電灯を探そう");
        Assert.Equal("Find the flashlight", label.text);
        LocalizationSettings.SelectedLocale = ja;
        Assert.Equal("懐中電灯を探そう", label.text);
        ObjectiveManager.Instance.ClearObjective();
        Assert.Equal("", label.text);
    }
}
