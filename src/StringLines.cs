/*
 * Keeps the polylines read as StringLine objects in Lines and runs collection-wide work on them:
 * selection, redrawing, alignment-name deduplication and a four-pass cleanup. Select fills Lines
 * in one transaction, and Cleanup then erases, trims or redraws drawing entities and adds
 * split-off pieces back to Lines. Passes that compare neighbours order the lines by SurfaceNr
 * through GetLinesSorted, and the cross-section pass also needs a line flagged as centerline.
 * InfraCodings is passed to each StringLine as it is read, and it is reloaded from a text file or
 * a built-in table on construction and before every selection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;
using Microsoft.Win32;
using Novapoint.Environment.Wrapper;

namespace StringLineEditor
{
   class StringLines
   {
      internal enum SortOrder
      {
         FromLeftToRight = 0,
         FromEdgesToMiddle = 1
      }

      internal List<StringLine> Lines { get; private set; }
      internal Dictionary<string, string> InfraCodings { get; private set; }

      internal StringLines()
      {
         Lines = new List<StringLine>();
         ReadInfraCodings();
      }

      /// <summary>
      /// Returns the first flagged line in list order, or null when no line is flagged.
      /// </summary>
      internal StringLine Centerline
      {
         get
         {
            foreach (var line in Lines)
            {
               if (!line.IsCenterline) 
                  continue;
               return line;
            }

            return null;
         }
      }

      /// <summary>
      /// Returns all lines ordered by SurfaceNr. With numbers -2, 1, -1, 0 and 2, left to right
      /// gives -2, -1, 0, 1, 2. Edges to middle gives -2, -1, then 2, 1, 0, because zero joins the
      /// non-negative group and that group is sorted in descending order.
      /// </summary>
      internal List<StringLine> GetLinesSorted(SortOrder sortOrder)
      {
         var linesLeftToRight = new Dictionary<StringLine, int>();
         foreach (var line in Lines)
         {
            linesLeftToRight[line] = line.SurfaceNr;
         }

         var ints = linesLeftToRight.Values.ToList();
         switch (sortOrder)
         {
            case SortOrder.FromLeftToRight:
               ints.Sort();
               break;
            case SortOrder.FromEdgesToMiddle:
               var edgesLeft  = ints.Where(n => n < 0).ToList();
               var edgesRight = ints.Where(n => n >= 0).ToList();

               edgesLeft.Sort();
               edgesRight.Sort();
               edgesRight.Reverse();

               ints.Clear();
               ints.AddRange(edgesLeft);
               ints.AddRange(edgesRight);
               break;
            default:
               // A value outside the two members returns the live Lines list itself, not a copy.
               return Lines;
         } 

         var leftToRight = new List<StringLine>();
         foreach (var i in ints)
         {
            StringLine stringLine = null;
            foreach (var pair in linesLeftToRight)
            {
               if (pair.Value != i)
                  continue;

               stringLine = pair.Key;
               break;
            }

            leftToRight.Add(stringLine);
            // Removing the match lets the next equal number in ints pick another line with the
            // same SurfaceNr, so no line appears twice.
            linesLeftToRight.Remove(stringLine);
         }

         return leftToRight;
      }

      /// <summary>
      /// Ali_3 becomes Ali_4 and Ali becomes Ali_1. Ali_b becomes Ali_b_1 because its suffix is not
      /// a number. A null name starts from StringLine.alignmentNameDefault.
      /// </summary>
      private string GetNewAlignmentName(string name)
      {
         if (name == null)
            name = StringLine.alignmentNameDefault;
         if (!name.Contains('_'))
            return name + "_1";

         var i = name.LastIndexOf('_') + 1;
         var digits = name.Substring(i);
         int n;

         if (!int.TryParse(digits, out n))
            return name + "_1";

         return name.Substring(0, i) + (n + 1);
     }

      /// <summary>
      /// The first holder of a name keeps it, and later holders are renamed until the name is free,
      /// so three lines named A end up as A, A_1 and A_2. After 101 renames, _x is appended and the
      /// search stops.
      /// </summary>
      internal void FixDuplicateAlignmentNames()
      {
         var aliNames = new Dictionary<string, StringLine>();
         foreach (var line in Lines)
         {
            int i = 0;
            while (aliNames.ContainsKey(line.AlignmentName))
            {
               line.AlignmentName = GetNewAlignmentName(line.AlignmentName);
               if (++i <= 100)
                  continue;

               line.AlignmentName += "_x";
               break;
            }

            aliNames[line.AlignmentName] = line;
         }
      }

      /// <summary>
      /// Returns false only when selection returns null. Otherwise Lines is replaced by the
      /// selected polylines that StringLine.Read accepts, which can leave it empty while still
      /// returning true.
      /// </summary>
      internal bool Select(string prompt)
      {
         ReadInfraCodings();

         var objIds = Drawing.SelectObjects(prompt, "POLYLINE", null);
         if (objIds == null)
            return false;

         var doc = Application.DocumentManager.MdiActiveDocument;
         using (var trans = doc.Database.TransactionManager.StartTransaction())
         {
            Lines.Clear();
            foreach (ObjectId objId in objIds)
            {
               var line = new StringLine();
               if (line.Read(trans, objId, InfraCodings))
                  Lines.Add(line);
            }

            trans.Commit();
         }

         return true;
      }

      internal void Draw()
      {
         var doc = Application.DocumentManager.MdiActiveDocument;
         if (doc == null)
            return;

         using (var trans = doc.Database.TransactionManager.StartTransaction())
         {
            foreach (StringLine line in Lines)
            {
               line.Draw(trans);
            }

            trans.Commit();
         }
      }

      /// <summary>
      /// All enabled passes share one transaction that is committed at the end. Whole lines are
      /// removed before points, so the point passes work only on lines that are still in Lines.
      /// </summary>
      internal void Cleanup()
      {
         var doc = Application.DocumentManager.MdiActiveDocument;
         if (doc == null)
            return;

         if (!Settings.EditCleanupOptions())
            return;

         using (var trans = doc.Database.TransactionManager.StartTransaction())
         {
            RemoveDuplicateLines(trans);
            RemoveCoPlanarLines(trans);

            RemoveDuplicatePointsFromLines(trans);
            RemoveCoPlanarPointsFromLines(trans);

            trans.Commit();
         }
      }

      /// <summary>
      /// Runs in edges-to-middle order, so line1 is always at least as far from zero in SurfaceNr
      /// as any later line2 of the same sign. Only same-side pairs go to RemoveDuplicatePoints,
      /// which can trim line1 and return split-off pieces. A trimmed line that keeps two or more
      /// points is redrawn; otherwise it is queued for erasing.
      /// </summary>
      private void RemoveDuplicatePointsFromLines(Transaction tr)
      {
         if (!Settings.RemoveDuplicatePointsFromLines)
            return;

         var newLines = new List<StringLine>();
         var linesToRemove = new List<StringLine>();

         int nrOfPointsRemoved = 0;
         int nrOfLinesRemoved = 0;

         double tol = Settings.CleanupTolerance;
         var linesSorted = GetLinesSorted(SortOrder.FromEdgesToMiddle);
         for (int i = 0; i < linesSorted.Count; i++)
         {
            var line1 = linesSorted[i];
            if (linesToRemove.Contains(line1) || line1.IsCenterline)
               continue;

            for (int j = i + 1; j < linesSorted.Count; j++)
            {
               var line2 = linesSorted[j];
               if (!line1.IsOnSameSideAs(line2))
                  continue;

               int nrOfPoints = line1.Points.Count;
               List<StringLine> l;
               if (!line1.RemoveDuplicatePoints(line2, tol, out l))
                  continue;

               newLines.AddRange(l);
               // nrOfLinesRemoved counts changes, not erased lines.
               if (line1.Points.Count > 1)
               {
                  line1.Draw(tr);
                  nrOfLinesRemoved++;
                  nrOfPointsRemoved += nrOfPoints - line1.Points.Count;
               }
               else
               {
                  linesToRemove.Add(line1);
               }
            }
         }

         // Pieces join Lines only when drawing them yields an entity, yet every piece is counted
         // as added in the summary.
         foreach (var line in newLines)
         {
            var id = line.Draw(tr);
            if (!id.IsNull) 
               Lines.Add(line);
         }

         RemoveLines(tr, linesToRemove);

         Drawing.WriteLine("Pituustaitteiden siivouksessa poistettu {0} viivaa, lisätty {1} viivaa, poistettu {2} pistettä {3} viivasta.",
                    linesToRemove.Count, newLines.Count, nrOfPointsRemoved, nrOfLinesRemoved);
      }

      private void RemoveDuplicateLines(Transaction tr)
      {
         if (!Settings.RemoveDuplicateLines)
            return;

         var linesToRemove = new List<StringLine>();

         var linesLeftToRight = GetLinesSorted(SortOrder.FromLeftToRight);

         int numberOfLines = Lines.Count;
         for (int i = 1; i < numberOfLines; i++)
         {
            var line1 = linesLeftToRight[i];
            if (line1.IsCenterline)
               continue;

            var line0 = linesLeftToRight[i - 1];
            if (line0.IsCenterline)
            {
               if (i == 1)
                  continue;

               line0 = linesLeftToRight[i - 2];
            }

            if (line1.IsEqualTo(line0, Settings.CleanupTolerance))
               linesToRemove.Add(line1);
         }

         RemoveLines(tr, linesToRemove);

         Drawing.WriteLine("Poistettiin {0} toisen kanssa samanlaista viivaa.", linesToRemove.Count);
      }

      /// <summary>
      /// Centerline lines are skipped, so no cleanup pass erases the centerline.
      /// </summary>
      private void RemoveLines(Transaction tr, List<StringLine> linesToRemove)
      {
         foreach (var line2Remove in linesToRemove)
         {
            if (line2Remove.IsCenterline)
               continue;

            line2Remove.EraseFromDwg(tr);
            Lines.Remove(line2Remove);
         }
      }

      /// <summary>
      /// Every line except the first and last in left-to-right order is tested with IsCoPlanarWith
      /// against two neighbours. The left neighbour is found by walking back past queued lines,
      /// stopping at the first unqueued line or at the start, so a run of removals is judged
      /// against the last kept line. The right neighbour is always the next line.
      /// </summary>
      private void RemoveCoPlanarLines(Transaction tr)
      {
         if (!Settings.RemoveCoPlanarLines)
            return;

         var linesToRemove = new List<StringLine>();

         var linesLeftToRight = GetLinesSorted(SortOrder.FromLeftToRight);

         int numberOfLines = Lines.Count;
         for (int i = 1; i < numberOfLines - 1; i++)
         {
            var line1 = linesLeftToRight[i];
            if (line1.IsCenterline)
               continue;

            StringLine line0 = null;
            for (int j = i - 1; j >= 0; j--)
            {
               line0 = linesLeftToRight[j];
               if (!linesToRemove.Contains(line0))
                  break;
            }
            if (line0 == null)
               continue;

            var line2 = linesLeftToRight[i + 1];
            if (line1.IsCoPlanarWith(line0, line2, Settings.CleanupTolerance))
               linesToRemove.Add(line1);
         }

         RemoveLines(tr, linesToRemove);

         Drawing.WriteLine("Poistettiin {0} viivaa joissa ei poikkisuuntaista taitetta.", linesToRemove.Count);
      }

      /// <summary>
      /// At each centerline point k, every other line is projected along the centerline tangent at
      /// k. This gives an offset del and the index of the line's matching point, and the centerline
      /// itself enters with offset 0 and index k. Lines whose tangent or projection fails are left
      /// out of that section.
      /// </summary>
      private void RemoveCoPlanarPointsFromLines(Transaction tr)
      {
         if (!Settings.RemoveCoPlanarPointsFromLines)
            return;

         StringLine centerline = Centerline;
         if (centerline == null)
         {
            Drawing.WriteLine("Poikkitaitteiden siivousta ei tehty, keskilinja ei ollut valittuna.");
            return;
         }

         var pointsToRemove = new Dictionary<StringLine, Dictionary<int, bool>>();

         int k = 0;
         var tol = Settings.CleanupTolerance;
         foreach (var keskiPiste in centerline.Points)
         {
            // Keyed by -del, so the section runs from the largest offset to the smallest. A line
            // whose offset is already present is left out, and the earlier line in Lines keeps
            // that slot.
            var projectionsOnLine = new SortedDictionary<double, ProjectionOnLine>();
            foreach (var line in Lines)
            {
               var ptIndex = -1;
               double del = 0;

               if (line.IsCenterline)
               {
                  ptIndex = k;
               }
               else
               {
                  double tangentAngle;
                  if (!centerline.GetTangentAt(k, out tangentAngle))
                     continue;
                  if (!line.GetProjection(keskiPiste, tangentAngle, tol, out del, out ptIndex))
                     continue;
               }

               if (projectionsOnLine.ContainsKey(-del))
                  continue;

               projectionsOnLine[-del] = new ProjectionOnLine(line, ptIndex);
            }
            k++;

            // Fewer than three entries leave no interior point to test.
            if (projectionsOnLine.Count < 3)
               continue;

            var sortedPt = projectionsOnLine.Values.ToList();
            // i1 is the last kept point. Candidate i2 is marked when it lies on the segment from
            // i1 to i2+1; otherwise i2 becomes the new anchor. With offsets 8, 5, 2 and 0, if 5
            // lies on the segment from 8 to 2 it is marked, and 2 is then tested between 8 and 0.
            // The centerline resets the anchor and is never marked, and the outermost points are
            // never candidates.
            int i1 = 0;
            for (int i2 = 1; i2 < sortedPt.Count - 1; i2++)
            {
               StringLine line2 = sortedPt[i2].Line;
               if (line2.IsCenterline)
               {
                  i1 = i2;
                  continue;
               }

               var pt0 = sortedPt[i2].Point;
               var pt1 = sortedPt[i1].Point;
               var pt2 = sortedPt[i2+1].Point;
               int ptIndex = sortedPt[i2].PtIndex;

               Dictionary<int, bool> coPlanarPointsOnLine;
               if (!pointsToRemove.TryGetValue(line2, out coPlanarPointsOnLine))
                  coPlanarPointsOnLine = new Dictionary<int, bool>();

               if (StringLine.IsOnLineSegment(pt0, pt1, pt2, tol))
               {
                  coPlanarPointsOnLine[ptIndex] = true;
               }
               else
               {
                  i1 = i2;
               }

               // Stored back every time because a newly created set is not yet in the dictionary.
               // One set collects marks from all sections.
               pointsToRemove[line2] = coPlanarPointsOnLine;
            }
         }

         var newLines = new List<StringLine>();
         var linesToRemove = new List<StringLine>();

         int nrOfPointsRemoved = 0;
         int nrOfLinesRemoved = 0;

         foreach (var pair in pointsToRemove)
         {
            var line = pair.Key;

            if (line.IsCenterline)
               continue;

            var pointsOnLine = pair.Value;
            int nrOfPoints = line.Points.Count;
            List<StringLine> l;
            if (!line.RemoveDuplicatePoints(pointsOnLine, tol, out l))
               continue;

            newLines.AddRange(l);

            if (line.Points.Count > 1)
            {
               line.Draw(tr);
               nrOfLinesRemoved++;
               nrOfPointsRemoved += nrOfPoints - line.Points.Count;
            }
            else
            {
               linesToRemove.Add(line);
            }
         }

         RemoveLines(tr, linesToRemove);

         foreach (var line in newLines)
         {
            var id = line.Draw(tr);
            if (!id.IsNull)
               Lines.Add(line);
         }

         Drawing.WriteLine("Poikkitaitteiden siivouksessa poistettu {0} viivaa, lisätty {1} viivaa, poistettu {2} pistettä {3} viivasta.",
                    linesToRemove.Count, newLines.Count, nrOfPointsRemoved, nrOfLinesRemoved);
      }

      /// <summary>
      /// Looks for StringLines.txt in the user's Personal folder first. It then tries a schemas
      /// folder under the RootDirectory value of the FinnishValuePack key, found below the path
      /// from NpEnviro.GetRegistryKey. RootDirectory is joined without a separator, so that path
      /// only resolves when the value ends in a backslash. With no file, or nothing read, the
      /// built-in table below is used.
      /// </summary>
      internal void ReadInfraCodings()
      {
         const string stringLinesFile = "StringLines.txt";
         var codingsFile = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + stringLinesFile;
         if (!File.Exists(codingsFile))
            codingsFile = null;

         if (codingsFile == null)
         {
            var regKey = NpEnviro.GetRegistryKey();
            var valuePackKey = Registry.LocalMachine.OpenSubKey(regKey + "\\" + "FinnishValuePack");
            if (valuePackKey != null)
            {
               var rootDirectory = valuePackKey.GetValue("RootDirectory");
               codingsFile = rootDirectory != null ? rootDirectory.ToString() : null;
               if (codingsFile != null)
               {
                  codingsFile += "schemas\\" + stringLinesFile;
                  if (!File.Exists(codingsFile))
                     codingsFile = null;
               }
               valuePackKey.Close();
            }
         }

         if (codingsFile != null && ReadInfraCodingsFile(codingsFile))
            return;

         InfraCodings = new Dictionary<string, string>
                           {
                              {"122", "Päällysteen reuna"},
                              {"123", "Sisäluiskan yläreuna"},
                              {"124", "Sisäluiskan alareuna"},
                              {"126", "Ulkoluiskan yläreuna"},
                              {"127", "Pinnan taite"},
                              {"130", "Reunatuki korkeus alapuolelta"},
                              {"131", "Reunatuki korkeus yläpuolelta"},
                              {"134", "Vallin yläreuna"},
                              {"135", "Vallin alareuna"},
                              {"140", "Ojan reuna"},
                              {"141", "Ojan pohja"},
                              {"142", "Ulkoluiskan taite (näkemäleikkaus)"},
                              {"150", "Rakenneluiskan alareuna"},
                              {"151", "Rakenneluiskan yläreuna"},
                              {"153", "Päällysrakenteen pohjan kulma"},
                              {"155", "Kaivannon alareuna"},
                              {"156", "Kaivannon yläreuna"},
                              {"192", "Kallioleikkaus alareuna"},
                              {"193", "Kallioleikkaus yläreuna"},
                              {"194", "Kallioleikkauksen taite"},
                              {"195", "Kalliohyllyn ja maaleikkauksen raja"},
                              {"196", "Kalliokaivannon alareuna"},
                              {"197", "Kalliokaivannon yläreuna"}
                           };
      }

      /// <summary>
      /// Text before the first space is the code and the rest is its description, so a line "127
      /// Edge" maps 127 to Edge. Lines starting with a semicolon, lines of two characters or less,
      /// and lines with no space or a leading space are ignored. A repeated code keeps its last
      /// description. A read error or an empty result returns false, and the caller then replaces
      /// any partly read table with the built-in one.
      /// </summary>
      private bool ReadInfraCodingsFile(string fileName)
      {
         FileStream fs = null;
         try
         {
            fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);

            var reader = new StreamReader(fs, Encoding.Default);
            var line = reader.ReadLine();
            InfraCodings = new Dictionary<string, string>();

            while (line != null)
            {
               if (!line.StartsWith(";") && line.Length > 2)
               {
                  var i = line.IndexOf(" ");
                  if (i > 0)
                     InfraCodings[line.Substring(0, i)] = line.Substring(i + 1);
               }

               line = reader.ReadLine();
            }
         }
         catch (System.Exception ex)
         {
            Drawing.WriteLine("Failed reading InfraCodings mapping file {0} : {1}", fileName, ex.Message);
            return false;
         }
         finally
         {
            if (fs != null)
               fs.Close();
         }

         if (InfraCodings.Count == 0)
            return false;

         return true;
      }  
   }
}
