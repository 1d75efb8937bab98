/*
 * Runs each command through MILEREXCommands and checks the resulting entities and printed
 * messages. Input comes either from LandXML files built by Cad, or from entities placed in model
 * space: string lines on layers T00127_<name>, faces on T00011_Pinta, and cross-section polylines
 * whose vertices carry MILEREX extended data. Dialog answers are queued before each Run, and
 * prompt replies are passed to Run. Some runs use fi-FI to check that values written with a
 * decimal point still work under a decimal-comma culture.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace StringLineEditor.Tests {
    /// <summary>One test for each command, run through MILEREXCommands as the host runs it.</summary>
    public class CommandTests {
        /// <summary>
        /// The first two file coordinates are expected to swap: 100 200 10 becomes (200, 100, 10).
        /// The layer is expected as T, the code padded to five digits, an underscore and the
        /// breakline name, so code 127 with name -3.5 gives T00127_-3.5.
        /// </summary>
        [Fact]
        public void ImportStringsDrawsEachBreaklineOnItsLayer() {
            string file = Cad.InfraModel(
                Cad.Breakline("-3.5", "127", "100 200 10 101 205 11 102 210 12")
                + Cad.Breakline("0", "101", "100 210 9 110 220 9.5"));
            var db = new Database();

            string output = Cad.Run(db, MILEREXCommands.ImportStrings, file);

            var plines = Cad.All<Polyline3d>(db);
            Assert.Equal(new[] { "T00127_-3.5", "T00101_0" }, plines.Select(p => p.Layer));
            Assert.Equal(new[] { new Point3d(200, 100, 10), new Point3d(205, 101, 11), new Point3d(210, 102, 12) },
                         Cad.Vertices(db, plines[0]));
            Assert.Equal(new[] { new Point3d(210, 100, 9), new Point3d(220, 110, 9.5) }, Cad.Vertices(db, plines[1]));
            Assert.Contains("2 taiteviivaa piirrettiin kuvaan.", output);
        }

        /// <summary>
        /// The first values of points 4 and 5 differ by only 0.0004, which is less than the 0.001
        /// tolerance used below. That makes them the close pair the checked import must report.
        /// </summary>
        const string Points = "<P id=\"1\">6700000 2500000 10</P><P id=\"2\">6700000 2500010 11</P>"
            + "<P id=\"3\">6700010 2500000 12</P><P id=\"4\">6700010 2500010 13</P><P id=\"5\">6700010.0004 2500010 13</P>";

        [Fact]
        public void ImportSurfaceDrawsEachValidFaceOfTheFirstSurfaceWithSwappedCorners() {
            // Face 1 1 2 repeats an index and is expected to be rejected. The second surface,
            // Pohja, is expected to be skipped with a message.
            string file = Cad.InfraModel("", Points, "<F>1 2 3</F><F>2 4 3</F><F>1 1 2</F>",
                "<Surface name=\"Pohja\"><Definition surfType=\"TIN\"><Pnts><P id=\"2\">0 0 9</P></Pnts><Faces><F>1 2 3</F></Faces></Definition></Surface>");
            var db = new Database();

            string output = Cad.Run(db, MILEREXCommands.ImportSurface, file);

            var faces = Cad.All<Face>(db);
            Assert.Equal(2, faces.Count);
            Assert.All(faces, f => Assert.Equal("T213100_Pinta", f.Layer));
            // faces[1] comes from face 2 4 3. Point 2 (6700000 2500010 11) is expected as
            // (2500010, 6700000, 11), so the file's second value becomes X.
            Assert.Equal(new Point3d(2500010, 6700000, 11), faces[1].GetVertexAt(0));
            Assert.Equal(new Point3d(2500010, 6700010, 13), faces[1].GetVertexAt(1));
            Assert.Equal(new Point3d(2500000, 6700010, 12), faces[1].GetVertexAt(2));
            Assert.Contains("More than one surfaces in file, using first.", output);
            Assert.Contains("Hylättiin 1 virheellistä kolmiota.", output);
            // The expected 5 points equal the whole Pnts list, which includes point 5 even though
            // no face uses it.
            Assert.Contains("2 kolmiota ja 5 pistettä piirrettiin kuvaan.", output);
        }

        [Fact]
        public void ImportSurfaceWithCheckWarnsOfClosePointsAndRefusesABadTolerance() {
            string file = Cad.InfraModel("", Points, "<F>1 2 3</F><F>2 4 3</F>");
            var db = new Database();

            // The reply 0.001 answers the tolerance prompt. The message is expected to show point
            // 5 and then point 4, each as X,Y,Z after the swap.
            string output = Cad.Run(db, MILEREXCommands.ImportSurfaceWithCheck, file, "0.001");

            Assert.Contains("Dulikaattipiste pintamallissa : 2500010,6700010.0004,13 -- 2500010,6700010,13", output);
            // Points 1 and 3, at 2500000, lie 10 apart, so no message about them is expected. This
            // confirms that only pairs within the tolerance are reported.
            Assert.DoesNotContain("Dulikaattipiste pintamallissa : 2500000", output);
            Assert.Equal(2, Cad.All<Face>(db).Count);

            db = new Database();
            // Under fi-FI, two empty replies take the defaults. The close pair is still reported,
            // and both faces are still drawn.
            Cad.InCulture("fi-FI", () => output = Cad.Run(db, MILEREXCommands.ImportSurfaceWithCheck, file, "", ""));
            Assert.Contains("Dulikaattipiste pintamallissa", output);
            Assert.Equal(2, Cad.All<Face>(db).Count);

            db = new Database();
            // A reply that is not a number is expected to print an error and draw no faces.
            output = Cad.Run(db, MILEREXCommands.ImportSurfaceWithCheck, file, "abc");

            Assert.Contains("Virheellinen toleranssin arvo.", output);
            Assert.Empty(Cad.All<Face>(db));
        }

        /// <summary>
        /// Builds a straight three-vertex line along X at fixed y and z. The name after T00127_ is
        /// the offset label the cleanup reads.
        /// </summary>
        static Polyline3d StringLine(Database db, string name, double y, double z) {
            var points = new[] { new Point3d(0, y, z), new Point3d(10, y, z), new Point3d(20, y, z) };
            return Cad.Add(db, "T00127_" + name, new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(points), false));
        }

        [Fact]
        public void StringsCleanupErasesDuplicateAndCoplanarLinesOnlyAfterOk() {
            var db = new Database();
            StringLine(db, "0.0", 0, 10);
            var a = StringLine(db, "1.0", 3, 10);
            var duplicate = StringLine(db, "1.5", 3.001, 10);
            var c = StringLine(db, "2.0", 6, 9);
            var coplanar = StringLine(db, "2.5", 8, 8.5);
            var e = StringLine(db, "3.0", 10, 8);

            // The first run is cancelled, and all six lines must still exist afterwards, so
            // nothing is erased before OK.
            Cad.AnswerDialog<CleanupOptionsForm>(f => { }, "buttonCancel");
            Cad.Run(db, MILEREXCommands.StringsCleanup, "all");
            Assert.Equal(6, Cad.All<Polyline3d>(db).Count);

            Cad.AnswerDialog<CleanupOptionsForm>(f => {
                Cad.Find<TextBox>(f, "textBoxAccuracy").Text = "0,004";
                foreach (var box in new[] { "checkBoxDuplicateLines", "checkBoxLinePoints", "checkBoxUnnecessaryLines", "checkBoxUnnecessaryPoints" }) {
                    Cad.Find<CheckBox>(f, box).Checked = true;
                }
            }, "buttonOk");
            string output = Cad.Run(db, MILEREXCommands.StringsCleanup, "all");

            Assert.True(duplicate.IsErased);
            Assert.True(coplanar.IsErased);
            Assert.Equal(new[] { "T00127_0.0", "T00127_1.0", "T00127_2.0", "T00127_3.0" }, Cad.All<Polyline3d>(db).Select(p => p.Layer));
            Assert.Equal(3, Cad.Vertices(db, c).Count);
            Assert.Contains("Poistettiin 1 toisen kanssa samanlaista viivaa.", output);
            Assert.Contains("Poistettiin 1 viivaa joissa ei poikkisuuntaista taitetta.", output);
        }

        [Fact]
        public void ExtendLinesToSurfaceCutsACrossingLineAndExtendsAShortOneButLeavesALineBesideIt() {
            var db = new Database();
            // The face lies in z = 0 over the triangle (0,0), (10,0), (0,10).
            Cad.Add(db, "T00011_Pinta", new Face(new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(0, 10, 0), true, true, true, true));
            var crossing = Cad.Add(db, "0", new Line(new Point3d(2, 2, 3), new Point3d(2, 2, -7)));
            var shortLine = Cad.Add(db, "0", new Line(new Point3d(3, 3, 10), new Point3d(3, 3, 5)));
            // The crossing line passes z = 0 at (2,2), so its start is cut there. The short line
            // ends at z 5 above the face, so its end is extended down to (3,3,0). x = 12 is
            // outside the triangle, so the beside line is left unchanged.
            var beside = Cad.Add(db, "0", new Line(new Point3d(12, 2, 3), new Point3d(12, 2, -7)));

            // The two "all" replies answer the command's two selection prompts.
            string output = Cad.Run(db, MILEREXCommands.ExtendLinesToSurface, "all", "all");

            Assert.Equal(new Point3d(2, 2, 0), crossing.StartPoint);
            Assert.Equal(new Point3d(2, 2, -7), crossing.EndPoint);
            Assert.Equal(new Point3d(3, 3, 0), shortLine.EndPoint);
            Assert.Equal(new Point3d(12, 2, 3), beside.StartPoint);
            Assert.Contains("Katkaistiin alusta 1 viivaa, lopusta 0 viivaa", output);
            Assert.Contains("Jatkettiin alusta 0 viivaa, lopusta 1 viivaa", output);
        }

        /// <summary>A cross-section polyline at the station; each vertex carries layer, offset,
        /// station and, when given, the section edge flag.</summary>
        internal static Polyline3d CrossSection(Database db, double station, double[] offsets, double[] heights, int edge = -1) {
            // Each vertex is placed at (station, offset, height), so X is the station and Y the
            // offset.
            var points = offsets.Select((o, i) => new Point3d(station, o, heights[i])).ToArray();
            var pline = Cad.Add(db, "M10090_P", new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(points), false));
            using (var tr = db.TransactionManager.StartTransaction()) {
                int i = 0;
                foreach (ObjectId id in pline) {
                    // As PointInfo reads it, the vertex data holds the app name MILEREX, then
                    // reals for the layer id (9), the line id (the offset) and the station. An
                    // optional fifth real, 1.0, marks a section edge.
                    var values = new[] { new TypedValue(1001, "MILEREX"), new TypedValue(1040, 9.0),
                        new TypedValue(1040, offsets[i]), new TypedValue(1040, station) };
                    // The comparison uses i before the increment, so edge counts vertices from 0.
                    // The default of -1 matches no vertex.
                    if (i++ == edge) {
                        values = values.Concat(new[] { new TypedValue(1040, 1.0) }).ToArray();
                    }
                    tr.GetObject(id, OpenMode.ForWrite).XData = new ResultBuffer(values);
                }
            }
            return pline;
        }

        [Fact]
        public void CombineCrossSectionsMakesOneStringLinePerOffset() {
            var db = new Database();
            // The stations are created out of order. The expected strings run 0, 10, 20, so they
            // must be ordered by station. At offset 3.5 the height is 9.5 + station/10.
            foreach (var station in new[] { 20.0, 0.0, 10.0 }) {
                CrossSection(db, station, new[] { -3.5, 0, 3.5 }, new[] { 9.5, 10, 9.5 + station / 10 });
            }

            // Even under fi-FI, the layer names are expected with a decimal point and two
            // decimals, such as T00127_-3.50.
            Cad.InCulture("fi-FI", () => Cad.Run(db, MILEREXCommands.CombineCrossSections, "all", "e"));

            var lines = Cad.All<Polyline3d>(db).Where(p => p.Layer.StartsWith("T00127_")).ToList();
            Assert.Equal(new[] { "T00127_-3.50", "T00127_0.00", "T00127_3.50" }, lines.Select(p => p.Layer));
            Assert.Equal(new[] { new Point3d(0, 3.5, 9.5), new Point3d(10, 3.5, 10.5), new Point3d(20, 3.5, 11.5) },
                         Cad.Vertices(db, lines[2]));
        }

        [Fact]
        public void CrossSectionCleanupErasesAVertexOnTheLineOfItsNeighboursButKeepsASectionEdge() {
            var db = new Database();
            // At offset 3, the height 9.5 lies on the line from (0, 10) to (6, 9), so that vertex
            // is redundant. At offsets -3 and 0 the heights differ from their neighbours' line
            // (9.5 and 9.75), so those vertices stay.
            double[] offsets = { -6, -3, 0, 3, 6 }, heights = { 9, 10, 10, 9.5, 9 };
            var plain = CrossSection(db, 0, offsets, heights);
            // The edge flag is set on vertex 3, which is the offset-3 vertex, so this line must
            // keep all five points.
            var edge = CrossSection(db, 10, offsets, heights, 3);
            // The reversed line must lose the same offset-3 vertex, which shows that direction
            // does not matter. Two points are removed from two lines in total.
            var reversed = CrossSection(db, 20, offsets.Reverse().ToArray(), heights.Reverse().ToArray());

            string output = Cad.Run(db, MILEREXCommands.CrossSectionCleanup, "all", "", "k");

            Assert.Equal(new[] { -6.0, -3, 0, 6 }, Cad.Vertices(db, plain).Select(p => p.Y));
            Assert.Equal(offsets, Cad.Vertices(db, edge).Select(p => p.Y));
            Assert.Equal(new[] { 6.0, 0, -3, -6 }, Cad.Vertices(db, reversed).Select(p => p.Y));
            Assert.Contains("Poistettu 2 taitepistettä 2 viivasta.", output);
        }

        [Fact]
        public void ExportStringsWritesLinesAndTrianglesIntoACopyOfTheBaseFile() {
            // The base file holds one breakline, the five points and one face. The export must
            // write its copy into this structure.
            string file = Cad.InfraModel(Cad.Breakline("9.0", "127", "1 2 3 4 5 6"), Points, "<F>1 2 3</F>");
            var db = new Database();
            StringLine(db, "0.0", 0, 10);
            StringLine(db, "1.0", 3, 9.5);
            Cad.Add(db, "T00011_Pinta", new Face(new Point3d(0, 0, 1), new Point3d(10, 0, 2), new Point3d(0, 10, 3), true, true, true, true));
            // The two faces are identical. With duplicate triangles removed, one triangle with
            // three points is expected in the file.
            Cad.Add(db, "T00011_Pinta", new Face(new Point3d(0, 0, 1), new Point3d(10, 0, 2), new Point3d(0, 10, 3), true, true, true, true));
            // The export is expected to write its copy beside the base file, with _u added to the
            // name.
            string copy = Path.Combine(Path.GetDirectoryName(file), "tie_u.xml");

            // The command is run twice: once writing lines as alignment irregular lines, which
            // also adds the IM_stringlineLayers feature, and once as source-data breaklines.
            foreach (bool asSourceData in new[] { false, true }) Cad.InCulture("fi-FI", () => {
                Cad.AnswerDialog<ExportOptionsForm>(f => {
                    Cad.Find<RadioButton>(f, asSourceData ? "radioButtonAsSourceData" : "radioButtonAsAlignment").Checked = true;
                    foreach (var box in new[] { "checkBoxEraseSourceData", "checkBoxEraseIrregularLines", "checkBoxEraseSurfaces", "checkBoxRemoveDuplicateTriangles" }) {
                        Cad.Find<CheckBox>(f, box).Checked = true;
                    }
                    Cad.Find<TextBox>(f, "textBoxSurfaceCode").Text = "213100";
                }, "buttonOk");
                string output = Cad.Run(db, MILEREXCommands.ExportStrings, file, "all", "all");

                Assert.Contains("2 taiteviivaa, 1 kolmiota ja 3 pistettä kirjoitettu tiedostoon", output);
                var xml = new XmlDocument();
                xml.Load(copy);
                var ns = new XmlNamespaceManager(xml.NameTable);
                ns.AddNamespace("lx", xml.DocumentElement.NamespaceURI);
                Assert.Equal("1 2 3", xml.SelectSingleNode("//lx:Definition/lx:Faces/lx:F", ns).InnerText);
                // The face corner (10, 0, 2) is expected back as "0.000000 10.000000 2.000000".
                // Its first two values are swapped, written with six decimals, and use a point
                // even under fi-FI.
                Assert.Equal("0.000000 10.000000 2.000000", xml.SelectSingleNode("//lx:Definition/lx:Pnts/lx:P[@id='2']", ns).InnerText);
                string lines = asSourceData ? "//lx:SourceData/lx:Breaklines/lx:Breakline" : "//lx:Alignments/lx:Alignment/lx:CoordGeom/lx:IrregularLine";
                Assert.Equal(2, xml.SelectNodes(lines, ns).Count);
                Assert.Equal(asSourceData ? 0 : 1, xml.SelectNodes("//lx:Feature[@code='IM_stringlineLayers']", ns).Count);
            });

            // The copy left by the second, source-data export is imported again. Its layers and
            // vertices must match the drawing, compared as sorted strings.
            var imported = new Database();
            Cad.Run(imported, MILEREXCommands.ImportStrings, copy);

            var before = Cad.All<Polyline3d>(db).Select(p => p.Layer + string.Join(";", Cad.Vertices(db, p)));
            var after = Cad.All<Polyline3d>(imported).Select(p => p.Layer + string.Join(";", Cad.Vertices(imported, p)));
            Assert.Equal(before.OrderBy(s => s), after.OrderBy(s => s));

            string bare = Cad.WriteFile("tyhja.xml", "<LandXML xmlns=\"http://www.landxml.org/schema/LandXML-1.2\"/>");
            string bareCopy = Path.Combine(Path.GetDirectoryName(bare), "tyhja_u.xml");
            Cad.AnswerDialog<ExportOptionsForm>(f => Cad.Find<RadioButton>(f, "radioButtonAsSourceData").Checked = true, "buttonOk");
            // The bare file has no surface or breaklines, and the empty reply skips the surface
            // selection. The copy must still import as two lines.
            Cad.Run(db, MILEREXCommands.ExportStrings, bare, "all", "");
            Assert.Contains("2 taiteviivaa piirrettiin kuvaan.", Cad.Run(new Database(), MILEREXCommands.ImportStrings, bareCopy));

            File.Delete(bareCopy);
            // Putting a directory at the copy's path makes the write fail, so no success message
            // may be printed.
            Directory.CreateDirectory(bareCopy);
            Cad.AnswerDialog<ExportOptionsForm>(f => { }, "buttonOk");
            Assert.DoesNotContain("kirjoitettu tiedostoon", Cad.Run(db, MILEREXCommands.ExportStrings, bare, "all", ""));
        }
    }
}
