/*
 * Empty component whose attributes require an EdgeCollider2D, MeshFilter and MeshRenderer on its
 * object.
 */
using UnityEngine;

[RequireComponent(typeof(EdgeCollider2D), typeof(MeshFilter), typeof(MeshRenderer))]
public class EdgeColliderVisualiser : MonoBehaviour
{
}
