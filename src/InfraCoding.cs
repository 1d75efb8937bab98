/*
 * Holds one coding record of four strings and moves it to and from an InfraModel Feature element
 * with code IM_coding, each value stored as a labelled Property child. The record starts from
 * fixed defaults, from given values or as a copy of another record, and can be read from XML,
 * written under a parent node, or have its description refreshed from a code-to-description
 * lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace StringLineEditor
{
    class InfraCoding : InfraModelXml
    {
        /// <summary>
        /// Codes whose records IsCenterline reports as centerlines.
        /// </summary>
        static string[] centerlineInfraCodes = { "101", "111" };

        internal string InfraCode { get; set; }

        internal string InfraDesc { get; set; }

        internal string NpCode { get; set; }

        internal string NpDesc { get; set; }

        internal InfraCoding()
        {
            InfraCode = "201200"; //"Alin yhdistelmäpinta"
            InfraDesc = "Alin yhdistelmäpinta";
            NpCode = "12300";
            NpDesc = "Vaylän pohja";
        }

        internal InfraCoding(string infraCode, string infraDesc, string npCode, string npDesc)
        {
            InfraCode = infraCode;
            InfraDesc = infraDesc;
            NpCode = npCode;
            NpDesc = npDesc;
        }

        /// <summary>
        /// Copies all four strings from another record.
        /// </summary>
        internal InfraCoding(InfraCoding other)
        {
            InfraCode = other.InfraCode;
            InfraDesc = other.InfraDesc;
            NpCode = other.NpCode;
            NpDesc = other.NpDesc;
        }

        internal bool IsCenterline
        {
            get
            {
                // Exact string match against the listed codes; a null code gives false.
                return centerlineInfraCodes.Contains(InfraCode);
            }
        }

        /// <summary>
        /// Returns false and leaves every field unchanged when a manager or parent is missing or no
        /// IM_coding feature is found. Otherwise each field is overwritten, and one whose property
        /// is absent becomes null.
        /// </summary>
        internal bool ReadFrom(XmlNode parentNode, XmlNamespaceManager nsmgr)
        {
            if (nsmgr == null || parentNode == null)
            {
                return false;
            }
            XmlNode featureNode = parentNode.SelectSingleNode("lx:Feature[@code='IM_coding']", nsmgr);
            if (featureNode == null)
            {
                return false;
            }

            this.InfraCode = this.ReadIMPropertyValue(featureNode, "infraCoding", nsmgr);
            this.InfraDesc = this.ReadIMPropertyValue(featureNode, "infraCodingDesc", nsmgr);
            this.NpCode = this.ReadIMPropertyValue(featureNode, "proprietaryInfraCoding", nsmgr);
            this.NpDesc = this.ReadIMPropertyValue(featureNode, "proprietaryInfraCodingDesc", nsmgr);
            return true;
        }

        internal void WriteTo(XmlNode parentNode, bool hasProprietaryCode)
        {
            XmlNode featureNode = AddNode(parentNode, "Feature");
            AddAttribute(featureNode, "code", "IM_coding");
            AddAttribute(featureNode, "source", "inframodel");

            this.AddIMPropertyNode(featureNode, "infraCoding", this.InfraCode);
            this.AddIMPropertyNode(featureNode, "infraCodingDesc", this.InfraDesc);

            // Without the flag only the two infraCoding properties are written, so NpCode and
            // NpDesc are not stored.
            if (hasProprietaryCode)
            {
                this.AddIMPropertyNode(featureNode, "proprietaryInfraCoding", this.NpCode);
                this.AddIMPropertyNode(featureNode, "proprietaryInfraCodingDesc", this.NpDesc);
            }
        }

        /// <summary>
        /// Only the description is changed, and only when the current code is a key in the lookup;
        /// an unknown code keeps the old description.
        /// </summary>
        internal void UpdateInfraDesc(Dictionary<string, string> infraCodings)
        {
            string infraDesc;
            if (infraCodings.TryGetValue(InfraCode, out infraDesc))
            {
                InfraDesc = infraDesc;
            }
        }
    }
}
