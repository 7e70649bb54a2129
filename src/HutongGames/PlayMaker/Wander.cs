using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	[ActionCategory(ActionCategory.AI)]
	
	public class Wander : FsmStateAction
	{

		public FsmEvent OnNodeReachedEvent;

		private CoreEntity _coreEntity;
		private Node _targetNode;
		private WanderZone _zone;

		private float _timeWhenReached = 0f;

		public FsmFloat PauseTimeOnNodeReached = 0f;
		[ActionSection("Pathfinder Settings")]
		public bool UseWanderZones = true;
		public FsmFloat InputPower = 0.5f;

		public AnimationClip AnimationClip;

		private bool _animationFinished = true;
		private bool _reached;
		public bool ContainOnOneEdge;
		
		public bool Verbose = false;
		protected const float AIM_LENGTH = 3;

		protected List<Edge> _possibleWanderEdges = new List<Edge>();

		private float _cachedInputPower = 1f;

		public override void OnEnter()
		{
			_coreEntity = Owner.GetComponent<CoreEntity>();
			// Without a pathfinder nothing is set up, and no subscriptions are made.
			if (!_coreEntity.HasPathfinder)
				return;

			_targetNode = null;
			if (ContainOnOneEdge)
			{
				// The edge list is fixed at entry, so wandering stays on the edges around the
				// starting position.
				_possibleWanderEdges = _coreEntity.GridTransform.GetCurrentEdges();
			}
			UpdateTarget();

			_coreEntity.PathfinderComponent.OnCurrentTargetReached += TargetReached;
			_coreEntity.PathfinderComponent.OnFailedToFindPath += FailedToFindPathToTarget;
			
			_cachedInputPower = _coreEntity.PathfinderComponent.InputPower;
			_coreEntity.PathfinderComponent.InputPower = InputPower.Value;
		}

		// Code that runs every frame.
		public override void OnUpdate()
		{
			// Waits out the pause after reaching a node, and the reach clip when one is playing,
			// before choosing a new target.
			if (_timeWhenReached + PauseTimeOnNodeReached.Value > Time.time || !_animationFinished)
				return;

			if (_reached || _targetNode == null)
			{
				_reached = false;
				UpdateTarget();
			}

			if (_targetNode == null) return;

			if (!_coreEntity.PathfinderComponent.MovingToTarget)
			{
				UpdateTarget();
			}
			
			Movement(_targetNode);
		}

		#region Target Seeking

		private void PlayAnimation()
		{
			if (AnimationClip == null)
			{
				_animationFinished = true;
				return;
			}

			if (_coreEntity.HasAnimationComponent)
			{
				_coreEntity.AnimationComponent.PlayAnimation(AnimationClip, false);
                _coreEntity.AnimationComponent.OnAnimationCompleted += AnimationFinished;
			}
		}

		private void AnimationFinished()
		{
			_coreEntity.AnimationComponent.OnAnimationCompleted -= AnimationFinished;
			_animationFinished = true;
		}
        
		private void UpdateTarget()
		{
			if (_zone == null && UseWanderZones)
			{
				SetWanderZone();
			}
            
			//If we have a wander zone we use that to find the next target
			//otherwise we just do a random edge from our current position
			if (_zone)
			{
				// A zone that returns no node stops target selection for this call, and the next
				// update tries again.
				_targetNode = _zone.GetNextTarget(_targetNode);
				if (!_targetNode) return;
			}
			
			if (!ContainOnOneEdge)
			{
				//Any edge connecting to target node that is a walk edge
				_possibleWanderEdges = _targetNode != null ? _targetNode.GetUsableEdges() : _coreEntity.GridTransform.GetCurrentEdges();
				_possibleWanderEdges = _possibleWanderEdges.FindAll(edge =>
				{
					return GridManager.IsWalkEdge(edge.Type);
				});
			}

			if (_possibleWanderEdges.Count <= 0) return;
			
			//Pick a random edge from that list, if the target difers from endnode/startnode we know that is our next hop, otherwise we pick either startpoint or endpoint depending on which is closest
			Edge targetEdge = _possibleWanderEdges[Random.Range(0, _possibleWanderEdges.Count)];
			if (targetEdge == null) return;
			// When the target node is an end of the chosen edge, the entity moves to the other
			// end. Otherwise it goes to the nearer end.
			if (_targetNode == targetEdge.StartNode)
			{
				_targetNode = targetEdge.EndNode;
			}
			else if (_targetNode == targetEdge.EndNode)
			{
				_targetNode = targetEdge.StartNode;
			}
			else
			{
				float distanceA = Vector2.SqrMagnitude(targetEdge.EndNode.Position - (Vector2)_coreEntity.transform.position); //we check the length as they are potentially indirected as they are in different directions
				float distanceB = Vector2.SqrMagnitude(targetEdge.StartNode.Position - (Vector2)_coreEntity.transform.position);
				_targetNode = distanceA < distanceB ? targetEdge.StartNode : targetEdge.EndNode;
			}
			
			// Stops at the node only when a pause is configured.
			_coreEntity.PathfinderComponent.MoveToTarget(_targetNode.Position, PauseTimeOnNodeReached.Value > 0);
			
			if (Verbose) Debug.Log("Wander target: " + _targetNode.name);
		}

		private void SetWanderZone()
		{
			if (!_coreEntity.HasPathfinder)
				return;
			
			_zone = _coreEntity.PathfinderComponent.WanderZone;
		}

		#endregion

		private void Movement(Node target)
		{
			if (!_coreEntity.HasPathfinder)
				return;

			if (_coreEntity.PathfinderComponent.MovingToTarget)
			{
				Vector2 aimDirection = Vector2.zero;
				
				if (_coreEntity.MovementController.DirectionalInput != Vector2.zero)
				{
					aimDirection = _coreEntity.MovementController.DirectionalInput.normalized;
				}
				else
				{
					// Without input, the entity faces the side of its horizontal velocity.
					aimDirection = new Vector2(_coreEntity.PhysicsComponent.GetVelocity(true).normalized.x,0);
				}
				_coreEntity.AimingComponent.AimAtTarget(aimDirection * AIM_LENGTH + _coreEntity.AimingComponent.SensePosition, 0, false);
			}
		}

		private void TargetReached()
		{
			// Guards against reached and failed callbacks both firing for the same node.
			if (!_reached)
			{
				_reached = true;
				_animationFinished = false;
				_timeWhenReached = Time.time;
				PlayAnimation();
				Fsm.Event(OnNodeReachedEvent);
			}
		}

		
		/// <summary>
		/// A path failure counts as reaching the node, and the target is cleared so that a new one
		/// is picked.
		/// </summary>
		private void FailedToFindPathToTarget()
		{
			TargetReached(); //This might just be us fucking up, but you dont seem to get into reached state if we reached a close target and our pathfinder returns with a failed to path to target without an edge :(
			_targetNode = null;
		}

		public override void OnExit()
		{
			base.OnExit();

			// The clip is still playing, so its completion handler is removed to avoid a callback
			// after exit.
			if (!_animationFinished) //If we got a different state then we take it as a hint to stop the animation
			{
				_coreEntity.AnimationComponent.OnAnimationCompleted -= AnimationFinished;
				_animationFinished = true;
			}
			
			if (!_coreEntity.HasPathfinder)
				return;

			if (_coreEntity.PathfinderComponent.MovingToTarget)
				_coreEntity.PathfinderComponent.StopPathfinding();

			_coreEntity.PathfinderComponent.OnCurrentTargetReached -= TargetReached;
			_coreEntity.PathfinderComponent.OnFailedToFindPath -= FailedToFindPathToTarget;

			// Restores the input power that was stored on entry.
			_coreEntity.PathfinderComponent.InputPower = _cachedInputPower;
		}
	}
}
