/*
 * Holds the navigation graph for a scene: the node list, a list of every edge sorted by
 * EdgeCompare, and a static table of hideable nodes and the entities occupying them. One instance
 * is reached through the Instance property, and the static methods forward to it, returning null
 * or doing nothing when there is none. Queries find the edges under a position by perpendicular
 * distance, nodes in a rectangle or radius, edge midpoints near a point, and the closest node.
 * Placement code calls UpdateEdgeValidity to recheck an edge's Valid flag against the grid
 * settings and physics raycasts, and SetNodes replaces the whole graph.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[HelpURL("https://docs.example/grid-manager")]
public class GridManager : MonoBehaviour
{
    /// <summary>
    /// Identify check while validating for edge position
    /// </summary>
    public const float EDGE_OFFSET_VALIDATOR = 0.4f;

    /// <summary>
    /// Valid range for mouse hover offset
    /// </summary>
    private const float HOVER_RANGE = 0.2f;

    /// <summary>
    /// Filled lazily by the Instance getter with a scene search, or set explicitly in Awake.
    /// </summary>
    private static GridManager _instance = null;

    [SerializeField] private List<Edge> _grid = new List<Edge>();

    [HideInInspector]
    [SerializeField]
    private List<Node> _nodes = new List<Node>();

    /// <summary>
    /// Each hideable node maps to the entity occupying it, or null when it is free. Awake rebuilds
    /// it from the node list, and OnDestroy of the live manager clears it.
    /// </summary>
    public static Dictionary<Node, CoreEntity> HideNodeOccupationState = new Dictionary<Node, CoreEntity>();

    public DebugInformationDrawType _drawDebugInformation;
    public bool GenerateCorruptNodes;
    public CoreEntity EntityToCreateGridFor;

    [HideInInspector]
    [SerializeField]
    private Node _hoverNode;

    [SerializeField]
    protected GridSettings _generationSettings = null;

    public GridEdit SavedGridChanges;

    public static GridManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<GridManager>();
            }
            return _instance;
        }
        protected set
        {
            _instance = value;
        }
    }

    public bool ContainsEdge(Edge edge)
    {
        return _grid.Contains(edge);
    }

    public bool ContainsNode(Node node)
    {
        return _nodes.Contains(node);
    }

    public GridSettings GenerationSettings { get { return _generationSettings; } set { } }

    /// <summary>
    /// If the scene search finds a different manager first, this component destroys itself and
    /// leaves the static state alone.
    /// </summary>
    private void Awake()
    {
        if (Instance != this)
        {
            Debug.LogError("There is already a grid manager present, destroying this one", this);
            Destroy(this);
            return;
        }

        Instance = this;

        // Internal_GetEdges relies on this order for its early break, so the list is sorted here
        // and again whenever SetNodes rebuilds it.
        _grid.Sort(new EdgeCompare());

        HideNodeOccupationState.Clear();

        foreach (Node node in _nodes)
        {
            if (node.Type == NodeType.Hideable)
            {
                HideNodeOccupationState.Add(node, null);
            }
        }
    }

    #region Grid Query
    /// <summary>
    /// The edge list is rebuilt only from each node's usable (outgoing) edges, so each edge appears
    /// once per start node entry.
    /// </summary>
    public void SetNodes(List<Node> nodes)
    {
        _nodes = nodes;
        _grid.Clear();

        foreach (Node node in _nodes)
        {
            _grid.AddRange(node.GetUsableEdges());
        }

        _grid.Sort(new EdgeCompare());
    }

    public List<Node> GetNodes()
    {
        return _nodes;
    }

    public static List<Node> GetNodesInArea(Rect area, NodeType nodeType = NodeType.All)
    {
        return Instance?.Internal_GetNodesInArea(area, nodeType);
    }

    /// <summary>
    /// Destroyed nodes are skipped through Unity's null check. allowInverse lets a Rect with
    /// negative width or height still contain points.
    /// </summary>
    public List<Node> Internal_GetNodesInArea(Rect area, NodeType nodeType = NodeType.All)
    {
        List<Node> nodes = new List<Node>();

        foreach (Node node in _nodes)
        {
            if (node)
            {
                if (node.Type == nodeType || nodeType == NodeType.All)
                {
                    if (area.Contains(node.Position, true))
                    {
                        nodes.Add(node);
                    }
                }
            }
        }

        return nodes;
    }

    public static List<Node> GetNodesInRange(Vector2 pos, float range, NodeType nodeType = NodeType.All)
    {
        return Instance?.Internal_GetNodesInRange(pos, range, nodeType);
    }

    /// <summary>
    /// A negative range returns every node of the requested type, and a range of zero returns none.
    /// For a radius of 3, a node 2 away passes because 9 &gt; 4.
    /// </summary>
    public List<Node> Internal_GetNodesInRange(Vector2 pos, float range, NodeType nodeType = NodeType.All)
    {
        List<Node> nodes = new List<Node>();

        float squareRange = range * range;

        List<Node> nodesToCheckWithin = null;

        // Hideable queries scan only the nodes registered in HideNodeOccupationState, not the full
        // node list.
        if (nodeType == NodeType.Hideable)
        {
            nodesToCheckWithin = HideNodeOccupationState.Keys.ToList();
        }
        else
        {
            nodesToCheckWithin = _nodes;
        }

        foreach (Node node in nodesToCheckWithin)
        {
            if (node.Type == nodeType || nodeType == NodeType.All)
                if ((range > 0 && squareRange > Vector2.SqrMagnitude(node.Position - pos)) || (range < 0))
                    nodes.Add(node);
        }

        return nodes;
    }

    public static void GetEdges(Vector2 pos, ref List<Edge> result, EdgeType preferredType)
    {
        Instance?.Internal_GetEdges(pos, ref result, preferredType);
    }

    /// <summary>
    /// Starts from the closest edges under pos, then falls back to the closest node when none of
    /// them has the preferred type and is unobstructed and valid. Walk_All accepts any walk type.
    /// </summary>
    public void Internal_GetEdges(Vector2 pos, ref List<Edge> result, EdgeType preferredType)
    {
        GetEdges(pos, ref result);

        if (result.Count <= 0 || 
           (result.Count > 0 && 
           result.Find(edge => edge != null && ((preferredType == EdgeType.Walk_All ? IsWalkEdge(edge.Type) : edge.Type == preferredType) && !edge.Obstructed && edge.Valid)) == null))
        {
            // Fallback for falling when hitting a small platform or a long platform that you were also not close to
            Node closestNode = GetClosestNode(pos);

            var fallbackEdges = closestNode.GetEdgesTowardsNode().FindAll(edge => edge != null && ((preferredType == EdgeType.Walk_All ? IsWalkEdge(edge.Type) : edge.Type == preferredType) && !edge.Obstructed && edge.Valid));

            if (fallbackEdges.Count > 0)
            {
                result.Clear();

                result.AddRange(fallbackEdges);                

                var edges = closestNode.GetUsableEdges()?.FindAll(edge => edge != null && ((preferredType == EdgeType.Walk_All ? IsWalkEdge(edge.Type) : edge.Type == preferredType) && !edge.Obstructed && edge.Valid && edge.StartNode == fallbackEdges[0].EndNode && edge.EndNode == fallbackEdges[0].StartNode));

                if (edges != null)
                {
                    if (edges.Count > 0)
                    {
                        result.AddRange(edges);
                    }
                }
            }
            else
            {
                // With no matching incoming edges, all incoming edges of the closest node are
                // used, but only when the positional search found nothing at all.
                if (result.Count <= 0)
                    result.AddRange(GetClosestNode(pos).GetEdgesTowardsNode());
            }
        }

        // Null, obstructed and invalid edges are removed only if at least one usable edge would
        // remain; otherwise the list is returned unpruned.
        if (result.FindAll(edge => edge == null || edge.Obstructed || !edge.Valid).Count < result.Count)
        {
            // If there are no non obstructed edges left, we should not prune the obstructed ones.
            result.RemoveAll(edge => edge == null || edge.Obstructed || !edge.Valid);
        }
    }

    public static void GetEdges(Vector2 pos, ref List<Edge> result)
    {
        Instance?.Internal_GetEdges(pos, ref result);
    }

    /// <summary>
    /// Finds the edges whose x span covers pos and whose line lies closest to it, within
    /// EDGE_OFFSET_VALIDATOR. Edges tied within 0.001 of the best distance are all returned.
    /// </summary>
    public void Internal_GetEdges(Vector2 pos, ref List<Edge> result)
    {
        if (result == null)
        {
            result = new List<Edge>(_grid.Count);
        }
        else
        {
            result.Clear();
        }

        // Starting at 0.4 means an edge farther than that from pos is never accepted.
        float minDist = EDGE_OFFSET_VALIDATOR;

        for (int i = 0, length = _grid.Count; i < length; i++)
        {
            Edge edge = _grid[i];

            if (edge == null || edge.StartNode == null || edge.EndNode == null)
                continue;

            Vector2 startPoint = edge.StartNode.Position;
            Vector2 endPoint = edge.EndNode.Position;

            float minY = Mathf.Min(startPoint.x, endPoint.x);
            float maxY = Mathf.Max(startPoint.x, endPoint.x);

            if (pos.x >= minY && pos.x <= maxY)
            {
                Vector2 nodeToPos = startPoint - pos;

                Vector2 edgeDir = (startPoint - endPoint).normalized;

                // Perpendicular distance from pos to the edge's line. For an edge from (0,0) to
                // (4,0) and pos (1,0.3), edgeDir is (-1,0) and nodeToPos is (-1,-0.3), giving 0.3,
                // which beats 0.4 and becomes the new minimum.
                float crossProduct = Mathf.Abs(edgeDir.y * nodeToPos.x - edgeDir.x * nodeToPos.y);

                // A strictly closer edge replaces everything found so far, while one within 0.001
                // of the current best is added alongside.
                if (minDist - crossProduct > 0.001f)
                {
                    result.Clear();
                    result.Add(edge);
                    minDist = crossProduct;
                }

                else if (Mathf.Abs(minDist - crossProduct) < 0.001f)
                {
                    result.Add(edge);
                }
            }
            else if (result.Count > 0)
            {
                if (pos.x <= minY)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Uses the same perpendicular-distance test as Internal_GetEdges, but against the fixed 0.4
    /// limit and without looking at other edges.
    /// </summary>
    public static bool IsOnEdge(Edge edge, Vector2 pos)
    {
        Vector2 startPoint = edge.StartNode.Position;
        Vector2 endPoint = edge.EndNode.Position;

        float minY = Mathf.Min(startPoint.x, endPoint.x);
        float maxY = Mathf.Max(startPoint.x, endPoint.x);

        Vector2 nodeToPos = pos - startPoint;

        Vector2 edgeDir = (startPoint - endPoint).normalized;

        float crossProduct = Mathf.Abs(edgeDir.y * nodeToPos.x - edgeDir.x * nodeToPos.y);

        return Mathf.Abs(crossProduct) < EDGE_OFFSET_VALIDATOR && (pos.x >= minY && pos.x <= maxY);
    }

    public static List<Vector2> GetPointsOnGridWithinRange(Vector2 center, float range, bool getHideNodes = false)
    {
        return Instance?.Internal_GetPointsOnGridWithinRange(center, range, getHideNodes);
    }

    /// <summary>
    /// Collects walk-edge midpoints within range of center and, when getHideNodes is set, the
    /// positions of hideable end nodes within range. A hideable node shared by several walk edges
    /// is added once per edge.
    /// </summary>
    public List<Vector2> Internal_GetPointsOnGridWithinRange(Vector2 center, float range, bool getHideNodes = false)
    {
        var points = new List<Vector2>();

        float squareRange = range * range;
        
        foreach (var edge in _grid)
        {
            if (!IsWalkEdge(edge.Type))
                continue;

            var start = edge.StartNode.Position;
            var end = edge.EndNode.Position;

            if (getHideNodes)
            {
                if (squareRange > Vector2.SqrMagnitude(start - center) && edge.StartNode.Type == NodeType.Hideable)
                {
                    points.Add(edge.StartNode.Position);
                }
                if (squareRange > Vector2.SqrMagnitude(end - center) && edge.EndNode.Type == NodeType.Hideable)
                {
                    points.Add(edge.EndNode.Position);
                }
            }

            // Quick rejection for edges whose ends are both outside the circle and on the same
            // outer side of the square of half-width range around center; the midpoint test below
            // still decides every remaining edge.
            if (Vector2.SqrMagnitude(start - center) > squareRange &&
                Vector2.SqrMagnitude(end - center) > squareRange)
            {
                if ((start.x > center.x + range && end.x > center.x + range) ||
                    (end.x < center.x - range && start.x < center.x - range))
                    continue;

                if ((start.y > center.y + range && end.y > center.y + range) ||
                    (end.y < center.y - range && start.y < center.y - range))
                    continue;
            }

            float sqrDist = Vector2.SqrMagnitude(edge.Center - center);

            if (squareRange > sqrDist)
            {
                points.Add(edge.Center);
            }
        }  

        return points; 
    }

    /// <summary>
    /// Moves the node by list index only; Center and Distance of its edges keep their old values
    /// until recalculated.
    /// </summary>
    public void SetNodePosition(int id, Vector2 newPos)
    {
        _nodes[id].Position = newPos;
    }
    #endregion

    #region Placement
    #region Update Edge Validity

        public static void UpdateEdgeValidity(Edge liveEdge)
    {
        Instance?.Internal_UpdateEdgeValidity(liveEdge);
    }

    /// <summary>
    /// Shared buffer for the non-allocating raycasts; hits beyond 32 are dropped.
    /// </summary>
    public static RaycastHit2D[] _raycastHit2DBuffer = new RaycastHit2D[32];

    /// <summary>
    /// Distances are compared squared to avoid a square root, so a DropDistanceMax of 5 admits a
    /// squared length under 25. Edge types other than the ones listed leave Valid unchanged.
    /// </summary>
    public void Internal_UpdateEdgeValidity(Edge liveEdge)
    {
        if (liveEdge == null)
        {
            return;
        }

        float distance = Vector2.SqrMagnitude(liveEdge.EndNode.Position - liveEdge.StartNode.Position);

        float height = Mathf.Abs(liveEdge.EndNode.Position.y - liveEdge.StartNode.Position.y);
        float width = Mathf.Abs(liveEdge.EndNode.Position.x - liveEdge.StartNode.Position.x);

        switch (liveEdge.Type)
        {
            case EdgeType.DropDown:

                liveEdge.Valid = (distance < GenerationSettings.DropDistanceMax * GenerationSettings.DropDistanceMax && width < GenerationSettings.JumpMaxX);

                break;
            case EdgeType.Jump:

                liveEdge.Valid = distance < GenerationSettings.JumpDistanceMax * GenerationSettings.JumpDistanceMax;

                break;

            case EdgeType.Walk_Tiny:
            case EdgeType.Walk_Small:
            case EdgeType.Walk_Medium:
            case EdgeType.Walk_Big:

                // The y part of this normal equals width divided by length. Above 0.65 the edge
                // counts as flat enough to walk: width 4 and height 3 give 0.8, while width 3 and
                // height 4 give 0.6 and mark the edge invalid.
                Vector2 walkDir = new Vector2(-height, width).normalized;

                Vector2 startWalk = liveEdge.StartNode.Position;
                Vector2 endWalk = liveEdge.EndNode.Position;

                Vector2 halfWalk = (startWalk + (endWalk - startWalk) / 2);

                liveEdge.Center = halfWalk;

                if (Mathf.Abs(walkDir.y) > 0.65f)
                {
                    // Validation of inbetween height for walkable edge

                    Vector2 direction = (endWalk - startWalk).normalized;

                    float distanceWalk = Vector2.Distance(startWalk, endWalk);

                    // Check if we hit anything except our platform
                    int hitCount = Physics2D.RaycastNonAlloc(startWalk, 
                        direction, _raycastHit2DBuffer, distanceWalk, PhysicsDefines.ImpassableLayerOnlyMask);

                    // The ground check runs when the ray along the edge hits nothing, or when any
                    // of its hits is tagged Obstacle. Otherwise the switch ends and Valid keeps
                    // its previous value.
                    if (hitCount <= 0 || (hitCount > 0 && _raycastHit2DBuffer.Take(hitCount).Any(hit => hit.collider && hit.collider.CompareTag("Obstacle"))))
                    {
                        // Obstacles should be ignored

                        // Raycast from center point to check for ground
                        hitCount = Physics2D.RaycastNonAlloc(halfWalk, Vector2.down, 
                            _raycastHit2DBuffer, GenerationSettings.Offset * 2, PhysicsDefines.GetFloorLayerMask());

                        // Valid only when the downward ray from the midpoint, twice the grid
                        // offset long, hits floor at a distance above zero, so a cast that starts
                        // inside a collider does not count.
                        liveEdge.Valid = hitCount >= 1 && _raycastHit2DBuffer.Take(hitCount).Any(hit => hit.collider && hit.distance > 0);

                        return;
                    }
                }
                else
                {
                    // Last check for edges that ended hovering
                    liveEdge.Valid = false;
                }

                break;
        }
    }

    #endregion
    #endregion

    public Node GetNodeFromId(int id)
    {
        return _nodes[id];
    }

    #region Debug Query
    private void OnDrawGizmos()
    {
    }
    #endregion

    #region Get-Functions

    public static GridSettings GetGridSettings()
    {
        return Instance?.Internal_GetGridSettings();
    }

    protected GridSettings Internal_GetGridSettings()
    {
        return GenerationSettings;
    }

    /// <summary>
    /// Returns the first node in list order within 0.2 of the mouse and remembers it as the hover
    /// node; null when none is that close.
    /// </summary>
    public Node GetHoverNode(Vector2 mousePos)
    {
        foreach (var node in _nodes)
        {
            if (Vector2.SqrMagnitude(mousePos - node.Position) < HOVER_RANGE * HOVER_RANGE)
            {
                _hoverNode = node;

                return _hoverNode;
            }
        }

        return null;
    }

    /// <summary>
    /// Wraps from the last node to the first. A node not in the list gives index -1, which also
    /// leads to the first node.
    /// </summary>
    public Node GetNextNode(Node currentNode)
    {
        int index = _nodes.IndexOf(currentNode);

        if (index < _nodes.Count - 1)
            index++;
        else
            index = 0;

        return _nodes[index];
    }

    /// <summary>
    /// Wraps from the first node to the last, and a node not in the list also yields the last node.
    /// </summary>
    public Node GetPrevNode(Node currentNode)
    {
        int index = _nodes.IndexOf(currentNode);

        if (index > 0)
            index--;
        else
            index = _nodes.Count - 1;

        return _nodes[index];
    }

    public static Node GetClosestNode(Vector2 pos)
    {
        return Instance?.Internal_GetClosestNode(pos);
    }

    /// <summary>
    /// Returns null for an empty node list; on equal distances the earlier node in the list is
    /// kept.
    /// </summary>
    public Node Internal_GetClosestNode(Vector2 pos)
    {
        Node node = null;
        float distance = float.MaxValue;

        foreach (var node_ in _nodes)
        {
            float nodeDistance = Vector2.Distance(node_.Position, pos);

            if (nodeDistance < distance)
            {
                node = node_;
                distance = nodeDistance;
            }
        }

        return node;
    }

    /// <summary>
    /// Walk_All counts as a walk type, so it matches every concrete walk size in CompareEdgeType.
    /// </summary>
    public static bool IsWalkEdge(EdgeType type)
    {
        return type == EdgeType.Walk_Big ||
             type == EdgeType.Walk_Medium ||
             type == EdgeType.Walk_Small ||
             type == EdgeType.Walk_Tiny ||
            type == EdgeType.Walk_All;
    }

    /// <summary>
    /// Any two walk types compare as equal, for example Walk_Tiny and Walk_Big.
    /// </summary>
    public static bool CompareEdgeType(EdgeType type_1, EdgeType type_2)
    {
        return type_1 == type_2 || (IsWalkEdge(type_1) && IsWalkEdge(type_2));
    }

    /// <summary>
    /// Searches the edges arriving at this edge's start node for one that leaves from its end node;
    /// returns null if none does.
    /// </summary>
    public static Edge GetReverseEdge(Edge edge)
    {
        foreach (Edge reverseEdge in edge.StartNode.GetEdgesTowardsNode())
            if (reverseEdge.StartNode == edge.EndNode)
                return reverseEdge;

        return null;
    }
    #endregion

    /// <summary>
    /// Clears the static state when this is the live manager, and destroys the node and edge objects this manager holds before
    /// emptying its lists.
    /// </summary>
    private void OnDestroy()
    {
        if (_instance == this)
        {
            GridPathfinder.ResetReferences();

            HideNodeOccupationState.Clear();
        }

        foreach (Node node in _nodes)
            Destroy(node);

        foreach (Edge edge in _grid)
            Destroy(edge);

        _nodes.Clear();
        _grid.Clear();
    }
}
