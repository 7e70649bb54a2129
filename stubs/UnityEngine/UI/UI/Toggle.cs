// Stand-in for the Unity engine's UnityEngine.UI.Toggle: an on/off selectable that fires
// onValueChanged when its state changes and keeps its ToggleGroup consistent.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool _isOn;
        /// <summary>
        /// Unity assigns this through its public group property, which this stub lacks.
        /// </summary>
        private ToggleGroup _group;
        [NonSerialized]
        private readonly ToggleEvent _onValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged
        {
            get { return _onValueChanged; }
        }

        public bool isOn
        {
            get { return _isOn; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(_group, false);
        }

        protected override void OnDisable()
        {
            SetToggleGroup(null, false);
            base.OnDisable();
        }

        private void SetToggleGroup(ToggleGroup newGroup, bool setMember)
        {
            if (_group != null)
            {
                _group.UnregisterToggle(this);
            }
            if (setMember)
            {
                _group = newGroup;
            }
            if (newGroup != null && IsActive())
            {
                newGroup.RegisterToggle(this);
                if (_isOn)
                {
                    newGroup.NotifyToggleOn(this, true);
                }
            }
        }

        private void Set(bool value, bool sendCallback)
        {
            if (_isOn == value)
            {
                return;
            }
            _isOn = value;
            if (_group != null && _group.isActiveAndEnabled && IsActive())
            {
                // The group turns the others off; it keeps this one on if it may not be left empty.
                if (_isOn || (!_group.AnyTogglesOn() && !_group.allowSwitchOff))
                {
                    _isOn = true;
                    _group.NotifyToggleOn(this, sendCallback);
                }
            }
            // Unity invokes onValueChanged whenever sendCallback is set, even when the group
            // forced the toggle back on; this stub stays silent then.
            if (sendCallback && _isOn == value)
            {
                _onValueChanged.Invoke(_isOn);
            }
        }
    }
}
