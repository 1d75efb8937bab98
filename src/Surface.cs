/*
 * Holds a triangulated surface as a point table plus triangles that refer to points by integer
 * index. Select resets the tables and reads each 3DFACE through ReadTriangle, which merges
 * vertices with equal XY keys and takes InfraCode and Name from the first suitable layer name.
 * Draw writes the triangles back as faces on a layer built from those two values. AddPoint with
 * text coordinates fills the same point table by explicit id, and IntersectsLine tests a segment
 * against the triangles.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;

namespace StringLineEditor
{
   internal class Surface : Drawing
   {
      /// <summary>
      /// Last index handed out by AddPoint(Point3d). Select resets it, so face points are numbered
      /// from 1.
      /// </summary>
      private int pointIndex;
      private List<Triangle>            triangles  = new List<Triangle>();
      private Dictionary<int, Point3d>  points     = new Dictionary<int, Point3d>();
      private Dictionary<int, Point3d>  chkPoints  = new Dictionary<int, Point3d>();
      private Dictionary<string, int>   ptIndexes  = new Dictionary<string, int>();
      private Dictionary<string, int>   chkPtIndexes = new Dictionary<string, int>();

      internal string   InfraCode  { get; set; }
      internal string   Name       { get; set; }

      internal List<Triangle> Triangles
      {
         get { return triangles; }
         set { triangles = value; }
      }

      internal Dictionary<int, Point3d> Points
      {
         get { return points; }
         set { points = value; }
      }

      internal int NumTriangles { get { return triangles.Count; } }
      internal int NumPoints    { get { return points.Count; } }

      /// <summary>
      /// InfraCode 127 and Name Road give T00127_Road, and a null InfraCode gives T11_Road. A name
      /// rejected by ValidateSymbolName falls back to T00127_line.
      /// </summary>
      private string LayerName
      {
         get
         {
            var ic = InfraCode == null ? "11" : InfraCode.PadLeft(5,'0');
            var name = string.Format("T{0}_{1}", ic, Name);
            try
            {
               SymbolUtilityServices.ValidateSymbolName(name, false);
            }
            catch
            {
               name = string.Format("T{0}_line", ic);
            }

            return name;
         }
      }

      /// <summary>
      /// Returns false only when selection returns null. Faces that are not Face objects, or that
      /// give an invalid triangle, are counted and reported; the rest are kept.
      /// </summary>
      internal bool Select(string prompt)
      {
         var objIds = SelectObjects(prompt, "3DFACE", null);
         if (objIds == null)
            return false;

         var doc = Application.DocumentManager.MdiActiveDocument;
         using (var trans = doc.Database.TransactionManager.StartTransaction())
         {
            triangles.Clear();
            points.Clear();
            ptIndexes.Clear();
            pointIndex = 0;
            InfraCode = null;
            Name = null;
            var nrOfFailedTriangles = 0;
            foreach (ObjectId objId in objIds)
            {
               if (ReadTriangle(trans, objId))
                  continue;

               nrOfFailedTriangles++;
            }

            trans.Commit();

            if (nrOfFailedTriangles > 0)
               WriteLine("Hylättiin {0} virheellistä kolmiota.", nrOfFailedTriangles);
         }

         return true;
      }

      internal bool Draw()
      {
         if (NumTriangles < 1)
            return false;

         var doc = Application.DocumentManager.MdiActiveDocument;
         if (doc == null)
            return false;

         using (var trans = doc.Database.TransactionManager.StartTransaction())
         {
            var layerId = CreateLayer(LayerName, trans, 253);
            if (layerId.IsNull)
               return false;

            foreach (var triangle in triangles)
            {
               var properIndexes = true;
               var pts = new List<Point3d>(3);
               foreach (var idx in triangle.Indexes)
               {
                  Point3d pt;
                  if (!points.TryGetValue(idx, out pt))
                  {
                     properIndexes = false;
                     break;
                  }
                  // X and Y of each stored point are exchanged when drawn, the same Y,X order that
                  // AddPoint uses in its duplicate report.
                  pts.Add(new Point3d(pt.Y, pt.X, pt.Z));
               }

               // Triangles that refer to a missing point are skipped.
               if (!properIndexes)
                  continue;

               var face = new Face(pts[0], pts[1], pts[2], true, true, true, true);

               AddToModelSpace(trans, layerId, face);
            }

            trans.Commit();
         }

         return true;
      }

      internal enum IntersectionMode
      {
         NoIntersect = 0,
         IntersectsAtStart,
         IntersectsAtEnd,
         ExtendsAtStart,
         ExtendsAtEnd
      }

      /// <summary>
      /// Returns on the first triangle hit, in list order. The segment itself is tried first, and
      /// the nearer end names the result. The segment is then lengthened past pt2, and then before
      /// pt1. With pt1 at 0,0,0, pt2 at 10,0,0 and the default 100, those runs reach 110,0,0 and
      /// start at -100,0,0.
      /// </summary>
      internal IntersectionMode IntersectsLine(Point3d pt1, Point3d pt2, out Point3d intersectionPt, double extensionDistance = 100.0)
      {
         var extend = (pt2 - pt1).GetNormal()*extensionDistance;

         intersectionPt = new Point3d();
         foreach (var triangle in triangles)
         {
            var properIndexes = true;
            var pts = new List<Point3d>(3);
            foreach (var idx in triangle.Indexes)
            {
               Point3d pt;
               if (!points.TryGetValue(idx, out pt))
               {
                  properIndexes = false;
                  break;
               }
               pts.Add(pt);
            }

            if (!properIndexes)
               continue;

            if (Triangle.IntersectWithLine(pt1, pt2, pts, out intersectionPt))
               return intersectionPt.DistanceTo(pt1) < intersectionPt.DistanceTo(pt2) 
                  ? IntersectionMode.IntersectsAtStart
                  : IntersectionMode.IntersectsAtEnd;
            
            if (Triangle.IntersectWithLine(pt1, pt2+extend, pts, out intersectionPt))
               return IntersectionMode.ExtendsAtEnd;
            
            if (Triangle.IntersectWithLine(pt1-extend, pt2, pts, out intersectionPt))
               return IntersectionMode.ExtendsAtStart;
         }
         return IntersectionMode.NoIntersect;
      }

      /// <summary>
      /// Needs an integer id and exactly three space-separated numbers in invariant culture;
      /// otherwise it returns false. When the tolerance is above 1e-7, a stored point within it in
      /// X and Y is reported. The new point is still stored and replaces any point with the same
      /// id.
      /// </summary>
      internal bool AddPoint(string id, string imCoords, double checkTolerance)
      {
         if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(imCoords))
            return false;

         int nr;
         if (!Int32.TryParse(id, out nr))
            return false;

         var delimiter = new[] {' '};
         var coords = imCoords.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
         if (coords.Length != 3)
            return false;

         var values = new double[3];
         for (var i = 0; i < 3; i++)
         {
            double d;
            if (!Double.TryParse(coords[i], NumberStyles.Any, CultureInfo.InvariantCulture, out d))
               return false;

            values[i] = d;
         }

         var pt = new Point3d(values);

         if (checkTolerance > 0.0000001)
         {
            var chk = FindPoint(pt, checkTolerance, nr);
            if (chk >= 0)
            {
               var cv = chkPoints[chk];
               WriteLine("Dulikaattipiste pintamallissa : " + pt.Y + "," + pt.X + "," + pt.Z + " -- " + cv.Y + "," + cv.X + "," + cv.Z + " ero = " + (pt.DistanceTo(cv)) + " m.");
            }
         }

         points[nr] = pt;

         return true;
      }

      /// <summary>
      /// An existing XY key returns its index, so the first vertex's Z is kept for every face that
      /// shares that position.
      /// </summary>
      private int AddPoint(Point3d pt)
      {
         var xyIndex = GetCoordinateIndex(pt);
         int idx;
         if (ptIndexes.TryGetValue(xyIndex, out idx))
            return idx;

         points[++pointIndex] = pt;
         ptIndexes[xyIndex] = pointIndex;

         return pointIndex;
      }

      /// <summary>
      /// Returns the id of the first checked point within tol in both X and Y, ignoring Z.
      /// Otherwise it records pt under nr and returns -1.
      /// </summary>
      private int FindPoint(Point3d pt, double tol, int nr)
      {
         foreach (var p in chkPoints)
         {
            if (Math.Abs(pt.X - p.Value.X) >= tol)
               continue;
            if (Math.Abs(pt.Y - p.Value.Y) >= tol)
               continue;

            return p.Key;
         }

         chkPoints[nr] = pt;
         return -1;
      }

      private int FindPoint(Point3d pt, int nr)
      {
         var xyIndex = GetCoordinateIndex(pt);
         int idx;
         if (chkPtIndexes.TryGetValue(xyIndex, out idx))
            return idx;

         chkPtIndexes[xyIndex] = nr;
         return -1;
      }

      /// <summary>
      /// X 123456.7894 becomes 123456789 thousandths, and then 23456789 after the modulo. Values
      /// are truncated, not rounded, so 1.0004 and 1.0009 share a key while 0.9999 and 1.0001 do
      /// not.
      /// </summary>
      private string GetCoordinateIndex(Point3d pt)
      {
         var x = (int)(((long)(pt.X * 1000)) % 100000000);
         var y = (int)(((long)(pt.Y * 1000)) % 100000000);
         return x.ToString() + "_" + y.ToString();
      }

      /// <summary>
      /// Opens the face even on a locked layer and adds its vertices before checking
      /// Triangle.IsValid, so a rejected triangle still leaves its points. InfraCode is parsed from
      /// characters 2 to 6 of the layer name, and Name is the part between the first and any second
      /// underscore. Each is set only while still empty, so T00127_Road gives 127 and Road.
      /// </summary>
      internal bool ReadTriangle(Transaction tr, ObjectId objId)
      {
         var face = tr.GetObject(objId, OpenMode.ForRead, false, true) as Face;
         if (face == null)
            return false;

         int[] idx = new int[3];
         for (short i = 0; i < 3; i++)
         {
            idx[i] = AddPoint(face.GetVertexAt(i));
         }

         var tri = new Triangle(idx);
         if (tri.IsValid) 
            triangles.Add(tri);
         else
            return false;

         var layerName = face.Layer;

         if (string.IsNullOrEmpty(InfraCode) && layerName.Length >= 6)
         {
            int nr;
            if (Int32.TryParse(layerName.Substring(1, 5), out nr))
               InfraCode = nr.ToString();
         }

         if (string.IsNullOrEmpty(Name))
         {
            var a = layerName.Split('_');
            if (a.Length > 1)
               Name = a[1];
         }

         return true;
      }

      /// <summary>
      /// Removes earlier triangles that have a similar later triangle, so the last copy in each
      /// group is kept. Returns the number of triangles removed.
      /// </summary>
      internal int FixDuplicates()
      {
         // The count change is returned rather than the size of removeList, since a triangle
         // similar to several later ones is added to removeList more than once.
         int num = triangles.Count;
         if (num < 2)
            return 0;

         var removeList  = new List<Triangle>();
         for (int i = 0; i < num; i++)
         {
            var t0 = triangles[i];

            for (int j = i + 1; j < num; j++)
            {
               var t1 = triangles[j];
               
               if (t0.IsSimilar(t1))
                  removeList.Add(t0);
            }
         }

         foreach (var triangle in removeList)
         {
            triangles.Remove(triangle);
         }

         return num - triangles.Count;
      }
   }
}
