/*
 * Keeps track of which grid edges an entity is standing on and answers position queries from that
 * list. Init seeds the cached list from edges passed in, or from a GridManager lookup a little
 * above the entity. GetCurrentEdges returns the cache while it is recent or still valid, and
 * otherwise asks GridManager for walkable edges again. Checkpoint lookups and the edge-centre
 * query read only the cached list, so they reflect its last refresh. IsFreeSpace works apart from
 * the grid and measures distance to teammates instead.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridTransformComponent : EntitySubComponent
{
    [SerializeField]
    private bool _drawDebugInformation;
    private const float DEBUG_DRAW_OFFSET = 0.25f;
    /// <summary>
    /// Edges the entity was last found on. GetCurrentEdges overwrites it through a ref lookup, and
    /// every query method iterates it.
    /// </summary>
    protected List<Edge> _currentEdges = new List<Edge>();
    protected List<Edge> _tempFiller = new List<Edge>();
    private EdgeTypeWeightDictionary _baseEdgeTypeWeightDicRef = new EdgeTypeWeightDictionary();

    protected float _updateInterval = 0.5f;
    protected float _lastUpdateTime = 0.0f;
    protected const float _offsetFallback = 0.2f;
    protected const float MIN_DIFF_AS_FREE_SPACE = 1f;

    protected override void PreStartClient()
    {
        base.PreStartClient();

        // Fills the edge-type weight table once the client starts. ResetForReuse swaps in a new,
        // unfilled table.
        _baseEdgeTypeWeightDicRef.Fill();
    }

    public void Init(List<Edge> initialEdges)
    {
        if (initialEdges.Count > 0)
        {
            // The caller's list is taken as is here, and the copy below keeps _currentEdges
            // separate from it.
            _tempFiller = initialEdges;
        }
        else
        {
            // The lookup point is raised by the grid offset so that it sits at the entity's
            // standing height rather than at its pivot.
            GridManager.GetEdges((Vector2)transform.position + Vector2.up * GridManager.GetGridSettings().Offset,
                                 ref _tempFiller);
        }
        _currentEdges = new List<Edge>(_tempFiller);
    }

    public virtual List<Edge> GetCurrentEdges()
    {
        // The cached list is returned if fewer than _updateInterval seconds have passed since
        // _lastUpdateTime, or if validation still passes. With an interval of 0.5, a last update
        // at 0 and a current time of 0.3, no lookup happens.
        if (Time.time - _lastUpdateTime < _updateInterval || ValidateCurrentEdges()) { return _currentEdges; }

        var genSettings = GridManager.GetGridSettings();
        // If no grid settings exist, the offset falls back to 0.2.
        var offset = genSettings ? genSettings.Offset : _offsetFallback;

        // The list is refilled in place with edges of type Walk_All only.
        GridManager.GetEdges((Vector2)transform.position + Vector2.up * offset, ref _currentEdges, EdgeType.Walk_All);

        return _currentEdges;
    }

    protected bool ValidateCurrentEdges()
    {
        // An empty list always fails, which forces a fresh lookup.
        if (_currentEdges.Count <= 0) { LogVerbose("CurrentEdges validation failed because no edges to validate"); return false; }
        // check all edges are valid
        // check if the unit is still on/near one of the edges
        Vector2 pos = (Vector2)transform.position + Vector2.up * GridManager.Instance.GenerationSettings.Offset;
        foreach (var edge in _currentEdges)
        {
            // A null edge is skipped rather than treated as a failure.
            if (edge == false) { LogVerbose("CurrentEdges contains a null edge"); continue; }
            // If the raised position is off any non-null cached edge, the whole list is rejected.
            if (GridManager.IsOnEdge(edge, pos) == false) { return false; }
        }

        // check we have a walk node, otherwise we need to regenerate the lists
        var walkCheck = _currentEdges.Find(edge => { return edge != false && GridManager.IsWalkEdge(edge.Type); });
        // The list must also hold at least one walkable edge to count as valid.
        if (walkCheck == false) { return false; };

        return true;
    }

    public bool StandingOnFreeSpace()
    {
        return IsFreeSpace((Vector2)transform.position);
    }

    public bool IsFreeSpace(Vector2 pos)
    {
        // Only entities on this entity's own team are checked.
        foreach (var unit in CoreEntity.All[CoreEntity.EntityTeam])
        {
            // make sure unit isn't null and not the current slot
            if (unit == null || unit == CoreEntity) { continue; }

            // if the unit is moving, they will be on this unit again pretty quickly
            if (unit.HasPathfinder && unit.PathfinderComponent.MovingToTarget) { continue; }

            // compare flat distance for the basics
            if (Vector2.SqrMagnitude((Vector2)unit.transform.position - pos) < MIN_DIFF_AS_FREE_SPACE)
            {
                // The squared distance is compared with 1, so a teammate closer than one unit
                // blocks the spot. For a teammate 0.6 units away on both axes, 0.36 + 0.36 = 0.72,
                // which is under 1, so the spot is not free.
                return false;
            }
        }

        return true;
    }

    private void OnDrawGizmos()
    {
        if (_drawDebugInformation == false) { return; }

        // Red lines represent walk nodes and edges
        Gizmos.color = Color.red;
        if (_currentEdges != null)
        {
            foreach (var edge in _currentEdges)
            {
                // Offset the positions so that we can easily see the nodes when in play mode
                var startNodePos = edge.StartNode.Position;
                var endNodePos = edge.EndNode.Position;
                // Both ends are raised by 0.25 so the debug lines do not hide the nodes.
                startNodePos.y += DEBUG_DRAW_OFFSET;
                endNodePos.y += DEBUG_DRAW_OFFSET;
                Gizmos.DrawLine(startNodePos, endNodePos);
            }
        }
    }

    public bool IsOnEdge(Edge edge)
    {
        return _currentEdges.Contains(edge);
    }

    public Checkpoint GetNextCheckpoint(ref float distance)
    {
        Checkpoint ret = null;

        // If no cached node has a next checkpoint, this returns null and the distance stays at
        // float.MinValue.
        distance = float.MinValue;

        foreach (var edge in _currentEdges)
        {
            CompareNextCheckpoint(ref ret, ref distance, edge.StartNode);
            CompareNextCheckpoint(ref ret, ref distance, edge.EndNode);
        }

        return ret;
    }

    void CompareNextCheckpoint(ref Checkpoint nextCheckpoint, ref float distanceToNextCheckpoint, Node node)
    {
        if (node.NextCheckpoint == false) { return; }

        // The cost is the straight-line distance from the entity to the node plus the node's
        // stored distance onward to its checkpoint.
        float currentDistance = (node.Position - (Vector2)transform.position).magnitude + node.DistanceToNextCheckpoint;

        // A checkpoint with a higher unique id always wins. Ties go to the smaller cost. For
        // example, a node leading to id 4 at cost 9 beats a node leading to id 3 at cost 5.
        if (nextCheckpoint == null ||
            nextCheckpoint.CheckpointUniqueId < node.NextCheckpoint.CheckpointUniqueId ||
            (node.NextCheckpoint.CheckpointUniqueId == nextCheckpoint.CheckpointUniqueId &&
             distanceToNextCheckpoint > currentDistance))
        {
            nextCheckpoint = node.NextCheckpoint;
            distanceToNextCheckpoint = currentDistance;
        }
    }

    public Checkpoint GetPreviousCheckpoint(ref float distance)
    {
        Checkpoint ret = null;

        distance = float.MinValue;

        foreach (var edge in _currentEdges)
        {
            ComparePreviousCheckpoint(ref ret, ref distance, edge.StartNode);
            ComparePreviousCheckpoint(ref ret, ref distance, edge.EndNode);
        }

        return ret;
    }

    void ComparePreviousCheckpoint(ref Checkpoint previousCheckpoint, ref float distanceToPreviousCheckpoint, Node node)
    {
        if (node.PreviousCheckpoint == false) { return; }

        // This mirrors the next-checkpoint rule, but the lower id wins. Ties are broken by the
        // node's stored distance alone, with no term for the entity's position.
        if (previousCheckpoint == null ||
            previousCheckpoint.CheckpointUniqueId > node.PreviousCheckpoint.CheckpointUniqueId ||
            (node.PreviousCheckpoint.CheckpointUniqueId == previousCheckpoint.CheckpointUniqueId &&
             distanceToPreviousCheckpoint > node.DistanceToPreviousCheckpoint))
        {
            previousCheckpoint = node.PreviousCheckpoint;
            distanceToPreviousCheckpoint = node.DistanceToPreviousCheckpoint;
        }
    }

    public Vector2 GetEdgeCenterPosition()
    {
        Vector2 ret = Vector2.zero;

        if (_currentEdges.Count > 0)
        {
            // Only the first cached edge is used. Each coordinate is half the absolute difference
            // plus the smaller end; for x values 2 and 6 that gives 4/2 + 2 = 4. An empty list
            // yields the zero vector.
            ret.x = Mathf.Abs(_currentEdges[0].StartNode.Position.x - _currentEdges[0].EndNode.Position.x);
            ret.x /= 2;
            ret.x += Mathf.Min(_currentEdges[0].StartNode.Position.x, _currentEdges[0].EndNode.Position.x);

            ret.y = Mathf.Abs(_currentEdges[0].StartNode.Position.y - _currentEdges[0].EndNode.Position.y);
            ret.y /= 2;
            ret.y += Mathf.Min(_currentEdges[0].StartNode.Position.y, _currentEdges[0].EndNode.Position.y);
        }

        return ret;
    }

    public override void ResetForReuse()
    {
        base.ResetForReuse();
        _currentEdges = new List<Edge>();
        _tempFiller = new List<Edge>();
        _baseEdgeTypeWeightDicRef = new EdgeTypeWeightDictionary();
        // Zeroing _lastUpdateTime and restoring the 0.5 interval puts the refresh timing back to
        // its starting values.
        _lastUpdateTime = 0.0f;
        _updateInterval = 0.5f;
    }
}
