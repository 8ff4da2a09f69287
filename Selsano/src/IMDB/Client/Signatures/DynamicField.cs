/*
 * Reads one label/value pair from an XML node, taking the label from the label attribute and the
 * value from the node's inner text; both are fixed once built.
 */
using System;
using System.Xml;

namespace Selsano.IMDB.Client.Signatures
{
    [Serializable]
    public struct DynamicField
    {
        public DynamicField(XmlNode dfNode)
        {
            // Throws NullReferenceException if the node has no label attribute.
            this.label = dfNode.Attributes["label"].Value;
            this.value = dfNode.InnerText;
        }

        private string label;

        public string Label
        {
            get { return label; }
        }

        private string value;

        public string Value
        {
            get { return this.value; }
        }
    }
}
