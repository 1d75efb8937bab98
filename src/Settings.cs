/*
 * Keeps the program's options as static properties, loaded from a per-user registry key when the
 * class is first used. Every value is stored as a string: booleans as "true" or "false", and the
 * tolerance with three decimals. Each reader falls back to its default when the key or the value
 * is missing or unreadable. The two Edit methods reload from the registry, fill a form, copy the
 * values back only when the user presses OK, and then save. Save always writes every setting at
 * once.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

using Autodesk.AutoCAD.ApplicationServices;

namespace StringLineEditor {
    /// <summary>
    /// Ohjelman asetukset.
    /// Asetukset tallennetaan Rekisteriin (HKCU).
    /// </summary>
    class Settings {

        /// <summary>
        /// The path lies under HKEY_CURRENT_USER, and the same key is used for reading and for
        /// writing.
        /// </summary>
        private static string keyName = "Software\\Cyvovo\\Novapoint\\FinnishValuePack\\RoadStrings";
        
        /// <summary>
        /// Poistetaanko inframodel-tiedostosta pinta.
        /// </summary>
        internal static bool EraseSurfaceFromFile { get; private set; }
        
        /// <summary>
        /// Poistetaanko inframodel-tiedoston Surfacesta SourceData.
        /// </summary>
        internal static bool EraseSourceDataFromFile { get; private set; }
        
        /// <summary>
        /// Poistetaanko inframodel-tiedoston Alignmenttien IrregularLinet.
        /// </summary>
        internal static bool EraseIrregularLinesFromFile { get; private set; }
        
        /// <summary>
        /// Kirjoitetaanko linjat pinnan SourceData-lohkoon
        /// alignmenttien sijaan.
        /// </summary>
        internal static bool ExportLinesAsSourceData { get; private set; }


        /// <summary>
        /// Liitetäänkö InfraModelin SourceDataan sekä pinta että muut viivatiedot.
        /// </summary>
        internal static bool ExportSurfaceWithLines { get; private set; }

        /// <summary>
        /// Poistetaanko toistuvat kolmiot infra-tiedostosta.
        /// </summary>
        internal static bool RemoveDuplicateTriangles { get; private set; }
        
        /// <summary>
        /// Pinnan infrakoodi. (Oletuksena 213100.)
        /// </summary>
        internal static string SurfaceCode { get; private set; }

        
        /// <summary>
        /// Viiva- ja pintadatan puhdistustoleranssi.
        /// </summary>
        internal static double CleanupTolerance { get; private set; }


        /// <summary>
        /// Poistetaanko viivatiedoista toistuvat viivat.
        /// </summary>
        internal static bool RemoveDuplicateLines { get; private set; }


        /// <summary>
        /// Poistetaanko viivatiedoista toistuvat pisteet.
        /// </summary>
        internal static bool RemoveDuplicatePointsFromLines { get; private set; }
        
        
        /// <summary>
        /// Poistetaanko viivatiedoista tasomaiset viivat.
        /// </summary>
        internal static bool RemoveCoPlanarLines { get; private set; }


        /// <summary>
        /// Poistetaanko viivatiedoista tasomaiset pisteet.
        /// </summary>
        internal static bool RemoveCoPlanarPointsFromLines { get; private set; }


        /// <summary>
        /// Oletustiedostonimi.
        /// </summary>
        internal static string DefaultFileName { get; set; }
        

        /// <summary>
        /// Staattinen konstruktori lukee asetukset rekisteristä.
        /// </summary>
        static Settings() {
            // This runs once, before any member is used, so the properties hold registry values or
            // defaults from the first access on.
            Read();
        }

        
        /// <summary>
        /// Avaa asetusten rekisteriavaimen.
        /// </summary>
        private static RegistryKey GetRegistryKeyForSettings(bool isWrite) {
            RegistryKey key = null;
            try {
                // Reading opens the key read-only. When the key is missing, or when writing,
                // CreateSubKey opens or creates it with write access, so even a first read creates
                // the key. Any failure gives null.
                if (!isWrite) {
                    key = Registry.CurrentUser.OpenSubKey(keyName);
                }
                if (null == key) {
                    key = Registry.CurrentUser.CreateSubKey(keyName);
                }
            } catch {
                return null;
            }
            return key;
        }


        /// <summary>
        /// Lukee asetukset rekisteristä.
        /// </summary>
        private static void Read() {
            // A null key is passed on as it is; each GetSetting then fails inside its try block
            // and returns its default.
            var key = GetRegistryKeyForSettings(false);

            // Muokatun siirtotiedoston asetukset
            ExportLinesAsSourceData = GetSetting(key, "ExportLinesAsSourceData", true);
            // The registry name "EraseSurfacesFromFile" differs from the property name, but Save
            // uses the same registry name, so reading and writing stay paired.
            EraseSurfaceFromFile = GetSetting(key, "EraseSurfacesFromFile", true);
            EraseIrregularLinesFromFile = GetSetting(key, "EraseIrregularLinesFromFile", true);
            EraseSourceDataFromFile = GetSetting(key, "EraseSourceDataFromFile", true);
            RemoveDuplicateTriangles = GetSetting(key, "RemoveDuplicateTriangles", true);
            SurfaceCode = GetSetting(key, "SurfaceCode", "213100");
            
            // Puhdistusasetukset
            CleanupTolerance = GetSetting(key, "CleanupTolerance", 0.004);
            RemoveDuplicateLines = GetSetting(key, "RemoveDuplicateLines", true);
            RemoveDuplicatePointsFromLines = GetSetting(key, "RemoveDuplicatePointsFromLines", true);
            RemoveCoPlanarLines = GetSetting(key, "RemoveCoPlanarLines", true);
            RemoveCoPlanarPointsFromLines = GetSetting(key, "RemoveCoPlanarPointsFromLines", true);

            // The default is IMExport.xml in the user's Documents folder.
            DefaultFileName = GetSetting(key, "DefaultFileName", 
                Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\IMExport.xml");
            if (null != key) {
                key.Close();
            }
        }


        /// <summary>
        /// Tallentaa asetukset rekisteriin.
        /// </summary>
        internal static void Save()
        {
            // Without a key, nothing is written and no error is reported.
            RegistryKey key = GetRegistryKeyForSettings(true);
            if (null == key) {
                return;
            }
                      
            // Muokatun siirtotiedoston asetukset
            WriteSetting(key, "ExportLinesAsSourceData", 
                ExportLinesAsSourceData ? "true" : "false");
            WriteSetting(key, "EraseSurfacesFromFile", 
                EraseSurfaceFromFile ? "true" : "false");
            WriteSetting(key, "EraseIrregularLinesFromFile", 
                EraseIrregularLinesFromFile ? "true" : "false");
            WriteSetting(key, "EraseSourceDataFromFile", 
                EraseSourceDataFromFile ? "true" : "false");
            WriteSetting(key, "RemoveDuplicateTriangles", 
                RemoveDuplicateTriangles ? "true" : "false");
            WriteSetting(key, "SurfaceCode", SurfaceCode);
            
            // Puhdistusasetukset
            WriteSetting(key, "CleanupTolerance", 
                    CleanupTolerance.ToString("F3", System.Globalization.NumberFormatInfo.InvariantInfo));
            WriteSetting(key, "RemoveDuplicateLines", 
                RemoveDuplicateLines ? "true" : "false");
            WriteSetting(key, "RemoveDuplicatePointsFromLines", 
                RemoveDuplicatePointsFromLines ? "true" : "false");
            WriteSetting(key, "RemoveCoPlanarLines", 
                RemoveCoPlanarLines ? "true" : "false");
            WriteSetting(key, "RemoveCoPlanarPointsFromLines", 
                RemoveCoPlanarPointsFromLines ? "true" : "false");

            WriteSetting (key, "DefaultFileName", DefaultFileName);
            key.Close();
         }
        

        /// <summary>
        /// Muuttaa asetusarvon.
        /// </summary>
        /// <returns>true, jos muutokset tallennettiin, muussa tapauksessa false.</returns>
        internal static bool EditCleanupOptions() {
            // Reloading first makes the form show the stored values, dropping any in-memory change
            // that was never saved.
            Read();
            using (var s = new CleanupOptionsForm()) {
                s.Tolerance = CleanupTolerance;
                s.DuplicateLines = RemoveDuplicateLines;
                s.DuplicatePoints = RemoveDuplicatePointsFromLines;
                s.CoPlanarLines = RemoveCoPlanarLines;
                s.CoPlanarPoints = RemoveCoPlanarPointsFromLines;

                // On any result other than OK, nothing is copied back or saved, and false is
                // returned.
                if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(s) != DialogResult.OK) {
                    return false;
                }
                CleanupTolerance = s.Tolerance;
                RemoveDuplicateLines = s.DuplicateLines;
                RemoveCoPlanarLines = s.CoPlanarLines;
                RemoveDuplicatePointsFromLines = s.DuplicatePoints;
                RemoveCoPlanarPointsFromLines = s.CoPlanarPoints;
            }
            // Saving writes every setting, not only the cleanup options shown in this form.
            Save();
            return true;
        }
        
        /// <summary>
        /// Muuttaa asetusarvon.
        /// </summary>
        /// <returns>true, jos muutokset tallennettiin, muussa tapauksessa false.</returns>
        internal static bool EditExportOptions() {
            Read();
            using (var s = new ExportOptionsForm()) {
                s.IsSourceData = ExportLinesAsSourceData;
                s.EraseIrregularLinesFromFile = EraseIrregularLinesFromFile;
                s.EraseSourceDataFromFile = EraseSourceDataFromFile;
                s.EraseSurfacesFromFile = EraseSurfaceFromFile;
                s.RemoveDuplicateTriangles = RemoveDuplicateTriangles;
                s.SurfaceCode = SurfaceCode;

                // As with the cleanup options, a cancelled dialog leaves both the properties and
                // the registry unchanged.
                if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(s) != DialogResult.OK) {
                    return false;
                }
                EraseIrregularLinesFromFile = s.EraseIrregularLinesFromFile;
                EraseSourceDataFromFile = s.EraseSourceDataFromFile;
                EraseSurfaceFromFile = s.EraseSurfacesFromFile;
                RemoveDuplicateTriangles = s.RemoveDuplicateTriangles;
                // WriteLines uses this value to decide whether the lines go to surface breaklines
                // or to alignments.
                ExportLinesAsSourceData = s.IsSourceData;
                SurfaceCode = s.SurfaceCode;
            }
            Save();
            return true;
        }

        /// <summary>
        /// Kirjoittaa asetuksen.
        /// </summary>
        private static void WriteSetting(RegistryKey key, string valueName, string value)
        {
            try {
                // Write errors are swallowed, so a value that fails keeps its old registry
                // content, and Save still goes on with the remaining settings.
                key.SetValue(valueName, value);
            } catch {
                // no op
            }
        }
        
        /// <summary>
        /// Hakee asetuksen rekisteristä.
        /// </summary>
        private static double GetSetting(RegistryKey key, string valueName, double defaultValue) {
            double ret = defaultValue;
            try {
                // A missing value makes GetValue return null, so ToString throws and the catch
                // returns the default. Text that is not a number in the invariant format also
                // gives the default.
                var valueText = key.GetValue(valueName).ToString();
                if (null != valueText) {
                    ret = double.Parse(valueText, 
                            System.Globalization.NumberStyles.Any, 
                            System.Globalization.NumberFormatInfo.InvariantInfo
                            );
                }
            } catch {
                ret = defaultValue;
            }
            return ret;
        }


        /// <summary>
        /// Hakee asetuksen rekisteristä.
        /// </summary>
        private static bool GetSetting(RegistryKey key, string valueName, bool defaultValue) {
            try {
                string val = key.GetValue(valueName, defaultValue ? "true" : "false").ToString();
                // Any text other than exactly "false" reads as true; for example, "False" or "0"
                // give true. A missing value yields the text of the default.
                return val != "false";
            } catch {
                return defaultValue;
            }
        }

        
        /// <summary>
        /// Hakee asetuksen rekisteristä.
        /// </summary>
        private static string GetSetting(RegistryKey key, string valueName, string defaultValue) {
            try {
                // A missing value returns the default directly; the catch covers a null key.
                return key.GetValue(valueName, defaultValue).ToString();
            } catch {
                return defaultValue;
            }
        }
    }
}
