/*
 * A wander area for pathfinding entities. On each grid update it gathers the grid nodes that lie
 * inside its collider. Entities with a pathfinder that enter are given this zone, and it is
 * cleared when they leave. GetNextTarget picks a random node other than the one to ignore, then
 * searches forward, wrapping around, for a node that has at least one usable edge into it. An edge
 * is usable when it has no weight zone or its weight zone is inactive.
 */
using System.Collections.Generic;
using UnityEngine;

public class WanderZone : EntityTrigger, IGridObject
{
    public List<Node> AvailableNodes = new List<Node>();

    public void OnGridUpdate()
    {
        if (AvailableNodes == null)
        {
            AvailableNodes = new List<Node>();
        }
        AvailableNodes.Clear();
        // The list is cleared before the grid manager is looked up, so with no manager the zone
        // ends up with no nodes.
        GridManager gridManager = Object.FindObjectOfType<GridManager>();
        if (!gridManager)
        {
            return;
        }
        foreach (Node node in gridManager.GetNodes())
        {
            if(GetComponent<Collider2D>().OverlapPoint(node.Position))
            {
                AvailableNodes.Add(node);
            }
        }
    }

    protected override void TriggerEntered(CoreEntity entity)
    {
        base.TriggerEntered(entity);

        if (entity.HasPathfinder)
        {
            entity.PathfinderComponent.WanderZone = this;
        }
    }

    protected override void TriggerLeft(CoreEntity entity)
    {
        base.TriggerLeft(entity);

        if (entity.HasPathfinder)
        {
            entity.PathfinderComponent.WanderZone = null;
        }
    }

    public Node GetNextTarget(Node ignoreNode)
    {
        if (AvailableNodes.Count < 1)
        {
            return null;
        }
        else if (AvailableNodes.Count == 1)
        {
            return AvailableNodes[0];
        }

        // Unity's integer Random.Range leaves out the max, so this picks from 0 to Count-2.
        int nextTarget = Random.Range(0, AvailableNodes.Count - 1);

        //Get a number from 0 to max-1, excluding the ignore index
        if (nextTarget >= AvailableNodes.IndexOf(ignoreNode))
        {
            nextTarget++;
        }

        // The search visits every node once, starting at nextTarget and wrapping around the end of
        // the list.
        for (int i = 0; i < AvailableNodes.Count; i++)
        {
            int tempPos = nextTarget + i;

            // tempPos is never more than nextTarget+Count-1, which is below twice Count, so a
            // single subtraction is enough to wrap.
            if (tempPos >= AvailableNodes.Count)
            {
                tempPos -= AvailableNodes.Count; // this functionally acts as a modulo (which won't work on negatives)
            }

            // FindIndex returns -1 only when every edge into the node is blocked by an active
            // weight zone.
            if (AvailableNodes[tempPos].EdgesToNode.FindIndex((edge) => edge.WeightMultiplierZone == null || edge.WeightMultiplierZone.Active == false) >= 0)
            {
                return AvailableNodes[tempPos];
            }
        }

        // all edges are blocked!
        return AvailableNodes[nextTarget];
    }
}
