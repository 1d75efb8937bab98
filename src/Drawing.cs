/*
 * Wraps the AutoCAD calls the editor needs against the active document: creating layers, reading
 * an entity's layer, appending entities to model space, writing to the command line and prompting
 * for text, numbers, a confirmation, a selection set or one entity. Database helpers take the
 * caller's open transaction and only register new objects with it, so committing or aborting stays
 * with the caller. Prompt helpers report no active document, cancellation or an editor exception
 * as null, ObjectId.Null or Cancel, so callers check for those values instead of catching.
 */
using System;
using System.Globalization;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;

namespace StringLineEditor
{
    class Drawing
    {
        /// <summary>
        /// Returns the id of an existing layer unchanged, so its colour is not reset to the given
        /// one. The layer table is opened for write only when a layer must be added. The
        /// transaction must belong to the active document's database, because the database is taken
        /// from there.
        /// </summary>
        internal static ObjectId CreateLayer( string layerName, Transaction tr, int color)
        {
            if (layerName == null)
            {
                return ObjectId.Null;
            }
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            ObjectId layerId = ObjectId.Null;
            try
            {
                LayerTable acLyrTbl = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;

                if (acLyrTbl.Has(layerName))
                {
                    return acLyrTbl[layerName];
                }

                LayerTableRecord layer = new LayerTableRecord();

                layer.Name = layerName;

                // The int is cast to short as an AutoCAD Color Index value.
                layer.Color = Color.FromColorIndex(ColorMethod.ByAci, (short)color);

                acLyrTbl.UpgradeOpen();
                layerId = acLyrTbl.Add(layer);
                tr.AddNewlyCreatedDBObject(layer, true);
            }

            catch
            {
                // Any exception during lookup or creation is reported on the command line and
                // turned into ObjectId.Null.
                WriteLine("Failed creating layer '{0}'", layerName);
                return ObjectId.Null;
            }
            return layerId;
        }

        internal static string GetLayerName(Transaction tr, ObjectId objId)
        {
            // Erased objects are opened too, so an erased entity still reports its layer; an id
            // that is not an entity gives null.
            Entity ent = tr.GetObject(objId, OpenMode.ForRead, false, true) as Entity;
            if (ent == null)
            {
                return null;
            }

            return ent.Layer;
        }

        internal static ObjectId AddToModelSpace(Transaction tr, ObjectId layerId, Entity ent)
        {
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            // Get the block table record (model space) for write.
            ObjectId blkRecId = SymbolUtilityServices.GetBlockModelSpaceId(db);
            BlockTableRecord modelSpace = tr.GetObject(blkRecId, OpenMode.ForWrite) as BlockTableRecord;

            // A null or invalid layer id leaves the entity on whatever layer it already has, so
            // CreateLayer's ObjectId.Null can be passed straight through.
            if (!layerId.IsNull && layerId.IsValid)
            {
                ent.SetLayerId(layerId, true);
            }

            // Add the new object to the block table record and the transaction.
            ObjectId entId = modelSpace.AppendEntity(ent);
            // Registers the entity with the caller's transaction so it is committed or discarded
            // with it.
            tr.AddNewlyCreatedDBObject(ent, true);
            return entId;
        }

        internal static void WriteLine(string format, params object[] values)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            // The leading newline puts each message on its own command-line line; the format and
            // values are passed on for the editor to format.
            ed.WriteMessage("\n" + format, values);
        }

        internal static void WriteLine(string text)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            ed.WriteMessage("\n" + text);
        }

        internal static double? PromptForValue(string prompt, double defaultValue)
        {
            // For example 2.5 becomes "2,5" in a culture with a decimal comma, and the parse below
            // reads it back as 2.5.
            string defaultValueString = defaultValue.ToString(CultureInfo.CurrentCulture);
            string response = PromptForValue(prompt, defaultValueString);

            double value;

            // The default is formatted and parsed with the current culture, so an accepted
            // default gives back its own value. A cancelled prompt comes back as null, fails the
            // parse and returns null.
            if (!double.TryParse(response, out value))
            {
                return null;
            }

            return value;
        }

        internal static string PromptForValue(string prompt, string defaultValue)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                return null;
            }
            Editor ed = doc.Editor;

            PromptStringOptions pso = new PromptStringOptions(prompt);
            pso.AllowSpaces = true;
            // The default is offered to the user at the prompt; a cancelled prompt or no active
            // document gives null.
            pso.DefaultValue = defaultValue;
            pso.Message = prompt;

            PromptResult pr = ed.GetString(pso);
            if (pr.Status != PromptStatus.OK)
            {
                return null;
            }

            return pr.StringResult;
        }

        /// <summary>
        /// Result of AskForConfirmation; Cancel also covers no active document.
        /// </summary>
        internal enum ConfirmationStatus
        {
            Yes,
            No,
            Cancel
        };


        internal static ConfirmationStatus AskForConfirmation(string prompt)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                return ConfirmationStatus.Cancel;
            }
            Editor ed = doc.Editor;

            PromptStringOptions pso = new PromptStringOptions(prompt);
            pso.AllowSpaces = false;

            PromptResult pr = ed.GetString(pso);
            if (pr.Status != PromptStatus.OK)
            {
                return ConfirmationStatus.Cancel;
            }

            // Only a reply whose first letter is E, in either case, counts as No; any other
            // accepted reply, even an empty one, is Yes.
            if (pr.StringResult.ToUpper().StartsWith("E"))
            {
                return ConfirmationStatus.No;
            }
            return ConfirmationStatus.Yes;
        }

        internal static ObjectId[] SelectObjects(string prompt, string objectTypeFilter, string layerFilter = null)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                return null;
            }
            Editor ed = doc.Editor;

            // The filter holds the object type entry and, only when a layer is given, a second
            // entry for the layer name.
            int length = layerFilter == null ? 1 : 2;
            var filterList = new TypedValue[length];
            filterList[0] = new TypedValue((int)DxfCode.Start, objectTypeFilter);
            if (length > 1)
            {
                filterList[1] = new TypedValue((int)DxfCode.LayerName, layerFilter);
            }

            SelectionFilter filter = new SelectionFilter(filterList);
            PromptSelectionResult selresult = null;

            // The prompt is written separately because GetSelection is called with the filter
            // alone.
            WriteLine(prompt);
            try
            {
                selresult = ed.GetSelection(filter);
            }
            catch
            {
                return null;
            }
            if (selresult == null || selresult.Status != PromptStatus.OK)
            {
                return null;
            }

            // Null is returned on no document, an exception or any status other than OK; otherwise
            // the ids of the selected objects.
            return selresult.Value.GetObjectIds();
        }

        public static ObjectId PickEntity(string prompt)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                return ObjectId.Null;
            }
            Editor ed = doc.Editor;

            PromptEntityResult result = null;
            try
            {
                // An exception from the editor is treated like a cancelled pick.
                result = ed.GetEntity(prompt);
            }
            catch
            {
                return ObjectId.Null;
            }
            if (result == null || result.Status != PromptStatus.OK)
            {
                return ObjectId.Null;
            }
            return result.ObjectId;
        }
    }
}
