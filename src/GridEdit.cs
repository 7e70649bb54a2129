/*
 * Stores manual edits to a pathfinding grid as an asset: edited nodes, added and removed edges,
 * excluded areas, and areas that force a node's checkpoints. Edge edits and removals mark both
 * endpoint nodes as edited. ApplyForcedCheckpointBounds uses GridPathfinder to fill in a node's
 * checkpoint distances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GridEdit : ScriptableObject
{
	public List<Node> EditedNodes = new List<Node>();

	public List<Edge> EditedEdges = new List<Edge>();

	public List<Edge> RemovedEdges = new List<Edge>();

	public List<ForcedCheckpointBounds> ForcedCheckpointAreas = new List<ForcedCheckpointBounds>();

	public List<Bounds> ExcludedAreas = new List<Bounds>();

	/// <summary>
	/// Keeps EditedNodes free of duplicates, and sets the node's Edited flag in either case.
	/// </summary>
	public void AddNodeEdit(Node edit)
	{
		if (!EditedNodes.Contains(edit))
		{
			EditedNodes.Add(edit);
		}
		edit.Edited = true;
	}

	public void RemoveNodeEdit(Node edit)
	{
		if (EditedNodes.Contains(edit))
		{
			EditedNodes.Remove(edit);
		}
		edit.Edited = false;
	}

	public void AddEdgeEdit(Edge edit)
	{
		AddNodeEdit(edit.StartNode);
		AddNodeEdit(edit.EndNode);
		// Stores the endpoint positions on the edge as they are at the time of the edit.
		edit.StartIdentifier = edit.StartNode.Position;
		edit.EndIdentifier = edit.EndNode.Position;
		EditedEdges.Add(edit);
	}

	public void RemoveEdge(Edge remove)
	{
		AddNodeEdit(remove.StartNode);
		AddNodeEdit(remove.EndNode);
		RemovedEdges.Add(remove);
	}

	public ForcedCheckpointBounds AddCheckpointArea(Vector2 pos, Vector2 size, Checkpoint forcedCheckpoint)
	{
		ForcedCheckpointBounds forcedCheckpointBounds = new ForcedCheckpointBounds(pos, size, forcedCheckpoint);
		ForcedCheckpointAreas.Add(forcedCheckpointBounds);
		return forcedCheckpointBounds;
	}

	public bool ApplyForcedCheckpointBounds(Node node)
	{
		foreach (ForcedCheckpointBounds forcedCheckpointArea in ForcedCheckpointAreas)
		{
			// The first area that contains the node decides the result; later areas are not
			// checked.
			if (!forcedCheckpointArea.AreaOfEffect.Contains(node.Position))
			{
				continue;
			}
			List<Edge> path = new List<Edge>();
			// Every edge type has weight 1, so path cost does not depend on edge type.
			EdgeTypeWeightDictionary edgeTypeWeightDictionary = new EdgeTypeWeightDictionary();
			foreach (EdgeType value in Enum.GetValues(typeof(EdgeType)))
			{
				edgeTypeWeightDictionary.Add(value, 1f);
			}
			node.NextCheckpoint = forcedCheckpointArea.ForcedCheckpoint;
			// Paths run from the checkpoint to the node. A negative cost leaves the stored
			// distance unchanged.
			if (node.NextCheckpoint && GridPathfinder.GetPath(node.NextCheckpoint.transform.position, node.Position, edgeTypeWeightDictionary, ref path, true, true))
			{
				float nextCheckpointCost = GridPathfinder.CalculatePathCost(path, node.NextCheckpoint.transform.position);
				if (nextCheckpointCost >= 0f)
				{
					node.DistanceToNextCheckpoint = nextCheckpointCost;
				}
			}
			// The previous checkpoint is taken from the forced checkpoint's own
			// PreviousCheckpoint.
			node.PreviousCheckpoint = forcedCheckpointArea.ForcedCheckpoint ? forcedCheckpointArea.ForcedCheckpoint.PreviousCheckpoint : null;
			if (node.PreviousCheckpoint && GridPathfinder.GetPath(node.PreviousCheckpoint.transform.position, node.Position, edgeTypeWeightDictionary, ref path, true, true))
			{
				float previousCheckpointCost = GridPathfinder.CalculatePathCost(path, node.PreviousCheckpoint.transform.position);
				if (previousCheckpointCost >= 0f)
				{
					node.DistanceToPreviousCheckpoint = previousCheckpointCost;
				}
			}
			return true;
		}
		return false;
	}

	public Bounds AddExcludedArea(Vector2 center, Vector2 size)
	{
		Bounds bounds = new Bounds(center, size);
		ExcludedAreas.Add(bounds);
		return bounds;
	}

	/// <summary>
	/// Checkpoint areas and excluded areas are kept.
	/// </summary>
	public void Reset()
	{
		EditedNodes.Clear();
		EditedEdges.Clear();
		RemovedEdges.Clear();
	}
}
