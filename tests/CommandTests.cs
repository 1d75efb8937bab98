using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace StringLineEditor.Tests {
    /// <summary>One test for each command, run through MILEREXCommands as the host runs it.</summary>
    public class CommandTests {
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
    }
}
