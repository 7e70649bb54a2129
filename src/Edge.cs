/*
 * Represents one directed link from StartNode to EndNode in the navigation graph, holding its
 * type, length, midpoint and the flags that grid queries read. Init fills the fields, derives
 * Center and Distance from the two node positions and registers the edge with both nodes, so it
 * has to run before the edge is queried. Obstruction is tested on demand by a raycast along the
 * edge, and Cleanup removes the node registrations before destroying the asset.
 */
using System;
using UnityEngine;

[Serializable]
public class Edge : ScriptableObject, IEquatable<Edge> {
    private bool _activeObstructed;

    [HideInInspector]
    public bool Valid = true;

    [HideInInspector]
    public Node StartNode;

    [HideInInspector]
    public Node EndNode;

    [HideInInspector]
    public float Distance;

    public EdgeType Type;

    [HideInInspector]
    public float Cost;
    [HideInInspector]
    public Vector2 Center;

    [HideInInspector]
    public bool Obstructed;

    [HideInInspector]
    public bool IsStairs;

    public bool Live;

    public EdgeWeightMultiplierZone WeightMultiplierZone;

    // Hiding spot/obstacles
    public EdgeModifierType Modifier;

    // Platforms
    public ReachDirection OverReach;

    public Vector2 StartIdentifier = Vector2.zero;

    public Vector2 EndIdentifier = Vector2.zero;

    private int _hashCode = 0;
    /// <summary>
    /// Unit vector from the start node to the end node, recomputed on each read from the current
    /// node positions.
    /// </summary>
    public Vector2 Direction {
        get {
            return (EndNode.Position - StartNode.Position).normalized;
        } 
    }

    #region Edge Properties

    /// <summary>
    /// Nodes are assigned first because UpdateCenter and CalculateDistance read their positions.
    /// The edge is then added to the start node's usable edges and to the end node's incoming
    /// edges, which is how node-based lookups and Cleanup find it later.
    /// </summary>
    public Edge Init(Node startNode, Node endNode, EdgeType type, bool obstructed = false, 
        bool live = false, bool stairs = false, ReachDirection overReach = ReachDirection.None)
    {
        StartNode = startNode;
        EndNode = endNode;

        Type = type;

        UpdateCenter();

        Obstructed = obstructed;
        _activeObstructed = obstructed;

        Live = live;

        IsStairs = stairs;

        OverReach = overReach;

        CalculateDistance();

        StartNode.GetUsableEdges().Add(this);
        EndNode.AddEdgeTowardsNode(this);

        return this;
    }
    public void CalculateDistance()
    {
        Distance = Vector2.Distance(StartNode.Position, EndNode.Position);
    }

    public void UpdateCenter()
    {
        Center = (StartNode.Position + EndNode.Position) / 2;
    }

    /// <summary>
    /// Stores the fresh raycast result and returns true when the edge is currently clear.
    /// </summary>
    public bool UpdateObstructedEdge()
    {
        _activeObstructed = CheckEdgeObstructed();

        return !_activeObstructed;
    }

    /// <summary>
    /// Only edges flagged Obstructed are cast against; others always count as clear. The ray runs
    /// from the start node for Distance along the edge against the impassable layer, and a hit
    /// converts to true.
    /// </summary>
    public bool CheckEdgeObstructed()
    {
        if (Obstructed)
        {
            Vector2 directionToEndNode = (EndNode.Position - StartNode.Position).normalized;

            RaycastHit2D hit2D = Physics2D.Raycast(StartNode.Position, directionToEndNode, Distance, PhysicsDefines.ImpassableLayerOnlyMask);

            return hit2D;
        }

        return false;
    }

    /// <summary>
    /// Each node is unregistered only if it still exists, so an edge whose node was already
    /// destroyed can still be removed.
    /// </summary>
    public void Cleanup()
    {
        if(StartNode)
        {
            StartNode.RemoveEdgeFromNode(this);
        }

        if (EndNode)
        {
            EndNode.RemoveEdgeTowardsNode(this);
        }

        DestroyImmediate(this);
    }

    /// <summary>
    /// Equality is decided by comparing cached hash codes. A cached value of 0 is treated as not
    /// yet computed, so it is recalculated on every call.
    /// </summary>
    public bool Equals(Edge other)
    {
        if (_hashCode == 0)
            _hashCode = GetHashCode();

        if (other._hashCode == 0)
            other._hashCode = other.GetHashCode();

        return _hashCode == other._hashCode;
    }
    #endregion
}
