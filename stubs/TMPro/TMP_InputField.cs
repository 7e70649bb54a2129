// Stand-in for TextMeshPro's TMPro.TMP_InputField: keeps its text and fires onValueChanged when it
// changes. There is no keyboard, so nothing is typed or submitted by the stand-in itself.
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        private string _text = "";
        [NonSerialized]
        private readonly OnChangeEvent _onValueChanged = new OnChangeEvent();
        [NonSerialized]
        private readonly SubmitEvent _onSubmit = new SubmitEvent();

        public string text
        {
            get { return _text; }
            set
            {
                string newText = (value ?? "").Replace("\0", string.Empty);
                if (newText == _text)
                {
                    return;
                }
                _text = newText;
                _onValueChanged.Invoke(_text);
            }
        }

        public OnChangeEvent onValueChanged
        {
            get { return _onValueChanged; }
        }

        public SubmitEvent onSubmit
        {
            get { return _onSubmit; }
        }

        // No keyboard focus or text selection is held, so there is nothing to give up.
        public void DeactivateInputField()
        {
        }

        public void ReleaseSelection()
        {
        }
    }
}
