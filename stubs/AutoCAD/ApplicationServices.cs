// Stand-in for AutoCAD's Autodesk.AutoCAD.ApplicationServices, EditorInput, Windows and Runtime:
// the active document, its command-line prompts (answered by lines read from the document's
// input), the file dialog and the command attribute, holding only the members the plug-in calls.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.Runtime {
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute {
        public CommandMethodAttribute(string globalName) {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices {
    public class DocumentCollection {
        public Document MdiActiveDocument { get; set; }
    }

    public class Document {
        /// <summary>The prompts of the commands run on this document read their answers from input.</summary>
        public Document(Database database, TextReader input) {
            Database = database;
            Editor = new Editor(database, input);
        }

        public Database Database { get; }
        public Editor Editor { get; }
    }

    public static class Application {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;

        /// <summary>Shows the real dialog; nothing answers it for the user.</summary>
        public static DialogResult ShowModalDialog(Form formToShow) => formToShow.ShowDialog();
    }

    namespace Core {
        public static class Application {
            public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        }
    }
}

namespace Autodesk.AutoCAD.Windows {
    public class OpenFileDialog {
        public enum OpenFileDialogFlags {
            AllowAnyExtension = 4
        }

        private readonly string title;
        private readonly string defaultName;

        /// <summary>
        /// The extension, dialog name and flags are ignored in this stub, and no file dialog
        /// appears: ShowModal takes any typed line as the path. AutoCAD's dialog instead lists
        /// files filtered by the given extension.
        /// </summary>
        public OpenFileDialog(string title, string defaultName, string extension, string dialogName, OpenFileDialogFlags flags) {
            this.title = title;
            this.defaultName = defaultName;
        }

        public string Filename { get; private set; }

        /// <summary>Reads a path from the active document's input; an empty line cancels.</summary>
        public bool? ShowModal() {
            var editor = ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            editor.WriteMessage("\n{0} <{1}>: ", title, defaultName);
            string path = editor.ReadLine();
            if (string.IsNullOrEmpty(path)) {
                return false;
            }
            Filename = path;
            return true;
        }
    }
}

namespace Autodesk.AutoCAD.EditorInput {
    public enum PromptStatus {
        None = 5000,
        Error = -5001,
        Cancel = -5002,
        OK = 5100
    }

    public class PromptStringOptions {
        public PromptStringOptions(string message) {
            Message = message;
        }

        public string Message { get; set; }
        public bool AllowSpaces { get; set; }
        public string DefaultValue { get; set; }
    }

    public class PromptResult {
        internal PromptResult(PromptStatus status, string stringResult) {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class PromptEntityResult : PromptResult {
        internal PromptEntityResult(PromptStatus status, ObjectId objectId) : base(status, null) {
            ObjectId = objectId;
        }

        public ObjectId ObjectId { get; }
    }

    public class SelectionSet {
        private readonly ObjectId[] ids;

        internal SelectionSet(ObjectId[] ids) {
            this.ids = ids;
        }

        public ObjectId[] GetObjectIds() => (ObjectId[])ids.Clone();
    }

    public class PromptSelectionResult {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) {
            Status = status;
            Value = value;
        }

        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public class SelectionFilter {
        private readonly TypedValue[] values;

        public SelectionFilter(TypedValue[] value) {
            values = value;
        }

        internal bool Matches(Entity entity) => values.All(v =>
            v.TypeCode == (short)DxfCode.Start ? string.Equals(entity.DxfName, (string)v.Value, StringComparison.OrdinalIgnoreCase)
            : v.TypeCode != (short)DxfCode.LayerName || string.Equals(entity.Layer, (string)v.Value, StringComparison.OrdinalIgnoreCase));
    }

    public class Editor {
        private readonly Database database;
        private readonly TextReader input;

        internal Editor(Database database, TextReader input) {
            this.database = database;
            this.input = input;
        }

        internal string ReadLine() {
            string line = input.ReadLine();
            Console.Out.WriteLine(line);
            return line?.Trim();
        }

        public void WriteMessage(string message, params object[] parameter) {
            // Messages go to standard output here, not to AutoCAD's command-line window.
            Console.Out.Write(parameter.Length == 0 ? message : string.Format(message, parameter));
        }

        /// <summary>An empty line gives the default value when one is set, else status None; the
        /// end of input cancels.</summary>
        public PromptResult GetString(PromptStringOptions options) {
            WriteMessage("\n" + options.Message);
            // AllowSpaces is not consulted: the whole trimmed line is the answer. In AutoCAD, a
            // space ends the input unless AllowSpaces is set.
            string line = ReadLine();
            if (line == null) {
                return new PromptResult(PromptStatus.Cancel, null);
            }
            // An empty answer gives DefaultValue whenever it is set. AutoCAD uses DefaultValue
            // only when UseDefaultValue is also true.
            if (line.Length == 0) {
                return string.IsNullOrEmpty(options.DefaultValue)
                    ? new PromptResult(PromptStatus.None, "")
                    : new PromptResult(PromptStatus.OK, options.DefaultValue);
            }
            return new PromptResult(PromptStatus.OK, line);
        }

        /// <summary>"all" selects every entity of model space that matches the filter, a line of hex
        /// handles those of them that match.</summary>
        public PromptSelectionResult GetSelection(SelectionFilter filter) {
            WriteMessage("\nSelect objects: ");
            string line = ReadLine();
            if (line == null) {
                return new PromptSelectionResult(PromptStatus.Cancel, null);
            }
            var space = database.ModelSpace.Cast<ObjectId>().ToList();
            var ids = line.Equals("all", StringComparison.OrdinalIgnoreCase)
                ? space
                : line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(ParseHandle);
            var selected = ids.Where(id => space.Contains(id) && filter.Matches((Entity)id.Object)).Distinct().ToArray();
            if (selected.Length == 0) {
                return new PromptSelectionResult(PromptStatus.Error, null);
            }
            return new PromptSelectionResult(PromptStatus.OK, new SelectionSet(selected));
        }

        public PromptEntityResult GetEntity(string message) {
            WriteMessage(message);
            string line = ReadLine();
            if (line == null) {
                return new PromptEntityResult(PromptStatus.Cancel, ObjectId.Null);
            }
            ObjectId id = ParseHandle(line);
            return id.IsNull || id.IsErased || !(id.Object is Entity)
                ? new PromptEntityResult(PromptStatus.Error, ObjectId.Null)
                : new PromptEntityResult(PromptStatus.OK, id);
        }

        private ObjectId ParseHandle(string text) {
            long handle;
            return long.TryParse(text, System.Globalization.NumberStyles.HexNumber, null, out handle)
                ? database.GetObjectId(handle) : ObjectId.Null;
        }
    }
}
