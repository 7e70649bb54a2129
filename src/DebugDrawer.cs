/*
 * Draws debug line shapes through Debug.DrawLine: arrows, ellipses, crosses, the XY rectangle of a
 * Bounds, and the swept outline of a circle cast. Every shape is built from straight segments, and
 * DrawCircleCast reuses DrawEllipse with eight segments for its start and end circles. The color
 * and time or duration arguments pass unchanged to each DrawLine call.
 */
using UnityEngine;

public static class DebugDrawer
{
    public static void DrawArrow(Vector2 start, Vector2 end, Color color, float arrowheadSize = 0.1f, float time = 0)
    {
        Debug.DrawLine(start, end, color, time);

        // vBack points from the tip back toward the start, scaled to the arrowhead length; start
        // (0,0), end (1,0) and size 0.1 give (-0.1,0).
        var vBack = (start - end).normalized * arrowheadSize;

        // Rotating vBack by -45 and +45 degrees about Z gives two barbs 90 degrees apart, each
        // ending about 0.07 back and 0.07 aside from the tip.
        Debug.DrawLine(end, (Vector3)end + Quaternion.Euler(0, 0, -45) * vBack, color, time);
        Debug.DrawLine(end, (Vector3)end + Quaternion.Euler(0, 0, 45) * vBack, color, time);
    }

    public static void DrawEllipse(Vector3 pos, float radiusX, float radiusY, int segments, Color color, float duration = 0)
    {
        float angle = 0f;
        Quaternion rot = Quaternion.LookRotation(Vector3.forward, Vector3.up);
        Vector3 lastPoint = Vector3.zero;
        Vector3 thisPoint = Vector3.zero;

        // Runs segments + 1 times so the last point returns to 360 degrees and closes the loop;
        // the first pass only seeds lastPoint. With 8 segments the angle steps by 45 degrees.
        for (int i = 0; i < segments + 1; i++)
        {
            // Sin on x and Cos on y start the outline at the top (0, radiusY) and run clockwise,
            // reaching (radiusX, 0) at 90 degrees.
            thisPoint.x = Mathf.Sin(Mathf.Deg2Rad * angle) * radiusX;
            thisPoint.y = Mathf.Cos(Mathf.Deg2Rad * angle) * radiusY;

            if (i > 0)
            {
                Debug.DrawLine(rot * lastPoint + pos, rot * thisPoint + pos, color, duration);
            }

            lastPoint = thisPoint;
            angle += 360f / segments;
        }
    }
    
    public static void DrawCross(Vector2 pos, float size, Color color, float time = 0)
    {
        Debug.DrawLine(pos + Vector2.left * size, pos + Vector2.right * size, color, time);
        Debug.DrawLine(pos + Vector2.up * size, pos + Vector2.down * size, color, time);
    }
    
    public static void DrawBounds(Bounds bounds, Color color, float time = 0)
    {
        // The new corners get z = 0, while min and max keep their own Z.
        Debug.DrawLine(bounds.min, new Vector3(bounds.min.x, bounds.max.y), color, time);
        Debug.DrawLine(bounds.min, new Vector3(bounds.max.x, bounds.min.y), color, time);
        Debug.DrawLine(bounds.max, new Vector3(bounds.min.x, bounds.max.y), color, time);
        Debug.DrawLine(bounds.max, new Vector3(bounds.max.x, bounds.min.y), color, time);
    }

    public static void DrawCircleCast(Vector2 center, Vector2 direction, float distance, float radius, Color color,
        float time = 0)
    {
        // After normalizing, distance alone sets how far the end circle lies from center.
        direction.Normalize();
        
        DrawEllipse(center, radius, radius, 8, color, time);
        DrawEllipse(center + direction * distance, radius, radius, 8, color, time);
        
        Debug.DrawLine(center, center + direction * distance, color, time);
        
        // This is direction turned by -90 degrees; offsetting by plus and minus radius along it
        // traces the two side edges of the capsule.
        Vector2 perpendicular = new Vector2(direction.y, -direction.x);
        
        Debug.DrawLine(center + perpendicular * radius,
            center + direction * distance + perpendicular * radius, color, time);
        
        Debug.DrawLine(center - perpendicular * radius,
            center + direction * distance - perpendicular * radius, color, time);
    }
}
