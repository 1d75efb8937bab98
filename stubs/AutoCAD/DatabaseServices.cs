// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices and Colors: an in-memory drawing with
// layers, model space, lines, 3D faces and 3D polylines, holding only the members the plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Colors {
    public enum ColorMethod {
        ByAci = 195
    }

    public class Color {
        private Color(short colorIndex) {
            ColorIndex = colorIndex;
        }

        public short ColorIndex { get; }

        /// <summary>
        /// The color method is ignored and only the index is kept, so every color in this stub is
        /// an index color.
        /// </summary>
        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex) {
            if (colorIndex < 0 || colorIndex > 256) {
                throw new ArgumentOutOfRangeException(nameof(colorIndex));
            }
            return new Color(colorIndex);
        }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices {
    public enum OpenMode {
        ForRead = 0,
        ForWrite = 1
    }

    public enum DxfCode {
        Start = 0,
        LayerName = 8
    }

    public enum Poly3dType {
        SimplePoly = 0
    }

    public struct ObjectId {
        internal ObjectId(DBObject obj) {
            Object = obj;
        }

        internal DBObject Object { get; }

        public static ObjectId Null => new ObjectId();
        public bool IsNull => Object == null;
        public bool IsValid => Object != null;
        public bool IsErased => Object != null && Object.IsErased;
    }

    public class ObjectIdCollection : List<ObjectId> { }

    public struct TypedValue {
        public TypedValue(int typeCode, object value) {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }
        public object Value { get; }
    }

    public class ResultBuffer {
        private readonly TypedValue[] values;

        public ResultBuffer(params TypedValue[] values) {
            this.values = values;
        }

        public TypedValue[] AsArray() => (TypedValue[])values.Clone();
    }

    public class DBObject {
        public ObjectId ObjectId { get; internal set; }
        public long Handle { get; internal set; }
        public bool IsErased { get; private set; }
        public ResultBuffer XData { get; set; }
        internal Database Database { get; set; }

        public void Erase() => IsErased = true;

        /// <summary>
        /// Open modes are not enforced in this stub: UpgradeOpen does nothing, and objects fetched
        /// ForRead can be changed or erased. AutoCAD throws eNotOpenForWrite when an object opened
        /// for read is modified.
        /// </summary>
        public void UpgradeOpen() { }
    }

    public abstract class Entity : DBObject {
        private string layer = "0";

        /// <summary>The name that selection filters and drawing files give the entity.</summary>
        public abstract string DxfName { get; }

        /// <summary>A resident entity's layer is created in its database when missing.</summary>
        public string Layer {
            get => layer;
            set {
                layer = value;
                // Naming a layer that does not exist creates it here. In AutoCAD, setting Layer on
                // a database-resident entity to an undefined layer throws eKeyNotFound.
                Database?.GetOrAddLayer(value);
            }
        }

        public ObjectId LayerId {
            get => Database == null ? ObjectId.Null : Database.GetOrAddLayer(layer).ObjectId;
            set => Layer = ((LayerTableRecord)value.Object).Name;
        }

        public virtual void SetLayerId(ObjectId layerId, bool doSubents) => LayerId = layerId;

        public void RecordGraphicsModified(bool setModified) { }
    }

    public class Line : Entity {
        public Line(Point3d start, Point3d end) {
            StartPoint = start;
            EndPoint = end;
        }

        public override string DxfName => "LINE";
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }
    }

    public class Face : Entity {
        private readonly Point3d[] vertices;

        public Face(Point3d pt0, Point3d pt1, Point3d pt2, Point3d pt3) {
            vertices = new[] { pt0, pt1, pt2, pt3 };
        }

        /// <summary>
        /// The third point doubles as the fourth vertex, and the edge visibility flags are ignored
        /// in this stub. AutoCAD stores those flags on the face.
        /// </summary>
        public Face(Point3d pt0, Point3d pt1, Point3d pt2, bool e0, bool e1, bool e2, bool e3)
            : this(pt0, pt1, pt2, pt2) { }

        public override string DxfName => "3DFACE";

        public Point3d GetVertexAt(short index) => vertices[index];
    }

    public class PolylineVertex3d : Entity {
        public PolylineVertex3d(Point3d position) {
            Position = position;
        }

        public override string DxfName => "VERTEX";
        public Point3d Position { get; set; }
    }

    /// <summary>Enumerates the ids of its vertices that are not erased, in order.</summary>
    public class Polyline3d : Entity, IEnumerable {
        private readonly List<PolylineVertex3d> vertices = new List<PolylineVertex3d>();

        /// <summary>
        /// The type and closed arguments are ignored, so the polyline is always open here. AutoCAD
        /// closes it when closed is true.
        /// </summary>
        public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed) {
            foreach (Point3d pt in vertices) {
                this.vertices.Add(new PolylineVertex3d(pt));
            }
        }

        public override string DxfName => "POLYLINE";

        internal IEnumerable<PolylineVertex3d> Vertices => vertices.Where(v => !v.IsErased);

        public IEnumerator GetEnumerator() => Vertices.Select(v => v.ObjectId).ToList().GetEnumerator();

        public ObjectId AppendVertex(PolylineVertex3d vertex) {
            vertex.Layer = Layer;
            vertices.Add(vertex);
            Database?.Add(vertex);
            return vertex.ObjectId;
        }

        public override void SetLayerId(ObjectId layerId, bool doSubents) {
            base.SetLayerId(layerId, doSubents);
            foreach (var vertex in vertices) {
                vertex.Layer = Layer;
            }
        }

        internal void AddVerticesTo(Database db) {
            foreach (var vertex in vertices) {
                db.Add(vertex);
            }
        }
    }

    public class LayerTableRecord : DBObject {
        public string Name { get; set; }
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
    }

    /// <summary>Layer names are compared case-insensitively.</summary>
    public class LayerTable : DBObject, IEnumerable {
        private readonly Dictionary<string, LayerTableRecord> layers =
            new Dictionary<string, LayerTableRecord>(StringComparer.OrdinalIgnoreCase);

        public bool Has(string name) => layers.ContainsKey(name);

        public ObjectId this[string name] => layers[name].ObjectId;

        public ObjectId Add(LayerTableRecord record) {
            SymbolUtilityServices.ValidateSymbolName(record.Name, false);
            layers.Add(record.Name, record);
            Database.Add(record);
            return record.ObjectId;
        }

        public IEnumerator GetEnumerator() => layers.Values.GetEnumerator();
    }

    public class BlockTableRecord : DBObject, IEnumerable {
        private readonly List<Entity> entities = new List<Entity>();

        public ObjectId AppendEntity(Entity entity) {
            Database.Add(entity);
            entity.Layer = entity.Layer;
            (entity as Polyline3d)?.AddVerticesTo(Database);
            entities.Add(entity);
            return entity.ObjectId;
        }

        /// <summary>The ids of the entities that are not erased.</summary>
        public IEnumerator GetEnumerator() => entities.Where(e => !e.IsErased).Select(e => e.ObjectId).ToList().GetEnumerator();
    }

    public class Database {
        private readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        private long nextHandle = 1;
        private readonly LayerTable layerTable = new LayerTable();
        private readonly BlockTableRecord modelSpace = new BlockTableRecord();

        public Database() {
            Add(layerTable);
            Add(modelSpace);
            GetOrAddLayer("0");
            TransactionManager = new TransactionManager();
        }

        public TransactionManager TransactionManager { get; }
        public ObjectId LayerTableId => layerTable.ObjectId;
        internal BlockTableRecord ModelSpace => modelSpace;
        internal LayerTable Layers => layerTable;

        /// <summary>Gives the object the handle asked for when it is free, else the next one.</summary>
        internal void Add(DBObject obj, long handle = 0) {
            if (obj.Database != null) {
                return;
            }
            if (handle <= 0 || objects.ContainsKey(handle)) {
                handle = nextHandle;
            }
            nextHandle = Math.Max(nextHandle, handle + 1);
            obj.Database = this;
            obj.Handle = handle;
            obj.ObjectId = new ObjectId(obj);
            objects[handle] = obj;
        }

        internal LayerTableRecord GetOrAddLayer(string name) {
            if (!layerTable.Has(name)) {
                layerTable.Add(new LayerTableRecord { Name = name });
            }
            return (LayerTableRecord)layerTable[name].Object;
        }

        /// <summary>The object with the given handle, or ObjectId.Null.</summary>
        public ObjectId GetObjectId(long handle) =>
            objects.TryGetValue(handle, out DBObject obj) ? obj.ObjectId : ObjectId.Null;
    }

    public class TransactionManager {
        public Transaction StartTransaction() => new Transaction();
    }

    /// <summary>
    /// Transactions do nothing in this stub: changes take effect at once and stay even when the
    /// transaction is disposed without Commit. AutoCAD aborts an uncommitted transaction on Dispose
    /// and undoes its changes.
    /// </summary>
    public class Transaction : IDisposable {
        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) {
            if (id.IsNull) {
                throw new ArgumentNullException(nameof(id));
            }
            if (id.IsErased && !openErased) {
                throw new InvalidOperationException("eWasErased");
            }
            return id.Object;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }

        public void Commit() { }

        public void Dispose() { }
    }

    public static class SymbolUtilityServices {
        private static readonly char[] invalidChars = "<>/\\\":;?*|,=`".ToCharArray();

        public static ObjectId GetBlockModelSpaceId(Database db) => db.ModelSpace.ObjectId;

        public static void ValidateSymbolName(string name, bool allowVerticalBar) {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(invalidChars) >= 0) {
                throw new ArgumentException("eInvalidInput: " + name);
            }
        }
    }
}
