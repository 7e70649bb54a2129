// Stand-in for I2 Localization's language source (small working replacement: languages, each with a
// code, and the translation of each term per language). The game ships none; a source only exists once
// something makes one and adds it with LocalizationManager.AddSource.
using System.Collections.Generic;

namespace I2.Loc
{
    public class LanguageSourceData
    {
        private readonly List<string> _languages = new List<string>();
        private readonly Dictionary<string, string> _codes = new Dictionary<string, string>();
        private readonly Dictionary<string, Dictionary<string, string>> _terms = new Dictionary<string, Dictionary<string, string>>();

        public void AddLanguage(string languageName, string languageCode)
        {
            if (!_languages.Contains(languageName))
            {
                _languages.Add(languageName);
            }
            _codes[languageName] = languageCode;
        }

        internal List<string> GetLanguages()
        {
            return new List<string>(_languages);
        }

        internal string GetLanguageCode(string languageName)
        {
            string code;
            return _codes.TryGetValue(languageName, out code) ? code : null;
        }

        public void SetTranslation(string term, string languageName, string translation)
        {
            AddLanguage(languageName, GetLanguageCode(languageName) ?? "");
            Dictionary<string, string> translations;
            if (!_terms.TryGetValue(term, out translations))
            {
                translations = new Dictionary<string, string>();
                _terms[term] = translations;
            }
            translations[languageName] = translation;
        }

        internal bool TryGetTranslation(string term, string languageName, out string translation)
        {
            translation = null;
            Dictionary<string, string> translations;
            return _terms.TryGetValue(term, out translations) && translations.TryGetValue(languageName, out translation) && !string.IsNullOrEmpty(translation);
        }
    }
}
