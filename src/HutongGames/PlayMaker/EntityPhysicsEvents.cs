/*
 * Forwards the physics callbacks of an entity as FSM events while the state is active. On enter it
 * resolves the CoreEntity from the owner or from the given object and subscribes a handler only
 * for each event that is assigned; each handler just sends its event. Grounded is not a
 * subscription: it is checked once on enter. On exit all four handlers are unsubscribed.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
	[ActionCategory(ActionCategory.Physics2D)]
	public class EntityPhysicsEvents : FsmStateAction
	{
		[Tooltip("The target entity to link the events to")]
		public FsmOwnerDefault Entity;
		public FsmEvent OnWallCollisionEvent;
		public FsmEvent OnFloorCollisionEvent;
		public FsmEvent OnFallingEvent;
		public FsmEvent OnCeilingCollisionEvent;
		public FsmEvent OnGroundedEvent;

		/// <summary>
		/// Kept from enter so that exit unsubscribes from the same entity's physics component.
		/// </summary>
		protected CoreEntity _cachedEntity;

		public override void Reset()
		{
			Entity = null;
			OnWallCollisionEvent = null;
			OnFloorCollisionEvent = null;
			OnCeilingCollisionEvent = null;
			OnFallingEvent = null;
		}

		public override void OnPreprocess()
		{
			// Makes sure Entity exists before GetEntity reads its OwnerOption.
			if (Entity == null)
			{
				Entity = new FsmOwnerDefault();
			}
		}

		public override void OnEnter()
		{
			if (GetEntity())
			{
				// Entities without a physics component get no subscriptions, and the grounded
				// check is skipped as well.
				if (!_cachedEntity.HasPhysicsComponent)
				{
					return;
				}

				if(OnCeilingCollisionEvent != null){
					_cachedEntity.PhysicsComponent.OnHitCeiling += OnHitCeiling;
				}

				if(OnFallingEvent != null){
					_cachedEntity.PhysicsComponent.OnFalling += OnFalling;
				}

				if(OnFloorCollisionEvent != null){
					_cachedEntity.PhysicsComponent.OnLanded += OnLanded;
				}

				if(OnWallCollisionEvent != null){
					_cachedEntity.PhysicsComponent.OnHitWall += OnHitWall;
				}

				// Grounded is only sampled here, so landing later does not send OnGroundedEvent
				// from this action.
				if(OnGroundedEvent != null && _cachedEntity.PhysicsComponent.Grounded){
					OnGrounded();
				}
			}
		}

		protected void OnHitCeiling(Collider2D collider, Vector2 collisionNormal, Vector2 velocity, Vector2 pos){
			Fsm.Event(OnCeilingCollisionEvent);
		}

		protected void OnFalling(){
			Fsm.Event(OnFallingEvent);
		}

		protected void OnLanded(Collider2D collider, Vector2 collisionNormal, Vector2 velocity, Vector2 pos){
			Fsm.Event(OnFloorCollisionEvent);
		}

		protected void OnHitWall(Collider2D collider, Vector2 collisionNormal, Vector2 velocity, Vector2 pos){
			Fsm.Event(OnWallCollisionEvent);
		}

		protected void OnGrounded(){
			Fsm.Event(OnGroundedEvent);
		}

		protected bool GetEntity()
		{
			// UseOwner takes the component from the FSM owner; otherwise the specified object is
			// used, and a missing object gives null.
			if (Entity.OwnerOption == OwnerDefaultOption.UseOwner)
			{
				_cachedEntity = Owner.GetComponent<CoreEntity>();
			}
			else
			{
				_cachedEntity = Entity.GameObject?.Value?.GetComponent<CoreEntity>();
			}

			// The Unity object's bool conversion makes this false for a missing or destroyed
			// entity.
			return _cachedEntity;
		}

		public override void OnExit()
		{
			base.OnExit();

			// With no entity or no physics component there is nothing to unsubscribe from.
			if (!_cachedEntity || !_cachedEntity.HasPhysicsComponent)
			{
				return;
			}

			_cachedEntity.PhysicsComponent.OnHitCeiling -= OnHitCeiling;
			_cachedEntity.PhysicsComponent.OnFalling -= OnFalling;
			_cachedEntity.PhysicsComponent.OnLanded -= OnLanded;
			_cachedEntity.PhysicsComponent.OnHitWall -= OnHitWall;
		}
	}
}
