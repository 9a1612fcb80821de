/*
 * Tests LanguageManager, ObjectiveManager and two TextMeshPro font helpers against Unity
 * Localization settings. Start builds fresh settings with English and Japanese locales,
 * SavedLocaleSelector first and FirstLocale after it. Each test switches language by setting
 * LocalizationSettings.SelectedLocale and expects LanguageManager to follow the change, raise
 * LanguageChanged once and remember the choice for the next start-up.
 */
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
        /// <summary>
        /// Added after SavedLocaleSelector, so it decides only when nothing was saved. Index 0 is
        /// en because Start adds en first.
        /// </summary>
        public Locale GetStartupLocale(ILocalesProvider locales) => locales.Locales[0];
    }

    /// <summary>Installs project settings with en and ja, as at a player start.</summary>
    static (Locale en, Locale ja) Start()
    {
        // A new settings instance each time, so calling Start again acts as a fresh launch while
        // whatever LanguageManager saved remains.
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
        // With no settings yet, a known key gives the catalog's English text. An unknown key or
        // table returns the third argument.
        Assert.Equal("Run", LanguageManager.GetString("UI", "OBJECTIVE_RUN", "逃げろ"));
        Assert.Equal("fallback", LanguageManager.GetString("UI", "NO_SUCH_KEY", "fallback"));
        Assert.Equal("fallback", LanguageManager.GetString("Subtitle", "OBJECTIVE_RUN", "fallback"));

        var (_, ja) = Start();
        // One frame lets the start-up selection run.
        Host.Frame();
        var changes = new List<string>();
        LanguageManager.LanguageChanged += changes.Add;
        // Selecting ja twice raises LanguageChanged only once.
        LocalizationSettings.SelectedLocale = ja;
        LocalizationSettings.SelectedLocale = ja;

        Assert.Equal(new[] { "ja" }, changes);
        Assert.Equal("ja", LanguageManager.CurrentLanguage);
        Assert.Equal("逃げろ", LanguageManager.GetString("UI", "OBJECTIVE_RUN", "Run!"));
        // SelectSavedLocale picks the saved ja out of the available locales.
        Assert.Same(ja, LanguageManager.SelectSavedLocale(LocalizationSettings.AvailableLocales));
    }

    [Fact]
    public void StartUpSelectsTheSavedLocaleAndWithNothingSavedLeavesItToTheNextSelector()
    {
        // Nothing but the start-up selection asks LanguageManager before the player picks ja.
        var (en, ja) = Start();
        // Nothing is saved, so FirstLocale picks en. Choosing ja afterwards saves it.
        Host.Frame();
        Assert.Same(en, LocalizationSettings.SelectedLocale);
        LocalizationSettings.SelectedLocale = ja;

        (_, ja) = Start();
        Assert.False(LanguageManager.IsInitialized);
        Host.Frame();
        Assert.True(LanguageManager.IsInitialized);
        Assert.Same(ja, LocalizationSettings.SelectedLocale);
        Assert.Equal("ja", LanguageManager.CurrentLanguage);
    }

    [Fact]
    public void ObjectiveShowsInTheCurrentLanguageFollowsChangesAndClears()
    {
        var (_, ja) = Start();
        Host.Frame();
        var label = Scene.Objectives();

        // The label shows the key's English text, changes to the Japanese text when the locale
        // changes without a new SetObjective, and is emptied by ClearObjective.
        ObjectiveManager.Instance.SetObjective("Tutorial", "OBJECTIVE_FIND_FLASHLIGHT", "懐中電灯を探そう");
        Assert.Equal("Find the flashlight", label.text);
        LocalizationSettings.SelectedLocale = ja;
        Assert.Equal("懐中電灯を探そう", label.text);
        ObjectiveManager.Instance.ClearObjective();
        Assert.Equal("", label.text);
    }

    /// <summary>
    /// Names each font's material, so the two fonts' materials can be told apart.
    /// </summary>
    static TMP_FontAsset Font(string name)
    {
        var font = ScriptableObject.CreateInstance<TMP_FontAsset>();
        font.material = new Material(Shader.Find("TextMeshPro/Distance Field")) { name = name };
        return font;
    }

    [Fact]
    public void FontSwitcherGivesEachLocaleItsFontAndMaterialUntilDisabled()
    {
        var (en, ja) = Start();
        TMP_FontAsset english = Font("EN"), japanese = Font("JP");
        var label = Scene.Add<TextMeshProUGUI>("Label");
        var switcher = label.gameObject.AddComponent<LocalizedTmpFontSwitcher>()
            .With(("englishFont", english), ("japaneseFont", japanese));
        // On its first frame the switcher applies the font and material for the current locale,
        // and then follows later changes.
        Host.Frame();
        Assert.Same(english, label.font);
        Assert.Same(english.material, label.fontSharedMaterial);

        LocalizationSettings.SelectedLocale = ja;
        Assert.Same(japanese, label.font);
        Assert.Same(japanese.material, label.fontSharedMaterial);

        // Once disabled it no longer follows changes, so the Japanese font stays.
        switcher.enabled = false;
        LocalizationSettings.SelectedLocale = en;
        Assert.Same(japanese, label.font);
    }

    /// <summary>
    /// The active flag lets a label start inactive.
    /// </summary>
    static TextMeshProUGUI Label(string name, string text, bool active = true)
    {
        var label = Scene.Add<TextMeshProUGUI>(name);
        label.text = text;
        label.gameObject.SetActive(active);
        return label;
    }

    [Fact]
    public void JapaneseTextRepairSetsTheFontAndLocalizesTheQteTextsOnceReady()
    {
        Start();
        TMP_FontAsset japanese = Font("JP");
        var qte = Label("TutorialText_QTE", "");
        var basic = Label("TutorialText_Basic", "WASD");
        var objective = Label("ObjectiveText", "", active: false);
        var cameraSwitch = Label("CameraSwitchText_QTE", "［E / R］カメラ切り替え");
        Scene.Add<JapaneseUiTextRepair>("Repair").With(("japaneseFont", japanese), ("cameraSwitchText", cameraSwitch));

        // The repair acts when it is added, before any frame. All four labels get the Japanese
        // font, including the inactive objective label. The basic text stops wrapping and
        // overflows, and the QTE text is still empty.
        foreach (var label in new[] { qte, basic, objective, cameraSwitch }) Assert.Same(japanese, label.font);
        Assert.False(basic.enableWordWrapping);
        Assert.Equal(TextOverflowModes.Overflow, basic.overflowMode);
        Assert.Equal("", qte.text);

        // After a frame, the QTE and camera-switch labels have English text and the basic text
        // keeps WASD.
        Host.Frame();
        Assert.Equal("[ Space ] Mash to resist", qte.text);
        Assert.Equal("[ E / R ] Switch camera", cameraSwitch.text);
        Assert.Equal("WASD", basic.text);
    }
}
