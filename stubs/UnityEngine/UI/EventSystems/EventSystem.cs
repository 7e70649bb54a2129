// Stand-in for the Unity engine's UnityEngine.EventSystems.EventSystem: keeps the selected
// object, tells the old and new one through their select handlers and runs its input module each
// frame. No pointer or device input of its own.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        // Enabled event systems in the order they were enabled; the first is current.
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        [NonSerialized]
        private GameObject _currentSelected;
        [NonSerialized]
        private bool _selecting;

        public static EventSystem current
        {
            get { return s_Systems.Count > 0 ? s_Systems[0] : null; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return _currentSelected; }
        }

        internal bool alreadySelecting
        {
            get { return _selecting; }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            BaseEventData pointer = new BaseEventData(this);
            if (_selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            _selecting = true;
            if (selected != _currentSelected)
            {
                ExecuteEvents.Execute<IDeselectHandler>(_currentSelected, h => h.OnDeselect(pointer));
                _currentSelected = selected;
                ExecuteEvents.Execute<ISelectHandler>(_currentSelected, h => h.OnSelect(pointer));
            }
            _selecting = false;
        }

        // Only the current event system runs its input module.
        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }
            foreach (BaseInputModule module in GetComponents<BaseInputModule>())
            {
                if (module.isActiveAndEnabled)
                {
                    module.Process();
                    return;
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }
    }

    // Calls a handler interface on every enabled component of a GameObject that implements it.
    internal static class ExecuteEvents
    {
        internal static bool Execute<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy)
            {
                return false;
            }
            bool handled = false;
            foreach (Component component in target.GetComponents<Component>())
            {
                T handler = component as T;
                if (handler == null)
                {
                    continue;
                }
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }
                call(handler);
                handled = true;
            }
            return handled;
        }
    }
}
