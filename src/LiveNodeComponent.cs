/*
 * Keeps the grid nodes inside a rectangle attached to an object moving in step with that object.
 * Awake or Init gathers the nodes inside LiveNodeArea, which is placed relative to the transform,
 * then collects their outgoing edges plus the live edges pointing at them. Each frame, Update
 * moves those nodes by the object's translation and rotation since the last frame, and only while
 * it moves asks GridManager to revalidate each collected edge. OnGridUpdate reactivates connected
 * collider objects and rebuilds both lists. Disabling or destroying the component marks the
 * gathered edges obstructed and invalid. StaticNodeBounds and DynamicConnection are serializable
 * data holders.
 */
using System.Collections.Generic;
using UnityEngine;

[HelpURLAttribute("https://docs.example/grid-design#live-node-component")]
public class LiveNodeComponent : MonoBehaviour, IGridObject
{
    public Collider2D AttachedCollider;

    public List<StaticNodeBounds> StaticNodeAreas = new List<StaticNodeBounds>();
    public List<DynamicConnection> DynamicConnectionAreas = new List<DynamicConnection>();
    public Bounds LiveNodeArea;

    protected List<Node> _liveNodes = new List<Node>();
    protected List<Edge> _liveEdges = new List<Edge>();
    protected Vector2 _prevObjectPos = Vector2.zero;
    protected Quaternion _prevObjectRot = Quaternion.identity;
    private bool _isMoving = false;

    protected List<Collider2D> _connectedColliders = new List<Collider2D>();

