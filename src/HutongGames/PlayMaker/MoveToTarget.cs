/*
 * Drives an entity's pathfinder toward a fixed position or a GameObject, using the GameObject when
 * it is set, and can aim at that object or along the direction of travel. Entry caches the targets
 * and pushes settings to the pathfinder. It subscribes to the reached, failed and succeeded
 * callbacks, and to damage when stalling is on, then snaps the target to the ground and starts
 * moving. Each update re-aims and handles pause and stall timing. Every UpdateMoveTargetInterval
 * seconds it re-sends the move, but only if the target changed. Exit unsubscribes everything and
 * can stop movement and restore the input power.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.AI)]
    public class MoveToTarget : AbstractEntityAction<PathfinderComponent>
    {
        [Tooltip("The current target position")] public FsmVector2 Target;
        [Tooltip("The player target")] public FsmGameObject PlayerTarget;

        [ActionSection("Aim")] 
        public FsmBool AimAtPlayer = true;
        public FsmBool AimToMovingDirection = false;

        [ActionSection("Pathfinder Settings")] 
        public FsmBool StopWhenTargetReached = false;
        public FsmBool PauseMovement = false;
        public FsmBool StopMovementWhenLeavingState = false;
        public FsmFloat UpdateMoveTargetInterval = 0.2f;
        public FsmBool FinishWhenPathfindingFailed = true;
        public FsmFloat StallTimeOnHit = 0.2f;
        public FsmFloat InputPower = 1f;
        public FsmBool ResetInputPowerOnExit = true;
        
        [ActionSection("Events")] 
        [Tooltip("Event to call when we reached the target")] public FsmEvent ReachedTargetEvent;
        [Tooltip("Event to call when we reached the target")] public FsmEvent FailedToFindPathEvent;
        [Tooltip("Event to call when we reached the target")] public FsmEvent SucceedPathFindingEvent;
        public FsmBool MoveAsCloseAsPossible;
        public FsmBool FinishOnPathingFound;
        public FsmFloat OnFailClosestOffset;

        /// <summary>
        /// Last targets sent to the pathfinder; OnUpdate compares against these so an unchanged
        /// target is not re-sent.
        /// </summary>
        private Vector2 _cachedTarget = Vector2.zero;
        private GameObject _cachedGameObjectTarget;
        /// <summary>
        /// Last direction with a non-zero x, kept so the entity keeps facing the same way on frames
        /// where no new direction is found.
        /// </summary>
        private Vector2 _aimDirection = Vector2.zero;

        /// <summary>
        /// Time of the last target-change check. With the default 0.2 interval, a check at 10.0
        /// runs next at 10.2 or later.
        /// </summary>
        private float _lastMoveInstructionUpdateTimestamp = 0f;
        private float _aimStaleWait = 0.5f; //Time we should stay aiming when we stop moving without us aiming somewhere else.
        private float _aimStaleStartTime;
        private bool _waitingForStaleAim;
        /// <summary>
        /// End time of a damage stall; -1 means no stall is pending.
        /// </summary>
        private float _stallEndTime = -1f;
        /// <summary>
        /// Pathfinder input power from before StartMovement overwrote it, restored on exit when
        /// ResetInputPowerOnExit is set.
        /// </summary>
        private float _cachedInputPower = 1f;


        /// <summary>
        /// Only the fields assigned in this method get default values here.
        /// </summary>
        public override void Reset()
        {
            // Enter your initialization code for this action, this is called when the action is added, when it's its turn to execute it will call the OnValidatedEnter() function instead.
            base.Reset();

            Target = null;
            PlayerTarget = null;
            AimAtPlayer = true;
            ReachedTargetEvent = null;
            PauseMovement = false;
            StopMovementWhenLeavingState = false;
            StopWhenTargetReached = false;
            UpdateMoveTargetInterval = 0.2f;
        }

        protected override void OnValidatedEnter()
        {
            // These copies become the baseline for the change detection in OnUpdate.
            _cachedTarget = Target.Value;
            _cachedGameObjectTarget = PlayerTarget.Value;
            _lastMoveInstructionUpdateTimestamp = Time.time;
            _aimDirection = Vector2.zero;

            // Set before StartMovement sends the move; OnExit sets MoveAsCloseAsPossible back to
            // false but leaves OnFailClosestOffset as it is.
            _component.MoveAsCloseAsPossible = MoveAsCloseAsPossible.Value;
            _component.OnFailClosestOffset = OnFailClosestOffset.Value;
            
            _component.OnCurrentTargetReached += OnTargetReached;
            _component.OnFailedToFindPath += OnFailedToPathToTarget;
            _component.OnSucceedPathfinding += OnSucceedPathfinding;

            // The damage hook is only attached when a positive stall time is set.
            if (StallTimeOnHit.Value > 0)
            {
                _owner.HealthComponent.OnTakeDamageEvent += StallMovement;
            }

            // Casts straight down up to 100 units against floor layers, from the GameObject
            // target's position when one is set, otherwise from the fixed position.
            float groundSearchLength = 100.0f;
            RaycastHit2D groundHit = Physics2D.Raycast(_cachedGameObjectTarget ? (Vector2)_cachedGameObjectTarget.transform.position : _cachedTarget, Vector2.down, groundSearchLength, PhysicsDefines.GetFloorLayerMask());
            if (groundHit)
            {
                // A zero distance means the start point is already on or inside the floor, so the
                // target stays as it is. Otherwise, a target at (5, 3) above floor at y = 1
                // becomes (5, 1).
                if (groundHit.distance > Mathf.Epsilon)
                {
                    Target.Value = groundHit.point; //Cast the target onto the ground
                }
                
                // Captured just before StartMovement overwrites it. When no ground is found, this
                // field keeps its previous value.
                _cachedInputPower = _component.InputPower;
                StartMovement();
            }
            else if (!groundHit)
            {
                Debug.LogWarning("Trying to move to a target that does not have ground underneath (casted for " + groundSearchLength + " units)");
                // Missing ground counts as a pathfinding failure: FailedToFindPathEvent is sent
                // and the action may finish.
                OnFailedToPathToTarget();
            }
        }

        public override void OnUpdate()
        {
            DoAim();

            // While paused, an active path is stopped. The next branch restarts pathfinding.
            if (PauseMovement.Value && _component.MovingToTarget)
            {
                _component.StopPathfinding();
            }
            else if (!PauseMovement.Value && !_component.MovingToTarget || PauseMovement.Value && _stallEndTime >= 0f && _stallEndTime < Time.time)
            {
                // Reached when the action is unpaused and idle, or when a damage stall has run
                // out. For example, a hit at 4.0 with a 0.2 stall resumes on the first update
                // after 4.2, since the test is strict.
                _component.StartPathfinding();
                
                if (PauseMovement.Value)
                {
                    PauseMovement.Value = false; //If we have the stall check enabled then we dont want to enter this loop just because we've expired the timer of the stall
                }
                // Clearing the end time stops the expired-stall test from firing again until the
                // next hit.
                _stallEndTime = -1f;
            }

            // An interval of zero or less turns target re-checks off entirely.
            if (UpdateMoveTargetInterval.Value > 0 && _lastMoveInstructionUpdateTimestamp + UpdateMoveTargetInterval.Value <= Time.time)
            {
                _lastMoveInstructionUpdateTimestamp = Time.time;
                // The GameObject target wins. Only a different object leads to a new move order;
                // the same object is not sent again.
                if (PlayerTarget.Value != null)
                {
                    if (PlayerTarget.Value != _cachedGameObjectTarget)
                    {
                        _cachedGameObjectTarget = PlayerTarget.Value;
                        _component.MoveToTarget(PlayerTarget.Value.transform, StopWhenTargetReached.Value);
                    }
                }
                else if (Target.Value != _cachedTarget)
                {
                    // Changes to the fixed position are only picked up while no GameObject target
                    // is set.
                    _cachedTarget = Target.Value;
                    _component.MoveToTarget(Target.Value, StopWhenTargetReached.Value);
                }
            }
        }

        /// <summary>
        /// Aims at the player target when AimAtPlayer is on: at its sense position if it has an
        /// AimingComponent, else at its transform. Otherwise, while moving with
        /// AimToMovingDirection on, it aims three units out along the last useful direction.
        /// </summary>
        protected void DoAim()
        {
            if (_component.HasAimingComponent)
            {
                if (AimAtPlayer.Value && PlayerTarget.Value != null)
                {
                    if (PlayerTarget.Value.GetComponent<AimingComponent>())
                    {
                        _component.AimingComponent.AimAtTarget(PlayerTarget.Value.GetComponent<AimingComponent>().SensePosition, 0, false);
                    }
                    else
                    {
                        _component.AimingComponent.AimAtTarget(PlayerTarget.Value.transform.position, 0, false);
                    }
                }
                else if (AimToMovingDirection.Value && _component.MovingToTarget)
                {
                    // On the ground the direction comes from input; in the air it comes from the
                    // path's first and next edges.
                    Vector2 aimDirection = Vector2.zero;
                    if (_component.MovementController.DirectionalInput != Vector2.zero && _component.PhysicsComponent.Grounded)
                    {
                        aimDirection = _component.MovementController.DirectionalInput.normalized;
                    }
                    else if (!_component.PhysicsComponent.Grounded)
                    {
                        //Get the next edge, if possible. Aim at that. Since it's not reached the edge indicated will the direction we need to navigate towards
                        Edge nextEdge = _component.GetNextEdgeInPath();
                        
                        Edge firstEdge = _component.GetFirstEdgeInPath();
                        
                        //Not coming from an edge, we're dropping so to which side determine by the project edge
                        if (nextEdge && GridManager.IsWalkEdge(nextEdge.Type))
                        {
                            // Falling or jumping toward a walk edge: the entity faces the side
                            // that edge heads to.
                            if (firstEdge.Type == EdgeType.DropDown || firstEdge.Type == EdgeType.Jump)
                            {
                                aimDirection.x = Mathf.Sign(nextEdge.Direction.x); //If the next edge is a walk edge and our current edge is some sort of drop down, we can use the next edge direction
                            }
                            
                        }
                        if (nextEdge && !GridManager.IsWalkEdge(nextEdge.Type) && !GridManager.IsWalkEdge(firstEdge.Type) && !Mathf.Approximately(firstEdge.Direction.x, 0)) //We are on an vertical edge (i.e. ladder or wall), make sure the next edge is not a walk edge, because then the current direction will be set immediately next frame anyway
                        {
                            aimDirection.x = Mathf.Sign(firstEdge.Direction.x);
                        }
                    }
                    
                    // A zero x keeps the previous _aimDirection. For example, grounded input (0,
                    // 1) normalizes to x = 0 and is ignored, so the entity keeps facing its last
                    // side.
                    if (!Mathf.Approximately(aimDirection.x, 0))
                    {
                        _aimDirection = aimDirection;
                    }

                    // With _aimDirection (1, 0) and sense position (2, 5), the aim point is (5,
                    // 5).
                    _component.AimingComponent.AimAtTarget(_aimDirection * 3 + _component.AimingComponent.SensePosition, 0, false);
                }
            }
        }

        /// <summary>
        /// Applies the configured input power, then sends the move. A GameObject target goes in as
        /// its transform; otherwise the position is used, which may have been ground-snapped.
        /// </summary>
        public virtual void StartMovement()
        {
            _component.InputPower = InputPower.Value;
            
            if (PlayerTarget.Value != null)
            {
                _component.MoveToTarget(PlayerTarget.Value.transform, StopWhenTargetReached.Value);
            }
            else
            {
                _component.MoveToTarget(Target.Value, StopWhenTargetReached.Value);
            }
            
        }

        public override void OnExit()
        {
            base.OnExit();
            
            if (StopMovementWhenLeavingState.Value)
            {
                _component.StopPathfinding();
            }

            _component.MoveAsCloseAsPossible = false;
            
            _component.OnCurrentTargetReached -= OnTargetReached;
            _component.OnFailedToFindPath -= OnFailedToPathToTarget;
            _component.OnSucceedPathfinding -= OnSucceedPathfinding;
            _owner.HealthComponent.OnTakeDamageEvent -= StallMovement;
            
            // Restores the value captured in OnValidatedEnter.
            if (ResetInputPowerOnExit.Value)
            {
                _component.InputPower = _cachedInputPower;
            }
        }

        /// <summary>
        /// Reaching the target sends the event and finishes whatever the settings are.
        /// </summary>
        protected void OnTargetReached()
        {
            Fsm.Event(ReachedTargetEvent);
            Finish();
        }

        protected void OnFailedToPathToTarget()
        {
            Fsm.Event(FailedToFindPathEvent);

            // Without finishing, the action stays active and OnUpdate keeps running.
            if (FinishWhenPathfindingFailed.Value)
            {
                Finish();
            }
        }

        protected void OnSucceedPathfinding()
        {
            Fsm.Event(SucceedPathFindingEvent);

            // The pathfinder is stopped before finishing, so movement does not carry on after the
            // action ends.
            if (FinishOnPathingFound.Value)
            {
                _component.StopPathfinding();
                Finish();
            }
        }

        /// <summary>
        /// Pauses by writing PauseMovement and sets when the stall ends. OnUpdate stops the path
        /// while paused and restarts it once that time has passed.
        /// </summary>
        protected void StallMovement(TakeDamageDescription takeDamageDescription)
        {
            if (takeDamageDescription.Damage.DamageDoesntInterupt)
            {
                return; //Dont stall movement when attack doesn't interup. 
            }
            
            PauseMovement.Value = true;
            _stallEndTime = Time.time + StallTimeOnHit.Value;
        }
    }
}
