/*
 * Empty component whose attributes require a BoxCollider2D, MeshFilter and MeshRenderer on its
 * object.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D), typeof(MeshFilter), typeof(MeshRenderer))]
public class BoxColliderVisualiser : MonoBehaviour
{
}
