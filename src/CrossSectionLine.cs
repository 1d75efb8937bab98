/*
 * Reads 3D polylines on one layer as cross sections and sorts their vertices into left and right
 * road, sodding and edge groups. It also thins nearly collinear vertices and joins matching
 * vertices of successive sections into string lines. Each CrossSectionLine is built from one
 * polyline by InitFromPline, which runs again after vertices are erased so the lists match the
 * drawing. DrawStringLinesFromCrossSectionLines orders sections by station and passes each group's
 * previous and current points to DrawOrExtendSection, which keeps open strings in a dictionary
 * keyed by 1-based position. Strings that cannot continue go straight to DrawStringlines; the rest
 * are drawn after the last section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace StringLineEditor {
    class CrossSectionLine {

        /// <summary>
        /// Only 3D polylines on this layer are read; for any other entity InitFromPline leaves
        /// every list empty and PlineObjId null.
        /// </summary>
        internal static string lineLayer = "M10090_P";

        internal ObjectId PlineObjId { get; private set; }
        internal List<Tuple<Point3d, PointInfo>> LeftRoadPoints { get; private set; }
        internal List<Tuple<Point3d, PointInfo>> RightRoadPoints { get; private set; }
        internal List<Tuple<Point3d, PointInfo>> LeftSoddingPoints { get; private set; }
        internal List<Tuple<Point3d, PointInfo>> RightSoddingPoints { get; private set; }
        /// <summary>
        /// Left sodding, left road, right road and right sodding points in that order; emptied when
        /// fewer than two such points were found.
        /// </summary>
        internal List<Tuple<Point3d, PointInfo>> RoadPoints { get; private set; }
        internal List<Tuple<Point3d, PointInfo>> LeftEdgePoints { get; private set; }
        internal List<Tuple<Point3d, PointInfo>> RightEdgePoints { get; private set; }
        /// <summary>
        /// Assigned for every vertex read, so it ends up holding the station of the polyline's last
        /// vertex.
        /// </summary>
        internal int StationId { get; private set; }

        internal CrossSectionLine(Transaction tr, ObjectId plineObjId) {
            InitFromPline(tr, plineObjId);
        }

        /// <summary>
        /// Clears all lists first, so calling it again, as RemoveUnnecessaryVertices does, replaces
        /// the points rather than appending to them. PointInfo.LayerId picks the group: 9 goes to
        /// road points, 10 to sodding points and any other value to edge points.
        /// </summary>
        internal void InitFromPline(Transaction tr, ObjectId plineObjId) {
            RoadPoints = new List<Tuple<Point3d, PointInfo>>();
            LeftRoadPoints = new List<Tuple<Point3d, PointInfo>>();
            RightRoadPoints = new List<Tuple<Point3d, PointInfo>>();
            LeftSoddingPoints = new List<Tuple<Point3d, PointInfo>>();
            RightSoddingPoints = new List<Tuple<Point3d, PointInfo>>();
            LeftEdgePoints = new List<Tuple<Point3d, PointInfo>>();
            RightEdgePoints = new List<Tuple<Point3d, PointInfo>>();
            PlineObjId = ObjectId.Null;

            // The last argument lets the polyline be read even when its layer is locked.
            Polyline3d line3d = tr.GetObject(plineObjId, OpenMode.ForRead, false, true) as Polyline3d;
            if (line3d == null || line3d.Layer != lineLayer) {
                return;
            }
            PlineObjId = plineObjId;

            foreach (ObjectId vxId in line3d) {
                PolylineVertex3d vx = (PolylineVertex3d)tr.GetObject(vxId, OpenMode.ForRead);
                Point3d vertex = vx.Position;
                PointInfo pointInfo = new PointInfo(null, vx);
                StationId = pointInfo.StationId;
                if (pointInfo.LayerId == 9) {
                    // Only Surface below -0.0001 counts as left, so zero and small negatives such
                    // as -0.00005 go to the right list.
                    if (pointInfo.Surface < -0.0001) {
                        LeftRoadPoints.Add(new Tuple<Point3d, PointInfo>(vertex, pointInfo));
                    } else {
                        RightRoadPoints.Add(new Tuple<Point3d, PointInfo>(vertex, pointInfo));
                    }
                } else if (pointInfo.LayerId == 10) {
                    if (pointInfo.Surface < -0.0001) {
                        LeftSoddingPoints.Add(new Tuple<Point3d, PointInfo>(vertex, pointInfo));
                    } else {
                        RightSoddingPoints.Add(new Tuple<Point3d, PointInfo>(vertex, pointInfo));
                    }
                } else {
                    // Edge points are split by a leading minus sign in LineId instead of by
                    // Surface; a null or blank LineId goes to the right.
                    if (!string.IsNullOrWhiteSpace(pointInfo.LineId) && pointInfo.LineId.StartsWith("-")) {
                        LeftEdgePoints.Add(new Tuple<Point3d, PointInfo>(vertex, pointInfo));
                    } else {
                        RightEdgePoints.Add(new Tuple<Point3d, PointInfo>(vertex, pointInfo));
                    }
                }
            }

            // Matching must be done in order, so combine the points left to right
            RoadPoints.AddRange(LeftSoddingPoints);
            RoadPoints.AddRange(LeftRoadPoints);
            RoadPoints.AddRange(RightRoadPoints);
            RoadPoints.AddRange(RightSoddingPoints);
            // With fewer than two road and sodding points there is nothing to connect, so these
            // lists are emptied and HasRoadPoints becomes false; edge point lists are kept.
            if (RoadPoints.Count < 2) {
                RoadPoints.Clear();
                LeftSoddingPoints.Clear();
                RightSoddingPoints.Clear();
                LeftRoadPoints.Clear();
                RightRoadPoints.Clear();
            }
        }

        internal bool HasRoadPoints { get { return RoadPoints.Count != 0; } }

        internal int NumRoadPoints { get { return RoadPoints.Count; } }

        /// <summary>
        /// Returns the number of vertices erased. The first and last candidates are never tested,
        /// and points on the central surface are always kept. With lockSectionEdge set, vertices
        /// whose PointInfo reports IsSectionEdge survive even when found collinear.
        /// </summary>
        internal int RemoveUnnecessaryVertices(Transaction tr, double maxDistance, bool lockSectionEdge) {
            // To leave ground texture (synkkapinta) points including only sections crossing triangle nets,
            // vertices on the same line as its neighbours and within given distance (threshold) are removed
            List<Tuple<Point3d, PointInfo>> removePointCandidates = new List<Tuple<Point3d, PointInfo>>();
            // Points found here are later matched against the polyline's vertices by their
            // coordinates, so the candidate order need not match the vertex order.
            removePointCandidates.AddRange(LeftEdgePoints);
            removePointCandidates.AddRange(RoadPoints);
            removePointCandidates.AddRange(RightEdgePoints);
            if (removePointCandidates.Count < 3) {
                // Cannot remove points
                return 0;
            }

            // Keeps the signed Surface of the candidate closest to zero, e.g. surfaces 2.5, -0.3
            // and 0.4 give -0.3; that value marks the central surface.
            double shortestSurface = 9999.0;
            foreach (Tuple<Point3d, PointInfo> removePointCandidate in removePointCandidates) {
                if (Math.Abs(removePointCandidate.Item2.Surface) < Math.Abs(shortestSurface)) {
                    shortestSurface = removePointCandidate.Item2.Surface;
                }
            }

            #region Get lines
            List<Point3d> removePoints = new List<Point3d>();
            // prev indexes the last kept point and stays put after a removal, so a run is tested
            // against one anchor: for collinear A, B, C, D, B is tested on A–C and removed, then C
            // on A–D and removed, leaving A and D.
            int prev = 0;
            for (int i = 1; i < removePointCandidates.Count - 1; i++) {
                // Every candidate whose Surface is within 0.001 of shortestSurface is kept, not
                // only the one found above.
                if (Math.Abs(removePointCandidates[i].Item2.Surface - shortestSurface) < 0.001) {
                    // Always add points in central surface (it's on the same layer as road points in PointInfo)
                    prev = i;
                    continue;
                }
                Point3d p0 = removePointCandidates[prev].Item1;
                Point3d p = removePointCandidates[i].Item1;
                Point3d p1 = removePointCandidates[i + 1].Item1;
                // Tests p against the segment from the last kept point to the next candidate, with
                // maxDistance passed to StringLine.IsOnLineSegment as the threshold.
                if (StringLine.IsOnLineSegment(p, p0, p1, maxDistance)) {
                    removePoints.Add(p);
                } else {
                    prev = i;
                }
            }
            #endregion

            // Remove vertices in one transaction for speed
            if (removePointCandidates.Count < 2) {
                return 0;
            }
            // Reopened by id so the vertices can be found in the drawing; if the id does not give
            // a Polyline3d, nothing is erased.
            Polyline3d line3d = tr.GetObject(PlineObjId, OpenMode.ForRead, false, true) as Polyline3d;
            if (line3d == null) {
                return 0;
            }
            // Ids are collected first and erased in a separate loop, so no vertex is erased while
            // the polyline's vertices are still being enumerated.
            ObjectIdCollection vxReadIds = new ObjectIdCollection();
            foreach (ObjectId vxId in line3d) {
                // Each point in removePoints picks one vertex at its coordinates.
                if (removePoints.Remove(((PolylineVertex3d)tr.GetObject(vxId, OpenMode.ForRead)).Position)) {
                    vxReadIds.Add(vxId);
                }
            }
            int removedVertices = 0;
            foreach (ObjectId vxReadId in vxReadIds) {
                PolylineVertex3d vx =
                    tr.GetObject(vxReadId, OpenMode.ForWrite) as PolylineVertex3d;
                // Built from the vertex here only to read IsSectionEdge.
                PointInfo pInfo = new PointInfo("tmp", vx);
                if (!lockSectionEdge || !pInfo.IsSectionEdge) {
                    vx.Erase();
                    ++removedVertices;
                }
            }
            // Marks the polyline's graphics as modified after its vertices were erased.
            line3d.UpgradeOpen();
            line3d.RecordGraphicsModified(true);
            // Rebuilds every point list from the remaining vertices, so this object no longer
            // holds erased points.
            InitFromPline(tr, PlineObjId);
            return removedVertices;
        }


        #region String lines
        /// <summary>
        /// Always returns true. Sections without road points are skipped, and sections sharing a
        /// StationId overwrite each other, with the later one in plineObjIds winning. The
        /// SortedDictionary then yields the sections by ascending station.
        /// </summary>
        internal static bool DrawStringLinesFromCrossSectionLines(Transaction tr,
                                                                 ObjectId[] plineObjIds,
                                                                 bool tryConnectAtChangeStations) {
            SortedDictionary<int, CrossSectionLine> crossSectionLines =
                new SortedDictionary<int, CrossSectionLine>();
            foreach (ObjectId plineObjId in plineObjIds) {
                CrossSectionLine crossSectionLine =
                    new CrossSectionLine(tr, plineObjId);
                if (crossSectionLine.HasRoadPoints) {
                    crossSectionLines[crossSectionLine.StationId] =
                        crossSectionLine;
                }
            }
            CrossSectionLine previous = null; // for connecting and for checking need to be reset
            // One dictionary per point group, each mapping a 1-based position in the section to
            // the LineId and points of the string being built there.
            var sectionLeftRoadPoints = new Dictionary<int, Tuple<string, List<Point3d>>>();
            var sectionRightRoadPoints = new Dictionary<int, Tuple<string, List<Point3d>>>();
            var sectionLeftSoddingPoints = new Dictionary<int, Tuple<string, List<Point3d>>>();
            var sectionRightSoddingPoints = new Dictionary<int, Tuple<string, List<Point3d>>>();
            var sectionLeftEdgePoints = new Dictionary<int, Tuple<string, List<Point3d>>>();
            var sectionRightEdgePoints = new Dictionary<int, Tuple<string, List<Point3d>>>();
            // Passed by reference, so the centre line found inside DrawOrExtendSection comes back
            // here.
            int centerlineNr = 0;
            // Each group is compared only with the same group of the previous section, so a road
            // point never continues a sodding or edge string.
            foreach (var crossSectionItem in crossSectionLines) {
                CrossSectionLine crossSectionLine = crossSectionItem.Value;
                // Matching must be done so that sectionPoints properties after the update are in right order
                DrawOrExtendSection(tr, previous == null ? null : previous.LeftRoadPoints, crossSectionLine.LeftRoadPoints, sectionLeftRoadPoints, ref centerlineNr, tryConnectAtChangeStations); // first LeftRoadPoints has to be added
                DrawOrExtendSection(tr, previous == null ? null : previous.RightRoadPoints, crossSectionLine.RightRoadPoints, sectionRightRoadPoints, ref centerlineNr, tryConnectAtChangeStations);
                DrawOrExtendSection(tr, previous == null ? null : previous.LeftSoddingPoints, crossSectionLine.LeftSoddingPoints, sectionLeftSoddingPoints, ref centerlineNr, tryConnectAtChangeStations);
                DrawOrExtendSection(tr, previous == null ? null : previous.RightSoddingPoints, crossSectionLine.RightSoddingPoints, sectionRightSoddingPoints, ref centerlineNr, tryConnectAtChangeStations);
                DrawOrExtendSection(tr, previous == null ? null : previous.LeftEdgePoints, crossSectionLine.LeftEdgePoints, sectionLeftEdgePoints, ref centerlineNr, tryConnectAtChangeStations);
                DrawOrExtendSection(tr, previous == null ? null : previous.RightEdgePoints, crossSectionLine.RightEdgePoints, sectionRightEdgePoints, ref centerlineNr, tryConnectAtChangeStations);
                previous = crossSectionLine;
            }
            // Draw rest of the stringlines
            DrawStringlines(tr, sectionLeftRoadPoints, centerlineNr);
            DrawStringlines(tr, sectionRightRoadPoints, centerlineNr);
            DrawStringlines(tr, sectionLeftSoddingPoints, centerlineNr);
            DrawStringlines(tr, sectionRightSoddingPoints, centerlineNr);
            DrawStringlines(tr, sectionLeftEdgePoints, centerlineNr);
            DrawStringlines(tr, sectionRightEdgePoints, centerlineNr);

            return true;
        }

        /// <summary>
        /// Continues the open strings in sectionStrings with one section's points. When the point
        /// count equals the previous section's, the n-th point extends the string at key n.
        /// Otherwise strings are either re-keyed by LineId through ExtendStringLines or all ended,
        /// and the ended ones are drawn at once.
        /// </summary>
        private static void DrawOrExtendSection(Transaction tr,
                                                List<Tuple<Point3d, PointInfo>> previousSectionPoints,
                                                List<Tuple<Point3d, PointInfo>> sectionPoints,
                                                Dictionary<int, Tuple<string, List<Point3d>>> sectionStrings,
                                                ref int centerlineNr,
                                                bool tryConnectAtChangeStations) {
            Dictionary<int, Tuple<string, List<Point3d>>> endedSectionStrings;
            // A null previous list occurs only for the first section, when sectionStrings is still
            // empty and nothing is drawn. For example, with 3 previous points, 4 new ones and no
            // connecting, all three strings are drawn and four new strings start at keys 1 to 4.
            if (previousSectionPoints == null || previousSectionPoints.Count != sectionPoints.Count) {
                // Without connecting, all the old strings end here.
                if (tryConnectAtChangeStations && previousSectionPoints != null) {
                    ExtendStringLines(sectionStrings, sectionPoints, out endedSectionStrings);
                } else {
                    endedSectionStrings = new Dictionary<int, Tuple<string, List<Point3d>>>(sectionStrings);
                    sectionStrings.Clear();
                }
                DrawStringlines(tr, endedSectionStrings, centerlineNr);
            }
            // dist is local, so the search only covers points that start new strings in this call.
            // centerlineNr changes only when such a layer-9 point is found, and then holds the
            // position of the one with Surface closest to zero.
            double dist = 99999;
            int n = 0;
            foreach (Tuple<Point3d, PointInfo> sectionPoint in sectionPoints) {
                ++n;
                // A string starts only at a position with no open string and takes its LineId from
                // the first point placed in it.
                if (!sectionStrings.ContainsKey(n)) {
                    if (sectionPoint.Item2.LayerId == 9 && Math.Abs(sectionPoint.Item2.Surface) < dist) {
                        dist = Math.Abs(sectionPoint.Item2.Surface);
                        centerlineNr = n;
                    }
                    sectionStrings[n] = new Tuple<string, List<Point3d>>(sectionPoint.Item2.LineId, new List<Point3d>());
                }
                sectionStrings[n].Item2.Add(sectionPoint.Item1);
            }
        }

        /// <summary>
        /// Re-keys each open string to the position of the first new point with the same LineId,
        /// and moves strings whose LineId no longer appears into endedSectionStrings. E.g. strings
        /// {1:A, 2:B, 3:C} and new LineIds B, A, D give replace {1→2, 2→1}, C ends, and the result
        /// is {1:B, 2:A}, leaving position 3 for DrawOrExtendSection to start D.
        /// </summary>
        private static void ExtendStringLines(Dictionary<int, Tuple<string, List<Point3d>>> sectionStrings,
                                              List<Tuple<Point3d, PointInfo>> newSectionPoints,
                                              out Dictionary<int, Tuple<string, List<Point3d>>> endedSectionStrings) {
            var sectionStringIdsToRemove = new List<int>();
            var replace = new Dictionary<int, int>();
            endedSectionStrings = new Dictionary<int, Tuple<string, List<Point3d>>>();
            foreach (var sectionString in sectionStrings) {
                string idStr = sectionString.Value.Item1;
                int n = 0;
                bool lineFound = false;
                foreach (var newSectionPoint in newSectionPoints) {
                    ++n;
                    if (newSectionPoint.Item2.LineId == idStr) {
                        if (sectionString.Key == n) {
                            // String line is on the same position than it was previously.
                            // Keep it as it is and pick the next string from the list.
                            lineFound = true;
                            break;
                        }
                        // String line is on different position than it was previously.
                        // Store the new position.
                        replace[sectionString.Key] = n;
                        lineFound = true;
                        break;
                    }
                }
                if (!lineFound) {
                    endedSectionStrings[sectionString.Key] = sectionString.Value;
                    sectionStringIdsToRemove.Add(sectionString.Key);
                }
            }
            // Ended strings are removed after the loop, because a dictionary cannot be changed
            // while it is being enumerated.
            foreach (var sectionStringIdToRemove in sectionStringIdsToRemove) {
                sectionStrings.Remove(sectionStringIdToRemove);
            }
            // Copies are taken before any key is removed, so a string moving to another string's
            // old key, as in a swap, can still be read afterwards.
            var sectionStringsCopy = new Dictionary<int, Tuple<string, List<Point3d>>>(sectionStrings.Count);
            foreach (var item in sectionStrings) {
                var points = new List<Point3d>(item.Value.Item2);
                sectionStringsCopy[item.Key] = new Tuple<string, List<Point3d>>(item.Value.Item1, points);
            }
            // All old keys are removed before any new key is written; interleaving the two steps
            // in a swap would delete the string just placed at an old key.
            foreach (var item in replace) {
                sectionStrings.Remove(item.Key);
            }
            foreach (var item in replace) {
                sectionStrings[item.Value] = sectionStringsCopy[item.Key];
            }
        }

        /// <summary>
        /// Draws one StringLine per entry from its LineId and points, passing true as the third
        /// constructor argument only for the entry whose key equals centerlineNr.
        /// </summary>
        private static void DrawStringlines(Transaction tr,
                                            Dictionary<int, Tuple<string, List<Point3d>>> sectionStrings,
                                            int centerlineNr) {
            foreach (KeyValuePair<int, Tuple<string, List<Point3d>>> sectionString in sectionStrings) {
                StringLine stringLine = new StringLine(StringLine.infraCodeDefault,
                                                       sectionString.Value.Item1,
                                                       sectionString.Key == centerlineNr);
                stringLine.Points = sectionString.Value.Item2;
                stringLine.Draw(tr);
            }
        }
        #endregion
    }
}
