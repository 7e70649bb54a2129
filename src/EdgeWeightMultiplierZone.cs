/*
 * Marks the graph edges that lead into nodes inside one or more rectangular areas by pointing
 * their WeightMultiplierZone at this component. RefreshEdges first clears the zone from the
 * previously marked edges and then collects fresh ones from the grid, so it runs on Awake and
 * after Init adds an area.
 */
using System.Collections.Generic;
using UnityEngine;

public class EdgeWeightMultiplierZone : MonoBehaviour
{
	public List<Bounds> MultiplierBounds = new List<Bounds>();
	public bool Active = true;
	public float Multiplier = 100f;

	private List<Edge> _weightMultiplierEdges = new List<Edge>();

	/// <summary>
	/// Initializes the multiplier zone with a position and size, registers the center and size
	/// </summary>
	public EdgeWeightMultiplierZone Init(Vector2 pos, Vector2 size)
	{
		// Negative sizes are made positive, so a zone dragged in any direction still yields a
		// proper box.
		MultiplierBounds.Add(new Bounds(pos, new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y))));

		// Update transform
		transform.position = pos;

		RefreshEdges();
		return this;
	}

	protected void Awake()
	{
		RefreshEdges();
	}

	public void ToggleMultiplier()
	{
		Active = !Active;

		foreach(Edge edge in _weightMultiplierEdges)
		{
			edge.WeightMultiplierZone = this;
		}
	}

	/// <summary>
	/// An edge that leads into a node covered by two overlapping bounds is added to the list twice.
	/// </summary>
	public void RefreshEdges()
	{
		// Remove all existing multipliers
		foreach (Edge edge in _weightMultiplierEdges)
		{
			edge.WeightMultiplierZone = null;
		}

		_weightMultiplierEdges.Clear();

		// Calculate new edges & mutlpliers
		foreach (Bounds bound in MultiplierBounds)
		{
			// Converts the centred Bounds into a corner-based Rect, for example a centre of (2,2)
			// and a size of (2,4) gives a Rect at (1,0) with a size of (2,4).
			List<Node> nodes = GridManager.GetNodesInArea(new Rect(bound.center - bound.size / 2 , bound.size));

			foreach (Node node in nodes)
			{
				foreach(Edge edge in node.GetEdgesTowardsNode())
				{
					edge.WeightMultiplierZone = this;
					_weightMultiplierEdges.Add(edge);
				}
			}
		}
	}

	public List<Edge> GetEdges()
	{
		return _weightMultiplierEdges;
	}
}
