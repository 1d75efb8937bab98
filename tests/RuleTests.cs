/*
 * Tests the rules beneath the commands: how InfraModelFile accepts files, how StringLine reads
 * layers and splits at shared runs, how StringLines sorts and renames lines, how PointInfo parses
 * rows and vertex data, how Surface and Triangle handle faces, and how Drawing maps prompt
 * replies. Where a prompt or selection is involved, the test runs under Cad.Run, so the scripted
 * replies feed it. The last three tests drive whole commands to pin down counts and branches that
 * the command tests leave open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace StringLineEditor.Tests {
    /// <summary>The rules that the commands rest on.</summary>
    public class RuleTests {
        [Fact]
        public void LoadTakesInfraModelAndLandXmlOnlyAndStopsOnACancelledDialog() {
            // The root Root element in another namespace is expected to be refused. A LandXML root
            // in the InfraModel namespace is expected to be accepted.
            string other = Cad.WriteFile("muu.xml", "<Root xmlns=\"http://example.com/other\"/>");
            string inframodel = Cad.WriteFile("im.xml", "<LandXML xmlns=\"http://www.inframodel.fi/InfraModel\"/>");
            var file = new InfraModelFile();

            string output = Cad.Run(new Database(), () => Assert.False(file.Load("Luettava")), other);
            Assert.Contains("Tiedosto ei ollut InfraModel- tai LandXML-siirtotiedosto.", output);
            // After a refused load, reading source-data lines still returns a result, with no
            // centerline.
            Assert.Null(file.ReadSourceDataLines().Centerline);

            // An empty reply to the file prompt counts as no file chosen, and Load returns false.
            output = Cad.Run(new Database(), () => Assert.False(new InfraModelFile().Load("Luettava")), "");
            Assert.Contains("Tiedostoa ei valittu.", output);

            Cad.Run(new Database(), () => Assert.True(new InfraModelFile().Load("Luettava")), inframodel);
        }

        [Fact]
        public void ReadTakesCodeAndNameFromTheThreeLayerFormsAndMarksKmZeroAsCenterline() {
            var db = new Database();
            var points = new Point3dCollection(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0) });
            // The first four layers use the accepted forms: a ten-digit code alone, T plus a
            // five-digit code, and T plus a three-digit code, each followed by _name. Tabcde_1.0x
            // and T127_1.0 are expected to be rejected.
            var layers = new[] { "1270000001", "T00127_2.5 R", "T127_-1.25", "T00101_0.0 L", "Tabcde_1.0x", "T127_1.0" };
            var read = new List<StringLine>();
            using (var tr = db.TransactionManager.StartTransaction()) {
                foreach (var layer in layers) {
                    var line = new StringLine();
                    var id = Cad.Add(db, layer, new Polyline3d(Poly3dType.SimplePoly, points, false)).ObjectId;
                    // Read returns false for a rejected layer, so null is kept in its place.
                    read.Add(line.Read(tr, id, null) ? line : null);
                }
            }

            Assert.Equal(new[] { "1270000001", "127", "127", "101" }, read.Take(4).Select(l => l.InfraCode));
            Assert.Equal(new[] { "1270000001", "2.5 R", "-1.25", "0.0 L" }, read.Take(4).Select(l => l.AlignmentName));
            // Only the code-101 line named 0.0 L is expected to be marked as the centerline.
            Assert.Equal(new[] { false, false, false, true }, read.Take(4).Select(l => l.IsCenterline));
            Assert.Null(read[4]);
            Assert.Null(read[5]);
        }

        static StringLine Line(string name, params double[] xs) {
            // Every test line has code 127, is not a centerline and lies along the X axis.
            var line = new StringLine("127", name, false);
            line.Points = xs.Select(x => new Point3d(x, 0, 0)).ToList();
            return line;
        }

        [Fact]
        public void LinesSortByOffsetAndGetUniqueNames() {
            var lines = new StringLines();
            lines.Lines.AddRange(new[] { Line("2.0", 0), Line("-0.03", 0), Line("0.0", 0), Line("-0.01", 0), Line("2.0", 0) });

            // The order is by numeric offset, so -0.03 comes before -0.01, and both 2.0 lines
            // stay.
            Assert.Equal(new[] { "-0.03", "-0.01", "0.0", "2.0", "2.0" },
                         lines.GetLinesSorted(StringLines.SortOrder.FromLeftToRight).Select(l => l.AlignmentName));
            // SurfaceNr is expected as the offset times 100 (-0.03 gives -3, 2.0 gives 200), even
            // under fi-FI. The edges-to-middle order ends with the 0.0 line.
            Cad.InCulture("fi-FI", () => Assert.Equal(new[] { -3, -1, 200, 200, 0 },
                         lines.GetLinesSorted(StringLines.SortOrder.FromEdgesToMiddle).Select(l => l.SurfaceNr)));
            // Five distinct objects show that both 2.0 lines survive as separate entries.
            Assert.Equal(5, lines.GetLinesSorted(StringLines.SortOrder.FromEdgesToMiddle).Distinct().Count());

            lines.Lines.Clear();
            lines.Lines.AddRange(new[] { Line("edge"), Line("edge"), Line("edge_4"), Line("edge_4"), Line("a_b"), Line("a_b") });
            lines.FixDuplicateAlignmentNames();
            // A second edge becomes edge_1, a second edge_4 becomes edge_5, and a second a_b
            // becomes a_b_1.
            Assert.Equal(new[] { "edge", "edge_1", "edge_4", "edge_5", "a_b", "a_b_1" }, lines.Lines.Select(l => l.AlignmentName));
        }

        [Fact]
        public void RemoveDuplicatePointsSplitsALineAtTheSharedRunOfAnySegmentOnly() {
            var line = Line("2.0", 0, 10, 20, 30, 40, 50, 60);
            List<StringLine> newLines;

            // The other line covers 20 to 40. Its interior point 30 is removed, and the shared
            // ends 20 and 40 stay, one in each piece. The new piece keeps the name 2.0.
            Assert.True(line.RemoveDuplicatePoints(Line("1.0", 20, 30, 40), 0.004, out newLines));

            Assert.Equal(new[] { 0.0, 10, 20 }, line.Points.Select(p => p.X));
            Assert.Equal(new[] { 40.0, 50, 60 }, newLines.Single().Points.Select(p => p.X));
            Assert.Equal("2.0", newLines[0].AlignmentName);

            Assert.False(line.RemoveDuplicatePoints(Line("1.0", 10, 15), 0.004, out newLines));
            Assert.Equal(3, line.Points.Count);
            var crossing = Line("1.0", -10, 5, 10, 15, 30);
            // Points 5, 10 and 15 lie on the single segment 0–20. Only the interior point 10 is
            // dropped, leaving pieces -10..5 and 15..30.
            Assert.True(crossing.RemoveDuplicatePoints(Line("0.5", 0, 20), 0.004, out newLines));
            Assert.Equal(new[] { -10.0, 5 }, crossing.Points.Select(p => p.X));
            Assert.Equal(new[] { 15.0, 30 }, newLines.Single().Points.Select(p => p.X));
            var bent = new StringLine("127", "-7.0", false) { Points = new List<Point3d> {
                new Point3d(-3.5, 10, 10), new Point3d(-3.5, 15, 10), new Point3d(-3.5, 20, 10), new Point3d(-7, 30, 10) } };
            var straight = new StringLine("127", "-3.5", false) { Points = new List<Point3d> {
                new Point3d(-5, 0, 10), new Point3d(-3.5, 10, 10), new Point3d(-3.5, 20, 10), new Point3d(-3.5, 30, 10) } };
            // The shared run starts at the bent line's first vertex, so nothing comes before it.
            // Only the part from (-3.5, 20) onward remains.
            Assert.True(bent.RemoveDuplicatePoints(straight, 0.004, out newLines));
            Assert.Equal(new[] { new Point3d(-3.5, 20, 10), new Point3d(-7, 30, 10) }, bent.Points);
            var centerline = new StringLine("101", "0.0", true) { Points = Line("x", 0, 10, 20).Points };
            // A centerline is expected to be left unchanged even when another line covers it
            // exactly.
            Assert.False(centerline.RemoveDuplicatePoints(Line("1.0", 0, 10, 20), 0.004, out newLines));
        }

        [Fact]
        public void PointInfoReadsItsRowAndTheVertexExtendedData() {
            // The row is pipe-separated. The station 120.5 gives StationId 120500, which is the
            // station times 1000, and the fourth field gives LayerId 0.
            var row = new PointInfo("-3.50|120.5|-3.5|0");
            Assert.True(row.IsOk);
            Assert.Equal(120500, row.StationId);
            Assert.Equal(0, row.LayerId);
            // Under fi-FI the text keeps decimal points, with three decimals for the station and
            // two for the third field.
            Cad.InCulture("fi-FI", () => Assert.Equal("-3.50|120.500|-3.50|0", row.ToString()));
            // With only three fields, LayerId is expected to be 9. Two fields, or a station that
            // is not a number, make the row invalid.
            Assert.Equal(9, new PointInfo("a|1|2").LayerId);
            Assert.False(new PointInfo("a|1").IsOk);
            Assert.False(new PointInfo("a|x|2").IsOk);

            var vertex = new PolylineVertex3d(Point3d.Origin) {
                XData = new ResultBuffer(new TypedValue(1001, "MILEREX"), new TypedValue(1040, 10.0),
                                         new TypedValue(1040, 2.25), new TypedValue(1040, 69.9999999999), new TypedValue(1040, 1.0))
            };
            var info = new PointInfo(null, vertex);
            Assert.True(info.IsOk);
            Assert.Equal(10, info.LayerId);
            Assert.Equal(70000, info.StationId);
            Assert.True(info.IsSectionEdge);
            Assert.Equal("2.25", info.LineId);
            // A line id passed in is expected to take precedence over the one in the vertex data.
            Assert.Equal("L1", new PointInfo("L1", vertex).LineId);

            // A layer id stored as a string (code 1000) instead of a real makes the data invalid,
            // and so does data holding the layer alone.
            vertex.XData = new ResultBuffer(new TypedValue(1001, "MILEREX"), new TypedValue(1000, "9"),
                                            new TypedValue(1040, 2.25), new TypedValue(1040, 70.0));
            Assert.False(new PointInfo(null, vertex).IsOk);
            vertex.XData = new ResultBuffer(new TypedValue(1001, "MILEREX"), new TypedValue(1040, 9.0));
            Assert.False(new PointInfo(null, vertex).IsOk);
        }

        [Fact]
        public void FixDuplicatesKeepsTheLastOfSimilarTriangles() {
            var surface = new Surface();
            foreach (var text in new[] { "1 2 3", "2 3 4", "2 1 3", "3 1 2" }) {
                var triangle = new Triangle();
                triangle.Read(text);
                surface.Triangles.Add(triangle);
            }

            // 2 1 3 and 3 1 2 have the same corners as 1 2 3. Two of that group are removed, the
            // last one is kept, and the remaining triangles keep their order.
            Assert.Equal(2, surface.FixDuplicates());
            Assert.Equal(new[] { "2 3 4", "3 1 2" }, surface.Triangles.Select(t => t.ToString()));
        }

        [Fact]
        public void SelectTakesOnlyTheFacesOfTheLatestSelection() {
            var db = new Database();
            var first = Cad.Add(db, "T00011_Pinta", new Face(new Point3d(0, 0, 1), new Point3d(10, 0, 1), new Point3d(0, 10, 1), true, true, true, true));
            var second = Cad.Add(db, "T00012_Pohja", new Face(new Point3d(0, 0, 5), new Point3d(10, 0, 5), new Point3d(0, 10, 5), true, true, true, true));
            var surface = new Surface();

            Cad.Run(db, () => {
                surface.Select("?");
                // Each Select reads one handle reply. The second replaces the first, so code 12
                // and points at height 5 come from the Pohja face.
                surface.Select("?");
            }, first.Handle.ToString("X"), second.Handle.ToString("X"));

            Assert.Equal("12", surface.InfraCode);
            Assert.Equal(new[] { 5.0, 5, 5 }, surface.Points.Values.Select(p => p.Z));
        }

        [Fact]
        public void TriangleReadsThreeIndexesAndRejectsARepeatedOne() {
            var triangle = new Triangle();
            // Extra spaces are tolerated, and ToString writes single spaces.
            Assert.True(triangle.Read(" 4  9 12 "));
            Assert.True(triangle.IsValid);
            Assert.Equal("4 9 12", triangle.ToString());
            Assert.False(new Triangle().Read("1 2"));
            Assert.False(new Triangle().Read("1 x 3"));
            // 3 3 5 parses, so Read returns true, but the repeated index makes it invalid. Parsing
            // and validity are checked separately.
            Assert.True(triangle.Read("3 3 5"));
            Assert.False(triangle.IsValid);
        }

        [Fact]
        public void PromptsMapTheUsersAnswers() {
            var answers = new List<object>();
            Cad.Run(new Database(), () => {
                answers.Add(Drawing.AskForConfirmation("?"));
                answers.Add(Drawing.AskForConfirmation("?"));
                answers.Add(Drawing.AskForConfirmation("?"));
                answers.Add(Drawing.PromptForValue("?", 0.005));
                answers.Add(Drawing.PromptForValue("?", 0.005));
                answers.Add(Drawing.PromptForValue("?", 0.005));
            }, "Ei", "y", "", "", "0.25", "x");

            Assert.Equal(new object[] { Drawing.ConfirmationStatus.No, Drawing.ConfirmationStatus.Yes, Drawing.ConfirmationStatus.Cancel,
                                        0.005, 0.25, null }, answers);
        }

        [Fact]
        public void CombineCrossSectionsFollowsALineIdOrEndsTheStringsWhenThePointCountChanges() {
            // The point count changes from 3 to 4 at station 20. Answer k is expected to follow
            // the line id through, giving one edge line from 0 to 30, while e is expected to end
            // the strings there, giving 0–10 and 20–30.
            foreach (var answer in new[] { "k", "e" }) {
                var db = new Database();
                CommandTests.CrossSection(db, 0, new[] { -3.5, 0, 3.5 }, new[] { 9.5, 10, 9.5 });
                CommandTests.CrossSection(db, 10, new[] { -3.5, 0, 3.5 }, new[] { 9.5, 10, 9.5 });
                CommandTests.CrossSection(db, 20, new[] { -3.5, 0, 2, 3.5 }, new[] { 9.5, 10, 9.8, 9.5 });
                CommandTests.CrossSection(db, 30, new[] { -3.5, 0, 2, 3.5 }, new[] { 9.5, 10, 9.8, 9.5 });

                Cad.Run(db, MILEREXCommands.CombineCrossSections, "all", answer);

                var edges = Cad.All<Polyline3d>(db).Where(p => p.Layer == "T00127_3.50");
                Assert.Equal(answer == "k" ? new[] { "0 10 20 30" } : new[] { "0 10", "20 30" },
                             edges.Select(p => string.Join(" ", Cad.Vertices(db, p).Select(v => v.Y == 3.5 ? v.X : -1))));
            }
        }

        [Fact]
        public void StringsCleanupCountsEachPointRemovedFromALineTrimmedByTwoLines() {
            var db = new Database();
            Action<string, double, double[]> line = (name, y, xs) => Cad.Add(db, "T00127_" + name,
                new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(xs.Select(x => new Point3d(x, y, 10)).ToArray()), false));
            line("0.0", 0, new[] { 0.0, 60 });
            line("3.0", 3, new[] { 0.0, 10, 20, 30, 40, 50, 60 });
            line("2.0", 3, new[] { 0.0, 10, 20 });
            line("1.0", 3, new[] { 40.0, 50, 60 });

            Cad.AnswerDialog<CleanupOptionsForm>(f => {
                foreach (var box in new[] { "checkBoxDuplicateLines", "checkBoxUnnecessaryLines", "checkBoxUnnecessaryPoints" }) {
                    Cad.Find<CheckBox>(f, box).Checked = false;
                }
                Cad.Find<CheckBox>(f, "checkBoxLinePoints").Checked = true;
            }, "buttonOk");
            string output = Cad.Run(db, MILEREXCommands.StringsCleanup, "all");

            var trimmed = Cad.All<Polyline3d>(db).Single(p => p.Layer == "T00127_3.0");
            Assert.Equal(new[] { 20.0, 30, 40 }, Cad.Vertices(db, trimmed).Select(p => p.X));
            Assert.Contains("poistettu 4 pistettä 2 viivasta.", output);
        }

        [Fact]
        public void StringsCleanupSplitsALineWherePointsLieFlatBetweenItsNeighbours() {
            var db = new Database();
            double[] xs = { 0, 10, 20, 30, 40 };
            Func<double, double[], Polyline3d> line = (y, zs) => Cad.Add(db, "T00127_" + (y / 3).ToString("0.0"),
                new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(xs.Select((x, i) => new Point3d(x, y, zs[i])).ToArray()), false));
            line(0, new[] { 10.0, 10, 10, 10, 10 });
            var a = line(3, new[] { 12, 9.5, 9.5, 9.5, 12 });
            line(6, new[] { 9.0, 9, 9, 9, 9 });

            Cad.AnswerDialog<CleanupOptionsForm>(f => {
                Cad.Find<TextBox>(f, "textBoxAccuracy").Text = "0.004";
                Cad.Find<CheckBox>(f, "checkBoxDuplicateLines").Checked = false;
                Cad.Find<CheckBox>(f, "checkBoxLinePoints").Checked = false;
                Cad.Find<CheckBox>(f, "checkBoxUnnecessaryLines").Checked = false;
                Cad.Find<CheckBox>(f, "checkBoxUnnecessaryPoints").Checked = true;
            }, "buttonOk");
            string output = Cad.Run(db, MILEREXCommands.StringsCleanup, "all");

            Assert.Equal(new[] { 0.0, 10 }, Cad.Vertices(db, a).Select(p => p.X));
            var split = Cad.All<Polyline3d>(db).Last();
            Assert.Equal("T00127_1.0", split.Layer);
            Assert.Equal(new[] { 30.0, 40 }, Cad.Vertices(db, split).Select(p => p.X));
            // The message is expected to report one added line and no removed lines.
            Assert.Contains("Poikkitaitteiden siivouksessa poistettu 0 viivaa, lisätty 1 viivaa, poistettu 3 pistettä 1 viivasta.", output);
        }
    }
}
