/*
 * AutoCAD commands that move surface data between InfraModel files and the drawing, and edit
 * string lines, 3DFace triangles and cross-section polylines. Each command takes the active
 * document and stops if there is none. It then gathers input through the Drawing prompts and
 * selections, and hands the work to InfraModelFile, StringLines, Surface or CrossSectionLine.
 * Commands that edit entities do so inside one transaction, which is committed after the whole
 * loop. Export loads a base file, edits the options, selects lines and triangles, writes both and
 * saves.
 */
using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;

using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.EditorInput;
using System.Windows.Forms;

namespace StringLineEditor {
  /// <summary>
  /// Holds only static command handlers, and no state is kept between commands.
  /// </summary>
  public class MILEREXCommands {
    #region Import commands

    /// <summary>
    /// Read string lines from InfraModel3 file and draw them in Autocad.
    /// The strings are marked as XData in the drawing.
    /// </summary>
    [CommandMethod("MILEREXImportStrings")]
    static public void ImportStrings() {
      // MdiActiveDocument is null when no drawing is active, and each command returns at once in
      // that case.
      Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
      if (doc == null)
        return;

      InfraModelFile xmlFile = new InfraModelFile();

      // A false result ends the command with no message written here.
      if (!xmlFile.Load("Luettava InfraModel-tiedosto")) {
        return;
      }

      // Only a null result counts as a file without breaklines.
      StringLines stringLines = xmlFile.ReadSourceDataLines();

      if (stringLines == null) {
        Drawing.WriteLine("No surface breaklines in file.");
        return;
      }
      stringLines.Draw();
      Drawing.WriteLine("{0} taiteviivaa piirrettiin kuvaan.", stringLines.Lines.Count);
    }

    /// <summary>
    /// Read surface triangles from InfraModel3 xml-file and draw them in Autocad
    /// </summary>
    [CommandMethod("MILEREXImportSurface")]
    static public void ImportSurface() {
      Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
      if (doc == null)
        return;


      InfraModelFile xmlFile = new InfraModelFile();

      if (!xmlFile.Load("Luettava InfraModel-tiedosto")) {
        return;
      }

      //Read surface, turn on fix Direction and turn off duplicate point check
      Surface surface;
      if (!xmlFile.ReadSurface(out surface, true, 0.0)) {
        Drawing.WriteLine("No surface in file.");
        return;
      }

      surface.Draw();
      Drawing.WriteLine("{0} kolmiota ja {1} pistettä piirrettiin kuvaan.", surface.NumTriangles, surface.NumPoints);
    }

    /// <summary>
    /// Read surface triangles from InfraModel3 xml-file and draw them in Autocad. Option to remove duplicate points
    /// </summary>
    [CommandMethod("MILEREXImportSurfaceWithCheck")]
    static public void ImportSurfaceWithCheck() {
      Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
      if (doc == null)
        return;

      InfraModelFile xmlFile = new InfraModelFile();

      if (!xmlFile.Load("Luettava InfraModel-tiedosto")) {
        return;
      }

      Double? tol = Drawing.PromptForValue("Anna duplikaattipisteiden tarkistuksen toleranssi m : ", 0.001);

      // A null value from the prompt stops the command before the surface is read.
      if(tol == null) {
        Drawing.WriteLine("Virheellinen toleranssin arvo.");
        return;
      }

      //Read surface, turn on fix Direction and turn on duplicate point check
      Surface surface;
      // The tolerance the user typed replaces the 0.0 used by ImportSurface, and that is the only
      // difference between the two commands.
      if (!xmlFile.ReadSurface(out surface, true, tol.Value)) {
        Drawing.WriteLine("No surface in file.");
        return;
      }

      surface.Draw();
      Drawing.WriteLine("{0} kolmiota ja {1} pistettä piirrettiin kuvaan.", surface.NumTriangles, surface.NumPoints);
    }


    /// <summary>
    /// Remove unnecessary vertices from selected string lines. 
    /// </summary>
    [CommandMethod("MILEREXStringsCleanup")]
    static public void StringsCleanup() {
      Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
      if (doc == null)
        return;

      
      StringLines stringLines = new StringLines();

      // Cleanup is called with no options from this command.
      if (!stringLines.Select("Valitse siivottavat taiteviivat : ")) {
        Drawing.WriteLine("Selection failed.");
        return;
      }

      stringLines.Cleanup();
    }


