/*
 * Sends an AI entity to take over a turret. On validated entry it requires a CoreEntity with a
 * pathfinder and a weapon manager, then FindTurret claims the closest unclaimed turret in range
 * that faces the target and starts pathing to its control position. Arriving hands the turret to
 * the weapon manager and sends OnTurretControlled; a path failure sends FailedToFindTurret and a
 * release of the turret sends OnTurretReleased, both finishing the action. Exit removes the
 * subscriptions and gives back a claim that never became control.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.AI)]
    public class MoveToAndControlTurretAction : AbstractEntityAction<PathfinderComponent>
    {
        public FsmOwnerDefault CoreEntity;
        public FsmGameObject TargetEntity;
        public FsmFloat TurretDetectionRange;
        public FsmGameObject Turret;
        public FsmVector2 TurretControlPosition;

        public FsmEvent FailedToFindTurret;
        public FsmEvent OnTurretReleased;
        public FsmEvent OnTurretControlled;

        public FsmBool AimToMovingDirection;

        protected PathfinderComponent _pathFinderComponent;
        protected CoreEntity _coreEntity;
        protected TurretWeaponComponent _turret;
        
        protected WeaponManagerComponent _controllingWeaponManager;
        
        protected void FindTurret()
        {
            // Compared as squared distances, and the limit shrinks to each accepted turret's
            // distance, so the loop ends on the closest valid one: range 10 gives 100, and a
            // turret at 36 lowers the limit to 36.
            float distanceSquared = TurretDetectionRange.Value * TurretDetectionRange.Value;
            _turret = null;
            foreach (TurretWeaponComponent turret in TurretWeaponComponent.Turrets)
            {
                if (!turret) continue;
                // A turret claimed by anyone, this entity included, is passed over.
                if (turret.CurrentClaim != null)
                    continue;

                float dist = (turret.transform.position - _coreEntity.transform.position).sqrMagnitude;
                if (dist < distanceSquared)
                {
                    // With a target set, the turret must face it: a target to its left needs a
                    // negative FacingDirection, one to its right a positive one, and a target at
                    // exactly the same x rules the turret out.
                    if (TargetEntity.Value != null)
                    {
                        if (TargetEntity.Value.transform.position.x < turret.transform.position.x)
                        {
                            if (turret.AimingComponent.FacingDirection >= 0.0f) //Not facing left
                                continue;
                        }
                        else if(TargetEntity.Value.transform.position.x > turret.transform.position.x)
                        {
                            if (turret.AimingComponent.FacingDirection <= 0.0f) //Not facing right
                                continue;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    
                    distanceSquared = dist;
                    _turret = turret;
                    Turret.Value = turret.gameObject;
                    TurretControlPosition.Value = turret.ControlPosition;
                }
            }

            // Turret.Value may still hold an object from an earlier run, so _turret is checked as
            // well.
            if (Turret.Value == null || _turret == null)
            {
                Fsm.Event(FailedToFindTurret);
                Finish();
                return;
            }
            
            // Claiming before pathing reserves the turret, so other entities running FindTurret
            // skip it while this one walks over.
            _turret?.Claim(_coreEntity);
            
            _pathFinderComponent.OnCurrentTargetReached += OnTargetReached;
            _pathFinderComponent.OnFailedToFindPath += OnFailedToPath;

            _pathFinderComponent.MoveToTarget(TurretControlPosition.Value, true);
        }

        /// <summary>
        /// Last non-zero aim direction, kept so aiming holds steady when the current frame yields
        /// none.
        /// </summary>
        private Vector2 _aimDirection = Vector2.zero;
        protected void DoAim()
        {
            if (AimToMovingDirection.Value && _component.MovingToTarget)
            {
                Vector2 _aimDir = Vector2.zero;
                
                //Use Directional Input
                if (_component.MovementController.DirectionalInput != Vector2.zero && _component.PhysicsComponent.Grounded)
                {
                    Vector2 dir = _component.MovementController.DirectionalInput;
                    _aimDir = dir.normalized;
                }
                
                //Use Path Movement
                else if(!_component.PhysicsComponent.Grounded) //if we're not grounded it might give a better result to check if we are falling or jumping
                {
                    Edge currentEdge = _component.GetNextEdgeInPath();
                    Edge firstEdgeInPath = _component.GetFirstEdgeInPath();

                    // In the air: when the next edge is a walk edge and the path's first edge is a
                    // drop or jump, aim along the next edge's x sign; when neither edge is a walk
                    // edge, use the first edge's x sign unless it is near zero.
                    if (currentEdge && GridManager.IsWalkEdge(currentEdge.Type)) //searching for the next walkable or the next edge that requires us to move
                    {
                        //if we are in the air and the next edge requires us to move in the air we aim in the same dir
                        if (firstEdgeInPath.Type == EdgeType.DropDown || firstEdgeInPath.Type == EdgeType.Jump)
                        {
                            _aimDir.x = Mathf.Sign(currentEdge.Direction.x);
                        }
                    }
                    else if (currentEdge && !GridManager.IsWalkEdge(currentEdge.Type) && !GridManager.IsWalkEdge(firstEdgeInPath.Type) && !Mathf.Approximately(firstEdgeInPath.Direction.x, 0.0f))
                    {
                        _aimDir.x = Mathf.Sign(firstEdgeInPath.Direction.x);
                    }
                }
                
                //Use last stored aiming dir if nothing else is relevant
                if (!Mathf.Approximately(_aimDir.x, 0.0f))
                {
                    _aimDirection = _aimDir;
                }
                // Aims three units out from the sense point: direction (1,0) from (2,1) targets
                // (5,1).
                _component.AimingComponent.AimAtTarget(_aimDirection * 3 + _component.AimingComponent.SensePosition, 0, false);
            }
        }

        protected override void OnValidatedEnter()
        {
            _coreEntity = Fsm.GetOwnerDefaultTarget(this.CoreEntity)?.GetComponent<CoreEntity>();
            if (!_coreEntity)
            {
                Debug.LogError("No Core entity was passed for move to and control turret action");
                Finish();
                return;
            }

            if (!_coreEntity.HasPathfinder)
            {
                Debug.LogError("Core entity does not have a pathfinder component. Cannot path to turret");
                Finish();
                return;
            }
            
            if (!_coreEntity.HasWeaponManagerComponent)
            {
                Debug.LogError("Core entity does not have a weapon manager component. Will not be able to control the turret");
                Finish();
                return;
            }

            // Each missing dependency above logs and finishes without sending FailedToFindTurret.
            _controllingWeaponManager = _coreEntity.WeaponManagerComponent;
            
            _pathFinderComponent = _coreEntity.PathfinderComponent;
            FindTurret();
        }
        
        private void OnTargetReached()
        {
            // Removed on arrival so that later arrivals of the same pathfinder do not take the
            // turret again; OnFailedToPath stays attached until exit.
            _pathFinderComponent.OnCurrentTargetReached -= OnTargetReached;
            _controllingWeaponManager.TryControlTurret(_turret);
            // Subscribed only after control is attempted, so a later release of the turret ends
            // this action.
            _turret.OnReleased += OnReleasedTurret;
            
            Fsm.Event(OnTurretControlled);
        }

        private void OnFailedToPath()
        {
            Fsm.Event(FailedToFindTurret);
            Finish();
        }

        private void OnReleasedTurret(CoreEntity controller)
        {
            Fsm.Event(OnTurretReleased);
            Finish();
        }


        public override void OnUpdate()
        {
            base.OnUpdate();
            DoAim();
        }

        public override void OnExit()
        {
            base.OnExit();
            if (_turret)
            {
                _turret.OnReleased -= OnReleasedTurret;
                // A claim that never became control is given back, so other entities can take the turret.
                if (!_turret.CurrentController && _turret.CurrentClaim == _coreEntity)
                {
                    _turret.Release();
                }
            }
            
            
            // Also covers exits before pathing began, when the handlers were never attached;
            // removing a handler that is not attached has no effect.
            if (_pathFinderComponent)
            {
                _pathFinderComponent.OnCurrentTargetReached -= OnTargetReached;
                _pathFinderComponent.OnFailedToFindPath -= OnFailedToPath;
            }
        }
    }
}
