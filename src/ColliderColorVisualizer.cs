/*
 * Gizmo drawer that outlines each Collider2D on its object in a colour chosen from the object's
 * layer name, with an extra cyan outline while selected. ExecuteInEditMode lets the outlines show
 * outside play mode. DrawOutlines sets the gizmo matrix to the object's transform, refetches the
 * colliders on every call, and sends circle, box and polygon colliders to their shape drawers,
 * logging a warning for any other collider type.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
[RequireComponent(typeof(Collider2D))]
public class ColliderColorVisualizer : MonoBehaviour
{
	/// <summary>
	/// When false, both gizmo callbacks draw nothing.
	/// </summary>
	[SerializeField]
	bool _showLine = true;

	Collider2D[] _colliders;

	void Start()
	{
		_colliders = gameObject.GetComponents<Collider2D>();
	}

	/// <summary>
	/// Rebuilds the collider cache and logs the object name, collider count and layer index.
	/// DrawOutlines refetches the colliders on every draw anyway.
	/// </summary>
	public void FetchColliderReferences()
	{
		_colliders = gameObject.GetComponents<Collider2D>();
		Debug.Log(string.Format("Reset {0} with {1} collider(s) and layer index {2}", gameObject.name, _colliders.Length, gameObject.layer));
	}

	void OnDrawGizmos()
	{
		if (_showLine)
		{
			// Matching is on exact layer name strings, so a layer with any other name is drawn in
			// the default green.
			switch (LayerMask.LayerToName(gameObject.layer))
			{
				case "Impassable - Player Only":
					DrawOutlines(_lineColorImpassablePlayerOnly);
					break;
				case "Trigger - All":
					DrawOutlines(_lineColorTrigger);
					break;
				case "TwoWayPassable":
					DrawOutlines(_lineColorTwoWay);
					break;
				case "Impassable":
					DrawOutlines(_lineColorImpassable);
					break;
				default:
					DrawOutlines(_lineColorDefault);
					break;
			}
		}
		else
		{
			return;
		}
	}
	private static readonly Color _selectLineColor = Color.cyan;
	private static readonly Color _lineColorDefault = Color.green;
	private static readonly Color _lineColorImpassable = Color.red;
	private static readonly Color _lineColorTwoWay = Color.blue;
	private static readonly Color _lineColorTrigger = Color.yellow;
	private static readonly Color _lineColorImpassablePlayerOnly = Color.magenta;

	/// <summary>
	/// Unity calls this only for selected objects, so the cyan outline is drawn in addition to the
	/// layer colour outline.
	/// </summary>
	void OnDrawGizmosSelected()
	{
		if (_showLine)
		{
			DrawOutlines(_selectLineColor);
		}
		else
		{
			return;
		}
	}

	void DrawOutlines(Color gizmoColor)
	{
		Gizmos.color = gizmoColor;
		// Collider offsets, sizes and points are local values, so this matrix applies the object's
		// position, rotation and scale to every shape drawn below.
		Gizmos.matrix = transform.localToWorldMatrix;

		_colliders = gameObject.GetComponents<Collider2D>();

		foreach (Collider2D collider in _colliders)
		{
			if (!collider.enabled)
			{
				return;
			}

			if (collider is CircleCollider2D)
			{
				DrawOutlinesCircleCollider(collider as CircleCollider2D);
			}
			else if (collider is BoxCollider2D)
			{
				DrawOutlinesBoxCollider(collider as BoxCollider2D);
			}
			else if (collider is PolygonCollider2D)
			{
				DrawOutlinesPolyCollider(collider as PolygonCollider2D);
			}
			else
			{
				Debug.LogWarning("Collider type on object " + gameObject.name + " is not currently supported for a custom color");
			}
		}
	}

	void DrawOutlinesCircleCollider(CircleCollider2D collider)
	{
		// The radius is used as stored; any scaling comes only from the gizmo matrix.
		Gizmos.DrawWireSphere(collider.offset, collider.radius);
	}

	void DrawOutlinesBoxCollider(BoxCollider2D collider)
	{
		Gizmos.DrawWireCube(collider.offset, collider.size);
	}

	void DrawOutlinesPolyCollider(PolygonCollider2D collider)
	{
		// Only collider.points, the collider's first path, is collected, so the outer loop below
		// runs exactly once.
		List<Vector2[]> _allPaths = new List<Vector2[]>();

		Vector2[] path = new Vector2[collider.points.Length];
		for (int p = 0; p < collider.points.Length; p++)
		{
			path[p] = collider.points[p] + collider.offset;
		}

		_allPaths.Add(path);

		for (int i = 0; i < _allPaths.Count; i++)
		{
			Vector2[] _path = _allPaths[i];
			for (int p = 0; p < _path.Length - 1; p++)
			{
				Gizmos.DrawLine(new Vector3(_path[p].x, _path[p].y), new Vector3(_path[p + 1].x, _path[p + 1].y));
			}
			// Closing segment from the last point back to the first; e.g. points A, B, C draw AB
			// and BC in the loop, then CA here.
			Gizmos.DrawLine(new Vector3(_path[_path.Length - 1].x, _path[_path.Length - 1].y), new Vector3(_path[0].x, _path[0].y));
		}
	}
}
