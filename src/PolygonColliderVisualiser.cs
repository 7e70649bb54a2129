/*
 * Requires a polygon collider and mesh components, and by default destroys the polygon collider in
 * Start. LevelMask inherits this behaviour.
 */
using UnityEngine;

[RequireComponent(typeof(PolygonCollider2D), typeof(MeshFilter), typeof(MeshRenderer))]
public class PolygonColliderVisualiser : MonoBehaviour
{
	public Vector3 Points;

	public bool RemoveColliderOnStart = true;

    private void Start()
    {
        if(RemoveColliderOnStart)
        {
			Destroy(GetComponent<PolygonCollider2D>());
        }
    }
}
