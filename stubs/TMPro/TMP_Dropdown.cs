// Stand-in for TextMeshPro's TMPro.TMP_Dropdown: a list of options and the chosen index, which
// fires onValueChanged when set; the list is never shown (no pointer), so it is never expanded.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData(string text)
            {
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        private readonly List<OptionData> _options = new List<OptionData>();
        private int _value;
        [NonSerialized]
        private readonly DropdownEvent _onValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get { return _options; }
        }

        public DropdownEvent onValueChanged
        {
            get { return _onValueChanged; }
        }

        // A value outside the options is clamped to them; onValueChanged fires only when the
        // chosen option changes. With no options nothing is chosen.
        public int value
        {
            get { return _value; }
            set
            {
                if (_options.Count == 0)
                {
                    return;
                }
                int newValue = Math.Clamp(value, 0, _options.Count - 1);
                if (newValue == _value)
                {
                    return;
                }
                _value = newValue;
                RefreshShownValue();
                _onValueChanged.Invoke(_value);
            }
        }

        public bool IsExpanded
        {
            get { return false; }
        }

        // Nothing is drawn, so there is no caption to update.
        public void RefreshShownValue()
        {
        }

        public void AddOptions(List<OptionData> options)
        {
            _options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                _options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            _options.Clear();
            _value = 0;
            RefreshShownValue();
        }
    }
}
