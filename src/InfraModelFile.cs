/*
 * Reads an XML transfer file chosen in a file dialog and checks that its root namespace mentions
 * InfraModel or LandXML. It then edits the loaded XmlDocument in memory: surface triangles and
 * points, breaklines in SourceData, and alignments with their stringline feature records. Load
 * must succeed first, because it fills doc, nsmgr and isLoaded, which the other methods read. The
 * reading and writing methods return early, or return empty results, while isLoaded is false.
 * Every XPath query goes through the "lx" prefix bound to the root namespace. Save writes the
 * document either over the input file or to a copy with "_u" added to its name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;

using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Windows;

namespace StringLineEditor {
    /// <summary>
    /// InfraModel-xml-tiedoston luku- ja kirjoitustoiminnallisuus.
    /// </summary>
    class InfraModelFile : InfraModelXml {
        /// <summary>
        /// The loaded document, the namespace manager that binds "lx" to its root namespace, and a
        /// flag that is set only after both are ready; Load fills all three.
        /// </summary>
        protected XmlDocument doc;
        protected XmlNamespaceManager nsmgr;
        protected bool isLoaded = false;


        /// <summary>
        /// Tiedoston polku ennen muokkausta.
        /// </summary>
        internal string InputFilePath { get; private set; }


        /// <summary>
        /// Tallennettavan tiedoston polku.
        /// </summary>
        internal string OutputFilePath { get; private set; }


        /// <summary>
        /// Konstruktori.
        /// </summary>
        internal InfraModelFile() {}


        /// <summary>
        /// Lataa InfraModel-xml-tiedoston.
        /// </summary>
        internal bool Load(string fileDialogCaption) {
            // The dialog opens at the remembered file name, suggests the xml extension and still
            // accepts files with any extension.
            var fileDialog = new OpenFileDialog(
                    fileDialogCaption,                        
                    Settings.DefaultFileName,
                    "xml",
                    "MILEREXImportStrings",
                    OpenFileDialog.OpenFileDialogFlags.AllowAnyExtension
                    );

            // Huomaa: ShowModal() voi palauttaa myös arvon null, ja 
            // sen vertaaminen arvoon false (kuten allaolevassa logiikassa) vaatii
            // kahden ennakkotarkistuksen tekemisen.
            var result = fileDialog.ShowModal();
            // Only an explicit false counts as a cancel; a null result is not treated as a cancel,
            // and the code goes on to read Filename.
            if (result.GetValueOrDefault() == false && result.HasValue) {
                Drawing.WriteLine("Tiedostoa ei valittu.");
                return false;
            }
            this.InputFilePath = fileDialog.Filename;
            // Remembering the chosen path saves every setting to the registry, so the next dialog
            // opens at this file.
            Settings.DefaultFileName = InputFilePath;
            Settings.Save();
            var extension = Path.GetExtension(InputFilePath);
            var oldFileName = Path.GetFileNameWithoutExtension(InputFilePath);
            var dirName = Path.GetDirectoryName(InputFilePath);
            // The output path keeps the folder and the extension and adds "_u" to the name, e.g.
            // C:\data\road.xml gives C:\data\road_u.xml.
            this.OutputFilePath = dirName + "\\" + oldFileName + "_u" + extension;
            doc = new XmlDocument();
            try {
                // A parse error, a missing file and a failed namespace check all end the same way:
                // a message on the command line, a false result, and isLoaded left false.
                doc.Load(InputFilePath);
                doc.Normalize();
                nsmgr = new XmlNamespaceManager(doc.NameTable);
                var nsUri = doc.DocumentElement.NamespaceURI;
                // The root namespace is lowercased first, so "inframodel" or "landxml" in any
                // casing passes the check.
                if (!nsUri.ToLower().Contains("inframodel") &&
                    !nsUri.ToLower().Contains("landxml"))
                {
                    Drawing.WriteLine("Tiedosto ei ollut InfraModel- tai LandXML-siirtotiedosto.");
                    return false;
                }
                // Every later query uses "lx:" names, and these resolve only through this binding
                // to the root element's own namespace.
                nsmgr.AddNamespace("lx", nsUri);
            }
            catch (Exception e) {
                Drawing.WriteLine(e.Message);
                return false;
            }
            isLoaded = true;
            return true;
        }


        /// <summary>
        /// Tallentaa muokatun InfraModel-xml-tiedoston.
        /// </summary>
        internal bool Save(
                bool createNewFile, 
                bool fixDuplicateTriangles
                ) {

            // Poistetaan pinnan tiedoista toistuvat kolmiot.
            Surface surf;
            // Points are not read here, because FixDuplicates needs only the faces. If the read
            // fails or finds no valid triangle, the document is saved unchanged.
            if (fixDuplicateTriangles && ReadSurface(out surf, false )) {

                // Duplicates are removed only in memory, so WriteSurface must follow to put the
                // cleaned faces back into the document before it is saved.
                surf.FixDuplicates();

                // Kirjoitetaan pinta takaisin xml-tiedostoon.
                WriteSurface(surf);
            }

            // Kirjoitetaan xml-tiedostoon.
            try {
                // createNewFile selects between the "_u" copy and overwriting the input. A file
                // that can't be written is reported as a failure.
                doc.Save(createNewFile ? OutputFilePath : InputFilePath);
            }
            catch (Exception e) {
                Drawing.WriteLine(e.Message);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Lukee Surface-objektin.
        /// </summary>
        internal bool ReadSurface(out Surface surface, bool readPoints, double checkTolerance = 0) {
            // The out parameter gets an empty Surface before any check, so callers always receive
            // an object, even when false is returned.
            surface = new Surface();
            if (!isLoaded) {
                return false;
            }
            var docNode = doc.DocumentElement;
            var surfSearchTxt = "lx:Surfaces/lx:Surface";
            // Only Surface elements under a Surfaces child of the root are found; the first one is
            // used, and any others are reported and then ignored.
            var surfaceNodes = docNode.SelectNodes(surfSearchTxt, nsmgr);
            
            // Pintoja löytyy vähintään yksi.
            if (surfaceNodes.Count == 0) {
                Drawing.WriteLine("No surfaces in file.");
                return false;
            }
            if (surfaceNodes.Count > 1) {
                Drawing.WriteLine("More than one surfaces in file, using first.");
            }

            // Luetaan surface-elementti.
            var surfaceNode = surfaceNodes[0];
            surface.Name = ReadAttribute(surfaceNode, "name");

            // Infraluokitus.
            InfraCoding code = new InfraCoding();
            // The infra code is copied only when ReadFrom reports success; otherwise the surface
            // keeps its default code.
            if (code.ReadFrom(surfaceNode, nsmgr)) {
                surface.InfraCode = code.InfraCode;
            }

            // Luetaan pinnan kolmiot.
            var numBadTriangles = 0;
            var searchTxt = "lx:Definition/lx:Faces/lx:F";
            var faceNodes = surfaceNode.SelectNodes(searchTxt, nsmgr);
            foreach (XmlNode faceNode in faceNodes) {
                var triangle = new Triangle();
                // A face counts as bad when its text can't be parsed into a triangle or the parsed
                // triangle is not valid. Bad faces are skipped and counted instead of failing the
                // whole read.
                if (faceNode != null && triangle.Read(faceNode.InnerText) && triangle.IsValid) {
                    surface.Triangles.Add(triangle);
                } else {
                    numBadTriangles++;
                }
            }
            if (numBadTriangles != 0) {
                Drawing.WriteLine("Hylättiin {0} virheellistä kolmiota.", numBadTriangles);
            }
            if (!readPoints) {
                // The result means at least one valid triangle was read, whether or not points
                // were requested.
                return surface.NumTriangles != 0;
            }
            // Luetaan pisteiden koordinaatit ja numero.
            searchTxt = "lx:Definition/lx:Pnts/lx:P";
            var pointNodes = surfaceNode.SelectNodes(searchTxt, nsmgr);
            foreach (XmlNode pointNode in pointNodes) {
                if (pointNode.Attributes.Count < 1 || pointNode == null) {
                    continue;
                }
                // The first attribute is taken as the point id whatever its name. The element text
                // holds the coordinates, which AddPoint parses using checkTolerance.
                var id = pointNode.Attributes[0].Value;
                string coords = pointNode.InnerText;
                surface.AddPoint(id, coords, checkTolerance);
            }
            
            return surface.NumTriangles != 0;
        }


        /// <summary>
        /// Makes sure the root has a Project element, creating one named "Projekti" when it is
        /// missing, and that the project carries an IM_codings feature. An existing feature is left
        /// as it is, so repeated calls add nothing new.
        /// </summary>
        internal void WriteProjectInfraCodings(XmlNode parentNode) {
            // If there is not yet any Project, add one!
            XmlNode projNode = parentNode.SelectSingleNode("lx:Project", nsmgr);
            if (projNode == null) {
                projNode = AddNode(parentNode, "Project", false);
                AddAttribute(projNode, "name", "Projekti");
            }
            XmlNode ic = FindInfraModelFeature(projNode, "IM_codings", nsmgr);
            if (ic == null) {
                ic = AddNode(projNode, "Feature", false);
                AddAttribute(ic, "code", "IM_codings");
                AddAttribute(ic, "source", "inframodel");
                AddIMPropertyNode(ic, "infraCoding", "InfraBIM");
                AddIMPropertyNode(ic, "proprietaryInfraCoding", "Trimble Novapoint");
                AddIMPropertyNode(ic, "surfaceCoding", "Tielaitos");
                AddIMPropertyNode(ic, "terrainCoding", "Tielaitos");
            }
        }


        /// <summary>
        /// Kirjoittaa tiedostoon Surface-objektin.
        /// </summary>
        internal bool WriteSurface(Surface surface) {
            if (!isLoaded) {
                return false;
            }
            // A surface with no triangles leaves the document untouched and still counts as
            // success.
            if (surface.NumTriangles == 0) {
                return true;
            }
            XmlNode docNode = doc.DocumentElement;

            // Etsitään/luodaan Surfaces-lohko.
            XmlNode surfacesNode = docNode.SelectSingleNode("lx:Surfaces", nsmgr);
            if (surfacesNode == null) {
                surfacesNode = AddNode(docNode, "Surfaces", false);
            }

            // Etsitään/luodaan surface-lohko.
            XmlNode surfaceNode = docNode.SelectSingleNode("lx:Surfaces/lx:Surface", nsmgr);
            if (surfaceNode == null) {
                surfaceNode = AddNode(surfacesNode, "Surface", false);
                AddAttribute(surfaceNode, "name", surface.Name);
            }

            // Etsitään/luodaan definitionNode.
            string searchTxt = "lx:Surfaces/lx:Surface/lx:Definition";
            XmlNode definitionNode = docNode.SelectSingleNode(searchTxt, nsmgr);
            // Luodaan Definition-elementti
            if (definitionNode == null) {
                definitionNode = AddNode(surfaceNode, "Definition", true);
            }
            
            // Tarkistetaan Definition-elementin attribuutit ja
            // lisätään puuttuvat pakolliset attribuutit.
            XmlAttributeCollection attributes = definitionNode.Attributes;
            // Missing required attributes get placeholder values first. When points are written,
            // elevMin and elevMax are overwritten below from the point heights.
            if (attributes.GetNamedItem("surfType") == null) {
                AddAttribute(definitionNode, "surfType", "TIN");
            }
            if (attributes.GetNamedItem("elevMin") == null) {
                AddAttribute(definitionNode, "elevMin", "0.0");
            }
            if (attributes.GetNamedItem("elevMax") == null) {
                AddAttribute(definitionNode, "elevMax", "0.0");
            }

            // Pinnan pisteet.
            if (surface.NumPoints != 0) {
                var points = surface.Points;
                // These start values let the first point set both extremes. For example, heights
                // 12.5, 10.2 and 14.0 give elevMin "10.200000" and elevMax "14.000000".
                double minZ = 1e30;
                double maxZ = -1e30;

                // The Pnts element is emptied rather than replaced, so its position inside
                // Definition is kept while every old point is dropped.
                var pnts = CreateOrClearNode(definitionNode, "Pnts");
                foreach (var kvp in points) {
                    XmlNode nodeP = doc.CreateElement("P", doc.DocumentElement.NamespaceURI);
                    AddAttribute(nodeP, "id", kvp.Key.ToString());
                    Point3d pt = kvp.Value;
                    // Y is written before X, each with six decimals and a dot separator whatever
                    // the machine culture. For example, X 100, Y 200, Z 5 becomes "200.000000
                    // 100.000000 5.000000".
                    nodeP.InnerText = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F6} {1:F6} {2:F6}", pt.Y, pt.X, pt.Z);
                    pnts.AppendChild(nodeP);

                    if (pt.Z < minZ) {
                        minZ = pt.Z;
                    }
                    if (pt.Z > maxZ) {
                        maxZ = pt.Z;
                    }
                }
                if (points.Count != 0) {
                    // The loop sets the values of the two attributes ensured above; attribute
                    // names are compared exactly.
                    foreach (XmlAttribute att in definitionNode.Attributes) {
                        if (att.Name == "elevMin") {
                            att.Value = minZ.ToString("F6", System.Globalization.CultureInfo.InvariantCulture);
                        } else if (att.Name == "elevMax") {
                            att.Value = maxZ.ToString("F6", System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                }
            }

            // Pinnan kolmiot.
            if (surface.NumTriangles > 0) {
                var triangles = surface.Triangles;

                // Faces are fully rewritten from the surface's triangles, each as the text
                // returned by the triangle's ToString.
                var faces = CreateOrClearNode(definitionNode, "Faces");
                foreach (var tri in triangles) {
                    XmlNode triNode = doc.CreateElement("F", doc.DocumentElement.NamespaceURI);
                    triNode.InnerText = tri.ToString();
                    faces.AppendChild(triNode);
                }
            }

            // Writing a surface also ensures the project-level coding feature, just as WriteLines
            // does.
            WriteProjectInfraCodings(docNode);

            return true;
        }


        /// <summary>
        /// Hakee parentNoden alta halutun alisolmun. Jos sitä ei ole,
        /// solmu luodaan ja lisätään. Palautettava solmu
        /// on joka tapauksessa tyhjä.
        /// </summary>
        private XmlNode CreateOrClearNode(XmlNode parentNode, string name) {
            // XmlNode.RemoveAll drops an element's attributes as well as its children, so a reused
            // node comes back without its attributes too.
            var node = parentNode.SelectSingleNode("lx:" + name, nsmgr);
            if (node == null) {
                node =  AddNode(parentNode, name, false);
            } else {
                node.RemoveAll();
            }
            return node;
        }


        /// <summary>
        /// Lukee lähtötietoviivat.
        /// </summary>
        internal StringLines ReadSourceDataLines()
        {
            // Luetaan viivat(linestrings)
            StringLines lines = new StringLines();
            if (!isLoaded) {
                return lines;
            }
            var docNode = doc.DocumentElement;
            // Breaklines are read only from the SourceData of Surface elements under Surfaces, and
            // the breaklines of every surface end up in one collection.
            var pointStringSearchTxt = "lx:Surfaces/lx:Surface/lx:SourceData/lx:Breaklines/lx:Breakline";
            var pointStringNodes = docNode.SelectNodes(pointStringSearchTxt, nsmgr);

            foreach (XmlNode pointStringNode in pointStringNodes)
            {
                var stringLine = new StringLine();
                stringLine.AlignmentName = ReadAttribute(pointStringNode, "name");
                
                InfraCoding code = new InfraCoding();
                // The centerline flag comes from the infra coding, so a line without a readable
                // coding is never marked as the centerline.
                if (code.ReadFrom(pointStringNode, nsmgr)) {
                    stringLine.InfraCode = code.InfraCode;
                    stringLine.IsCenterline = code.IsCenterline;
                }

                var ptList3DNode = pointStringNode.SelectSingleNode("lx:PntList3D", nsmgr);
                // A breakline is kept only when it has a PntList3D child whose text ReadPoints
                // accepts; any other breakline is dropped without a message.
                if (ptList3DNode != null && stringLine.ReadPoints(ptList3DNode.InnerText)) {
                    lines.Lines.Add(stringLine);
                }
            }
            return lines;
        }


        /// <summary>
        /// Tyhjentää pintojen SourceData-solmut.
        /// </summary>
        internal void RemoveSurfaceSourceData() {
            // Remove source data which refers to surface
            var docNode = doc.DocumentElement;
            var sourceDataSearchTxt = "lx:Surfaces/lx:Surface/lx:SourceData";
            var sourceDataNodes = docNode.SelectNodes(sourceDataSearchTxt, nsmgr);
            foreach (XmlNode sourceDataNode in sourceDataNodes) {
                // Each SourceData element stays in place but loses all its children and
                // attributes.
                sourceDataNode.RemoveAll();
            }
        }


        /// <summary>
        /// Poistaa pinnoista kaikki muut alisolmut kuin Feature-solmut.
        /// </summary>
        internal void ClearSurfaces() {
            var docNode = doc.DocumentElement;
            var surfaceNodes = docNode.SelectNodes("lx:Surfaces/lx:Surface", nsmgr);
            
            foreach (XmlNode surfaceNode in surfaceNodes) {
                // Collect all child nodes except features to a temporary container
                var removableNodes = new List<XmlNode>();
                // Nodes are collected first and removed afterwards, because removing from
                // ChildNodes while enumerating it would change the very list being walked.
                foreach (XmlNode childNode in surfaceNode.ChildNodes) {
                    // Name is the qualified name, so only children named exactly "Feature"
                    // survive. Text and comment nodes, whose names start with "#", are removed
                    // too.
                    if (childNode.Name != "Feature") {
                        removableNodes.Add(childNode);
                    }
                }

                // Remove all found nodes from the surface node
                foreach (var nodeToRemove in removableNodes) {
                    nodeToRemove.ParentNode.RemoveChild(nodeToRemove);
                }
            }
        }


        /// <summary>
        /// Poistaa xml-tiedostosta IrregularLine-tyyppiset alignmentit.
        /// Lisäksi poistetaan Alignments-lohkon IM_stringlineLayers-Feature,
        /// jos sellainen löytyy.
        /// </summary>
        internal void RemoveIrregularLines() {
            string alignSearchTxt = "lx:Alignments";
            var docNode = doc.DocumentElement;
            var parentNode = docNode.SelectSingleNode(alignSearchTxt, nsmgr);

            var searchStr = "lx:Alignment/lx:CoordGeom/lx:IrregularLine";
            var irregularLineNodes = parentNode.SelectNodes(searchStr, nsmgr);
            foreach (XmlNode irregularLineNode in irregularLineNodes) {
                // Each matched IrregularLine sits under CoordGeom, which sits under Alignment. Two
                // steps up therefore give the Alignment element, which is removed from Alignments
                // together with all its geometry.
                var alignment = irregularLineNode.ParentNode.ParentNode;
                parentNode.RemoveChild(alignment);
            }

            // This drops the old layer record, whose alignment list would otherwise name the
            // alignments just removed.
            var layerFeatureNode = FindInfraModelFeature(parentNode, "IM_stringlineLayers", nsmgr);
            if (null != layerFeatureNode) {
                parentNode.RemoveChild(layerFeatureNode);
            }
        }


        /// <summary>
        /// Kirjoittaa linjat xml-tiedostoon.
        /// </summary>
        internal bool WriteLines(StringLines lines, out int numLinesWritten) {

            numLinesWritten = 0;
            if (!isLoaded) {
                return false;
            }

            // Poistetaan vanha sourceData, jos viivat kirjoitetaan sourceDataan
            // tai sen poisto on asetuksissa valittu.
            if (Settings.ExportLinesAsSourceData || Settings.EraseSourceDataFromFile) {
                RemoveSurfaceSourceData();
            }

            var docNode = doc.DocumentElement;
            // These defaults apply when the file has no Surfaces element: new alignments get the
            // name "Road", and the layer feature gets the name "Surface".
            var surfaceName = "Road";

            var surfaceCodeExists = false;
            string surfaceCodeName = "Surface";
            InfraCoding surfaceCode = new InfraCoding();

            // Etsitään Surfaces-lohko.
            var surfacesNode = docNode.SelectSingleNode("lx:Surfaces", nsmgr);
            if (surfacesNode != null) {
                surfaceName = ReadAttribute(surfacesNode, "name");
                
                // ...ja sen surface-lohko.
                var surfaceNode = surfacesNode.SelectSingleNode("lx:Surface", nsmgr);
                if (surfaceNode != null) {
                    surfaceCodeName = ReadAttribute(surfaceNode, "name");
                    surfaceCodeExists = surfaceCode.ReadFrom(surfaceNode, nsmgr);
                }

                // A non-blank surface code from the settings replaces the code read from the file.
                // surfaceCodeExists still reports whether the file had a code of its own.
                if (!String.IsNullOrWhiteSpace(Settings.SurfaceCode)) {
                    surfaceCode.InfraCode = Settings.SurfaceCode;
                }

                // Clear existing surfaces if requested.
                if (Settings.EraseSurfaceFromFile) {
                    // Clearing keeps the Feature children of each surface, so the coding read
                    // above stays in the file.
                    ClearSurfaces();
                }
            }

            // Etsitään/luodaan Alignments-lohko linjoille.
            var centerlineAlignmentName = "centerline";
            var searchTxt = "lx:Alignments";
            var alignmentsNode = docNode.SelectSingleNode(searchTxt, nsmgr);
            if (alignmentsNode == null) {
                // jos halutaan kirjoittaa alignmentteihin, mutta niitä ei ole, luodaan ne.
                if (!Settings.ExportLinesAsSourceData) {
                    alignmentsNode = AddNode(docNode, "Alignments", false);
                    AddAttribute(alignmentsNode, "name", surfaceName);
                    AddAttribute(alignmentsNode, "state", "proposed");
                }
            } else {
                // Etsitään keskilinjaksi merkitty alignment ja otetaan sen
                // nimi talteen, sitten poistetaan irregularLine-alignmentit.
                var allAlignments = alignmentsNode.SelectNodes("lx:Alignment", nsmgr);
                foreach (XmlNode alignmentNode in allAlignments) {
                    InfraCoding code = new InfraCoding();
                    if (code.ReadFrom(alignmentNode, nsmgr)) {
                        if (code.IsCenterline) {
                            centerlineAlignmentName = ReadAttribute(alignmentNode, "name");
                            break;
                        }
                    }
                }
                
                // Irregular-line alignments are always dropped when the lines go to alignments, so
                // the rewritten lines replace the old ones. With SourceData output, they are
                // dropped only when the setting asks for it.
                if (!Settings.ExportLinesAsSourceData || 
                    Settings.EraseIrregularLinesFromFile) {
                    RemoveIrregularLines();
                }
            }

            // Names are made unique before writing, because the layer feature below lists the
            // alignments by name.
            lines.FixDuplicateAlignmentNames();
            // referenceNode ends up non-null in both modes. alignmentsNode was created above when
            // lines go to alignments, and for SourceData output the Breaklines element is found or
            // created below.
            var referenceNode = alignmentsNode;
            if (Settings.ExportLinesAsSourceData) {
                // Viivat laitetaan Breaklines(SourceData)-lohkoon.
                referenceNode = docNode.SelectSingleNode(
                        "lx:Surfaces/lx:Surface/lx:SourceData/lx:Breaklines", nsmgr);
                if (referenceNode == null) {
                    var sourceDataNode = docNode.SelectSingleNode("lx:Surfaces/lx:Surface/lx:SourceData", nsmgr);
                    if (sourceDataNode == null) {
                        var surfaceNode = docNode.SelectSingleNode("lx:Surfaces/lx:Surface", nsmgr)
                            ?? AddNode(surfacesNode ?? AddNode(docNode, "Surfaces", false), "Surface", false);
                        // SourceData is created under the first Surface when missing, and the
                        // Surface too when the file has none, so the lines land in the same place
                        // ReadSourceDataLines reads from.
                        sourceDataNode = AddNode(surfaceNode, "SourceData", true);
                    }
                    referenceNode = AddNode(sourceDataNode, "Breaklines", false);
                }
            }

            // Kirjoitetaan linjat viitesolmun alle.
            foreach (var line in lines.Lines) {
                try {
                    // A line that fails or throws is skipped and reported, and the remaining lines
                    // are still written; only successful writes are counted.
                    if (line.AddToXml(referenceNode, lines.InfraCodings)) {
                        numLinesWritten++;
                    }
                } catch(Exception e) {
                    Drawing.WriteLine("Error writing xml, line : {0} ({1})", line.AlignmentName, e.Message);
                }
            }

            // Kirjoitetaan InfraModel-Feature-määrittelyt:
            // stringline-taso ja sen viivat listattuna.
            if (!Settings.ExportLinesAsSourceData && lines.Lines.Count != 0) {
                // This block runs only for alignment output. For example, three lines sorted left
                // to right as L1, CL and R1 give the alignments value "L1,CL,R1".
                var fSearchText = "IM_stringlineLayers";
                var rootFeatureNode = FindInfraModelFeature(alignmentsNode, fSearchText, nsmgr);
                if (rootFeatureNode == null) {
                    rootFeatureNode = AddNode(alignmentsNode, "Feature", false);
                } else {
                    // An existing IM_stringlineLayers feature is emptied, attributes included, and
                    // then rebuilt, so repeated exports keep a single record.
                    rootFeatureNode.RemoveAll();
                }
                AddAttribute(rootFeatureNode, "name", surfaceCodeName);
                AddAttribute(rootFeatureNode, "code", fSearchText);
                AddAttribute(rootFeatureNode, "source", "inframodel");

                var layerFeatureNode = AddNode(rootFeatureNode, "Feature", false);

                AddAttribute(layerFeatureNode, "name", surfaceCodeName);
                AddAttribute(layerFeatureNode, "code", "IM_stringlineLayer");
                AddAttribute(layerFeatureNode, "source", "inframodel");
                AddIMPropertyNode(layerFeatureNode, "name", surfaceCodeName);
                var ls = lines.GetLinesSorted(StringLines.SortOrder.FromLeftToRight);
                var s = String.Join(",", ls.Select(line => line.AlignmentName).ToArray());
                AddIMPropertyNode(layerFeatureNode, "centreLine", centerlineAlignmentName);
                AddIMPropertyNode(layerFeatureNode, "alignments", s);

                // The surface coding's description is refreshed from the codings of all lines
                // before it is written under the layer feature.
                surfaceCode.UpdateInfraDesc(lines.InfraCodings);
                surfaceCode.WriteTo(layerFeatureNode, surfaceCodeExists);
            }
            WriteProjectInfraCodings(docNode);

            // A true result here only means the document was loaded; numLinesWritten tells how
            // many lines were actually written.
            return true;
        }
    }
}
