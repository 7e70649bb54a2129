// Stand-in for I2 Localization's LocalizationManager (small working replacement: looks terms up in the
// language sources added to it, in the current language). The game ships no source: with none, there
// are no languages, the current language is "" and every term is missing (TryGetTranslation answers
// false).
using System.Collections.Generic;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        public static event OnLocalizeCallback OnLocalizeEvent;

        public static readonly List<LanguageSourceData> Sources = new List<LanguageSourceData>();

        private static string _currentLanguage;

        // An engine reset (tests) removes the sources added since and the language chosen.
        static LocalizationManager()
        {
            UnityEngine.EngineLoop.ResetDone += () =>
            {
                Sources.Clear();
                _currentLanguage = null;
            };
        }

        // Until a language is chosen, the first language of the sources is current.
        public static string CurrentLanguage
        {
            get
            {
                if (_currentLanguage != null)
                {
                    return _currentLanguage;
                }
                List<string> languages = GetAllLanguages();
                return languages.Count > 0 ? languages[0] : "";
            }
            set
            {
                if (value == CurrentLanguage || !GetAllLanguages().Contains(value))
                {
                    return;
                }
                _currentLanguage = value;
                LocalizeAll();
            }
        }

        public static List<string> GetAllLanguages()
        {
            List<string> languages = new List<string>();
            foreach (LanguageSourceData source in Sources)
            {
                foreach (string language in source.GetLanguages())
                {
                    if (!languages.Contains(language))
                    {
                        languages.Add(language);
                    }
                }
            }
            return languages;
        }

        public static bool TryGetTranslation(string term, out string translation)
        {
            translation = null;
            if (string.IsNullOrEmpty(term))
            {
                return false;
            }
            string language = CurrentLanguage;
            foreach (LanguageSourceData source in Sources)
            {
                if (source.TryGetTranslation(term, language, out translation))
                {
                    return true;
                }
            }
            return false;
        }

        // Relocalizes every enabled Localize component, then tells the listeners.
        public static void LocalizeAll(bool force = false)
        {
            foreach (Localize localize in new List<Localize>(Localize.Active))
            {
                if (localize != null)
                {
                    localize.OnLocalize(force);
                }
            }
            OnLocalizeEvent?.Invoke();
        }
    }
}