    /// <summary>
    /// Extend or cut off lines that end near the triangles selected.
    /// </summary>
    [CommandMethod("MILEREXExtendLinesToSurface")]
    static public void ExtendLinesToSurface() {
      Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
      if (doc == null)
        return;

      //Select triangles 
      Surface surface = new Surface();
      // The surface holds only the triangles picked here, and the lines are tested against just
      // these.
      if (!surface.Select("Valitse 3DFace-kolmiot joihin jatketaan/katkaistaan : ")) {
        Drawing.WriteLine("Ei valittu kolmioita.");
        return;
      }

      //Select lines to extend/cut
      ObjectId[] ids = Drawing.SelectObjects("Valitse jatkettavat/katkaistavat line-viivat : ", "LINE", null);
      // A null array means the selection gave nothing, and the command stops before a transaction
      // is opened.
      if (ids == null) {
        Drawing.WriteLine("Ei valittu viivoja.");
        return;
      }

      // Every change is made in this one transaction, so an exception before Commit discards all
      // edits when the using block disposes it.
      using (Transaction tr = doc.Database.TransactionManager.StartTransaction()) {
        //Keep track of lines extended/shortened
        int numExtendedAtStart = 0;
        int numExtendedAtEnd = 0;
        int numCutAtStart = 0;
        int numCutAtEnd = 0;
        foreach (ObjectId id in ids) {
          //Is object line ?
          Line line = tr.GetObject(id, OpenMode.ForRead) as Line;
          // Selected objects that are not Line entities are skipped without counting.
          if (line == null)
            continue;

          //Segment start
          Autodesk.AutoCAD.Geometry.Point3d intPt;
          // The mode chooses which single endpoint moves. IntersectsAtStart and IntersectsAtEnd
          // count as cuts, and ExtendsAtStart and ExtendsAtEnd count as extensions; each line
          // changes at most one end here.
          Surface.IntersectionMode mode = surface.IntersectsLine(line.StartPoint, line.EndPoint, out intPt, 100.0);
          if (mode != Surface.IntersectionMode.NoIntersect) {
            // Entities are opened ForRead, so write access is asked for only once an intersection
            // is found.
            line.UpgradeOpen();
            if (mode == Surface.IntersectionMode.IntersectsAtStart) {
              line.StartPoint = intPt;
              numCutAtStart++;
            }
            else if (mode == Surface.IntersectionMode.ExtendsAtStart) {
              line.StartPoint = intPt;
              numExtendedAtStart++;
            }
            else if (mode == Surface.IntersectionMode.IntersectsAtEnd) {
              line.EndPoint = intPt;
              numCutAtEnd++;
            }
            else if (mode == Surface.IntersectionMode.ExtendsAtEnd) {
              line.EndPoint = intPt;
              numExtendedAtEnd++;
            }
          }
        }

        //Write statistics
        tr.Commit();
        // The counts are written after the commit, one line for cuts and one for extensions.
        Drawing.WriteLine("Katkaistiin alusta " + numCutAtStart + " viivaa, lopusta " + numCutAtEnd + " viivaa");
        Drawing.WriteLine("Jatkettiin alusta " + numExtendedAtStart + " viivaa, lopusta " + numExtendedAtEnd + " viivaa");
      }
    }

    /// <summary>
    /// Combine selected cross section polylines together and create string lines
    /// </summary>
    [CommandMethod("MILEREXCombineCrossSections")]
    static public void CombineCrossSections() {
      Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
      if (doc == null)
        return;

      // Only POLYLINE entities on the cross-section line layer can be picked.
      ObjectId[] ids = Drawing.SelectObjects("Valitse yhdistettävät poikkileikkausviivat : ", "POLYLINE", CrossSectionLine.lineLayer);
      if (ids == null) {
        Drawing.WriteLine("Selection failed.");
        return;
      }

      // Extend string lines?
      Drawing.ConfirmationStatus status = Drawing.AskForConfirmation("Yritetäänkö jatkaa taiteviivoja muutoskohdissa <k>/e : ");
      // Cancel stops before any change, and any status other than Yes turns extending off.
      if (status == Drawing.ConfirmationStatus.Cancel)
        return;
      Boolean extend = (status == Drawing.ConfirmationStatus.Yes);

      using (Transaction tr = doc.Database.TransactionManager.StartTransaction()) {
        // Creation runs inside the transaction, so the new string lines stay only when Commit is
        // reached.
        CrossSectionLine.DrawStringLinesFromCrossSectionLines(tr, ids, extend);
        tr.Commit();
      }


    }

