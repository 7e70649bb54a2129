// Stand-in for the Unity engine's UnityEngine.UI.Selectable: interactable state, navigation data
// and selection through the EventSystem. No visual transitions.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        private bool _interactable = true;
        private Navigation _navigation = new Navigation { mode = Navigation.Mode.Automatic };
        private Graphic _targetGraphic;

        public bool interactable
        {
            get { return _interactable; }
            set
            {
                if (_interactable == value)
                {
                    return;
                }
                _interactable = value;
                // A control that stops being interactable gives up the selection.
                if (!_interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }

        public Navigation navigation
        {
            get { return _navigation; }
            set { _navigation = value; }
        }

        public Image image
        {
            get { return _targetGraphic as Image; }
            set { _targetGraphic = value; }
        }

        protected override void Awake()
        {
            base.Awake();
            if (_targetGraphic == null)
            {
                _targetGraphic = GetComponent<Graphic>();
            }
        }

        /// <summary>
        /// Unity also requires every parent CanvasGroup to allow interaction; this stub reads only
        /// the flag.
        /// </summary>
        public virtual bool IsInteractable()
        {
            return _interactable;
        }

        // Nothing presses a control: there is no pointer.
        protected bool IsPressed()
        {
            return false;
        }

        public virtual void Select()
        {
            EventSystem system = EventSystem.current;
            if (system == null || system.alreadySelecting)
            {
                return;
            }
            system.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// Empty here; Unity's Selectable updates its selection state and visual transition on
        /// select and deselect.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }
    }
}
