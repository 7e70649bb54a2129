namespace Water2D_ClipperLib
{
    /// <summary>
    /// Selects the boolean operation that combines subject polygons (ptSubject) with clip polygons
    /// (ptClip).
    /// </summary>
    public enum ClipType { ctIntersection, ctUnion, ctDifference, ctXor };
    public enum PolyType { ptSubject, ptClip };
    //By far the most widely used winding rules for polygon filling are
    //EvenOdd & NonZero (GDI, GDI+, XLib, OpenGL, Cairo, AGG, Quartz, SVG, Gr32)
    public enum PolyFillType { pftEvenOdd, pftNonZero, pftPositive, pftNegative };

    internal enum Direction { dRightToLeft, dLeftToRight };
    internal enum EdgeSide { esLeft = 0, esRight = 1 };

    public enum JoinType { jtSquare, jtRound, jtMiter };
    public enum EndType { etClosedPolygon, etClosedLine, etOpenButt, etOpenSquare, etOpenRound };
}
