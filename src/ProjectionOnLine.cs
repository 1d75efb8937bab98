/*
 * Holds a line, an index into its points and the point at that index. When the index is past the
 * end of the points, Point keeps its default value.
 */
using Autodesk.AutoCAD.Geometry;

namespace StringLineEditor
{
    /// <summary>
    /// Data-olio linjan pisteelle.
    /// </summary>
    class ProjectionOnLine
    {
        internal StringLine Line { get; private set; }
        internal int PtIndex { get; private set; }
        internal Point3d Point { get; private set; }

        
        // Konstruktori
        internal ProjectionOnLine(StringLine line, int ptIndex) {
            Line = line;
            PtIndex = ptIndex;
            if (line.Points.Count > ptIndex) {
                Point = Line.Points[ptIndex];
            }
        }
    }
}
