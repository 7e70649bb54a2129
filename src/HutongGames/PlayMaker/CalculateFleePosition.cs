using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// This action will calculate a random destination away from the position we want to flee from and save the result in the TargetPosition variable.
	/// </summary>
	[ActionCategory((ActionCategory)16)]
	public class CalculateFleePosition : AbstractEntityAction<PathfinderComponent>
	{
		[TooltipAttribute("The object we want to flee from")]
		public FsmGameObject SourceObject;

		[TooltipAttribute("The position we want to flee from")]
		[TitleAttribute("IN Source Position")]
		public FsmVector2 SourcePosition = Vector2.zero;

		[TitleAttribute("OUT Target result")]
		public FsmVector2 TargetPosition = Vector2.zero;

		public FsmEvent EventIfNoTargetFound;
		public FsmEvent EventOnTargetFound;

		public FsmBool EveryFrame = false;

		private List<Edge> _path = new List<Edge>();

		protected override void OnValidatedEnter()
		{
			FindFleePath();
			if (!EveryFrame.Value)
			{
				Finish();
			}
		}

		public void FindFleePath()
		{
			// A zero SourcePosition with no SourceObject counts as "nothing to flee from"; the
			// origin itself can never be a flee source.
			if (SourcePosition.Value == Vector2.zero && SourceObject.Value == null)
			{
				Fsm.Event(EventIfNoTargetFound);
				if (!EveryFrame.Value)
				{
					Finish();
				}
				return;
			}
			Vector2 fromCenter = ((SourceObject.Value == null) ? SourcePosition.Value : ((Vector2)SourceObject.Value.transform.position));
			bool fleePath = false;
			// With a source object on the grid, the search starts from the edges it currently occupies;
			// otherwise it starts from the point alone.
			GridTransformComponent sourceGrid = (SourceObject.Value ? SourceObject.Value.GetComponent<GridTransformComponent>() : null);
			fleePath = ((sourceGrid != null) ? GridPathfinder.GetFleePath(sourceGrid.GetCurrentEdges(), fromCenter, _component.EdgeTypeWeights, ref _path, EdgeType.Walk_All) : GridPathfinder.GetFleePath(fromCenter, _component.EdgeTypeWeights, ref _path, EdgeType.Walk_All));
			if (!fleePath)
			{
				Fsm.Event(EventIfNoTargetFound);
				Debug.LogWarning("No Flee target found for entity: " + _owner.name);
				if (!EveryFrame.Value)
				{
					Finish();
				}
			}
			else
			{
				// The destination is the end of the last walk edge, so non-walk edges at the end
				// of the path are ignored.
				Edge edge = _path.FindLast((Edge pathEdge) => GridManager.IsWalkEdge(pathEdge.Type));
				TargetPosition.Value = edge.EndNode.Position;
				Fsm.Event(EventOnTargetFound);
				// Finishes even with EveryFrame set, so a found target stops further searches.
				Finish();
			}
		}
	}
}
