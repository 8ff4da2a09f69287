/*
 * Captures one XML line node as read-only strings: seven optional attributes plus the node's full
 * outer XML, which keeps any content that the named properties do not expose.
 */
using System;
using System.Xml;

namespace Selsano.IMDB.Client.Signatures
{
    [Serializable]
    public struct LineType
    {
        public LineType(XmlNode ln)
        {
            // Each missing attribute becomes an empty string, so a node with only id="x" gives Id
            // "x" and empty strings for the other six; a default LineType made without this
            // constructor has null in every field instead.
            this.id = ln.Attributes["id"] != null ? ln.Attributes["id"].Value : "";
            this.type = ln.Attributes["type"] != null ? ln.Attributes["type"].Value : "";
            this.labelID = ln.Attributes["labelID"] != null ? ln.Attributes["labelID"].Value : "";
            this.nameType = ln.Attributes["nameType"] != null ? ln.Attributes["nameType"].Value : "";
            this.postfix = ln.Attributes["postfix"] != null ? ln.Attributes["postfix"].Value : "";
            this.imagename = ln.Attributes["imagename"] != null ? ln.Attributes["imagename"].Value : "";
            this.formatting = ln.Attributes["formatting"] != null ? ln.Attributes["formatting"].Value : "";
            // OuterXml includes the element itself together with its attributes and children.
            this.nodeXml = ln.OuterXml;
        }

        private string id;

        public string Id
        {
            get { return id; }
        }

        private string type;
        public string Type
        {
            get { return type; }
        }

        private string labelID;
        public string LabelID
        {
            get { return labelID; }
        }

        private string nameType;
        public string NameType
        {
            get { return nameType; }
        }

        private string postfix;
        public string Postfix
        {
            get { return postfix; }
        }

        private string imagename;
        public string Imagename
        {
            get { return imagename; }
        }

        private string formatting;
        public string Formatting
        {
            get { return formatting; }
        }

        private string nodeXml;

        public string NodeXml
        {
            get { return nodeXml; }
        }
    }
}
