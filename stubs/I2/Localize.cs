// Stand-in for I2 Localization's Localize component (small working replacement: translates its term in
// the current language and writes the translation into the TMP_Text or UI Text on the same object).
// LocalizeEvent runs first, with the translation in MainTranslation, so listeners can rewrite it. A term
// no source holds (every term, as the game ships no source) shows as the term itself: the callers pass
// text that is already final as a term (a player's name as a message box title, a translated string to
// SetTerm), and it must show as it is. An empty term leaves the text alone (ProfileCounter clears the text
// itself after SetTerm("")).
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        internal static readonly List<Localize> Active = new List<Localize>();

        public static string MainTranslation;

        [NonSerialized]
        public UnityEvent LocalizeEvent = new UnityEvent();

        public string mTerm = "";

        [NonSerialized]
        private string _lastTerm;
        [NonSerialized]
        private string _lastLanguage;

        public string Term
        {
            get { return mTerm; }
            set { SetTerm(value); }
        }

        public void SetTerm(string primary)
        {
            mTerm = primary;
            // A term that is set is shown again even when it is the last one shown: the caller may have
            // changed the text since (SubtitleDisplay clears it between cues).
            _lastTerm = null;
            OnLocalize();
        }

        public void OnLocalize(bool Force = false)
        {
            if (!Force && (!enabled || !gameObject.activeInHierarchy))
            {
                return;
            }
            string language = LocalizationManager.CurrentLanguage;
            if (!Force && mTerm == _lastTerm && language == _lastLanguage)
            {
                return;
            }
            _lastTerm = mTerm;
            _lastLanguage = language;

            if (string.IsNullOrEmpty(mTerm))
            {
                return;
            }
            string translation;
            MainTranslation = LocalizationManager.TryGetTranslation(mTerm, out translation) ? translation : mTerm;
            LocalizeEvent.Invoke();

            TMP_Text tmpText = GetComponent<TMP_Text>();
            if (tmpText != null)
            {
                tmpText.text = MainTranslation;
                return;
            }
            Text text = GetComponent<Text>();
            if (text != null)
            {
                text.text = MainTranslation;
            }
        }

        // A term written straight into mTerm after the object was enabled shows from the first frame on.
        private void Start()
        {
            OnLocalize();
        }

        private void OnEnable()
        {
            if (!Active.Contains(this))
            {
                Active.Add(this);
            }
            OnLocalize();
        }

        private void OnDisable()
        {
            Active.Remove(this);
        }
    }
}
