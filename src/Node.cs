/*
 * Node is a grid vertex stored as a ScriptableObject. It holds its outgoing edges (UsableEdges),
 * its incoming edges (EdgesToNode), its checkpoint links with their distances, and its current and
 * original positions. The removal helpers detach each matching edge from its start node, call the
 * edge's Cleanup, and drop it from the list. GetEdgesTowardsNode fills the incoming list lazily by
 * scanning neighbours' outgoing edges for ones that point back. NodeEqualityComparer treats two
 * nodes as equal whenever their hash codes match.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NodeEqualityComparer : IEqualityComparer<Node>
{
    public bool Equals(Node lhs, Node rhs)
    {
        // Equality depends only on hash codes, so any two nodes with the same hash code compare
        // equal.
        return lhs.GetHashCode() == rhs.GetHashCode();
    }

    public int GetHashCode(Node obj)
    {
        return obj.GetHashCode();
    }
}

[System.Serializable]
public class Node : ScriptableObject
{
    public List<Edge> UsableEdges = new List<Edge>();
    public List<Edge> EdgesToNode = new List<Edge>();

    public Checkpoint NextCheckpoint;
    public Checkpoint PreviousCheckpoint;

    public NodeType Type;

    public Vector2 Position = Vector2.zero;
    public Vector2 OriginalPosition = Vector2.zero;

    public Vector2 EditPosition = Vector2.zero;
    public float DistanceToNextCheckpoint = -1;
    public float DistanceToPreviousCheckpoint = -1;

    public bool Edited = false;
    public bool NonMergable = false;

    public Bounds LiveBoundsAttachment = new Bounds(Vector2.zero, Vector2.zero);

    public Collider2D AttachedCollider = null;

    public Node Init(NodeType type, Vector2 pos)
    {
        Type = type;
        Position = pos;
        OriginalPosition = pos;

        return this;
    }

    public Node Init(NodeType type, Vector2 pos, string name)
    {
        Type = type;
        Position = pos;
        OriginalPosition = pos;
        this.name = name;

        return this;
    }

    public Node Init(NodeType type, Vector2 pos, string name, Collider2D coll)
    {
        Type = type;
        Position = pos;
        OriginalPosition = pos;
        AttachedCollider = coll;
        this.name = name;

        return this;
    }

    /// <summary>
    /// The given list is adopted as UsableEdges by reference, so later changes through either one
    /// affect both.
    /// </summary>
    public Node Init(NodeType type, Vector2 pos, string name, List<Edge> edges)
    {
        Type = type;
        Position = pos;
        OriginalPosition = pos;
        UsableEdges = edges;

        return this;
    }

    public Node Init(NodeType type, Vector2 pos, string name, Bounds liveBoundsAttachment)
    {
        Type = type;
        Position = pos;
        OriginalPosition = pos;
        this.name = name;
        LiveBoundsAttachment = liveBoundsAttachment;

        return this;
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(Position, new Vector2(Position.x, Position.y + 0.5f));
        Gizmos.DrawLine(new Vector2(Position.x - 0.5f, Position.y), new Vector2(Position.x + 0.5f, Position.y));
        foreach (var edge in UsableEdges)
        {
            Gizmos.color = edge.Valid ? Color.green : Color.red;
            Gizmos.DrawLine(Position, edge.EndNode.Position);
            
            // This draws an arrowhead: a 0.2-long vector pointing from the end node back toward
            // the start is drawn at the edge centre, turned 45 degrees each way.
            Vector2 size = (edge.StartNode.Position - edge.EndNode.Position).normalized * 0.2f;

            Gizmos.DrawLine(edge.Center, (Vector3)edge.Center + Quaternion.Euler(0, 0, -45) * size);
            Gizmos.DrawLine(edge.Center, (Vector3)edge.Center + Quaternion.Euler(0, 0, 45) * size);
            
        }
    }

    public void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(Position, Vector3.one);
        foreach (var edge in UsableEdges)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireCube(edge.EndNode.Position, Vector3.one);
        }
    }

    public List<Edge> GetUsableEdges()
    {
        return UsableEdges;
    }

    public int RemoveUsableEdges(System.Func<Edge, bool> predicate)
    {
        int numRemoved = 0;
        // ToArray takes a snapshot of the matches so the list can be modified while looping. Null
        // edges that match are still counted and removed.
        foreach (var edge in UsableEdges.Where(predicate).ToArray())
        {
            numRemoved++;
            if (edge)
            {
                edge.StartNode = null;
                edge?.Cleanup();
            }
            UsableEdges.Remove(edge);
        }

        return numRemoved;
    }

    public int RemoveEdgeTowardsNode(System.Func<Edge, bool> predicate)
    {
        int numRemoved = 0;
        foreach (var edge in EdgesToNode.Where(predicate).ToArray())
        {
            numRemoved++;
            if (edge)
            {
                // Even for incoming edges, it is StartNode that is cleared before Cleanup.
                edge.StartNode = null;
                edge?.Cleanup();
            }
            EdgesToNode.Remove(edge);
        }

        return numRemoved;
    }

    public List<Edge> GetEdgesTowardsNode()
    {

        // The list is rebuilt only when it is empty, so a filled list is never refreshed here. If
        // no neighbour points back, the scan repeats on every call.
        if (EdgesToNode.Count <= 0)
        {
            foreach (var edge in UsableEdges)
            {
                if (edge && edge.EndNode)
                {
                    foreach (var otherEdge in edge.EndNode.GetUsableEdges())
                    {
                        if (otherEdge && otherEdge.EndNode == this)
                        {
                            EdgesToNode.Add(otherEdge);
                        }
                    }
                }
            }
        }

        return EdgesToNode;
    }

    public void AddEdgeTowardsNode(Edge edge)
    {
        EdgesToNode.Add(edge);
    }

    public void AddEdgeFromNode(Edge edge)
    {
        UsableEdges.Add(edge);
    }

    public void RemoveEdgeTowardsNode(Edge edge)
    {
        EdgesToNode.Remove(edge);
    }

    public void RemoveEdgeFromNode(Edge edge)
    {
        UsableEdges.Remove(edge);
    }

    /// <summary>
    /// Each edge is detached on this node's side before its own Cleanup runs, and then the node
    /// destroys itself at once.
    /// </summary>
    public void Cleanup()
    {
        foreach (var edge in UsableEdges)
        {
            edge.StartNode = null;
            edge.Cleanup();
        }
        foreach (var edge in EdgesToNode)
        {
            edge.EndNode = null;
            edge.Cleanup();
        }

        DestroyImmediate(this);
    }

    public void Scrub()
    {
        // Edges that are null or whose StartIdentifier is the zero vector are removed from both
        // lists, and the total is logged.
        int scrubCount = RemoveUsableEdges(edge => edge == null || edge.StartIdentifier == Vector2.zero);
        scrubCount += RemoveEdgeTowardsNode(edge => edge == null || edge.StartIdentifier == Vector2.zero);

        Debug.Log("Removed " + scrubCount + " edges from edited node, " + name);
    }

}