    public LiveNodeComponent Init(Vector2 pos, Vector2 size, Collider2D collider)
    {
        // Absolute sizes keep the bounds' extents positive even when a negative size is passed.
        LiveNodeArea = new Bounds(pos, new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y)));
        AttachedCollider = collider;

        RefreshNodes();
        RefreshEdges();

        _prevObjectPos = transform.position;
        _prevObjectRot = transform.rotation;

        return this;
    }

    public void MoveBounds(Vector2 delta)
    {
        LiveNodeArea.center += (Vector3)delta;

        foreach (var staticNodeCheck in StaticNodeAreas)
        {
            staticNodeCheck.StaticArea.center += (Vector3)delta;
            // The connection areas are emptied because they no longer match the shifted static
            // area.
            staticNodeCheck.ConnectionAreas.Clear();
        }
    }

    protected void Awake()
    {
        RefreshNodes();
        RefreshEdges();

        _prevObjectPos = transform.position;
        _prevObjectRot = transform.rotation;
    }

    protected void Update()
    {
        UpdateNodes();

        // We cannot update the edges if we are not moving because the grid is this area must be null before we turn off the colliders
        if (_isMoving == true)
        {
            UpdateEdges();
        }
    }

    protected void UpdateNodes()
    {
        if (AttachedCollider == null) { return; }

        Vector2 delta = Vector2.zero;
        Quaternion rot = Quaternion.identity;

        delta = (Vector2)transform.position - _prevObjectPos;
        // This is the rotation since the previous frame: the current rotation times the inverse of
        // the stored one.
        rot = transform.rotation * Quaternion.Inverse(_prevObjectRot);

        _isMoving = delta != Vector2.zero || rot != Quaternion.identity;

        if (_isMoving == true)
        {
            foreach (var node in _liveNodes)
            {
                // Each node is turned about the old object position and then placed relative to
                // the new one. If the object moves from (0,0) to (1,0) without rotating, a node at
                // (2,3) ends at (3,3).
                Vector2 pos = node.Position - _prevObjectPos;
                pos = rot * pos;
                pos += (Vector2)transform.position;

                node.Position = pos;
            }

            // The stored pose is updated only while the object is moving; otherwise it already
            // matches.
            _prevObjectPos = transform.position;
            _prevObjectRot = transform.rotation;
        }
    }

    public void UpdateEdges()
    {
        foreach (var edge in _liveEdges)
        {
            GridManager.UpdateEdgeValidity(edge);
        }
    }

    public void RefreshNodes()
    {
        // The rectangle's corner is the area centre plus the transform position minus half the
        // size, so LiveNodeArea.center acts as a local offset.
        _liveNodes = GridManager.GetNodesInArea(new Rect(LiveNodeArea.center + transform.position - (LiveNodeArea.size / 2),
                                                   LiveNodeArea.size), NodeType.All);
    }

    public void RefreshEdges()
    {
        // The list is cleared first so that rebuilding does not pile up duplicate entries from
        // earlier calls.
        _liveEdges.Clear();

        foreach (var node in _liveNodes)
        {
            _liveEdges.AddRange(node.GetUsableEdges());

            // Add the edges that are dependant on the connected colliders for layer fixes
            _liveEdges.AddRange(node.GetEdgesTowardsNode().FindAll(edge =>
            {
                return edge.Live;
            }));
        }
    }

    public void OnGridUpdate()
    {
        // This refills _connectedColliders before the loop below reads it.
        GetLiveAreaConnectedColliders();

        foreach (var coll in _connectedColliders)
        {
            // Re-enable the obstacle we just knocked down
            coll.gameObject.SetActive(true);
        }

        RefreshNodes();
        RefreshEdges();
        UpdateEdges();
    }

    public List<Collider2D> GetLiveAreaConnectedColliders()
    {
        _connectedColliders?.Clear();

        var objColls = GetComponentsInChildren<Collider2D>();

        foreach (var coll in objColls)
        {
            // Only colliders on the impassable or two-way-passable layers count as connected.
            if (coll.gameObject.layer == PhysicsDefines.ImpassableLayer ||
                coll.gameObject.layer == PhysicsDefines.TwoWayPassableLayer)
            {
                _connectedColliders.Add(coll);
            }
        }

        return _connectedColliders;
    }

    public void DisableConnectedColliders()
    {
        // This works on the list from the last GetLiveAreaConnectedColliders call, which is empty
        // until that method has run.
        foreach (var coll in _connectedColliders)
        {
            // This is an object placed on top of another live node to prevent edges from connecting to it
            if (coll.CompareTag("Obstacle"))
                continue;

            coll.gameObject.SetActive(false);
        }
    }

    public void EnableConnectedColliders()
    {
        foreach (var coll in _connectedColliders)
        {
            coll.gameObject.SetActive(true);
        }
    }

    public void OnDestroy()
    {
        // Make all of our liveNodes obstructed and invalid, essentially deleting them at runtime.
        ObstructLive(true);
    }

    public void OnDisable()
    {
        // Make all of our liveNodes obstructed and invalid, essentially deleting them at runtime.
        ObstructLive(true);
    }

    /// <summary>
    /// The Obstructed and Valid flags are always set as opposites. Each collected edge is set, and
    /// so are the outgoing and incoming edges of each gathered node.
    /// </summary>
    protected void ObstructLive(bool obstruct)
    {
        foreach (var edge in _liveEdges)
        {
            edge.Obstructed = obstruct;
            edge.Valid = !obstruct;
        }

        foreach (var node in _liveNodes)
        {
            var edges = node.GetUsableEdges();
            foreach (var edge in edges)
            {
                edge.Obstructed = obstruct;
                edge.Valid = !obstruct;
            }
            // This may build the node's incoming list on first use.
            edges = node.GetEdgesTowardsNode();
            foreach (var edge in edges)
            {
                edge.Obstructed = obstruct;
                edge.Valid = !obstruct;
            }
        }
    }
}

[System.Serializable]
public class StaticNodeBounds
{
    public Bounds StaticArea;
    public List<Bounds> ConnectionAreas = new List<Bounds>();

    public EdgeType StaticToDynType = EdgeType.Walk_All;
    public EdgeType DynToStaticType = EdgeType.Walk_All;

    public StaticNodeBounds(Vector2 pos, Vector2 size)
    {
        StaticArea = new Bounds(pos, size);
    }
}

[System.Serializable]
public class DynamicConnection
{
    public Bounds OwnedNode;
    public Bounds ConnectedNode;
    public EdgeType ConnectionType;


    public DynamicConnection(Bounds owned, Bounds other, EdgeType type)
    {
        OwnedNode = owned;
        ConnectedNode = other;
        ConnectionType = type;
    }
}
