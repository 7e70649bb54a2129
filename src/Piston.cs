/*
 * Two marker components: one requires a BoxCollider2D and one requires a CircleCollider2D, and
 * each carries a colour that defaults to red.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class VisualizeBoxCollider : MonoBehaviour
{
    public Color Color = Color.red;
}

[RequireComponent(typeof(CircleCollider2D))]
public class VisualizeCircleCollider : MonoBehaviour
{
    public Color Color = Color.red;
}
