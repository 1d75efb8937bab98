/*
 * Holds one 3D string line, a list of Point3d vertices with an infra code, an alignment name and a
 * centerline flag, and moves it between three forms: InfraModel XML point lists, an AutoCAD
 * Polyline3d whose layer name carries the code and name, and the in-memory vertex list. ReadPoints
 * and AddToXml read and write coordinates in Y X Z order. Read and Draw go between the drawing and
 * Points, and PlineObjId links the instance to its polyline so Draw can edit that polyline in
 * place. LayerName builds T, the padded code, _ and the name, which Read parses back. The
 * stitching helpers compare lines vertex by vertex, cut a line where it runs along another, and
 * find signed perpendicular offsets and tangent angles in the XY plane, with the sign of SurfaceNr
 * deciding the side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Acad = Autodesk.AutoCAD.Runtime;

namespace StringLineEditor
{
    internal class StringLine : InfraModelXml
    {
        /// <summary>
        /// Used unpadded by LayerName when InfraCode is null, so such layers come out as
        /// T127_&lt;name&gt;, which Read parses through its three-digit branch.
        /// </summary>
        internal static string infraCodeDefault = "127";
        internal static string alignmentNameDefault = "line";

        internal string InfraCode { get; set; }
        internal List<Point3d> Points { get; set; }
        internal string AlignmentName { get; set; }
        /// <summary>
        /// Null until Read or Draw sets it, and reset to Null by EraseFromDwg. While it names a
        /// live, unerased object, Draw updates that polyline instead of adding a new one.
        /// </summary>
        internal ObjectId PlineObjId { get; set; }
        /// <summary>
        /// Centerline lines get SurfaceNr 0, count as on the same side as any line, and are left
        /// untouched by IsCoPlanarWith and RemoveDuplicatePoints. Read sets the flag when the km
        /// code of the name is zero or does not parse.
        /// </summary>
        internal bool IsCenterline { get; set; }

        internal StringLine()
        {
            Init();
        }

        internal StringLine(string infraCode, string alignmentName, bool isCenterline)
        {
            Init();
            InfraCode = infraCode;
            AlignmentName = alignmentName;
            IsCenterline = isCenterline;
        }

        /// <summary>
        /// Every instance starts with an empty point list and the default code and name; the
        /// three-argument constructor then overwrites the code and the name.
        /// </summary>
        private void Init()
        {
            Points = new List<Point3d>();
            InfraCode = infraCodeDefault;
            AlignmentName = alignmentNameDefault;
        }

        public override string ToString()
        {
            // Shows the number from SurfaceNr, so a centerline or empty line shows 0 here.
            return string.Format("{0} {1} {2}", SurfaceNr, AlignmentName, IsCenterline ? " CL" : "");
        }

        /// <summary>
        /// Extracts a numeric index from the alignment name:
        /// the leading number multiplied by 100, plus the optional meters after '_'.
        /// </summary>
        internal int SurfaceNr
        {
            get
            {
                // Empty, unnamed and centerline lines all give 0, which IsOnSameSideAs then
                // matches only with another 0.
                if ((Points.Count == 0) || (AlignmentName == null) || IsCenterline)
                {
                    return 0;
                }

                try
                {
                    // Only the first space-separated token is used, so a side letter after a space
                    // has no effect on the number.
                    string[] names = AlignmentName.Split(new char[] { ' ' });
                    string alignmentName = names[0];  // [0]=KmCode, with possibly '_meters' [1]=side letter
                    string[] alignmentParts = alignmentName.Split(new char[] { '_'});

                    double chainOnKm;
                    // A km part that does not parse leaves chainOnKm at 0, so the result is then
                    // only the meters part.
                    double.TryParse(alignmentParts[0], System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out chainOnKm);
                    // The 0.001 nudge away from zero keeps the cast from truncating values such as
                    // 12.3 * 100, which is just under 1230 in binary floating point, down to 1229;
                    // -0.5 gives -50.
                    int chain = (int)(chainOnKm * 100 + ((chainOnKm < 0) ? -0.001 : 0.001));

                    if (alignmentParts.Length > 1)
                    {
                        string metersOnKM = alignmentParts[1].Split(new char[] { ' ' })[0];
                        int meters;
                        int.TryParse(metersOnKM, out meters);
                        // Adds the meters after '_' away from zero, so "12.3_45 L" gives 1230 + 45
                        // = 1275 and "-0.5_30" gives -80. A meters part that does not parse adds 0.
                        chain = chain + ((chainOnKm < 0) ? -meters : meters);
                    }

                    return chain;
                }
                catch
                {
                    // Any exception while parsing gives 0 instead of reaching the caller.
                    return 0;
                }
            }
        }

        internal bool IsOnSameSideAs(StringLine otherLine)
        {
            // A centerline is treated as lying on both sides.
            if (IsCenterline || otherLine.IsCenterline)
            {
                return true;
            }
            // Otherwise the signs of SurfaceNr must match, so a name starting with a minus sign
            // and one without are on different sides.
            if (Math.Sign(SurfaceNr) == Math.Sign(otherLine.SurfaceNr))
            {
                return true;
            }
            return false;
        }

        private double Length
        {
            get
            {
                // Distances are 3D, so height changes add to the length that AddToXml writes.
                if (Points.Count < 2)
                {
                    return 0;
                }

                double length = 0;
                Point3d prevPt = Points[0];

                foreach (Point3d pt in Points.Skip<Point3d>(1))
                {
                    length += pt.DistanceTo(prevPt);
                    prevPt = pt;
                }
                return length;
            }
        }

        private Point3d StartPt
        {
            get
            {
                if (Points.Count > 0)
                {
                    return Points[0];
                }
                // An empty list gives the origin instead of throwing; EndPt below does the same.
                return new Point3d();
            }
        }

        private Point3d EndPt
        {
            get
            {
                if (Points.Count > 0)
                {
                    return Points[Points.Count - 1];
                }
                return new Point3d();
            }
        }

        private string LayerName
        {
            get
            {
                // A set code is padded to five digits, so 127 becomes 00127, while a null code
                // uses the three-digit default; Read recognises both widths.
                string pincode = (InfraCode == null) ? infraCodeDefault : InfraCode.PadLeft(5, '0');
                // Example: code 127 and name 12.3_45 L give the layer T00127_12.3_45 L.
                string lName = string.Format("T{0}_{1}", pincode, AlignmentName);
                try
                {
                    // If the name makes an invalid layer name, ValidateSymbolName throws and the
                    // layer becomes T<code>_line; Read then gets the name line, whose km code does
                    // not parse, so that line reads back as a centerline.
                    SymbolUtilityServices.ValidateSymbolName(lName, false);
                }
                catch
                {
                    lName = string.Format("T{0}_line", pincode);
                }
                return lName;
            }
        }

        private int DrawColor
        {
            get
            {
                // The color index is the first digit of the name after an optional minus sign:
                // -3.2_10 gives 3 and 12.3 gives 1. A null or empty name gives 9, and a first
                // character that is not a digit gives 8.
                string name = AlignmentName;
                if ((name == null) || (name == ""))
                {
                    return 9;
                }
                name = name.Substring((name.StartsWith("-") ? 1 : 0), 1);
                int color;
                if (int.TryParse(name, out color))
                {
                    return color;
                }
                return 8;
            }
        }

        #region IO

        internal bool ReadPoints(String xmlPts)
        {
            // A null separator array splits on whitespace and empty entries are dropped, so any
            // run of spaces or line breaks separates values.
            string[] readPts = xmlPts.Split((string[])null, StringSplitOptions.RemoveEmptyEntries);
            // Six values are two points, the fewest a line needs; on this early return Points
            // keeps its old content.
            if (readPts.Length < 6)
            {
                return false;
            }
            int readIndex = 0;
            double[] readPt = new double[3];
            // Points is cleared only once enough values are present.
            Points.Clear();
            foreach (string txt in readPts)
            {
                // A token that is not a number makes double.Parse throw out of this method.
                readPt[readIndex++] = double.Parse(txt.Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                // Every three values make one point; values left over after the last full triple
                // are ignored.
                if (readIndex == 3)
                {
                    // The first value of each triple goes to Y and the second to X, the same Y X Z
                    // order that AsString(Point3d) writes, so a written list reads back unchanged.
                    Points.Add(new Point3d(readPt[1], readPt[0], readPt[2]));  // Y!=N
                    readIndex = 0;
                }
            }
            if (Points.Count < 2)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads an existing 3dPolyline; InfraCode and AlignmentName are parsed from its layer name
        /// </summary>
        internal bool Read(Transaction tr, ObjectId objId, Dictionary<string, string> infraCodings)
        {
            // forceOpenOnLockedLayer is true, so lines on locked layers are still read; any object
            // that is not a Polyline3d returns false.
            Polyline3d pLine = tr.GetObject(objId, OpenMode.ForRead, false, true) as Polyline3d;
            if (pLine == null)
            {
                return false;
            }

            // Vertices are appended to Points as it stands, in polyline order.
            foreach (ObjectId ptId in pLine)
            {
                PolylineVertex3d p3d = (PolylineVertex3d)tr.GetObject(ptId, OpenMode.ForRead);
                Points.Add(p3d.Position);
            }
            if (Points.Count < 2)
            {
                return false;
            }

            string name = pLine.Layer;
            // Layer names shorter than ten characters are rejected before any parsing.
            if (name.Length < 10)
            {
                return false;
            }
            int infraCodeInt;
            int skipLayerPrefix = 0;
            // A wholly numeric layer name becomes both the code and the alignment name.
            if (int.TryParse(name, out infraCodeInt))                 // whole layer name is numeric
            {
                skipLayerPrefix = 0;
            }
            else if (int.TryParse(name.Substring(1, 5), out infraCodeInt))  // T[ddddd]_[name], 5-digit infracode
            {                                                               
                // Example T00127_12.3_45 L: characters 1 to 5 parse as 127, and the name starts at
                // index 7, after T, five digits and _.
                skipLayerPrefix = 7;  
            }
            else if (int.TryParse(name.Substring(1, 3), out infraCodeInt))  // T[ddd]_[name], 3-digit infracode
            {                                                               
                // Example T127_12.3 L: the five-character slice 127_1 does not parse, characters 1
                // to 3 do, and the name starts at index 5.
                skipLayerPrefix = 5;
            }
            else
            {
                return false;
            }
            // Going through int drops leading zeros, so 00127 becomes 127; LayerName pads it again
            // when drawing.
            InfraCode = infraCodeInt.ToString();
            AlignmentName = name.Substring(skipLayerPrefix);
            // The km code is the text before the first _ or space; zero or unparseable, it marks
            // the line as a centerline.
            string kmCode = AlignmentName.Split(new char[] { '_', ' ' })[0];
            double dKm = 0;
            double.TryParse(kmCode, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out dKm);
            if (Math.Abs(dKm) < 0.00001)
            {
                IsCenterline = true;
            }
            PlineObjId = objId;
            return true;
        }

        internal bool AddToXml(XmlNode parentNode, Dictionary<string, string> InfraCodings)
        {
            // Without a parent node a message is written and nothing is added.
            if (parentNode == null)
            {
                Drawing.WriteLine("Taiteviivojen talletuspaikka puuttuu tiedostosta.");
                return false;
            }

            // The setting picks the element shape: a Breakline of type standard, or an Alignment
            // holding CoordGeom/IrregularLine with station 0, length, start and end.
            bool asSource = Settings.ExportLinesAsSourceData;
            XmlNode alignmentNode = AddNode(parentNode, asSource ? "Breakline" : "Alignment", false);
            if (asSource)
            {
                AddAttribute(alignmentNode, "brkType", "standard");
            }
            AddAttribute(alignmentNode, "name", AlignmentName);
            XmlNode tgtNode = alignmentNode;  // target, where <PntList> will be written; the last child
            if (!asSource)
            {
                // Length is the 3D polyline length and is written both on the Alignment and on its
                // IrregularLine.
                AddAttribute(alignmentNode, "staStart", AsString(0));
                AddAttribute(alignmentNode, "length", AsString(Length));
                XmlNode coordGeom = AddNode(alignmentNode, "CoordGeom", false);
                tgtNode = AddNode(coordGeom, "IrregularLine", false);
                AddAttribute(tgtNode, "staStart", AsString(0));
                AddAttribute(tgtNode, "length", AsString(Length));
                AddNode(tgtNode, "Start", AsString(StartPt));
                AddNode(tgtNode, "End", AsString(EndPt));
            }

            StringBuilder xmlPts = new StringBuilder();
            // Points are joined by single spaces in Y X Z order and the trailing space is trimmed,
            // the form ReadPoints accepts.
            foreach (Point3d pt in Points)
            {
                xmlPts.AppendFormat("{0} ", AsString(pt));
            }
            AddNode(tgtNode, "PntList3D", xmlPts.ToString().TrimEnd(new char[]{' '}));

            // The coding takes InfraCode for its first two arguments, goes through UpdateInfraDesc
            // with the codings map, and is written to the Alignment or Breakline element itself,
            // not to the node that holds the point list.
            InfraCoding infraCoding = new InfraCoding(InfraCode, InfraCode, "10090", "3D-taiteviiva kartalla");
            infraCoding.UpdateInfraDesc(InfraCodings); 
            infraCoding.WriteTo(alignmentNode, true);
            return true;
        }

        private string AsString(double dd)
        {
            // Six decimals with the invariant culture, so the separator is always a dot: 12.5
            // gives 12.500000.
            return dd.ToString("0.000000", System.Globalization.NumberFormatInfo.InvariantInfo);
        }

        private string AsString(Point3d pt)
        {
            return string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "{0:0.000000} {1:0.000000} {2:0.000000}", pt.Y, pt.X, pt.Z);
        }

        #endregion

        #region Drawing

        internal ObjectId Draw(Transaction tr)
        {
            // A line needs two points; fewer gives ObjectId.Null and nothing is drawn.
            if (Points.Count < 2)
            {
                return ObjectId.Null;
            }
            // Layer name and color come from InfraCode and AlignmentName, so a renamed line moves
            // to the matching layer when redrawn.
            ObjectId layerId = Drawing.CreateLayer(LayerName, tr, DrawColor);
            if (layerId.IsNull)
            {
                return ObjectId.Null;
            }

            Point3dCollection vertices = new Point3dCollection(Points.ToArray());

            // With no live polyline behind PlineObjId, a new one is added and PlineObjId is set to
            // it.
            if (PlineObjId.IsNull || !PlineObjId.IsValid || PlineObjId.IsErased)
            {
                return Draw(tr, layerId, vertices);
            }

            Polyline3d pLine = tr.GetObject(PlineObjId, OpenMode.ForWrite) as Polyline3d;
            // If the id opens as some other type, a new polyline is drawn and PlineObjId is
            // replaced.
            if (pLine == null)
            {
                Drawing.WriteLine("Failed opening polyline for write, drawing new.");
                return Draw(tr, layerId, vertices);
            }
            pLine.SetLayerId(layerId, true);

            // Existing vertices are moved in order onto Points: with 5 vertices and 3 points the
            // first 3 are moved and the last 2 erased; with 3 vertices and 5 points the last 2
            // points are appended below.
            int i = 0;
            int ptCount = Points.Count;
            foreach (ObjectId ptId in pLine)
            {
                PolylineVertex3d p3d = tr.GetObject(ptId, OpenMode.ForWrite) as PolylineVertex3d;
                if (i < ptCount)
                {
                    p3d.Position = Points[i++];
                }
                else
                {
                    p3d.Erase();  // erase extra vertices
                }
            }
            if (ptCount > i)
            {
                IEnumerable<Point3d> remainingPts = Points.Skip(i);
                foreach (Point3d pt in remainingPts)
                {
                    PolylineVertex3d extraPt = new PolylineVertex3d(pt);
                    // Appended vertices get the same layer as the polyline.
                    extraPt.LayerId = layerId;
                    pLine.AppendVertex(extraPt);
                }
            }
            // Flags the edited polyline so its graphics are regenerated after the vertex changes.
            pLine.RecordGraphicsModified(true);
            return PlineObjId;
        }

        internal ObjectId Draw(Transaction tr, ObjectId layerId, Point3dCollection vertices)
        {
            // The polyline is open (closed is false), and its id is kept in PlineObjId for later
            // Draw updates and EraseFromDwg.
            Polyline3d pLine = new Polyline3d(Poly3dType.SimplePoly, vertices, false);
            PlineObjId = Drawing.AddToModelSpace(tr, layerId, pLine);
            return PlineObjId;
        }

        #endregion

        #region Stitching lines

        internal bool IsEqualTo(StringLine line2, double accuracy)
        {
            // Lines match only with equal vertex counts and each same-index pair within accuracy,
            // the limit included, so a reversed copy does not match.
            if (Points.Count != line2.Points.Count)
            {
                return false;
            }

            for (int intPtNbr = 0; intPtNbr < Points.Count; intPtNbr++)
            {
                if (Points[intPtNbr].DistanceTo(line2.Points[intPtNbr]) > accuracy)
                {
                    return false;
                }
            }
            return true;
        }

        internal bool IsCoPlanarWith(StringLine line1, StringLine line2, double maxDistance)
        {
            // True when each vertex of this line lies within maxDistance of the segment joining
            // the same-index vertices of line1 and line2, so the line runs between them vertex for
            // vertex. Centerlines, unequal counts and lines under two points give false.
            if (IsCenterline)
            {
                return false;
            }

            if (Points.Count != line1.Points.Count)
            {
                return false;
            }
            if (Points.Count != line2.Points.Count)
            {
                return false;
            }
            if ((line1.Points.Count < 2) || (line2.Points.Count < 2))
            {
                return false;
            }

            for (int intPtNbr = 0; intPtNbr < Points.Count; intPtNbr++)
            {
                if (!IsOnLineSegment(Points[intPtNbr], line1.Points[intPtNbr], line2.Points[intPtNbr], maxDistance))
                {
                    return false;
                }
            }
            return true;
        }

        internal bool RemoveDuplicatePoints(StringLine line2, double accuracy, out List<StringLine> newLines)
        {
            newLines = new List<StringLine>();
            if (IsCenterline)
            {
                return false;
            }

            // Flags each vertex index by whether it is near line2's start point or any of its
            // segments; the overload below then cuts this line on those flags.
            Dictionary<int, bool> pointStatuses = new Dictionary<int, bool>();
            for (int i = 0; i < Points.Count; i ++)
            {
                Point3d pt = Points[i];
                pointStatuses[i] = IsCloseTo(pt, line2, accuracy);
            }
            return RemoveDuplicatePoints(pointStatuses, accuracy, out newLines);
        }

        internal bool RemoveDuplicatePoints(Dictionary<int, bool> pointStatuses, double accuracy, out List<StringLine> newLines)
        {
            newLines = new List<StringLine>();
            if (!pointStatuses.Values.Contains(true))  // no duplicate pts?
            {
                return false;
            }
            if (pointStatuses.Count(p => p.Value) == 1)  // only one duplicate point? Ok, then!
            {
                return false;
            }

            // A flagged vertex is dropped when its neighbours are flagged too (its one neighbour
            // at either end), so each flagged run keeps its boundary vertices. Where a run ends
            // inside the line, a new piece starts at that boundary vertex; points before the first
            // cut stay in remainPts and later points go to the current piece.
            List<Point3d> remainPts = new List<Point3d>();
            StringLine tgtLine = null;
            int lastPtNbr = Points.Count - 1;
            for (int intPtNbr = 0; intPtNbr <= lastPtNbr; intPtNbr++)
            {
                Point3d pt = Points[intPtNbr];
                bool isCurrDuplicate;
                // A missing key, including -1 and Points.Count at the two ends, reads as not
                // flagged.
                pointStatuses.TryGetValue(intPtNbr, out isCurrDuplicate);
                bool isPrevDuplicate;
                pointStatuses.TryGetValue(intPtNbr - 1, out isPrevDuplicate);
                bool isNextDuplicate;
                pointStatuses.TryGetValue(intPtNbr + 1, out isNextDuplicate);
                if (intPtNbr == 0)  // start point
                {
                    if (isCurrDuplicate && isNextDuplicate)
                    {
                        // no need
                    }
                    else
                    {
                        remainPts.Add(pt);
                        tgtLine = null;
                    }
                }
                else if (intPtNbr == lastPtNbr)  // last pt
                {
                    if (isCurrDuplicate && isPrevDuplicate)
                    {
                        // no need
                    }
                    else
                    {
                        if (tgtLine == null)
                        {
                            remainPts.Add(pt);
                        }
                        else
                        {
                            tgtLine.Points.Add(pt);
                        }
                    }
                }
                else
                {
                    if (isPrevDuplicate && isCurrDuplicate && isNextDuplicate)
                    {
                        // no need
                    }
                    else if (isPrevDuplicate && isCurrDuplicate && !isNextDuplicate)
                    {
                        if (tgtLine != null)
                        {
                            // A later cut closes the previous piece and hands it to newLines.
                            newLines.Add(tgtLine);
                        }
                        // Pieces copy the code and name but not PlineObjId, so drawing one adds a
                        // new polyline; they are never centerlines.
                        tgtLine = new StringLine(InfraCode, AlignmentName, false);
                        tgtLine.Points.Add(pt);
                    }
                    else
                    {
                        if (tgtLine == null)
                        {
                            remainPts.Add(pt);
                        }
                        else
                        {
                            tgtLine.Points.Add(pt);
                        }
                    }
                }
            }
            // Trace flags F F T T T F F: p0 to p2 stay here, p3 is dropped, and p4 to p6 become a
            // piece in newLines. Flags T T T F F leave nothing before the cut, so this line
            // becomes p2 to p4 and newLines stays empty. With every flag set, Points is emptied.
            if ((tgtLine == null) && (remainPts.Count == 0))
            {
                Points.Clear();
                return true;
            }
            else if (tgtLine != null)
            {
                if (remainPts.Count == 0)
                {
                    Points = tgtLine.Points;
                    return true;
                }
                newLines.Add(tgtLine);
            }

            // True means Points changed; this line keeps the part before the first cut.
            Points = remainPts;
            return true;
        }

        /// <summary>
        /// Pt is close to line2 when:
        ///            * it's close to the start point, or
        ///            * it's close to one of the line segments in line2
        /// </summary>
        private bool IsCloseTo(Point3d pt, StringLine line2, double maxDistance)
        {
            if (line2.Points.Count < 2)
            {
                return false;
            }
            Point3d pt0 = line2.Points[0];
            // The test is strict, so a point exactly maxDistance away does not count as close.
            if (pt.DistanceTo(pt0) < maxDistance)
            {
                return true;
            }

            // Only the X coordinate is compared with the X range of the segment, as a cheap filter
            // before the exact segment distance test.
            foreach (Point3d p2 in line2.Points.Skip(1))
            {
                // pt0 carries the previous vertex, so p1 to p2 walks each segment of line2 in
                // turn.
                Point3d p1 = pt0;
                pt0 = p2;
                if (pt.X < Math.Min(p1.X, p2.X) - maxDistance || pt.X > Math.Max(p1.X, p2.X) + maxDistance)
                {
                    continue;
                }

                if (IsOnLineSegment(pt, p1, p2, maxDistance))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the vertex of this line nearest to pt.
        /// </summary>
        private bool FindClosestPoint(Point3d pt, out Point3d closestPt)
        {
            // On false closestPt stays at the origin; on ties the earlier vertex is kept, because
            // the comparison is strict.
            closestPt = Point3d.Origin;
            if (Points.Count < 2)
            {
                return false;
            }

            double minDistance = 1.0e99;
            foreach (Point3d p2 in Points)
            {
                double d = pt.DistanceTo(p2);
                if (d < minDistance)
                {
                    minDistance = d;
                    closestPt = p2;
                }
            }

            return true;
        }

        internal static bool IsOnLineSegment(Point3d pt, Point3d pt1, Point3d pt2, double maxDistance)
        {
            // The distance is to the finite segment and measured in 3D, so beyond either end it is
            // the distance to that endpoint; a distance equal to maxDistance fails.
            LineSegment3d ls = new LineSegment3d(pt1, pt2);
            PointOnCurve3d polc = ls.GetClosestPointTo(pt);
            double distance = pt.DistanceTo(polc.GetPoint());
            return distance < maxDistance;
        }

        internal void EraseFromDwg(Transaction tr)
        {
            // Only a live id is erased; PlineObjId is then reset to Null whether or not the open
            // succeeded, so a later Draw adds a new polyline.
            if (!PlineObjId.IsNull && PlineObjId.IsValid && !PlineObjId.IsErased)
            {
                DBObject polyline = tr.GetObject(PlineObjId, OpenMode.ForWrite);
                if (polyline != null)
                {
                    polyline.Erase();
                }
                else
                {
                    Drawing.WriteLine("Failed opening polyline for write when erasing from dwg.");
                }
                PlineObjId = ObjectId.Null;
            }
        }

        internal bool GetProjection(Point3d ptCl, double tangentAngle, double accuracy, out double offset, out int intPtIndex)
        {
            offset = 0;
            intPtIndex = 0;
            if (Points.Count < 2)
            {
                return false;
            }

            // Builds two 500-unit segments from ptCl at tangentAngle plus and minus 90 degrees;
            // the line is searched only within that reach and only in XY.
            Vector2d offsetSide = new Vector2d(500, 0);
            Point2d pt2d = new Point2d(ptCl.X, ptCl.Y);
            LineSegment2d tangentUp = new LineSegment2d(pt2d, offsetSide.RotateBy(tangentAngle + Math.PI / 2));
            LineSegment2d tangentDown = new LineSegment2d(pt2d, offsetSide.RotateBy(tangentAngle - Math.PI / 2));
            Tolerance tolerance = new Tolerance(accuracy, accuracy);

            double minDistance = 1.0e30;
            bool foundIt = false;
            int enumIndex = 0;
            Point3d prevPt = Points[0];
            Point2d prev2dPt = new Point2d(prevPt.X, prevPt.Y);
            foreach (Point3d p2 in Points.Skip(1))
            {
                Point2d next2dPt = new Point2d(p2.X, p2.Y);
                LineSegment2d ls = new LineSegment2d(prev2dPt, next2dPt);
                bool isUp = true;
                // A hit on the up ray, left of the tangent, gives a negative offset and a hit on the
                // down ray a positive one. The up ray is tried first on each segment.
                Point2d[] intPts = ls.IntersectWith(tangentUp, tolerance);
                if ((intPts == null) || (intPts.Length == 0))
                {
                    isUp = false;
                    intPts = ls.IntersectWith(tangentDown, tolerance);
                }
                if ((intPts != null) && (intPts.Length > 0))
                {
                    foundIt = true;
                    Point2d intPt = intPts[0];
                    // Only the first intersection point of each segment is used, and the hit
                    // nearest ptCl over all segments wins.
                    double distance = intPt.GetDistanceTo(pt2d);
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        // intPtIndex is the vertex nearer the hit: on segment k, from Points[k] to
                        // Points[k+1], a hit nearer Points[k+1] gives k+1.
                        bool isEndPt = intPt.GetDistanceTo(next2dPt) < intPt.GetDistanceTo(prev2dPt);
                        intPtIndex = (isEndPt ? enumIndex+1 : enumIndex);
                        offset = isUp ? -distance : distance;
                    }
                }

                enumIndex++;
                prev2dPt = next2dPt;
            }

            // True when any segment was hit; offset and intPtIndex then describe the nearest hit.
            return foundIt;
        }

        internal int GetProjection(Point3d pt, double accuracy, out double offset)
        {
            // Returns the vertex index for the first segment, in line order, onto which pt
            // projects perpendicularly, not the nearest such segment; -1 when none qualifies or
            // the line has fewer than two points.
            offset = 0;
            if (Points.Count < 2)
            {
                return -1;
            }

            offset = 0;
            int enumIndex = 0;
            Point3d prevPt = Points[0];
            foreach (Point3d p2 in Points.Skip(1))
            {
                bool isEndHalf;
                if (GetProjection(pt, prevPt, p2, accuracy, out offset, out isEndHalf))
                {
                    // A foot nearer Points[k+1] on segment k returns k+1, otherwise k.
                    return isEndHalf ? enumIndex + 1 : enumIndex;
                }
                prevPt = p2;
                enumIndex++;
            }
            return -1;
        }

        /// <summary>
        /// Finds projection (line segment offset) from pt to line pt1-pt2, if exists.
        /// The projection exists, if pt is closer to line segment than to either of the points, _and_
        /// the projection line is perpendicular to the line segment.
        /// </summary>
        private bool GetProjection(Point3d pt, Point3d pt1, Point3d pt2, double accuracy, out double offset, out bool isAtEndHalf)
        {
            isAtEndHalf = false;
            Point2d ptFlat = new Point2d(pt.X, pt.Y);
            Point2d pt1Flat = new Point2d(pt1.X, pt1.Y);
            Point2d pt2Flat = new Point2d(pt2.X, pt2.Y);
            LineSegment2d ls = new LineSegment2d(pt1Flat, pt2Flat);
            Vector2d v1v2 = pt2Flat - pt1Flat;
            // GetClosestPointTo clamps to the segment, so when the foot would fall beyond an end
            // the closest point is that end, and the vector from it is generally not
            // perpendicular; this is how the check below rejects such points.
            Point2d projPt = ls.GetClosestPointTo(ptFlat).Point;
            Vector2d ptProj = ptFlat - projPt;

            // The offset is the XY distance; Z is ignored throughout.
            offset = ptProj.Length;

            if (!v1v2.IsPerpendicularTo(ptProj, new Tolerance(0.01, 0.01)))
            {
                return false;
            }
            // A vector along the direction rotated by +90 degrees means pt lies left of pt1 to pt2
            // and the offset turns negative; right of it stays positive, the same signs as the up
            // and down rays of the tangent overload.
            if (v1v2.RotateBy(Math.PI/2).IsCodirectionalTo(ptProj, new Tolerance(0.1, 0.1)))
            {
                offset = -offset;
            }
            if (projPt.GetDistanceTo(pt2Flat) < projPt.GetDistanceTo(pt1Flat))
            {
                isAtEndHalf = true;
            }
            return true;
        }

        internal bool GetTangentAt(int ptIndex, out double angle)
        {
            angle = 0;
            int ptCount = Points.Count;

            if (ptCount < 2)
            {
                return false;
            }

            // An index at or past the count returns false.
            if (ptIndex >= ptCount)
            {
                return false;
            }

            if (ptIndex == 0)
            {
                // End vertices use the direction of their one segment, as an angle from the X axis
                // in the XY plane.
                Point3d pt1 = Points[ptIndex];
                Point3d pt2 = Points[ptIndex + 1];
                angle = new Point2d(pt1.X, pt1.Y).GetVectorTo(new Point2d(pt2.X, pt2.Y)).Angle;
            }
            else if (ptIndex == Points.Count - 1)
            {
                Point3d pt1 = Points[ptIndex - 1];
                Point3d pt2 = Points[ptIndex];
                angle = new Point2d(pt1.X, pt1.Y).GetVectorTo(new Point2d(pt2.X, pt2.Y)).Angle;
            }

            else
            {
                Point3d pt1 = Points[ptIndex - 1];
                Point3d pt2 = Points[ptIndex];
                Point3d pt3 = Points[ptIndex + 1];
                Vector2d v1 = new Point2d(pt2.X, pt2.Y) - new Point2d(pt1.X, pt1.Y);
                Vector2d v2 = new Point2d(pt3.X, pt3.Y) - new Point2d(pt2.X, pt2.Y);
                // Interior vertices use the sum of the two unit directions, their bisector:
                // segments along +X then +Y give (1,1), an angle of pi/4.
                angle = (v1.GetNormal() + v2.GetNormal()).Angle;
            }
            return true;
        }
        #endregion

    }
}
