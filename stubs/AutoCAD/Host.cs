// Stand-in for the AutoCAD program itself: a console host (acad.exe) that opens a drawing from a
// DXF file, loads plug-ins with NETLOAD, runs their [CommandMethod] commands with prompts answered
// from standard input, and saves the drawing back to the same file at the end of input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD {
    public static class Host {
        public static int Main(string[] args) {
            string path = args.Length > 0 ? args[0] : null;
            Database db = path != null && File.Exists(path) ? Dxf.Read(path) : new Database();
            var doc = new Document(db, Console.In);
            ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument = doc;

            var commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            string line;
            doc.Editor.WriteMessage("\nCommand: ");
            while ((line = doc.Editor.ReadLine()) != null) {
                if (line.Equals("NETLOAD", StringComparison.OrdinalIgnoreCase)) {
                    doc.Editor.WriteMessage("Assembly file name: ");
                    string dll = doc.Editor.ReadLine();
                    // As AutoCAD does, references the runtime can't find are loaded from the plug-in's
                    // folder, whatever their version.
                    string folder = Path.GetDirectoryName(Path.GetFullPath(dll));
                    AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => {
                        string file = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                        return File.Exists(file) ? Assembly.LoadFrom(file) : null;
                    };
                    // Only public static methods are registered. AutoCAD also runs [CommandMethod]
                    // instance methods by creating an instance of their class.
                    foreach (var method in Assembly.LoadFrom(dll).GetTypes()
                             .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))) {
                        var attribute = method.GetCustomAttribute<CommandMethodAttribute>();
                        if (attribute != null) {
                            commands[attribute.GlobalName] = method;
                        }
                    }
                } else if (commands.TryGetValue(line, out MethodInfo command)) {
                    try {
                        command.Invoke(null, null);
                    } catch (TargetInvocationException e) {
                        // An exception thrown by a command is printed, and the prompt loop goes
                        // on. AutoCAD reports an unhandled exception from a command in a dialog.
                        doc.Editor.WriteMessage("\n" + e.InnerException);
                    }
                } else if (line.Length != 0) {
                    doc.Editor.WriteMessage("Unknown command \"" + line + "\".");
                }
                doc.Editor.WriteMessage("\nCommand: ");
            }
            // The drawing is written back to the file it came from as soon as input ends, with no
            // SAVE command. AutoCAD leaves the drawing file unchanged until the drawing is saved.
            if (path != null) {
                Dxf.Write(db, path);
            }
            Console.Out.WriteLine();
            return 0;
        }
    }

    /// <summary>The ASCII DXF subset of the drawings: layers, LINE, 3DFACE and 3D POLYLINE with its
    /// VERTEX entities, handles and extended data.</summary>
    public static class Dxf {
        private static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        public static Database Read(string path) {
            var db = new Database();
            string[] lines = File.ReadAllLines(path);
            // Records start at each group code 0.
            var records = new List<List<KeyValuePair<int, string>>>();
            for (int i = 0; i + 1 < lines.Length; i += 2) {
                int code = int.Parse(lines[i].Trim(), inv);
                if (code == 0) {
                    records.Add(new List<KeyValuePair<int, string>>());
                }
                records.LastOrDefault()?.Add(new KeyValuePair<int, string>(code, lines[i + 1].Trim()));
            }
            string section = null;
            Polyline3d polyline = null;
            foreach (var record in records) {
                string type = record[0].Value;
                Func<int, string> text = c => record.Where(p => p.Key == c).Select(p => p.Value).FirstOrDefault();
                Func<int, double> real = c => double.Parse(text(c) ?? "0", inv);
                Func<int, Point3d> point = c => new Point3d(real(c), real(c + 10), real(c + 20));
                if (type == "SECTION") {
                    section = text(2);
                    continue;
                }
                if (section == "TABLES" && type == "LAYER") {
                    // In DXF, a negative layer color marks the layer as off. Only the absolute
                    // value is kept here, so the off state is lost.
                    db.GetOrAddLayer(text(2)).Color = Color.FromColorIndex(ColorMethod.ByAci, (short)Math.Abs(int.Parse(text(62) ?? "7", inv)));
                    continue;
                }
                if (section != "ENTITIES") {
                    continue;
                }
                Entity entity = null;
                switch (type) {
                    case "LINE":
                        entity = new Line(point(10), point(11));
                        break;
                    case "3DFACE":
                        entity = new Face(point(10), point(11), point(12), point(13));
                        break;
                    case "POLYLINE":
                        entity = polyline = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(new Point3d[0]), false);
                        break;
                    case "VERTEX":
                        entity = new PolylineVertex3d(point(10));
                        break;
                    case "SEQEND":
                        polyline = null;
                        break;
                }
                if (entity == null) {
                    continue;
                }
                db.Add(entity, long.Parse(text(5) ?? "0", NumberStyles.HexNumber, inv));
                entity.Layer = text(8) ?? "0";
                entity.XData = ReadXData(record);
                if (entity is PolylineVertex3d vertex) {
                    polyline?.AppendVertex(vertex);
                    vertex.Layer = text(8) ?? "0";
                } else {
                    db.ModelSpace.AppendEntity(entity);
                }
            }
            return db;
        }

        private static ResultBuffer ReadXData(List<KeyValuePair<int, string>> record) {
            var values = record.SkipWhile(p => p.Key != 1001)
                .Select(p => new TypedValue(p.Key, p.Key >= 1010 && p.Key < 1060 ? (object)double.Parse(p.Value, inv)
                                                   : p.Key == 1070 ? (object)short.Parse(p.Value, inv)
                                                   : p.Key == 1071 ? (object)int.Parse(p.Value, inv)
                                                   : p.Value)).ToArray();
            return values.Length == 0 ? null : new ResultBuffer(values);
        }

        /// <summary>
        /// Only the layer table and model-space entities are written. A DXF file from AutoCAD also
        /// has HEADER, BLOCKS and OBJECTS sections, which do not survive a read and write through
        /// this host.
        /// </summary>
        public static void Write(Database db, string path) {
            using (var w = new StreamWriter(path)) {
                Action<int, object> pair = (c, v) => w.Write("{0}\n{1}\n", c, string.Format(inv, "{0}", v));
                Action<int, Point3d> point = (c, p) => {
                    pair(c, p.X.ToString("R", inv));
                    pair(c + 10, p.Y.ToString("R", inv));
                    pair(c + 20, p.Z.ToString("R", inv));
                };
                Action<DBObject, string, string> start = (o, type, layer) => {
                    pair(0, type);
                    pair(5, o.Handle.ToString("X"));
                    pair(8, layer);
                };
                Action<DBObject> xdata = o => {
                    foreach (var v in o.XData?.AsArray() ?? new TypedValue[0]) {
                        pair(v.TypeCode, v.Value is double d ? d.ToString("R", inv) : v.Value);
                    }
                };

                pair(0, "SECTION");
                pair(2, "TABLES");
                pair(0, "TABLE");
                pair(2, "LAYER");
                foreach (LayerTableRecord layer in db.Layers) {
                    pair(0, "LAYER");
                    pair(2, layer.Name);
                    pair(70, 0);
                    pair(62, layer.Color.ColorIndex);
                    pair(6, "CONTINUOUS");
                }
                pair(0, "ENDTAB");
                pair(0, "ENDSEC");

                pair(0, "SECTION");
                pair(2, "ENTITIES");
                foreach (ObjectId id in db.ModelSpace) {
                    var entity = (Entity)id.Object;
                    start(entity, entity.DxfName, entity.Layer);
                    if (entity is Line line) {
                        point(10, line.StartPoint);
                        point(11, line.EndPoint);
                    } else if (entity is Face face) {
                        for (short i = 0; i < 4; i++) {
                            point(10 + i, face.GetVertexAt(i));
                        }
                    } else if (entity is Polyline3d polyline) {
                        pair(66, 1);
                        point(10, Point3d.Origin);
                        pair(70, 8);
                    }
                    xdata(entity);
                    if (entity is Polyline3d pline) {
                        foreach (var vertex in pline.Vertices) {
                            start(vertex, "VERTEX", vertex.Layer);
                            point(10, vertex.Position);
                            pair(70, 32);
                            xdata(vertex);
                        }
                        pair(0, "SEQEND");
                        pair(8, entity.Layer);
                    }
                }
                pair(0, "ENDSEC");
                pair(0, "EOF");
            }
        }
    }
}
