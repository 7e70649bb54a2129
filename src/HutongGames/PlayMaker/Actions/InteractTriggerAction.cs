/*
 * Bridges an InteractableComponent's C# events into FSM events while its state is active. OnEnter
 * finds the component on the target object, subscribes four handlers and marks it Active. Each
 * handler stores the interacting entity's GameObject in Interactor before sending the matching
 * event. OnExit removes the same handlers and can deactivate the interactable. Subscribe and
 * unsubscribe must stay paired.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Game)]
    [Tooltip("Detect an interaction event between player and Object")]
    public class InteractTriggerAction : FsmStateAction
    {
        [Tooltip("The interactable to detect the trigger on.")]
        [CheckForComponent(typeof(InteractableComponent))]
        public FsmOwnerDefault Interactable;

        [Tooltip("Event to send when trigger was started.")]
        public FsmEvent InteractionStartedEvent;

        [Tooltip("Event to send when trigger was stopped.")]
        public FsmEvent InteractionStoppedEvent;

        [Tooltip("Event to send when trigger was completed.")]
        public FsmEvent InteractionCompleteEvent;

        /// <summary>
        /// Reset sets this to true, so actions added in the editor default to disabling the
        /// interactable on exit, unlike this initializer.
        /// </summary>
        public FsmBool DisableInteractableOnExit = false;

        public FsmBool SendCompleteLocalOnly = false;

        public FsmGameObject Interactor;

        public FsmEvent SecondaryInteractionEvent;
        
        /// <summary>
        /// Kept between OnEnter and OnExit so the exact instance that was subscribed is the one
        /// unsubscribed.
        /// </summary>
        protected InteractableComponent _interactable;


        public override void Reset()
        {
            base.Reset ();
            InteractionStartedEvent = null;
            InteractionStoppedEvent = null;
            InteractionCompleteEvent = null;
            Interactable = null;
            Interactor = null;

            DisableInteractableOnExit = true;
        }

        public override void OnEnter()
        {

            var go = Fsm.GetOwnerDefaultTarget(Interactable);
            if (go)
                _interactable = go.GetComponent<InteractableComponent>();

            // With no component, nothing is subscribed and the action stays running without
            // sending events.
            if (!_interactable)
                return;

            // Each entry adds one subscription of each handler, which OnExit removes.
            _interactable.InteractionStartedEvent += OnInteractionStarted;
            _interactable.InteractionStoppedEvent += OnInteractionStopped;
            _interactable.InteractionCompleteEvent += OnInteractionCompleted;
            _interactable.SecondaryInteractionEvent += OnSecondaryInteraction;

            _interactable.Active = true;
        }

        void OnInteractionStarted(CoreEntity interactor)
        {
            // Interactor is written before the event is sent, so the next state's actions can read
            // it.
            Interactor.Value = interactor? interactor.gameObject: null;
            Fsm.Event(InteractionStartedEvent);
        }
        void OnInteractionStopped(CoreEntity interactor)
        {
            Interactor.Value = interactor? interactor.gameObject: null ;
            Fsm.Event(InteractionStoppedEvent);
        }
        void OnInteractionCompleted(CoreEntity interactor)
        {
            Interactor.Value = interactor ? interactor.gameObject : null;
            // With SendCompleteLocalOnly set, completions by non-local entities update Interactor
            // but send no event.
            if (!SendCompleteLocalOnly.Value || interactor.IsLocal)
                Fsm.Event(InteractionCompleteEvent);
        }
        void OnSecondaryInteraction(CoreEntity interactor)
        {
            Interactor.Value = interactor ? interactor.gameObject : null;
            Fsm.Event(SecondaryInteractionEvent);
        }

        public override void OnExit()
        {
            if (!_interactable)
                return;

            // Without removal, handlers would keep sending events into the FSM after the state is
            // left.
            _interactable.InteractionStartedEvent -= OnInteractionStarted;
            _interactable.InteractionStoppedEvent -= OnInteractionStopped;
            _interactable.InteractionCompleteEvent -= OnInteractionCompleted;
            _interactable.SecondaryInteractionEvent -= OnSecondaryInteraction;

            if (DisableInteractableOnExit.Value)
                _interactable.Active = false;
        }
    }    
}
