/*
 * Turns the events of an EntityTrigger on a target object into FSM events while the state is
 * active. On enter it finds the trigger and subscribes a handler for each assigned event. It also
 * listens for changes to the target variable so it can move its subscriptions to a new trigger.
 * The enter and leave handlers store the entity that caused them in two FSM variables before
 * sending the event. Exit can disable the trigger, then undoes both kinds of subscription.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
	[ActionCategory(ActionCategory.Physics2D)]
	[Tooltip("Detect 2D trigger collisions between Game Objects that have RigidBody2D/Collider2D components.")]
	public class EntityTriggerEvent : FsmStateAction
	{
		[Tooltip("The GameObject to detect collisions on.")]
		[CheckForComponent(typeof(EntityTrigger))]
		public FsmOwnerDefault gameObject;
		[Tooltip("Event to send if the trigger event is detected.")]
		public FsmEvent TriggerEnteredEvent;
		[Tooltip("Event to send if the trigger event is detected.")]
		public FsmEvent TriggerExitEvent;
		[Tooltip("Event to send if the trigger event is detected.")]
		public FsmEvent TriggerEmptyEvent;
		
		/// <summary>
		/// The trigger that currently holds this action's handlers; UpdateCallback replaces it when
		/// the target changes.
		/// </summary>
		EntityTrigger cachedProxy;

		[Tooltip("The Entity that caused the trigger event")]
        [ObjectType(typeof(CoreEntity))]
		public FsmObject TriggeredEntityComponent;

		[Tooltip("The Entity that caused the trigger event")]
		public FsmGameObject TriggeredEntityGameObject;

		[Tooltip("If this is enabled, the trigger this is linked to will be disabled after exiting this state")]
		public FsmBool DisableTriggerOnExit;

		public override void Reset()
		{
			gameObject = null;
			TriggerEnteredEvent = null;
			TriggerExitEvent = null;
			TriggerEmptyEvent = null;
			TriggeredEntityComponent = null;
			TriggeredEntityGameObject = null;
			DisableTriggerOnExit = false;
		}
		
		/// <summary>
		/// When true, enter also sends events for the trigger's current entered, left and empty
		/// states, so the state reacts to a condition that already holds.
		/// </summary>
		public bool CheckStateOnEnter;

		void GetProxyComponent()
		{
			var go = Fsm.GetOwnerDefaultTarget(gameObject);
			// Cleared before the lookup so a failed lookup leaves no reference to an old trigger.
			cachedProxy = null;

			if (go != null)
			{
				cachedProxy = go.GetComponent<EntityTrigger>();
			}
			else
			{
				var owner = Fsm.Owner;
				Debug.LogError("No owner found for " + owner.name, owner);
			}
		}

		public override void OnEnter()
		{
			GetProxyComponent();
			AddCallback();
			// A change to the target variable runs UpdateCallback, which moves the handlers to the
			// trigger on the newly assigned object.
			this.gameObject.GameObject.OnChange += UpdateCallback;
			// The three checks run independently, so more than one event can be sent on entry.
			if (CheckStateOnEnter && cachedProxy.IsTriggerEntered())
			{
				Fsm.Event(TriggerEnteredEvent);
			}
			if (CheckStateOnEnter && cachedProxy.IsTriggerLeft())
			{
				Fsm.Event(TriggerExitEvent);
			}
			if (CheckStateOnEnter && cachedProxy.IsTriggerEmpty())
            {
				Fsm.Event(TriggerEmptyEvent);
			}
		}

		public override void OnExit()
		{
			if (DisableTriggerOnExit.Value)
			{
				cachedProxy.enabled = false;
			}
			// Both subscriptions made on enter are undone here.
			this.gameObject.GameObject.OnChange -= UpdateCallback;
			RemoveCallback();
		}

		void AddCallback()
		{
			if (cachedProxy == null) return;
			
			// Handlers are attached only for assigned events. RemoveCallback checks the same
			// fields, so each removal matches an earlier addition.
			if(TriggerEnteredEvent != null){
				cachedProxy.TriggerEnterEvent += TriggerEnter2D;
			}
			if(TriggerExitEvent != null){
				cachedProxy.TriggerLeaveEvent += TriggerExit2D;
			}
			if(TriggerEmptyEvent != null){
				cachedProxy.TriggerEmptyEvent += TriggerEmpty2D;
			}
		}
		
		void RemoveCallback()
		{
			if (cachedProxy == null) return;
			
			if(TriggerEnteredEvent != null){
				cachedProxy.TriggerEnterEvent -= TriggerEnter2D;
			}
			if(TriggerExitEvent != null){
				cachedProxy.TriggerLeaveEvent -= TriggerExit2D;
			}
			if(TriggerEmptyEvent != null){
				cachedProxy.TriggerEmptyEvent -= TriggerEmpty2D;
			}
		}

		void UpdateCallback()
		{
			// Handlers come off the old trigger before the lookup overwrites cachedProxy;
			// otherwise the old trigger would keep calling this action.
			RemoveCallback();
			GetProxyComponent();
			AddCallback();
		}

		void TriggerEnter2D(CoreEntity other)
		{
			if (TriggerEnteredEvent != null)
			{
				// The entity is stored before the event is sent so the next state can read it. A
				// null entity also sets the game object variable to null.
				TriggeredEntityComponent.Value = other;
				TriggeredEntityGameObject.Value = other?.gameObject;
				Fsm.Event(TriggerEnteredEvent);
			}
		}

		void TriggerEmpty2D()
		{
			if (TriggerEmptyEvent != null)
			{
				Fsm.Event(TriggerEmptyEvent);
			}
		}
		
		void TriggerExit2D(CoreEntity other)
		{
			if (TriggerExitEvent != null)
			{
				TriggeredEntityComponent.Value = other;
				TriggeredEntityGameObject.Value = other?.gameObject;
				Fsm.Event(TriggerExitEvent);
			}
		}

		public override string ErrorCheck()
		{
			// Combines the shared 2D physics setup check with a message when the target lacks an
			// EntityTrigger.
			string error = ActionHelpers.CheckPhysics2dSetup(Fsm.GetOwnerDefaultTarget(gameObject));

			if (gameObject != null)
			{
				var go = Fsm.GetOwnerDefaultTarget(gameObject);
				if (go.GetComponent<EntityTrigger>() == null){
					error += "GameObject requires an EntityTrigger!\n";
				}
			}

			return error;
		}
	}
}
