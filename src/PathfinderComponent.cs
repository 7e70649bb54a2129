/*
 * Steers a grid-based entity along a path of typed edges: it plans routes through GridPathfinder,
 * then each authority fixed step feeds horizontal input, crouch, jump and in-air forces to the
 * movement and physics components. FixedUpdateAuthority drives the loop by calling FindPath, which
 * is throttled and returns Delayed while airborne. It then dispatches the first edge to walking,
 * drop-down or jump handling. Those handlers pop edges through TryRemovePoint once ReachedEdge
 * says the end has been passed. Jumps and drops subscribe OnLanded, and the _listeningToLanded and
 * _waitingForLanded flags carry that airborne state between steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(GridTransformComponent))]
public class PathfinderComponent : EntitySubComponent
{
    public delegate void OnPathCompleteEvent();

    public delegate void OnFailedToFindPathEvent();

    public delegate void OnSucceedPathfindingEvent();

    /// <summary>
    /// Jump progress for the current edge. Canceled makes the next FindPath call skip its throttle.
    /// Only None lets PerformDropdown switch to a real jump.
    /// </summary>
    private enum JumpState
    {
        None,
        Jumping,
        Delayed,
        Canceled
    }

    /// <summary>
    /// World-unit tolerance for ReachedPosition. InAirControl also compares a remaining jump time
    /// in seconds against it.
    /// </summary>
    private const float POSITION_REACHED_VALIDATION_DISTANCE = 0.1f;
    /// <summary>
    /// Distance to the target below which being walled makes FindPath fail instead of recomputing
    /// the path.
    /// </summary>
    private const float STUCK_VALIDATION_DISTANCE = 2f;
    private const float JUMPEDGE_ENDVALIDATION_MIN_TIME_REMAINING = 0.1f;
    private const float JUMPEDGE_ENDVALIDATION_MIN_DISTANCE_REMAINING = 1.5f;

    #region Public Properties

    public EntitySizeType Size = EntitySizeType.Medium;
    [Header("Settings")]
    public float TimeBetweenPathFindingUpdates = .5f;
    public float JumpHeightOffset = 1f;
    /// <summary>
    /// Active route, with the edge being followed at index 0. After a successful FindPath it is the
    /// same list object as _tempClosedList.
    /// </summary>
    [NonSerialized] protected List<Edge> _path = new List<Edge>();
    [NonSerialized] protected List<Edge> _tempClosedList = new List<Edge>();
    public float JumpWeightMultiplier = 1.2f;
    public float CrouchWeightMultiplier = 2.0f;
    protected EdgeTypeWeightDictionary _edgeTypeWeights = new EdgeTypeWeightDictionary();
    /// <summary>
    /// Per-edge-type cost multipliers from CanUse, filled on first read when the dictionary is
    /// empty. CalcPathUponFail multiplies edge distances by them.
    /// </summary>
    public EdgeTypeWeightDictionary EdgeTypeWeights
    {
        get
        {
            if (_edgeTypeWeights.Count <= 0)
            {
                FillEdgeTypeWeights();
            }

            return _edgeTypeWeights;
        }
    }

    protected Vector2 _targetPos = Vector2.zero;
    protected Transform _targetTransform = null;
    /// <summary>
    /// Time of the last successful path computation. Zero forces the next FindPath past its
    /// throttle, so FixedUpdateAuthority resets it when the target is reached.
    /// </summary>
    protected float _lastPathCalculationTimestamp = 0f;

    protected float _xJumpForce = 0f;
    /// <summary>
    /// World point a jump or drop aims at. InAirControl and ReachedEdge measure remaining travel
    /// against it while OnLanded is subscribed.
    /// </summary>
    protected Vector2 _jumpTarget = Vector2.zero;
    protected float _jumpHeight = 0f;
    protected bool _applyXForceWhenInAir = false;
    protected const float APPLY_XFORCE_TRESHHOLD = 1f;
    protected const float JUMP_OVERSHOOT_PERCENTAGE = 20f;
    protected RaycastHit2D[] _jumpCorrectionBuffer = new RaycastHit2D[1];
    private JumpState _currentJumpState;

    public bool MovingToTarget { get; protected set; } = false;
    /// <summary>
    /// When false, reaching the target or failing leaves MovingToTarget set, so the entity keeps
    /// pathing every step.
    /// </summary>
    protected bool _stopMovingWhenTargetReached = true;

    /// <summary>
    /// True while OnLanded is subscribed after a jump or drop. It selects in-air control and the
    /// _jumpTarget landing check.
    /// </summary>
    protected bool _listeningToLanded = false;
    /// <summary>
    /// Set by knockback during a jump or drop. FixedUpdateAuthority then does nothing but wait for
    /// grounding and call OnLanded itself.
    /// </summary>
    protected bool _waitingForLanded = false;
    
    /// <summary>
    /// Magnitude of every horizontal input this component sends. The sign comes from the edge
    /// direction.
    /// </summary>
    public float InputPower = 1f;

    public bool DrawDebugInformation = false;
    public bool NoLoopCountRestriction = false;

    public bool MoveAsCloseAsPossible = false;
    
    public float OnFailClosestOffset = 0f;
    
    #endregion


    /// <summary>
    /// Callbacks are cleared in ResetForReuse, so each user of a pooled instance must subscribe
    /// again.
    /// </summary>
    public OnPathCompleteEvent OnCurrentTargetReached;
    public OnFailedToFindPathEvent OnFailedToFindPath;
    public OnSucceedPathfindingEvent OnSucceedPathfinding;

    [HideInInspector]
    public WanderZone WanderZone;

    #region Helpers

    /// <summary>
    /// Squared so the check can compare against sqrMagnitude without a square root: 0.1 gives 0.01.
    /// </summary>
    protected float _distanceToValidatePosistionReachedSqrd => POSITION_REACHED_VALIDATION_DISTANCE * POSITION_REACHED_VALIDATION_DISTANCE;

    protected float _distanceToValidateStuckSqrd => STUCK_VALIDATION_DISTANCE * STUCK_VALIDATION_DISTANCE;

    /// <summary>
    /// Vertical grid offset. Node positions are lowered by it before they are compared with the
    /// entity's transform position.
    /// </summary>
    private float _gridOffset => GridManager.Instance.GenerationSettings.Offset;

    #endregion
    
    #region Sound
    [Header("Sound")]
    public FXDescription FXDescriptionFalling;
    /// <summary>
    /// Minimum seconds between falling effects spawned by PerformDropdown.
    /// </summary>
    public float MinFXDelay;
    private float _nextFXTime;

    #endregion

    public override void ResetForReuse()
    {
        base.ResetForReuse();
        // Clears delegates from any entesting that previously used this 
        OnCurrentTargetReached = null;
        OnFailedToFindPath = null;
        OnSucceedPathfinding = null;

        // New lists rather than Clear, so a list still held from the previous use is not emptied
        // or shared.
        _path = new List<Edge>();
        _tempClosedList = new List<Edge>();
        _nextFXTime = 0;
        _edgeTypeWeights = new EdgeTypeWeightDictionary();
        _targetPos = Vector2.zero;
        _targetTransform = null;
        _lastPathCalculationTimestamp = 0f;

        _xJumpForce = 0f;
        _jumpTarget = Vector2.zero;
        _jumpHeight = 0f;
        _applyXForceWhenInAir = false;
        _jumpCorrectionBuffer = new RaycastHit2D[1];
        MovingToTarget = false;
        _stopMovingWhenTargetReached = true;

        _listeningToLanded = false;
        _waitingForLanded = false;
        InputPower = 1f;
    }

    /// <summary>
    /// Weights are filled before the first path request. The knockback handler turns an active jump
    /// or drop into a wait for landing.
    /// </summary>
    protected override void PreStartClient()
    {
        base.PreStartClient();
        FillEdgeTypeWeights();
        MovementController.OnKnockback += (force =>
        {
            if (_listeningToLanded == true)
            {
                _waitingForLanded = true;
                PhysicsComponent.SetTwoWayCollision(true);
            }
        });
    }

    /// <summary>
    /// Recomputes the weight for every EdgeType value, overwriting existing entries, so a change to
    /// Size or crouch and jump ability applies after a refill.
    /// </summary>
    protected void FillEdgeTypeWeights()
    {
        foreach (EdgeType edgeType in Enum.GetValues(typeof(EdgeType)))
        {
            if (!_edgeTypeWeights.ContainsKey(edgeType))
                _edgeTypeWeights.Add(edgeType, CanUse(edgeType));
            else
                _edgeTypeWeights[edgeType] = CanUse(edgeType);
        }
    }

    /// <summary>
    /// Returns a cost multiplier per edge type: 1 for normal walking, the crouch or jump multiplier
    /// for edges needing those moves, and 0 otherwise. Crouch and jump ability default to false
    /// when no MovementController is attached.
    /// </summary>
    public float CanUse(EdgeType edge)
    {
        MovementController mc = GetComponent<MovementController>();
        bool canCrouch = false, canJump = false;
        if (mc)
        {
            canCrouch = mc.CanCrouch;
            canJump = mc.CanJump;
        }

        // Walk and drop-down edges compare the edge ordinal, shifted down by 3, with the Size
        // ordinal. A difference of zero or more gives weight 1, exactly -1 gives the crouch
        // multiplier when crouching is possible, and anything lower gives 0.
        switch (edge)
        {
            case EdgeType.Walk_Tiny:
            case EdgeType.Walk_Small:
            case EdgeType.Walk_Medium:
            case EdgeType.Walk_Big:
            case EdgeType.DropDown:
                //these need to account for current state of entity later

                int walkHeightDiff = (int) edge - 3 - (int) Size;
                if (walkHeightDiff >= 0)
                {
                    return 1;
                }

                if (walkHeightDiff == -1 & canCrouch)
                {
                    return CrouchWeightMultiplier;
                }

                return 0;

            // Jump edges cost JumpWeightMultiplier, or 0 when the controller cannot jump. Unlisted
            // edge types also get 0.
            case EdgeType.Jump:
                if (!canJump)
                {
                    return 0;
                }

                return JumpWeightMultiplier;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Per physics step: refresh or reuse the path, check arrival, then run the handler for the
    /// first edge. Failure stops input only when _stopMovingWhenTargetReached is set.
    /// </summary>
    protected override void FixedUpdateAuthority()
    {
        base.FixedUpdateAuthority();
        if (!MovingToTarget)
        {
            return;
        }

        // FindPath runs before the first edge is read, because a successful computation replaces
        // _path.
        PathResult pathResult = FindPath();
        Edge firstEdge = GetFirstEdgeInPath();

        switch (pathResult)
        {
            // Delayed means airborne or stumbling. An existing edge is still driven so air control
            // and landing keep working, and with no edge the step is skipped.
            case PathResult.Delayed:
                if (firstEdge == null)
                {
                    return;
                }

                break;
            case PathResult.Succeeded:
                break;
            case PathResult.Failed:
            default:
                FailedPathfinding();
                return;
        }

        // Arrival is tested against the live target, which follows a target transform if one is
        // set.
        if (ReachedPosition(GetCurrentPathfindingTargetPosition()))
        {
            if (_stopMovingWhenTargetReached)
            {
                MovementController.SetDirectionalInput(Vector2.zero);
                MovingToTarget = false;
            }

            // A zero timestamp makes the next FindPath recompute at once instead of waiting out
            // TimeBetweenPathFindingUpdates.
            _lastPathCalculationTimestamp = 0f;
            OnCurrentTargetReached?.Invoke();
        }
        else
        {
            if (firstEdge != null)
            {
                // An invalid first edge halts input without failing. The path stays, and the edge
                // is retried next step.
                if (!firstEdge.Valid)
                {
                    MovementController.SetDirectionalInput(Vector2.zero);
                    return;
                }

                // After a knockback mid-jump, the step only waits for grounding and then runs the
                // landing logic by hand, because the flag is set while OnLanded is still
                // subscribed.
                if(_waitingForLanded)
                {
                    if(PhysicsComponent.Grounded)
                        OnLanded(PhysicsComponent.GetFloorCollider(), PhysicsComponent.GroundNormal, PhysicsComponent.GetVelocity(true), transform.position);
                    return;
                }

                // Walk and drop-down edges reset the jump state to None. Jump edges keep it, so
                // Delayed and Canceled attempts carry over between steps.
                switch (firstEdge.Type)
                {
                    case EdgeType.Walk_Tiny:
                    case EdgeType.Walk_Small:
                    case EdgeType.Walk_Medium:
                    case EdgeType.Walk_Big:
                        _currentJumpState = JumpState.None;
                        Movement(firstEdge);
                        break;
                    case EdgeType.DropDown:
                        _currentJumpState = JumpState.None;
                        HandleDropdownEdge(firstEdge);
                        break;
                    case EdgeType.Jump:
                        HandleJumpEdge(firstEdge);
                        break;
                }
            }
            else
            {
                LogVerbose("Failed to path because the first edge in the path is null");
                FailedPathfinding();
            }
        }
    }

    /// <summary>
    /// When a target transform is set, its current position overwrites the cached point, so a
    /// moving target is tracked every call.
    /// </summary>
    public Vector2 GetCurrentPathfindingTargetPosition()
    {
        if (_targetTransform)
            _targetPos = _targetTransform.position;

        return _targetPos;
    }

    /// <summary>
    /// Targets a fixed point. Clearing the transform stops GetCurrentPathfindingTargetPosition from
    /// overwriting it.
    /// </summary>
    public void MoveToTarget(Vector2 target, bool stopMoveWhenTargetReached = true)
    {
        LogVerbose("Move to target position");
        MovingToTarget = true;
        _targetPos = target;
        _targetTransform = null;
        _stopMovingWhenTargetReached = stopMoveWhenTargetReached;
    }

    /// <summary>
    /// A null or destroyed transform turns pathing off. Otherwise the transform is stored and
    /// followed each step.
    /// </summary>
    public void MoveToTarget(Transform target, bool stopMoveWhenTargetReached = true)
    {
        LogVerbose("Move to target transform");
        if (!target)
        {
            LogVerbose("Target passed was null for move to target transform");
            MovingToTarget = false;
            _targetPos = Vector2.zero;
        }
        else
        {
            MovingToTarget = true;
            _targetPos = target.position;
        }

        _targetTransform = target;
        _stopMovingWhenTargetReached = stopMoveWhenTargetReached;
    }

    /// <summary>
    /// Changes the goal without starting or stopping movement, unlike MoveToTarget.
    /// </summary>
    public void SetTarget(Transform target)
    {
        if (!target)
        {
            LogVerbose("Target passed was null for move to target transform");
            _targetPos = Vector2.zero;
        }
        else
        {
            _targetPos = target.position;
        }

        _targetTransform = target;
    }

    /// <summary>
    /// Also zeroes input, so the entity does not keep walking on its last command.
    /// </summary>
    public void StopPathfinding()
    {
        LogVerbose("Stop pathfinding");
        MovingToTarget = false;
        MovementController.SetDirectionalInput(Vector2.zero);
    }

    public void StartPathfinding()
    {
        LogVerbose("Start pathfinding");
        MovingToTarget = true;
    }

    /// <summary>
    /// The timestamp is not updated on failure, so an entity that keeps moving retries the full
    /// search on the next step.
    /// </summary>
    protected void FailedPathfinding()
    {
        LogWarningVerbose("Did not find a path", true);
        if (_stopMovingWhenTargetReached)
        {
            MovementController.SetDirectionalInput(Vector2.zero);
            MovingToTarget = false;
        }

        OnFailedToFindPath?.Invoke();
    }

    /// <summary>
    /// Result codes: Succeeded also covers a throttled call that keeps the old path, Delayed covers
    /// airborne or stumbling, and Failed covers a missing grid, being walled near the goal, no
    /// route, or a route that fails ValidatePath.
    /// </summary>
    public PathResult FindPath(Vector2 target, bool force = false)
    {
        // A canceled jump means the current path cannot be followed, so the throttle is bypassed.
        if (_currentJumpState == JumpState.Canceled)
            force = true;

        // With TimeBetweenPathFindingUpdates at 0.5 and the last computation at 10.0, calls before
        // 10.5 return Succeeded without searching.
        if (!force && _lastPathCalculationTimestamp + TimeBetweenPathFindingUpdates > Time.time)
        {
            return PathResult.Succeeded;
        }

        if (!GridManager.Instance)
        {
            LogErrorVerbose("Failed pathfinding because no reference to the gridmanager was found");
            return PathResult.Failed;
        }

        // Searching is skipped in the air, so a path is not rebuilt from a mid-jump position.
        if (!PhysicsComponent.Grounded || AnimationComponent.Stumbling)
        {
            return PathResult.Delayed;
        }
        
        // A distance between 0.1 and 2 units from the target while pressed against a wall counts
        // as stuck, and the search is not attempted.
        float sqrDistance = (target-(Vector2)transform.position).sqrMagnitude;
        if (sqrDistance > _distanceToValidatePosistionReachedSqrd && sqrDistance < _distanceToValidateStuckSqrd)
        {
            if(PhysicsComponent.Walled)
                return PathResult.Failed;
        }

        bool pathFound = false;
        // A target transform with its own grid transform is searched grid-to-grid. Any other
        // target is searched by world position.
        if (_targetTransform)
        {
            GridTransformComponent targetGridTransform = _targetTransform.GetComponent<GridTransformComponent>();
            if (targetGridTransform)
            {
                pathFound = GridPathfinder.GetPath(GridTransform, targetGridTransform, EdgeTypeWeights, ref _tempClosedList, unlimitedLoops: NoLoopCountRestriction);
            }
            else
            {
                pathFound = GridPathfinder.GetPath(GridTransform, _targetTransform.position, EdgeTypeWeights, ref _tempClosedList, unlimitedLoops: NoLoopCountRestriction);
            }
        }
        else
        {
            pathFound = GridPathfinder.GetPath(GridTransform, target, EdgeTypeWeights, ref _tempClosedList, unlimitedLoops: NoLoopCountRestriction);
        }

        if (pathFound)
        {
            if (!ValidatePath())
            {
                // An edge change within the path happened that cannot be handled
                return PathResult.Failed;
            }
            
            // From here _path and _tempClosedList refer to the same list object.
            _path = _tempClosedList;

            CleanupPath();

            // A fresh path cancels any landing subscription. Removing a handler that is not
            // subscribed is a no-op.
            PhysicsComponent.OnLanded -= OnLanded;
            _listeningToLanded = false;

            // Only successful searches restart the throttle window.
            _lastPathCalculationTimestamp = Time.time;
        }
        else
        {
            LogVerbose("Failed to find path because no valid path could be found to the target");
            
            // Falls back to a partial path that ends as near the target as reachable. That branch
            // fires OnSucceedPathfinding itself and returns before the shared code below.
            if (MoveAsCloseAsPossible)
            {
                pathFound = CalcPathUponFail(target, OnFailClosestOffset);

                if (pathFound)
                {
                    OnSucceedPathfinding?.Invoke();
                }
                
                if (!pathFound)
                {
                    return PathResult.Failed;
                }
                
                return PathResult.Succeeded;
            }
            _tempClosedList.Clear();
        }

        // Fires once per fresh path, including throttle-free recomputes after a target is reached.
        if (pathFound)
            OnSucceedPathfinding?.Invoke();

        if (!pathFound)
        {
            return PathResult.Failed;
        }

        return PathResult.Succeeded;
    }

    /// <summary>
    /// Trims the start of a new path. While the first two edges are a reversed pair, the first is
    /// dropped. For A→B, B→A, A→C only A→B is removed, leaving B→A, A→C.
    /// </summary>
    private void CleanupPath()
    {
        //step through the path and remove duplicate edges
        while (_path.Count > 1 && _path[0].EndNode == _path[1].StartNode && _path[0].StartNode == _path[1].EndNode)
            _path.RemoveAt(0);
        
        //if the node you are standing on is close to the end of an edge
        //calculate the actual rest of the route to that edge instead
        //of travelling to the end of the edge and movig back
        //need when edges are longer than one block
        int currentPathLen = _path.Count;
        
        int i = 0;
        // The entity position is raised by the grid offset to match node heights before the
        // on-edge test.
        Vector2 position = (Vector2)transform.position + Vector2.up * GridManager.Instance.GenerationSettings.Offset;
        for (i = 0; i < currentPathLen; i++)
        {
            if (!GridManager.IsOnEdge(_path[i], position))
            {
                break;
            }
        }

        // Drops all but the last of the leading edges the entity already stands on. With i = 3,
        // two edges go and the third becomes current. With i = 0, nothing changes.
        if (i > 0)
        {
            _path.RemoveRange(0, i - 1);
        }
    }

    /// <summary>
    /// Builds a partial path toward an unreachable target. It cuts the path at the first obstructed
    /// edge, then pulls the end back by offset in weighted distance. It returns false when fewer
    /// than two edges remain and sets _targetPos to the new end.
    /// </summary>
    private bool CalcPathUponFail(Vector2 target, float offset = 0f)
    {
        // The path is adopted whatever GetPath returns. The checks below decide success instead.
        GridPathfinder.GetPath(GridTransform, target, EdgeTypeWeights, ref _tempClosedList, true, true);
        _path = _tempClosedList;

        //the following is used to offset the target by an amount of actual distance.
        //e.g. an offset of 2 will result in the entity calculating a final position on the last edge that is 2 units away
        //from the end, considering the weights and distances of the edges it has to use to reach it.
        int i;
        // The first edge whose UpdateObstructedEdge returns false is kept, and every edge after it
        // is removed.
        for (i = 0; i < _path.Count; i++)
        {
            if (_path[i].UpdateObstructedEdge() == false)
            {
                _path.RemoveRange(i + 1, _path.Count - (i + 1));
                break;
            }
        }

        if (_path.Count < 2)
            return false;

        i = 0;
        if (_path.Count > 0)
            i = _path.Count - 1;

        // Removes edges from the end while offset exceeds their weighted length. For offset 3 and
        // a last walk edge of length 2 at weight 1, that edge goes and offset becomes 1.
        while (offset > 0f && _path.Count > 0)
        {
            float dist = _path[i].Distance * EdgeTypeWeights[_path[i].Type];

            // Jump and drop-down edges also go when offset exceeds half their cost. Offset 1
            // against a jump costing 1.8 removes it and leaves offset at -0.8, which ends the
            // loop.
            if (offset > dist)
            {
                offset -= dist;
                _path.RemoveAt(i);
            }
            else if ((_path[i].Type == EdgeType.Jump || _path[i].Type == EdgeType.DropDown) && offset > dist / 2f)
            {
                offset -= dist;
                _path.RemoveAt(i);
            }
            else
                break;

            i = _path.Count - 1;
        }

        if (_path.Count < 2)
            return false;

        // A remaining jump or drop edge ends exactly at its end node, since a point partway along
        // it cannot be stood on.
        if (_path[i].Type == EdgeType.Jump || _path[i].Type == EdgeType.DropDown)
            _targetPos = _path[i].EndNode.Position;
        else
        {
            // For walk edges the end is moved toward the start by offset divided by the weighted
            // length. For offset 1 on a length-4 edge at weight 1, it moves 0.25 units back. A
            // negative offset left by the loop moves it past the end node.
            Vector2 dir = (_path[i].StartNode.Position - _path[i].EndNode.Position);
            dir.Normalize();
            _targetPos = _path[i].EndNode.Position + (offset * dir) / (_path[i].Distance * EdgeTypeWeights[_path[i].Type]);
        }
        
        // The same bookkeeping as a successful FindPath: stop listening for landing and restart
        // the throttle.
        PhysicsComponent.OnLanded -= OnLanded;
        _listeningToLanded = false;
        _lastPathCalculationTimestamp = Time.time;

        return true;
    }

    public PathResult FindPath(bool force = false)
    {
        return FindPath(GetCurrentPathfindingTargetPosition(), force);
    }


    #region Path Validation

    /// <summary>
    /// Rejects any path where a jump is immediately followed by a walk edge that needs crouching.
    /// </summary>
    private bool ValidatePath()
    {
        for (int i = 0; i < _tempClosedList.Count - 1; i++)
        {
            if (_tempClosedList[i].Type == EdgeType.Jump && NeedCrouch(_tempClosedList[i + 1].Type))
            {
                return false;
            }
        }

        return true;
    }

    #endregion

    /// <summary>
    /// Handles normal walkin from one position to another
    /// </summary>
    /// <param name="currentEdge"></param>
    private void Movement(Edge currentEdge)
    {
        // Crouch is set for every walk step, so leaving a low edge releases it.
        if (NeedCrouch(currentEdge.Type))
        {
            MovementController.OnCrouchInputDown();
        }
        else
        {
            MovementController.OnCrouchInputUp();
        }

        // Hiding is cancelled every step so the entity can actually move.
        if (MovementController.IsHiding)
        {
            MovementController.TryStopHiding();
        }

        // Steering aims at validationPosition, which ReachedEdge may push past the end node for
        // stairs, drops and overreach jumps.
        Vector2 validationPosition = Vector2.zero;
        if (ReachedEdge(currentEdge, _path.Count > 1 ? _path[1] : null, out validationPosition) == false)
        {
            // Mathf.Sign returns 1 for zero, so being exactly level with the point still pushes
            // right.
            MovementController.SetDirectionalInput(new Vector2(Mathf.Sign(validationPosition.x - transform.position.x) * InputPower, 0f));
        }
        else
        {
            // Input toward the point is kept while the edge is popped, so no step passes without
            // input. The collision handling below is skipped.
            MovementController.SetDirectionalInput(new Vector2(Mathf.Sign(validationPosition.x - transform.position.x) * InputPower, 0f));
            TryRemovePoint();
            return;
        }

        // On the ground, stairs edges enable two-way collision with the second flag set. When the
        // entity is off the edge and more than 0.1 units above its end, the first flag is cleared.
        // Other ground edges use the second flag cleared, and the air case sets both.
        if (PhysicsComponent.Grounded)
        {
            if (currentEdge.IsStairs)
            {
                PhysicsComponent.SetTwoWayCollision(true, true);

                if (currentEdge.EndNode == null)
                {
                    return;
                }

                float yDifference = (transform.position.y - currentEdge.EndNode.Position.y);
                if (!GridTransform.IsOnEdge(currentEdge) && yDifference > 0.1f)
                {
                    PhysicsComponent.SetTwoWayCollision(false, true);
                }
            }
            else
            {
                PhysicsComponent.SetTwoWayCollision(true, false);
            }
        }
        else
        {
            PhysicsComponent.SetTwoWayCollision(true, true);
        }
    }

    /// <summary>
    /// Handles dropdown
    /// </summary>
    /// <param name="currentEdge"></param>
    private void HandleDropdownEdge(Edge currentEdge)
    {
        // Standing on the impassable layer the entity cannot drop through, so it walks along the
        // edge direction until the floor changes.
        if (PhysicsComponent.Grounded)
        {
            if (PhysicsComponent.GetFloorCollider() && PhysicsComponent.GetFloorCollider().gameObject.layer == PhysicsDefines.ImpassableLayer)
            {
                MovementController.SetDirectionalInput(new Vector2(Mathf.Sign(currentEdge.Direction.x) * InputPower, 0f));
            }
            else
            {
                PerformDropdown(currentEdge);
            }
        }
        else if (!PhysicsComponent.Grounded)
        {
            // In the air without a landing subscription, the drop is set up now. Once subscribed,
            // the remaining steps use in-air control.
            if (_listeningToLanded == false)
            {
                PerformDropdown(currentEdge);
                return;
            }

            InAirControl(currentEdge);
        }
    }

    /// <summary>
    /// Starts or continues a drop. It zeroes input, sets a landing point slightly along the next
    /// walk edge, and estimates the horizontal speed. When that speed exceeds the controller's
    /// maximum, a drop from the None state becomes a jump instead.
    /// </summary>
    private void PerformDropdown(Edge currentEdge)
    {
        // The falling effect is rate-limited by MinFXDelay, because this method can run on many
        // consecutive steps.
        if (FXDescriptionFalling != null && FXDescriptionFalling.HasContent() && _nextFXTime < Time.time)
        {
            FXDescriptionFalling.SpawnFX(transform.position, transform.rotation);
            _nextFXTime = Time.time + MinFXDelay;
        }
        
        MovementController.SetDirectionalInput(Vector2.zero);

        if (currentEdge == null || currentEdge.EndNode == null)
        {
            return;
        }

        float xDiff = currentEdge.EndNode.Position.x - transform.position.x;
        float yDiff = currentEdge.EndNode.Position.y - transform.position.y;

        PhysicsComponent.SetTwoWayCollision(false);

        // When the path has no walk edge next, the first usable non-stairs walk edge leaving the
        // end node stands in for it, so the landing point leads onward.
        Edge nextEdge = GetNextEdgeInPath();
        if (nextEdge == null || !GridManager.IsWalkEdge(nextEdge.Type))
        {
            nextEdge = null;
            List<Edge> edges = currentEdge.EndNode.GetUsableEdges();
            foreach (Edge edge in edges)
            {
                if (GridManager.IsWalkEdge(edge.Type) && !edge.IsStairs)
                {
                    nextEdge = edge;
                    break;
                }
            }
        }

        Vector2 extraMoveTarget = new Vector2(xDiff, yDiff);

        if (nextEdge != null)
        {
            // The landing point is pushed a fixed fraction of the next edge's length along that
            // edge, so the entity lands clear of the node.
            extraMoveTarget += 0.19999999f * nextEdge.Distance * nextEdge.Direction;
        }

        // Jump to destination
        _jumpTarget = (Vector2) transform.position + extraMoveTarget;
        // The drop height is measured to the shifted landing point, while the horizontal distance
        // uses the end node.
        float jumpHeight = Mathf.Abs(transform.position.y - _jumpTarget.y);

        Vector2 velocity = PhysicsComponent.GetVelocity(true);

        // Free-fall time from rest, √(2h/g). For g = 9.81 and h = 4.905 this gives 1 second.
        float jumpDuration = Mathf.Sqrt(2.0f * Mathf.Abs(Physics2D.gravity.y) * jumpHeight) /
                             Mathf.Abs(Physics2D.gravity.y);

        // For xDiff 3 and a 1-second fall, 3 units per second is needed. A zero height gives zero
        // time and an infinite value, which takes the jump branch from the None state.
        _xJumpForce = xDiff / jumpDuration;

        if (Mathf.Abs(_xJumpForce) > MovementController.MaxHorizontalForce && _currentJumpState == JumpState.None)
        {
            PerformJump(currentEdge);
            return;
        }

        // Clamped and stored. InAirControl recomputes the force that is applied.
        _xJumpForce = Mathf.Clamp(_xJumpForce, -MovementController.MaxHorizontalForce,
            MovementController.MaxHorizontalForce);

        // Subscribes once, so repeated calls on later steps do not add duplicate handlers.
        if (!_listeningToLanded)
        {
            PhysicsComponent.OnLanded += OnLanded;
            _listeningToLanded = true;
        }
    }

    /// <summary>
    /// Handles jump
    /// </summary>
    /// <param name="currentEdge"></param>
    private void HandleJumpEdge(Edge currentEdge)
    {
        // A grounded entity starts the jump. An airborne one is steered toward _jumpTarget.
        if (!PhysicsComponent.Grounded)
        {
            InAirControl(currentEdge);
        }
        else
        {
            PerformJump(currentEdge);
        }
    }

    /// <summary>
    /// apply inair x movement after initial jump and cohndle floating determined by the edges
    /// </summary>
    /// <param name="currentEdge"></param>
    private void InAirControl(Edge currentEdge)
    {
        // While in the air, horizontal movement comes only from direct forces, so stick input is
        // zeroed.
        MovementController.SetDirectionalInput(Vector2.zero);

        float yVelocity = PhysicsComponent.GetVelocity(true).y;
        float jumpDuration = 0f;

        // If airborne float to destination!
        if (yVelocity > 0)
        {
            // While rising, the time left is the time to the apex, vy/g, plus the fall from
            // _jumpHeight, √(2h/g). Gravity.y is negative, so -h/g is positive.
            jumpDuration = yVelocity / Mathf.Abs(Physics2D.gravity.y);
            jumpDuration += Mathf.Sqrt(2 * -_jumpHeight / Physics2D.gravity.y);
            PhysicsComponent.SetTwoWayCollision(false);
        }
        else
        {
            // Wait for dropdown to end!
            if ((PhysicsComponent.Friction.y > PhysicsComponent.AirFriction.y))
            {
                // Vertical friction above air friction means the entity is still in a drop phase,
                // so a jump is requested and steering waits.
                MovementController.Jump(_jumpHeight);
                return;
            }

            // Check if we are high enough to walk to the edges after dropping down!
            float remainingJumpHeight = Mathf.Abs(transform.position.y - _jumpTarget.y);

            // The absolute value is never negative, so this branch runs only when the entity is
            // exactly at the target height.
            if (remainingJumpHeight <= 0)
            {
                TryRemovePoint();
                return;
            }

            // Falling time to cover the remaining height, t = (-|v| + √(v² + 2gh)) / g. With v = 0
            // and h = 4.905, t = 1 second.
            jumpDuration = (-Mathf.Abs(yVelocity) +
                            Mathf.Sqrt(Mathf.Abs(yVelocity * yVelocity) -
                                       (2 * Mathf.Abs(Physics2D.gravity.y) * -remainingJumpHeight))) /
                           Mathf.Abs(Physics2D.gravity.y);
        }

        // Within 1.5 units of the target height, collision is switched to the landing setting.
        if (Mathf.Abs(_jumpTarget.y - transform.position.y) <= JUMPEDGE_ENDVALIDATION_MIN_DISTANCE_REMAINING)
        {
            PhysicsComponent.SetTwoWayCollision(true, false);
        }

        // With a tenth of a second or less left, the edge is treated as done and popped if its end
        // counts as reached.
        if (jumpDuration <= POSITION_REACHED_VALIDATION_DISTANCE)
        {
            TryRemovePoint();
            return;
        }

        float xDiff = _jumpTarget.x - transform.position.x;
        float xSpot = 0f;

        if (currentEdge.EndNode != null)
        {
            xSpot = currentEdge.EndNode.Position.x - transform.position.x;
        }

        // While rising faster than 1.5 with the end node inside the body's half width, a short
        // sideways cast finds an impassable wall. A hit zeroes the horizontal target, so the
        // entity rises straight up instead of pressing into it.
        if (yVelocity > JUMPEDGE_ENDVALIDATION_MIN_DISTANCE_REMAINING)
        {
            if (Mathf.Abs(xSpot) < PhysicsComponent.Bounds.extents.x)
            {
                if (PhysicsComponent.CastCollider(new Vector2(Mathf.Sign(xDiff), 0f), 0.1f,
                        PhysicsDefines.ImpassableLayerOnlyMask, ref _jumpCorrectionBuffer) > 0)
                {
                    if (_jumpCorrectionBuffer.Any(hit => hit))
                    {
                        xDiff = 0;
                    }
                }
            }
        }

        // The horizontal speed needed to arrive as the remaining time runs out, clamped to the
        // controller's maximum.
        _xJumpForce = xDiff / jumpDuration;

        if (Mathf.Abs(_xJumpForce) > MovementController.MaxHorizontalForce)
        {
           LogWarningVerbose("Attempted jump force was too high, setting to MovementController MaxHorizontalForce"); 
            _xJumpForce = Mathf.Clamp(_xJumpForce, -MovementController.MaxHorizontalForce,
                MovementController.MaxHorizontalForce);
        }

        // An entity already faster than needed in the same direction gets no force, so it is never
        // slowed down here.
        if (_xJumpForce > 0 && PhysicsComponent.GetVelocity(true).x > _xJumpForce)
        {
            return;
        }

        if (_xJumpForce < 0 && PhysicsComponent.GetVelocity(true).x < _xJumpForce)
        {
            return;
        }

        // Only the difference between the needed and current velocity is applied. For a needed 3
        // and current 1, the force is 2.
        _xJumpForce -= PhysicsComponent.GetVelocity(true).x;
        PhysicsComponent.ApplyForce(new Vector2(_xJumpForce, 0f));
    }

    /// <summary>
    /// make an actual jump
    /// </summary>
    /// <param name="currentEdge">The current edge</param>
    private void PerformJump(Edge currentEdge)
    {
        // Crouch is released first so the jump is not made from a crouch.
        if (MovementController.IsCrouching)
        {
            MovementController.OnCrouchInputUp();
        }

        MovementController.SetDirectionalInput(Vector2.zero);

        float xDiff = 0f;
        float yDiff = 0f;

        if (currentEdge.EndNode)
        {
            xDiff = currentEdge.EndNode.Position.x - transform.position.x;
            yDiff = currentEdge.EndNode.Position.y - transform.position.y;
        }
        else
        {
            xDiff = currentEdge.Direction.x * currentEdge.Distance;
            yDiff = currentEdge.Direction.y * currentEdge.Distance;
        }

        // Jump height is the vertical gap plus JumpHeightOffset. For xDiff 6, yDiff 2 and offset 1
        // it is 3, and the upward gap 6 - 2 = 4 exceeds the offset, so 2 more is added for 5.
        _jumpHeight = Mathf.Abs(yDiff) + JumpHeightOffset;

        float overshoot = Mathf.Abs(xDiff) - Mathf.Abs(yDiff);
        if (overshoot > JumpHeightOffset && yDiff > 0f)
        {
            _jumpHeight += overshoot / 2f;
        }

        // When the path has no walk edge next, a walk edge leaving the end node is chosen,
        // preferring one heading the same horizontal way. Otherwise the last matching edge found
        // is kept.
        Edge nextEdge = GetNextEdgeInPath();
        if (nextEdge == null || !GridManager.IsWalkEdge(nextEdge.Type))
        {
            if (currentEdge.EndNode)
            {
                nextEdge = null;
                foreach (Edge edge in currentEdge.EndNode.GetUsableEdges())
                {
                    if (edge == null)
                    {
                        continue;
                    }

                    if (GridManager.IsWalkEdge(edge.Type) && !edge.IsStairs)
                    {
                        nextEdge = edge;
                        if (Mathf.Sign(currentEdge.Direction.x) == Mathf.Sign(edge.Direction.x))
                        {
                            break;
                        }
                    }
                }
            }
        }

        //if the end node is the last node, the entity won't move to the end of the edge
        //add the offset to make the properties check work as well as check extra for the future movement
        //requires actual dir
        Vector2 extraMoveTarget = new Vector2(xDiff, yDiff);
        // With a following walk edge, the target moves a fraction of that edge's length plus a
        // full body width along it, so the body lands clear of the node.
        Vector2 jumpWidthOffset = Vector2.zero;

        if (nextEdge != null)
        {
            jumpWidthOffset += 0.19999999f * nextEdge.Distance * nextEdge.Direction;
            jumpWidthOffset += PhysicsComponent.Bounds.size.x * nextEdge.Direction;
        }

        _jumpTarget = (Vector2) transform.position + extraMoveTarget + jumpWidthOffset;

        // The cast runs from the top of the bounds toward a point at the end node's x and jump
        // height above the head.
        Vector2 start = PhysicsComponent.Bounds.center;
        start.y += PhysicsComponent.Bounds.extents.y;

        Vector2 end = new Vector2(currentEdge.EndNode ? currentEdge.EndNode.Position.x : transform.position.x, start.y + _jumpHeight);
        Vector2 dirEnd = end - start;

        // A capsule cast over the entity's bounds checks that the jump arc's upward segment is
        // free of impassable geometry.
        RaycastHit2D hitResult = Physics2D.CapsuleCast(PhysicsComponent.Bounds.center, PhysicsComponent.Bounds.size, CapsuleDirection2D.Vertical, 0f, dirEnd.normalized, dirEnd.magnitude, PhysicsDefines.ImpassableLayerOnlyMask);
        if (hitResult)
        {
            // A blocked jump whose target is lower becomes a drop. The Canceled state also makes
            // the next FindPath skip its throttle.
            if (extraMoveTarget.y < 0f)
            {
                _currentJumpState = JumpState.Canceled;
                PerformDropdown(currentEdge);
                LogVerbose("Unable to make jump, trying dropdown");
                DebugDrawLine(start, end, Color.red, 5f);
                return;
            }

            // The retry uses half the extra height and no landing offset, aiming at the node
            // itself.
            _jumpHeight = Mathf.Abs(extraMoveTarget.y) + JumpHeightOffset * 0.5f;
            _jumpTarget = (Vector2) transform.position + extraMoveTarget;
            end = new Vector2(currentEdge.EndNode ? currentEdge.EndNode.Position.x : transform.position.x, start.y + _jumpHeight);
            dirEnd = end - start;

            hitResult = Physics2D.CapsuleCast(PhysicsComponent.Bounds.center, PhysicsComponent.Bounds.size, CapsuleDirection2D.Vertical, 0f, dirEnd.normalized, dirEnd.magnitude, PhysicsDefines.ImpassableLayerOnlyMask);

            if (hitResult)
            {
                if (hitResult && hitResult.distance < currentEdge.Distance)
                {
                    Vector2 deltaEnd = hitResult.point - start;
                    float angle = Vector2.SignedAngle(dirEnd, deltaEnd);

                    // A hit within 15° of the jump direction, or on the side that matches the
                    // horizontal direction, means the arc is blocked. The entity walks toward the
                    // edge's overreach side and retries on a later step in the Delayed state.
                    if (Mathf.Abs(angle) < 15f ||
                        (Mathf.Sign(angle) < 0 && dirEnd.x < 0f) || (Mathf.Sign(angle) > 0 && dirEnd.x > 0f))
                    {
                        float overReachDir = GetOverReachDirection(currentEdge);

                        MovementController.SetDirectionalInput(new Vector2(overReachDir * InputPower, 0f));
                        LogVerbose("Unable to make jump, continue movement towards overreach direction");
                        DebugDrawLine(start, end, Color.red, 5f);
                        _currentJumpState = JumpState.Delayed;
                        return;
                    }
                }

                // When the aimed point is inside solid geometry, the jump height is cut to the hit
                // point. If that point is below the head, the jump is delayed instead.
                Collider2D collider = Physics2D.OverlapPoint(end, PhysicsDefines.ImpassableLayerOnlyMask);
                if (collider != null)
                {
                    end = hitResult.point;
                    _jumpHeight = hitResult.point.y - start.y;

                    if (_jumpHeight < 0f)
                    {
                        float overReachDir = GetOverReachDirection(currentEdge);

                        MovementController.SetDirectionalInput(new Vector2(overReachDir * InputPower, 0f));
                        LogVerbose("Unable to make jump, continue movement towards overreach direction");
                        DebugDrawLine(start, end, Color.red, 5f);
                        _currentJumpState = JumpState.Delayed;
                        return;
                    }

                    DebugDrawLine(start, end, Color.yellow, 5f);
                }
                else
                {
                    DebugDrawLine(start, end, Color.yellow, 5f);
                }
            }
            else
            {
                DebugDrawLine(start, end, Color.green, 5f);
            }
        }
        else
        {
            DebugDrawLine(start, end, Color.green, 5f);
        }

        // Reaching here means a jump was issued, so the state becomes Jumping.
        MovementController.Jump(_jumpHeight);
        _currentJumpState = JumpState.Jumping;

        #region NonOvershootCalc

        // Regular formula resulted in too much height amplitude!
        float verticalVelocity = PhysicsComponent.GetVelocity(true).y;
        float jumpDuration = 0f;

        // The flight time uses the vertical velocity read after Jump, plus the fall from the jump
        // height.
        jumpDuration = verticalVelocity / Mathf.Abs(Physics2D.gravity.y);
        jumpDuration += Mathf.Sqrt(2 * -_jumpHeight / Physics2D.gravity.y);

        // The horizontal speed is clamped to MoveSpeed, then divided by (1 - ground friction x) so
        // the friction applied at takeoff leaves the intended speed. With friction 0.2, 4 becomes
        // 5.
        _xJumpForce = Mathf.Clamp(xDiff / jumpDuration, -MovementController.MoveSpeed, MovementController.MoveSpeed);

        // Special case for friction!
        _xJumpForce /= (1 - PhysicsComponent.GroundFriction.x);

        // Only the difference from the current horizontal velocity is applied as force.
        _xJumpForce -= PhysicsComponent.GetVelocity(true).x;
        PhysicsComponent.ApplyForce(new Vector2(_xJumpForce, 0f));

        // Landing is what pops the jump edge, through OnLanded and TryRemovePoint.
        if (!_listeningToLanded)
        {
            PhysicsComponent.OnLanded += OnLanded;
            _listeningToLanded = true;
        }

        #endregion
    }

    #region UTIL
    protected void DebugDrawLine(Vector2 start, Vector2 end, Color color, float time)
    {
        if (DrawDebugInformation)
        {
            Debug.DrawLine(start, end, color, time);
        }
    }

    /// <summary>
    /// Pops the first edge when it is the last one or its end counts as reached. The short-circuit
    /// means ReachedEdge runs only with at least two edges, so the first edge is non-null there.
    /// </summary>
    private void TryRemovePoint()
    {
        Edge currentEdge = GetFirstEdgeInPath();
        Edge nextEdge = GetNextEdgeInPath();

        Vector2 validationPosition;
        if (nextEdge == null || ReachedEdge(currentEdge, nextEdge, out validationPosition))
        {
            RemovePointFromPathAt(0);
        }
    }

    /// <summary>
    /// Runs from the physics landing event, or directly from FixedUpdateAuthority after knockback.
    /// It restores ground collision, pops the edge if reached, clears both landing flags and
    /// unsubscribes.
    /// </summary>
    protected void OnLanded(Collider2D collider, Vector2 collisionNormal, Vector2 velocity, Vector2 pos)
    {
        PhysicsComponent.SetTwoWayCollision(true, false);

        TryRemovePoint();
        _listeningToLanded = false;
        _waitingForLanded = false;

        PhysicsComponent.OnLanded -= OnLanded;
    }
    #endregion

    #region ValidateEdgeReached

    /// <summary>
    /// Decides whether the entity has finished an edge. The first matching rule wins: stairs
    /// overreach, stair entrance or exit, a drop from impassable ground, jump overreach, the jump
    /// or drop landing point, and finally the plain end node. validationPosition returns the point
    /// used so callers can steer toward it.
    /// </summary>
    private bool ReachedEdge(Edge currentEdge, Edge nextEdge, out Vector2 validationPosition)
    {
        // Without an end node the edge can never be finished, and the zero point is returned.
        if (currentEdge.EndNode == null)
        {
            validationPosition = Vector2.zero;
            return false;
        }

        validationPosition = currentEdge.EndNode.Position;

        // A stairs edge counts as finished only after the body has passed the end node by its
        // width plus the grid offset.
        if (currentEdge.IsStairs)
        {
            return OverreachPosition(currentEdge, ref validationPosition);
        }

        // Validate position on stairs
        if (nextEdge && nextEdge.EndNode && nextEdge.IsStairs)
        {
            // Signs of the next stairs edge's vertical and horizontal run, compared with this
            // edge's horizontal direction.
            float stepDir = Mathf.Sign(nextEdge.EndNode.Position.y - nextEdge.StartNode.Position.y);
            float stairDir = Mathf.Sign(nextEdge.EndNode.Position.x - nextEdge.StartNode.Position.x);
            float edgeDir = Mathf.Sign(currentEdge.EndNode.Position.x - currentEdge.StartNode.Position.x);

            // Heading the same way as the stairs means entering them, so the node itself is the
            // goal.
            if (stairDir == edgeDir)
            {
                // It's the entrance to the stairs, we need to walk more!
                return ReachedNode(currentEdge.EndNode);
            }
            else
            {
                // It's the exit from stairs, we need to walk until fully passed!  
                float offset = PhysicsComponent.Bounds.size.x;
                // On the exit the point moves a body width by stepDir × stairDir. For stairs
                // rising to the right (both 1) walked leftward, x drops by the width, which is
                // past the node in the walking direction.
                validationPosition = validationPosition - (stepDir * stairDir * new Vector2(offset, 0f));
                return ReachedPosition(validationPosition - Vector2.up * _gridOffset);
            }
        }

        // After a dropdown we need to pass the end node with the bounds (on walkable terrain or not!)
        if (nextEdge && nextEdge.Type == EdgeType.DropDown &&
            currentEdge.StartNode.AttachedCollider &&
            currentEdge.StartNode.AttachedCollider.gameObject.layer == PhysicsDefines.ImpassableLayer)
        {
            // Before dropping from impassable ground, leaving the ground already counts as
            // reached. Otherwise the body must overreach the node.
            if (!PhysicsComponent.Grounded)
                return true;

            return OverreachPosition(currentEdge, ref validationPosition);
        }

        // Validate Jump overreach
        if (nextEdge && nextEdge.Type == EdgeType.Jump && nextEdge.OverReach != ReachDirection.None)
        {
            // Before an overreach jump, the point is moved component-wise by (width + grid offset,
            // 1) times a direction forced left or right, so the entity walks far enough past the
            // node to take off.
            float offset = PhysicsComponent.Bounds.size.x;

            Vector2 direction = currentEdge.Direction;

            switch (nextEdge.OverReach)
            {
                case ReachDirection.Left:
                    direction.x = -Mathf.Abs(direction.x);
                    direction.y = -Mathf.Sign(currentEdge.Direction.x) * direction.y;
                    validationPosition += new Vector2(offset + _gridOffset, 1f) * direction;
                    break;
                case ReachDirection.Right:
                    direction.x = Mathf.Abs(direction.x);
                    direction.y = Mathf.Sign(currentEdge.Direction.y) * direction.y;
                    validationPosition += new Vector2(offset + _gridOffset, 1f) * direction;
                    break;
            }

            return ReachedPosition(validationPosition - Vector2.up * _gridOffset);
        }

        // Validate dropdown and jump landing!
        if (currentEdge.Type == EdgeType.DropDown || currentEdge.Type == EdgeType.Jump)
        {
            // While a jump or drop is in flight, arrival is measured at _jumpTarget, not at the
            // node.
            if (_listeningToLanded)
            {
                validationPosition = _jumpTarget;
                return ReachedPosition(validationPosition);
            }
        }

        return ReachedNode(currentEdge.EndNode);
    }

    /// <summary>
    /// The edge's overreach side gives -1 for left and 1 for right. Otherwise the sign of its x
    /// direction is used, and Mathf.Sign makes zero count as 1.
    /// </summary>
    private float GetOverReachDirection(Edge currentEdge)
    {
        switch (currentEdge.OverReach)
        {
            case ReachDirection.Left:
                return -1f;
            case ReachDirection.Right:
                return 1f;
        }

        return Mathf.Sign(currentEdge.Direction.x);
    }

    /// <summary>
    /// Moves validationPosition past the end in the start-to-end horizontal direction by the body
    /// width plus grid offset, then tests arrival. The edge Direction is used only when there is no
    /// end node.
    /// </summary>
    private bool OverreachPosition(Edge currentEdge, ref Vector2 validationPosition)
    {
        float direction = Mathf.Sign(currentEdge.Direction.x);

        if (currentEdge.EndNode)
        {
            direction = Mathf.Sign(currentEdge.EndNode.Position.x - currentEdge.StartNode.Position.x);
        }

        float offset = PhysicsComponent.Bounds.size.x;

        validationPosition += (direction * new Vector2(offset + _gridOffset, 0f));

        if (DrawDebugInformation)
        {
            DebugDrawer.DrawEllipse(validationPosition, 0.2f, 0.2f, 8, Color.blue);
        }

        return ReachedPosition(validationPosition - Vector2.up * _gridOffset);
    }

    /// <summary>
    /// Node positions sit one grid offset above the entity's reference point, so they are lowered
    /// before comparing.
    /// </summary>
    private bool ReachedNode(Node node)
    {
        return ReachedPosition(node.Position - Vector2.up * _gridOffset);
    }

    /// <summary>
    /// checks if current position is within distance between given position
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    private bool ReachedPosition(Vector2 position)
    {
        // Reached means within 0.1 units after adjusting for body width and small steps up.
        Vector2 delta = position - (Vector2) transform.position;

        if (HasPhysicsComponent)
        {
            // Half the body width is removed from the horizontal gap, so the body's side, not its
            // centre, must reach the point. For a gap of 0.45 and width 0.8, the result is 0.05
            // and counts as reached.
            if (delta.x > 0)
            {
                delta.x = Mathf.Max(0f, delta.x - PhysicsComponent.Bounds.size.x / 2f);
            }
            else if (delta.x < 0)
            {
                delta.x = Mathf.Min(0f, delta.x + PhysicsComponent.Bounds.size.x / 2f);
            }
        }
        
        // Handle arriving when on higher ground
        if (delta.y > 0f && delta.y < 1)
        {
            // For a point up to one unit above, a downward ray from it finds floor. If that floor
            // is no more than the grid offset above the entity, the height gap is ignored, so
            // arriving at a low ledge counts.
            RaycastHit2D[] hits = Physics2D.RaycastAll(position, new Vector2(0, -1), 1, PhysicsDefines.GetFloorLayerMask());
            foreach (RaycastHit2D hit in hits)
            {
                if (hit.point.y - transform.position.y <= Mathf.Epsilon+_gridOffset)
                {
                    delta.y = 0f;
                    break;
                }
            }
        }

        return delta.sqrMagnitude < _distanceToValidatePosistionReachedSqrd;
    }

    #endregion

    /// <summary>
    /// Checkes if the entity should crouch by checking walkable edge nodes
    /// </summary>
    /// <param name="type">the type of the walk edge we are walking along</param>
    /// <returns>true to crouch</returns>
    private bool NeedCrouch(EdgeType type)
    {
        // Only walk edges can require crouching, and an entity whose controller cannot crouch
        // never does. Without a controller the size check still runs.
        if (!GridManager.IsWalkEdge(type))
        {
            return false;
        }

        if (HasMovementController && !MovementController.CanCrouch)
        {
            return false;
        }

        // Crouching is needed on the walk clearance one class below the entity's size. Sizes not
        // listed never crouch.
        switch (Size)
        {
            case EntitySizeType.Big:
                return type == EdgeType.Walk_Medium;
            case EntitySizeType.Medium:
                return type == EdgeType.Walk_Small;
            case EntitySizeType.Small:
                return type == EdgeType.Walk_Tiny;
        }

        return false;
    }

    /// <summary>
    /// Skips an entity ahead along its path while its route is off screen. When the first end node
    /// is off camera, it drops edges until one ends inside the camera bounds, then teleports to
    /// that edge's start. An all-off-screen path is emptied with no teleport.
    /// </summary>
    public void TeleportToLastInvisibleNode(float edgeMargin)
    {
        if (_path.Count <= 0 || GameCamera.IsWithinCameraBounds(_path[0].EndNode.Position, edgeMargin))
        {
            return;
        }

        while (_path.Count > 0)
        {
            if (!GameCamera.IsWithinCameraBounds(_path[0].EndNode.Position, edgeMargin))
            {
                RemovePointFromPathAt(0);
                continue;
            }

            // The crouch input is set at once, so an entity placed on a low edge starts crouched.
            PhysicsComponent.Teleport(_path[0].StartNode.Position, true);

            if (NeedCrouch(_path[0].Type))
            {
                MovementController.OnCrouchInputDown();
            }

            break;
        }
    }

    /// <summary>
    /// Counts the active path, not the search list.
    /// </summary>
    public int GetAmountOfPointsInClosedList()
    {
        return _path?.Count ?? 0;
    }

    /// <summary>
    /// Out-of-range indexes are ignored, so callers can pop index 0 on an empty path.
    /// </summary>
    public void RemovePointFromPathAt(int index)
    {
        if (_path == null)
        {
            return;
        }

        if (_path.Count > index)
        {
            _path.RemoveAt(index);
        }
    }

    /// <summary>
    /// Null when the path is empty. FixedUpdateAuthority treats that as a failure unless the path
    /// was Delayed.
    /// </summary>
    public Edge GetFirstEdgeInPath()
    {
        if (_path.Count <= 0)
        {
            return null;
        }

        return _path[0];
    }

    /// <summary>
    /// Null unless there are at least two edges. Handlers use it to look at what follows the
    /// current edge.
    /// </summary>
    public Edge GetNextEdgeInPath()
    {
        if (_path.Count > 1)
        {
            return _path[1];
        }

        return null;
    }
}
