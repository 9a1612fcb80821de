// Stand-in for the Unity Localization package (locales, the selected locale and its change event,
// the start-up locale selectors, LocalizedAsset); not the package. There are no settings until the
// host or a test installs them; with settings, initialisation ends on the next frame, when the
// start-up selectors choose the locale, as the package does at player start.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        internal sealed class Operation
        {
            internal bool done;
            internal Action<AsyncOperationHandle<TObject>> completed;
        }

        private readonly Operation op;
        internal AsyncOperationHandle(Operation op) { this.op = op; }
        public bool IsDone => op.done;
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { if (op.done) value(this); else op.completed += value; }
            remove { op.completed -= value; }
        }
        internal void Complete()
        {
            op.done = true;
            op.completed?.Invoke(this);
            op.completed = null;
        }
    }
}

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public string Code { get; }
        public LocaleIdentifier(string code) { Code = code; }
        public static implicit operator LocaleIdentifier(string code) => new LocaleIdentifier(code);
        public override string ToString() => Code;
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }
        public static Locale CreateLocale(string code)
        {
            var locale = CreateInstance<Locale>();
            locale.Identifier = code;
            locale.name = code;
            return locale;
        }
    }

    /// <summary>A reference to a localized asset; no table can be assigned here, so it stays empty.</summary>
    [Serializable]
    public class LocalizedAsset<TObject> where TObject : Object
    {
        public delegate void ChangeHandler(TObject value);
        public event ChangeHandler AssetChanged;
        public bool IsEmpty => true;
    }
}

namespace UnityEngine.Localization.Settings
{
    public interface ILocalesProvider
    {
        List<Locale> Locales { get; }
        Locale GetLocale(LocaleIdentifier id);
        void AddLocale(Locale locale);
    }

    public class LocalesProvider : ILocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();
        public Locale GetLocale(LocaleIdentifier id) => Locales.Find(l => l.Identifier.Code == id.Code);
        public void AddLocale(Locale locale) => Locales.Add(locale);
    }

    public interface IStartupLocaleSelector
    {
        Locale GetStartupLocale(ILocalesProvider availableLocales);
    }

    public class LocalizationSettings : ScriptableObject
    {
        private static LocalizationSettings instance;
        private readonly LocalesProvider availableLocales = new LocalesProvider();
        private readonly List<IStartupLocaleSelector> startupSelectors = new List<IStartupLocaleSelector>();
        private readonly AsyncOperationHandle<LocalizationSettings> initialization =
            new AsyncOperationHandle<LocalizationSettings>(new AsyncOperationHandle<LocalizationSettings>.Operation());
        private Locale selectedLocale;
        private event Action<Locale> selectedLocaleChanged;

        static LocalizationSettings()
        {
            Engine.ResetStatics += () => instance = null;
            Engine.BeforeUpdate += _ => instance?.FinishInitialization();
        }

        public static LocalizationSettings Instance { get => instance; set => instance = value; }
        public static bool HasSettings => instance != null;
        public static ILocalesProvider AvailableLocales => instance.availableLocales;
        public static List<IStartupLocaleSelector> StartupLocaleSelectors => instance.startupSelectors;
        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation => instance.initialization;

        public static Locale SelectedLocale
        {
            get => instance?.selectedLocale;
            set
            {
                if (instance.selectedLocale == value) return;
                instance.selectedLocale = value;
                instance.selectedLocaleChanged?.Invoke(value);
            }
        }

        /// <summary>Raised when the selected locale changes; kept by the settings in use.</summary>
        public static event Action<Locale> SelectedLocaleChanged
        {
            add { if (instance != null) instance.selectedLocaleChanged += value; }
            remove { if (instance != null) instance.selectedLocaleChanged -= value; }
        }

        // The first start-up selector that gives a locale decides.
        private void FinishInitialization()
        {
            if (initialization.IsDone) return;
            if (selectedLocale == null)
                foreach (IStartupLocaleSelector selector in startupSelectors)
                {
                    Locale locale = selector.GetStartupLocale(availableLocales);
                    if (locale == null) continue;
                    SelectedLocale = locale;
                    break;
                }
            initialization.Complete();
        }
    }
}
