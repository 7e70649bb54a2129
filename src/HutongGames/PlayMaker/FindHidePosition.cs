/*
 * Picks a hideable grid node near a target, reserves it for the owner in the shared
 * GridManager.HideNodeOccupationState map, and reports success or failure as FSM events. On
 * validated entry it needs a movement controller that can crouch, resolves the target (a specified
 * GameObject or the owner itself) and runs FindHideNode. It then moves the owner's reservation to
 * the chosen node, or clears the reservation when nothing is found. When EveryFrame is set the
 * action stays active, and OnUpdate checks again at each UpdateInterval whether the target can
 * still be hit from the stored hide position, failing out once it cannot.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.AI)]
    public class FindHidePosition : AbstractEntityAction<AimingComponent>
    {
        /// <summary>
        /// Next Time.time at which OnUpdate checks again; FindHideNode sets it to now plus
        /// UpdateInterval when it accepts a cover node, and OnUpdate advances it by the interval.
        /// </summary>
        private float _nextUpdateTime = 0.0f;
        
        public FsmOwnerDefault TargetEntity;
        [Tooltip("The range around the target entity in which we want to find a Hide node (preferably the ranged weapon range)")]
        public FsmFloat Range;
        [RequiredField]
        [Tooltip("The event sent when there was no hide pos found")]
        public FsmEvent DidNotFindHideNode;
        [Tooltip("The event sent when there is a hide pos found")]
        public FsmEvent FoundHideNode;
        [Tooltip("Update validity every frame, if false -> This action will be terminated after initial search undependant of succession or failure")]
        public FsmBool EveryFrame;
        [Tooltip("The interval at which the update happens, if lower than 0, it DOES NOT UPDATE")]
        public FsmFloat UpdateInterval;
        [Tooltip("The Hide position this entity has found")]
        public FsmVector2 TargetHidePosition;

        private CoreEntity _target;
        private CapsuleCollider2D _ownerCollider;
        protected override void OnValidatedEnter()
        {
            // The cover test in FindHideNode uses the crouch size multiplier, so entities without
            // a crouching movement controller fail at once.
            if (!_owner.HasMovementController || !_owner.MovementController.CanCrouch)
            {
                Debug.Log("Not searching hide pos");
                Fsm.Event(DidNotFindHideNode);
                Finish();
                return;
            }
            
            if (TargetEntity.OwnerOption == OwnerDefaultOption.SpecifyGameObject)
            {
                // With no GameObject assigned, the action returns before any search and sends
                // neither event; it finishes only when EveryFrame is off.
                if (!TargetEntity.GameObject.Value)
                {
                    if (!EveryFrame.Value)
                    {
                        Finish();
                    }
                    return;
                }

                _target = TargetEntity.GameObject.Value.GetComponent<CoreEntity>();
            }
            else
            {
                // With the owner as target there is no line-of-fire test, and FindHideNode simply
                // takes the free hide node nearest the owner.
                _target = _owner;
            }

            _ownerCollider = _owner.GetComponent<CapsuleCollider2D>();
            // A target GameObject without a CoreEntity counts as no node found.
            Node hideNode = _target ? FindHideNode() : null;
            
            if (hideNode != null)
            {
                Fsm.Event(FoundHideNode);
                // The first other node mapped to the owner is freed before the new one is claimed;
                // the break stops after that first match.
                foreach (var node in GridManager.HideNodeOccupationState)
                {
                    if (node.Value == _owner && node.Key != hideNode)
                    {
                        GridManager.HideNodeOccupationState[node.Key] = null;
                        break;
                    }
                }
                GridManager.HideNodeOccupationState[hideNode] = _owner;
                
            }
            else
            {
                // Without cover, the owner's reservation is dropped so other entities can take
                // that node, and then the action fails.
                foreach (var node in GridManager.HideNodeOccupationState)
                {
                    if (node.Value == _owner)
                    {
                        GridManager.HideNodeOccupationState[node.Key] = null;
                        break;
                    }
                }
                Fsm.Event(DidNotFindHideNode);
                Finish();
                return;
            }

            // Reaching here means a node was found; without EveryFrame there is nothing left to
            // watch.
            if (!EveryFrame.Value)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            // A negative UpdateInterval turns off checking entirely; otherwise frames before
            // _nextUpdateTime are skipped.
            if(_nextUpdateTime > Time.time || UpdateInterval.Value < 0)
                return;

            // Adds to the previous due time, not to Time.time, so after a long gap several frames
            // in a row can pass until it catches up: due 5.0, interval 0.5, a frame at 6.2 runs
            // and sets 5.5, so the next frame runs too.
            _nextUpdateTime += UpdateInterval.Value;

            // Shifting the hide position by the owner's sense offset from its transform gives the
            // sense point it would have there; the action fails once the target is no longer
            // hittable from that point.
            if (_target && 
                !_component.IsTargetHittableFromPoint(_target.HasAimingComponent ? _target.AimingComponent.SensePosition : (Vector2) _target.transform.position, 
                    TargetHidePosition.Value + (_component.SensePosition - (Vector2) _component.transform.position)))
            {
                Fsm.Event(DidNotFindHideNode);
                Finish();
            }
        }

        /// <summary>
        /// Scans hideable nodes within Range of the target and skips nodes reserved by other
        /// entities. For another entity as target, a node qualifies when the target is hittable
        /// from the owner's sense point placed on it but not from the node raised by half the
        /// owner's crouched height; for the owner as target, the nearest free node wins. Each
        /// accepted node also writes TargetHidePosition.
        /// </summary>
        protected Node FindHideNode()
        {
            Node overallClosest = null;
            Vector2 pos = _target.HasAimingComponent ? _target.AimingComponent.SensePosition : (Vector2) _target.transform.position;
            var nodesInRange = GridManager.GetNodesInRange(_target.transform.position, Range.Value, NodeType.Hideable);
            float closestDistance = float.MaxValue;
            foreach (var node in nodesInRange)
            {
                if (GridManager.HideNodeOccupationState[node] != null && GridManager.HideNodeOccupationState[node] != _owner)
                {
                    continue;
                }
                var nPos = node.Position + (_component.SensePosition - (Vector2) _component.transform.position);

                // nPos models the owner standing on the node; adjustedNPos below models it
                // crouched, so a match can fire when up and be out of the line when down.
                if (_target != _owner && _component.IsTargetHittableFromPoint(pos, nPos))
                {
                    Vector2 adjustedNPos = node.Position;
                    // Half the collider height, scaled by the transform's y scale and the crouch
                    // multiplier: size 2, scale 1 and multiplier 0.5 give 0.5 above the node.
                    adjustedNPos.y +=
                        _ownerCollider.size.y * 0.5f * _ownerCollider.transform.localScale.y * _owner.MovementController.CrouchSizeMultiplier.y;
                    
                    if (!_component.IsTargetHittableFromPoint(pos, adjustedNPos))
                    {
                        // No distance is compared in this branch, so the last qualifying node in
                        // iteration order is returned and TargetHidePosition ends on it.
                        TargetHidePosition.Value = node.Position;
                        _nextUpdateTime = Time.time + UpdateInterval.Value;
                        overallClosest = node;
                    }
                }
                else if(_target == _owner)
                {
                    // Squared distances skip the square root and keep the same ordering.
                    float dist = (node.Position - (Vector2)_owner.transform.position).sqrMagnitude;
                    if (dist < closestDistance)
                    {
                        overallClosest = node;
                        TargetHidePosition.Value = node.Position;
                        closestDistance = dist;
                    }
                }
            }

            return overallClosest;
        }
    }
}
