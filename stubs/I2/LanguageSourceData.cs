// Stand-in for I2 Localization's language source (small working replacement: its languages and the
// translation of each term per language). The game ships none and fills none, so a source is empty.
using System.Collections.Generic;

namespace I2.Loc
{
    public class LanguageSourceData
    {
        private readonly List<string> _languages = new List<string>();
        private readonly Dictionary<string, Dictionary<string, string>> _terms = new Dictionary<string, Dictionary<string, string>>();

        internal List<string> GetLanguages()
        {
            return new List<string>(_languages);
        }

        internal bool TryGetTranslation(string term, string languageName, out string translation)
        {
            translation = null;
            Dictionary<string, string> translations;
            return _terms.TryGetValue(term, out translations) && translations.TryGetValue(languageName, out translation) && !string.IsNullOrEmpty(translation);
        }
    }
}
