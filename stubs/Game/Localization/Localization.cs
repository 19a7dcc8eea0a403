// Stand-in for the game's localization: texts per language that callers register; an unknown key comes back as the key with its arguments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Localization
{
    // Arguments for a localized text, handed to GetText as its argument list.
    public readonly struct ParameterArray<T>
    {
        private readonly T[] _items;

        public ParameterArray(params T[] items)
        {
            _items = items ?? new T[0];
        }

        public static implicit operator object[](ParameterArray<T> array)
        {
            return (array._items ?? new T[0]).Cast<object>().ToArray();
        }
    }

    public class Language
    {
        public string LanguageCode;
        public ContentProfileType ContentProfile;

        public Language(string languageCode, ContentProfileType contentProfile)
        {
            LanguageCode = languageCode;
            ContentProfile = contentProfile;
        }
    }

    public interface ILanguageManifest
    {
        IEnumerable<Language> All { get; }

        Language GetForLanguageCode(string languageCode);
    }

    // Holds the languages that the start or callers add; empty until then.
    public class LanguageManifest : ILanguageManifest
    {
        private readonly List<Language> _languages = new List<Language>();

        public IEnumerable<Language> All => _languages;

        public void Add(Language language)
        {
            _languages.Add(language);
        }

        public Language GetForLanguageCode(string languageCode)
        {
            return _languages.FirstOrDefault(x => string.Equals(x.LanguageCode, languageCode, StringComparison.OrdinalIgnoreCase));
        }
    }

    public interface ILocalizationHandler
    {
        event Action OnLanguageChanged;

        bool IsCollectingMissingTranslations { get; }

        string GetText(string key, params object[] args);

        string TryGetText(string key, string fallback, params object[] args);

        string GetPluralText(string key, int count, params object[] args);

        string GetPluralTextGeneric(string key);

        bool HasKey(string key);

        IEnumerable<string> GetAllKeys(bool includeFallbackLanguage);

        void SetCurrentLanguage(Language language);

        void EnableCollectingMissingTranslations(bool enable, string filePath);

        void SaveMissingTranslationsToFile(string filePath);
    }

    // Texts are kept per language code; lookups try the current language, then the fallback one.
    public class LocalizationHandler : ILocalizationHandler
    {
        public const string FallbackLanguageCode = "en";

        private readonly Dictionary<string, Dictionary<string, string>> _texts = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        private readonly SortedSet<string> _missing = new SortedSet<string>(StringComparer.Ordinal);
        private string _missingFilePath;

        public event Action OnLanguageChanged;

        public string CurrentLanguageCode { get; private set; } = FallbackLanguageCode;

        public bool IsCollectingMissingTranslations { get; private set; }

        public void SetText(string languageCode, string key, string text)
        {
            if (!_texts.TryGetValue(languageCode, out var table))
            {
                table = new Dictionary<string, string>(StringComparer.Ordinal);
                _texts.Add(languageCode, table);
            }
            table[key] = text;
        }

        public string GetText(string key, params object[] args)
        {
            if (TryFind(key, out var text))
            {
                return Format(text, args);
            }
            RecordMissing(key);
            return Compose(key, args);
        }

        public string TryGetText(string key, string fallback, params object[] args)
        {
            return TryFind(key, out var text) ? Format(text, args) : Format(fallback, args);
        }

        public string GetPluralText(string key, int count, params object[] args)
        {
            return GetText(key, args == null || args.Length == 0 ? new object[] { count } : args);
        }

        public string GetPluralTextGeneric(string key)
        {
            return GetText(key);
        }

        public bool HasKey(string key)
        {
            return TryFind(key, out _);
        }

        public IEnumerable<string> GetAllKeys(bool includeFallbackLanguage)
        {
            var keys = new HashSet<string>(Table(CurrentLanguageCode).Keys);
            if (includeFallbackLanguage)
            {
                keys.UnionWith(Table(FallbackLanguageCode).Keys);
            }
            return keys;
        }

        public void SetCurrentLanguage(Language language)
        {
            CurrentLanguageCode = language.LanguageCode;
            OnLanguageChanged?.Invoke();
        }

        public void EnableCollectingMissingTranslations(bool enable, string filePath)
        {
            IsCollectingMissingTranslations = enable;
            _missingFilePath = enable && !string.IsNullOrEmpty(filePath) ? filePath : null;
            if (!enable)
            {
                _missing.Clear();
            }
        }

        public void SaveMissingTranslationsToFile(string filePath)
        {
            File.WriteAllLines(filePath, _missing);
        }

        private IReadOnlyDictionary<string, string> Table(string languageCode)
        {
            return _texts.TryGetValue(languageCode, out var table) ? table : new Dictionary<string, string>();
        }

        private bool TryFind(string key, out string text)
        {
            text = null;
            if (key == null)
            {
                return false;
            }
            return Table(CurrentLanguageCode).TryGetValue(key, out text) || Table(FallbackLanguageCode).TryGetValue(key, out text);
        }

        private void RecordMissing(string key)
        {
            if (!IsCollectingMissingTranslations || key == null || !_missing.Add(key))
            {
                return;
            }
            if (_missingFilePath != null)
            {
                File.AppendAllLines(_missingFilePath, new[] { key });
            }
        }

        private static string Format(string text, object[] args)
        {
            if (text == null || args == null || args.Length == 0)
            {
                return text;
            }
            try
            {
                return string.Format(text, args);
            }
            catch (FormatException)
            {
                return Compose(text, args);
            }
        }

        private static string Compose(string key, object[] args)
        {
            return args == null || args.Length == 0 ? key : key + "(" + string.Join(", ", args) + ")";
        }
    }

    public static class LocalizationExtensions
    {
        public static string Localize(this string key, ILocalizationHandler localizationHandler, params object[] args)
        {
            return localizationHandler.GetText(key, args);
        }

        // The income text of an occupied entity names the entity and the occupying faction.
        public static string GetOccupiedIncomeText(this ILocalizationHandler localizationHandler, Entities.IMapEntity entity, int factionIndex, Bacterias.IBacteriaLookup bacteriaLookup)
        {
            return localizationHandler.GetText("Adventure/MapEntityHUD/OccupiedIncome", entity.Id, factionIndex);
        }
    }
}

namespace Fennelia.Localization
{
    internal static class NamespaceMarker
    {
    }
}
