// Stand-in for I2 Localization's LocalizedString (small working replacement: a term that reads as its
// translation in the current language). The game ships no language source, so a term no source holds
// has no translation; it then reads as the term itself, as the callers expect: they store final text in
// it (a player's name as a title) and pass what it reads as to Localize.SetTerm.
using System;

namespace I2.Loc
{
    [Serializable]
    public struct LocalizedString
    {
        public string mTerm;

        public LocalizedString(string term)
        {
            mTerm = term;
        }

        public static implicit operator string(LocalizedString localizedString)
        {
            return localizedString.ToString();
        }

        public static implicit operator LocalizedString(string term)
        {
            return new LocalizedString(term);
        }

        public override string ToString()
        {
            string translation;
            return LocalizationManager.TryGetTranslation(mTerm, out translation) ? translation : mTerm;
        }
    }
}
