using UnityEngine;

/// <summary>
/// Places its children on a circle around it, in child order, MinAngle degrees apart starting at
/// StartAngle, Distance away from its centre.
/// </summary>
public class RadialLayout : MonoBehaviour
{
    public float Distance = 100f;
    public float MinAngle;
    public float StartAngle;

    protected void LateUpdate()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            float angle = (StartAngle + i * MinAngle) * Mathf.Deg2Rad;
            transform.GetChild(i).localPosition = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle)) * Distance;
        }
    }
}
