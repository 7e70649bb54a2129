/*
 * Picks a random walkable point around a center, between an inner and an outer path-cost range,
 * and writes it to TargetPosition. It sends SendEventIfNoTargetFound when no point is found.
 * Entering checks the range order and finds the owner's pathfinder. FindReposition then resolves
 * the center, asks GridPathfinder for a random path, narrows the path's last walk edge to the
 * stretch between the two ranges and samples a point there. The point is rejected if it lacks free
 * space or if the center cannot be hit from it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// This action will calculate a random destination away from the closest hittable player target in range and save the result in the TargetPosition variable.
	/// </summary>
	[ActionCategory((ActionCategory)16)]
	public class CalculateReposition : FsmStateAction
	{
		[TooltipAttribute("The object to center our reposition on.")]
		public FsmGameObject SourceObject;

		[TooltipAttribute("The position to center our reposition on. If this variable is set to (0,0) it will be ignored and we fall back on the target position")]
		[TitleAttribute("IN Source Position")]
		public FsmVector2 SourcePosition;

		[TooltipAttribute("The target position will be set to the reposition")]
		[TitleAttribute("OUT Reposition Result")]
		public FsmVector2 TargetPosition;

		[TooltipAttribute("The max range in which we search for reposition targets")]
		public FsmFloat OuterRange;

		[TooltipAttribute("The min range, we will not add points in this range")]
		public FsmFloat InnerRange;

		[TooltipAttribute("The event to send if there was no target found")]
		public FsmEvent SendEventIfNoTargetFound;

		/// <summary>
		/// When true, a point counts only if the owner has a grid transform that reports free space
		/// there; an owner without a grid transform has every point rejected.
		/// </summary>
		public bool AccountForFreeSpace = true;

		public bool DebugVerbose;

		private PathfinderComponent _pathfinderComponent;
		private CoreEntity _entity;
		/// <summary>
		/// Reused across calls and filled by GridPathfinder through ref.
		/// </summary>
		private List<Edge> _path = new List<Edge>();

		public override void Reset()
		{
			base.Reset();
			SourcePosition = Vector2.zero;
			TargetPosition = Vector2.zero;
			OuterRange = 15f;
			InnerRange = 5f;
		}

		public override void OnEnter()
		{
			// An inner range above the outer range is treated as a setup error: the failure event
			// fires and the action ends without searching.
			if (InnerRange.Value > OuterRange.Value)
			{
				Debug.LogWarning("The reposition has incorrect values. The InnerRange is larger than the OuterRange (Entity: " + Owner.name + "). Reposition will be skipped.");
				Fsm.Event(SendEventIfNoTargetFound);
				Finish();
				return;
			}
			_entity = Owner.GetComponent<CoreEntity>();
			if (_entity && _entity.HasPathfinder)
			{
				_pathfinderComponent = _entity.PathfinderComponent;
			}
			if (!_pathfinderComponent)
			{
				Fsm.Event(SendEventIfNoTargetFound);
				Debug.LogWarning("No pathfinderComponent on " + _entity.name + ", Calculate reposition failed.");
				Finish();
			}
			else
			{
				FindReposition();
				Finish();
			}
		}

		public void FindReposition()
		{
			if (SourcePosition.Value == Vector2.zero && SourceObject.Value == null)
			{
				Fsm.Event(SendEventIfNoTargetFound);
				if (DebugVerbose)
				{
					Debug.LogWarning("No reposition found for entity: " + _entity.name + " because there is no source object / source position");
				}
				Finish();
				return;
			}
			// A non-zero SourcePosition wins over the object's transform position. Even so, a
			// source object with an aiming component replaces either one with its sense position
			// just below.
			Vector2 center = ((!(SourcePosition.Value == Vector2.zero)) ? SourcePosition.Value : ((Vector2)SourceObject.Value.transform.position));
			if (SourceObject.Value && SourceObject.Value.GetComponent<AimingComponent>())
			{
				center = SourceObject.Value.GetComponent<AimingComponent>().SensePosition;
			}
			bool pathFound = false;
			GridTransformComponent gridTransform = (SourceObject.Value ? SourceObject.Value.GetComponent<GridTransformComponent>() : null);
			// With a grid transform on the source, the search starts from the edges it occupies;
			// otherwise it starts from the point alone.
			pathFound = (gridTransform ? GridPathfinder.GetRandomPath(gridTransform.GetCurrentEdges(), center, InnerRange.Value, OuterRange.Value, _pathfinderComponent.EdgeTypeWeights, ref _path, EdgeType.Walk_All) : GridPathfinder.GetRandomPath(center, InnerRange.Value, OuterRange.Value, _pathfinderComponent.EdgeTypeWeights, ref _path, EdgeType.Walk_All));
			if (!pathFound)
			{
				Fsm.Event(SendEventIfNoTargetFound);
				if (DebugVerbose)
				{
					Debug.LogWarning("No reposition found for entity: " + _entity.name);
				}
				Finish();
				return;
			}
			// The point is placed on the last walkable edge of the path. That edge type's weight
			// converts range values into the edge's cost units below.
			Edge edge = _path.FindLast((Edge pathEdge) => GridManager.IsWalkEdge(pathEdge.Type));
			int edgeIndex = _path.IndexOf(edge);
			float edgeWeight = _pathfinderComponent.EdgeTypeWeights[edge.Type];
			float endPercentage = 1f;
			float startPercentage = 0f;
			// This trims the end of the edge that passes the outer range. Example: Cost 20, outer
			// 15, weight 1 gives an excess of 5, so endPercentage = 1 - 5/20 = 0.75.
			if (edge.Cost > OuterRange.Value)
			{
				float excessCost = (edge.Cost - OuterRange.Value) / edgeWeight;
				endPercentage = 1f - excessCost / edge.Cost;
				endPercentage = ((endPercentage > 1f) ? 1f : endPercentage);
			}
			// This skips the part of the edge still inside the inner range. Example: previous cost
			// 3, inner 5, weight 1, Cost 20 gives (5 - 3)/20 = 0.1. Once the previous cost reaches
			// the inner range, the start stays 0.
			if (edgeIndex > 0)
			{
				float cost = _path[edgeIndex - 1].Cost;
				float remainingInnerRange = 0f;
				if (cost < InnerRange.Value)
				{
					remainingInnerRange = InnerRange.Value - cost;
				}
				startPercentage = remainingInnerRange / edgeWeight / edge.Cost;
				startPercentage = ((startPercentage < 0f) ? 0f : startPercentage);
			}
			else if (edgeIndex <= 0)
			{
				// On the first edge no earlier cost is subtracted. Example: inner 5, weight 1,
				// Cost 20 gives 0.25.
				startPercentage = InnerRange.Value / edgeWeight / edge.Cost;
				startPercentage = ((startPercentage < 0f) ? 0f : startPercentage);
			}
			// A start past the end leaves no valid stretch on the edge, so the search fails.
			if (startPercentage > endPercentage)
			{
				if (DebugVerbose)
				{
					Debug.LogWarning("Something went wrong while calculating the possible range on the targetEdge. Entity " + Owner.name + " might show some unintended behaviour.\nInformation: \n   TargetEdge between:" + edge.StartNode.name + " and " + edge.EndNode.name + "\n   startPercentage: " + startPercentage + ", endPercentage: " + endPercentage);
				}
				Fsm.Event(SendEventIfNoTargetFound);
				Finish();
				return;
			}
			float percentage = Random.Range(startPercentage, endPercentage);
			// Linear interpolation along the edge: 0 is its start node and 1 its end node.
			Vector2 repositionPoint = (1f - percentage) * edge.StartNode.Position + percentage * edge.EndNode.Position;
			bool hasFreeSpace = !AccountForFreeSpace || (_entity.HasGridTransform && _entity.GridTransform.IsFreeSpace(repositionPoint));
			// The center must stay hittable from the candidate point. The test uses the sense
			// position the owner would have when standing there.
			if ((_entity.HasAimingComponent && !_entity.AimingComponent.IsTargetHittableFromPoint(center, _entity.AimingComponent.OffsetSenseposition(repositionPoint))) || !hasFreeSpace)
			{
				Fsm.Event(SendEventIfNoTargetFound);
				if (DebugVerbose)
				{
					Debug.LogWarning("No reposition found for entity: " + _entity.name + ", target was not hittable from found pos");
				}
				Finish();
			}
			else
			{
				// Success sends no event; the Finish in OnEnter ends the action either way.
				TargetPosition.Value = repositionPoint;
			}
		}
	}
}
