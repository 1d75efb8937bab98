/*
 * Base class giving XML helpers for building and reading InfraModel elements. New elements are
 * created in the document element's namespace, attributes are appended to nodes, and properties
 * are stored as Property elements with label and value attributes. Reading uses XPath with the lx
 * prefix, so the namespace manager passed in must map lx.
 */
using System.Linq;
using System.Xml;

namespace StringLineEditor
{
    class InfraModelXml
    {
        protected XmlNode AddNode(XmlNode parentNode, string name, bool asFirst = false)
        {
            if (parentNode == null)
            {
                return null;
            }

            XmlDocument doc = parentNode.OwnerDocument;

            // Uses the root element's namespace so added nodes match the rest of the document and
            // can be found again with the lx prefix.
            XmlNode node = doc.CreateElement(name, doc.DocumentElement.NamespaceURI);

            // With asFirst the node goes before existing children; otherwise it is appended after
            // them.
            if (asFirst)
            {
                parentNode.PrependChild(node);
            }
            else
            {
                parentNode.AppendChild(node);
            }
            return node;
        }

        protected void AddNode(XmlNode parentNode, string name, string innerText)
        {
            XmlNode node = AddNode(parentNode, name);
            node.InnerText = innerText;
        }

        protected void AddAttribute(XmlNode node, string name, string value)
        {
            XmlAttribute attr = node.OwnerDocument.CreateAttribute(name);
            node.Attributes.Append(attr);
            attr.Value = value;
        }

        protected void AddIMPropertyNode(XmlNode parentNode, string label, string value)
        {
            XmlNode propNode = AddNode(parentNode, "Property");
            AddAttribute(propNode, "label", label);
            AddAttribute(propNode, "value", value);
        }

        protected string ReadAttribute(XmlNode parentNode, string attributeName)
        {
            // Attribute lookup without a namespace manager; a missing attribute gives null.
            XmlNode node = parentNode.SelectSingleNode("@" + attributeName);
            if (node == null)
            {
                return null;
            }

            return node.Value;
        }

        protected string ReadIMPropertyValue(XmlNode parentNode, string propertyName, XmlNamespaceManager nsmgr)
        {
            string path = string.Format("lx:Property[@label='{0}']", propertyName);
            XmlNode propNode = parentNode.SelectSingleNode(path, nsmgr);
            if (propNode == null)
            {
                return null;
            }

            // The label is compared again after the XPath match, so a value is returned only for
            // an exact label.
            if (ReadAttribute(propNode, "label") == propertyName)
            {
                return ReadAttribute(propNode, "value");
            }

            return null;
        }

        protected XmlNode FindInfraModelFeature(XmlNode parentNode, string featureCode, XmlNamespaceManager nsmgr)
        {
            // Returns the first Feature child whose code matches, or null if none does.
            string path = string.Format("lx:Feature[@code=\"{0}\"]", featureCode);
            return parentNode.SelectSingleNode(path, nsmgr);
        }
    }
}
