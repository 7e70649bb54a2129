// Stand-in for the Unity engine's UnityEngine.UI.ToggleGroup: at most one of its toggles is on,
// and one stays on unless allowSwitchOff.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ToggleGroup : UIBehaviour
    {
        [NonSerialized]
        private readonly List<Toggle> _toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        public Toggle GetFirstActiveToggle()
        {
            return _toggles.Find(t => t.isOn);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EnsureValidState();
        }

        protected virtual void Start()
        {
            EnsureValidState();
        }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!_toggles.Contains(toggle))
            {
                _toggles.Add(toggle);
            }
        }

        internal void UnregisterToggle(Toggle toggle)
        {
            _toggles.Remove(toggle);
        }

        internal bool AnyTogglesOn()
        {
            return _toggles.Find(t => t.isOn) != null;
        }

        // Turns every other toggle of the group off.
        internal void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            // Unity first throws ArgumentException when the toggle is not in the group; this stub
            // has no such check.
            foreach (Toggle other in _toggles.ToArray())
            {
                if (other == toggle)
                {
                    continue;
                }
                if (sendCallback)
                {
                    other.isOn = false;
                }
                else
                {
                    other.SetIsOnWithoutNotify(false);
                }
            }
        }

        private void EnsureValidState()
        {
            if (!allowSwitchOff && !AnyTogglesOn() && _toggles.Count != 0)
            {
                _toggles[0].isOn = true;
                NotifyToggleOn(_toggles[0], true);
            }
            Toggle firstOn = GetFirstActiveToggle();
            if (firstOn != null)
            {
                NotifyToggleOn(firstOn, true);
            }
        }
    }
}
