/*
 * Drives the plug-in's commands in tests the way the host would. Run installs a document whose
 * prompts read scripted replies and captures what the command prints. AnswerDialog must be queued
 * before that Run, because its timer answers a form that only opens while the command runs.
 * InfraModel and Breakline build LandXML text, and WriteFile puts it in a fresh temp directory.
 * All, Vertices and Add each read or change model space inside their own transaction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StringLineEditor.Tests {
    /// <summary>
    /// Runs the plug-in's commands on a drawing as the host does: the prompts read the given
    /// answers, and what the command prints is returned.
    /// </summary>
    static class Cad {
        /// <summary>
        /// The replies are joined with newlines, so each string answers one prompt in order. An
        /// empty string gives an empty reply, which the tests use to take a prompt's default or to
        /// cancel.
        /// </summary>
        internal static string Run(Database db, Action command, params string[] answers) {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument =
                new Document(db, new StringReader(string.Join("\n", answers)));
            var output = new StringWriter();
            var console = Console.Out;
            // Console.Out is swapped so the command's messages can be returned. The finally block
            // restores it even when the command throws, so later tests print normally again.
            Console.SetOut(output);
            try {
                command();
            } finally {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// Answers the next dialog of type T as a user does: sets its controls, then clicks the
        /// named button.
        /// </summary>
        internal static void AnswerDialog<T>(Action<T> user, string button) where T : Form {
            // The form is shown while the command runs, so its arrival is polled every 50 ms. The
            // Windows Forms timer ticks on the message loop that the open dialog keeps pumping.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) => {
                var form = System.Windows.Forms.Application.OpenForms.OfType<T>().FirstOrDefault();
                // Until a visible form of type T exists, the tick returns and polling goes on.
                // Stopping the timer first means each call answers one dialog only.
                if (form == null || !form.Visible) {
                    return;
                }
                timer.Stop();
                user(form);
                // The button is clicked through PerformClick, so the form's own click handler
                // decides what the dialog returns.
                Find<Button>(form, button).PerformClick();
            };
            timer.Start();
        }

        internal static T Find<T>(Form form, string name) where T : System.Windows.Forms.Control {
            // The search goes through nested controls. If no control has the name, indexing the
            // empty array throws and the test fails.
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>Runs the action in the named culture, such as fi-FI with its decimal comma,
        /// then sets the culture back.</summary>
        internal static void InCulture(string name, Action action) {
            // The previous culture is saved so that the finally block can restore it even when the
            // action throws.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(name);
            try {
                action();
            } finally {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        internal static string WriteFile(string name, string text) {
            // Each file gets its own GUID-named directory, so equal file names never collide, and
            // a copy written beside the file (such as tie_u.xml) stays separate per test.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>InfraModel file with the given breaklines, points and faces on one surface, then
        /// the next surface if given.</summary>
        internal static string InfraModel(string breaklines, string points = "", string faces = "", string nextSurface = "") {
            // The first surface is named Pinta and has infraCoding 213100, which the tests expect
            // to see as layer T213100_Pinta. nextSurface is placed after the first surface's
            // closing tag, so it becomes a second Surface element.
            return WriteFile("tie.xml", "<LandXML xmlns=\"http://www.landxml.org/schema/LandXML-1.2\">"
                + "<Surfaces name=\"Tie\"><Surface name=\"Pinta\">"
                + "<Feature code=\"IM_coding\"><Property label=\"infraCoding\" value=\"213100\"/></Feature>"
                + "<SourceData><Breaklines>" + breaklines + "</Breaklines></SourceData>"
                + "<Definition surfType=\"TIN\"><Pnts>" + points + "</Pnts><Faces>" + faces + "</Faces></Definition>"
                + "</Surface>" + nextSurface + "</Surfaces></LandXML>");
        }

        internal static string Breakline(string name, string code, string points) {
            // points is a space-separated list of coordinate triples. name and code are inserted
            // without escaping.
            return "<Breakline name=\"" + name + "\"><Feature code=\"IM_coding\"><Property label=\"infraCoding\" value=\""
                + code + "\"/></Feature><PntList3D>" + points + "</PntList3D></Breakline>";
        }

        /// <summary>The entities of model space that are not erased.</summary>
        internal static List<T> All<T>(Database db) where T : Entity {
            using (var tr = db.TransactionManager.StartTransaction()) {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                // The objects are opened for read and the transaction is not committed, so the
                // drawing is unchanged.
                return ms.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<T>().ToList();
            }
        }

        internal static List<Point3d> Vertices(Database db, Polyline3d pline) {
            using (var tr = db.TransactionManager.StartTransaction()) {
                // Enumerating a Polyline3d yields its vertex ids in drawing order, so the
                // positions come back in the line's own order.
                return pline.Cast<ObjectId>().Select(id => ((PolylineVertex3d)tr.GetObject(id, OpenMode.ForRead)).Position).ToList();
            }
        }

        internal static T Add<T>(Database db, string layer, T entity) where T : Entity {
            using (var tr = db.TransactionManager.StartTransaction()) {
                // Model space is opened for write to append the entity, and Commit keeps it. The
                // same object is returned so that tests can later check its IsErased flag or its
                // points.
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                ms.AppendEntity(entity);
                entity.Layer = layer;
                tr.Commit();
            }
            return entity;
        }
    }
}
