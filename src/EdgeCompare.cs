/*
 * Orders edges by bounding box: lower minimum x first, then lower minimum y, then lower maximum x,
 * then lower maximum y, returning 0 only when all four match.
 */
using System.Collections.Generic;
using UnityEngine;

public class EdgeCompare : IComparer<Edge>
{
    public int Compare(Edge e1, Edge e2)
    {
        // Each coordinate pair is only used through Min and Max, so an edge and its reverse
        // compare as equal.
        var e1end = e1.StartNode.Position;
        var e1start = e1.EndNode.Position;
        var e2end = e2.StartNode.Position;
        var e2start = e2.EndNode.Position;
        var e1Minx = Mathf.Min(e1end.x, e1start.x);
        var e2Minx = Mathf.Min(e2end.x, e2start.x);
        var e1Miny = Mathf.Min(e1end.y, e1start.y);
        var e2Miny = Mathf.Min(e2end.y, e2start.y);
        var e1Maxx = Mathf.Max(e1end.x, e1start.x);
        var e2Maxx = Mathf.Max(e2end.x, e2start.x);
        var e1Maxy = Mathf.Max(e1end.y, e1start.y);
        var e2Maxy = Mathf.Max(e2end.y, e2start.y);
        if (e1Minx != e2Minx)
            return e1Minx.CompareTo(e2Minx);
        if (e1Miny != e2Miny)
            return e1Miny.CompareTo(e2Miny);
        if (e1Maxx != e2Maxx)
            return e1Maxx.CompareTo(e2Maxx);
        return e1Maxy != e2Maxy ? e1Maxy.CompareTo(e2Maxy) : 0;
    }
}