    /// <summary>
    /// Remove unnecessary vertices from selected cross section lines. 
    /// </summary>
    [CommandMethod("MILEREXCrossSectionCleanup")]
    static public void CrossSectionCleanup() {
      Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
      if (doc == null)
        return;


      ObjectId[] ids = Drawing.SelectObjects("Valitse siivottavat poikkileikkausviivat : ", "POLYLINE", CrossSectionLine.lineLayer);
      if (ids == null) {
        Drawing.WriteLine("Selection failed.");
        return;
      }

      Double? tol = Drawing.PromptForValue("Anna turhien pisteiden poiston toleranssi m : ", 0.005);
      if (tol == null) {
        Drawing.WriteLine("Virheellinen toleranssin arvo.");
        return;
      }

      // A Yes answer sets preventEdgeCleanup, any other status except Cancel clears it, and Cancel
      // returns.
      Drawing.ConfirmationStatus status = Drawing.AskForConfirmation("Estetäänkö pintojen liitoskohtien siivous <k>/e : ");
      if (status == Drawing.ConfirmationStatus.Cancel)
        return;
      Boolean preventEdgeCleanup = (status == Drawing.ConfirmationStatus.Yes);

      using (Transaction tr = doc.Database.TransactionManager.StartTransaction()) {

        int numRemoved = 0;
        int numLines = 0;
        foreach (ObjectId id in ids) {
          // Each polyline is wrapped in turn, and the call returns how many vertices it removed
          // from that line.
          CrossSectionLine crossSectionLine = new CrossSectionLine(tr,id);
          int num = crossSectionLine.RemoveUnnecessaryVertices(tr, tol.Value, preventEdgeCleanup);
          numRemoved += num;
          // A line counts only if at least one vertex went: removals of 2, 0 and 5 give numRemoved
          // 7 and numLines 2.
          if (num != 0)
            numLines++;
        }

        // The summary is written before the commit.
        Drawing.WriteLine("Poistettu " + numRemoved + " taitepistettä " + numLines + " viivasta.");

        tr.Commit();
      }
    }


    #endregion

    #region Export commands

    /// <summary>
    /// Write String lines (line marked with XData) and surface triangles to InfraModel3 file 
    /// </summary>
    [CommandMethod("MILEREXExportStrings")]
    static public void ExportStrings() {
      Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
      if (doc == null)
        return;


      InfraModelFile xmlFile = new InfraModelFile();
      // The base file is loaded before any options or selections are asked for.
      if (!xmlFile.Load("Pohjana käytettävä InfraModel-tiedosto")) {
        return;
      }

      // A false result from the options dialog stops the command before anything is selected.
      if (!Settings.EditExportOptions()) {
        return;
      }

      //Select string lines
      StringLines stringLines = new StringLines();
      // A failed selection does not stop the export; the command goes on with this collection as
      // it stands.
      if (!stringLines.Select("Valitse kirjoitettavat taiteviivat, <enter> = ei kirjoiteta taiteviivoja : ")) {
        Drawing.WriteLine("Ei kirjoiteta taiteviivoja.");
      }


      //Select surface
      Surface surface = new Surface();
      // As with the lines, a failed triangle selection only writes a message and the export goes
      // on.
      if (!surface.Select("Valitse kirjoitettavat kolmiot, <enter> = ei kirjoiteta kolmioita : ")) {
        Drawing.WriteLine("Ei kirjoiteta kolmioita.");
      }

      // WriteLines sets this count, which is used in the final summary.
      int numLines; 
      // A failure is reported and the command stops, as it does after the surface step.
      if (!xmlFile.WriteLines(stringLines, out numLines)) {
        Drawing.WriteLine("Taiteviivoja kirjoitus ei onnistunut, lopetetaan.");
        return;
      }

      // When the setting is on, duplicate triangles are removed from the surface in memory before
      // it is written, and the number removed is reported.
      if (Settings.RemoveDuplicateTriangles) {
        Drawing.WriteLine("Poistettiin {0} duplikaattikolmiota.", surface.FixDuplicates());
      }

      if (!xmlFile.WriteSurface(surface)) {
        Drawing.WriteLine("Kolmioiden kirjoitus ei onnistunut, lopetetaan.");
        return;
      }


      //Save file. Options flag set to remove empty sets
      Boolean removeEmptySets = (surface == null && Settings.RemoveDuplicateTriangles);

      // A failed save ends the command without the summary.
      if (!xmlFile.Save(true, removeEmptySets)) {
        return;
      }

      // The triangle and point counts are read after any duplicate removal, so they match what was
      // written.
      Drawing.WriteLine("{0} taiteviivaa, {1} kolmiota ja {2} pistettä kirjoitettu tiedostoon {3}.", numLines, surface.NumTriangles, surface.NumPoints, xmlFile.OutputFilePath);
    }


    #endregion
  }
}
