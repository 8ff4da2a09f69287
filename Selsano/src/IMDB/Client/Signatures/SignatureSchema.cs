/*
 * Parses a signature layout XML document into read-only records and can copy the result.
 * SignatureSchema's constructor collects dynamic fields, line types and signature templates from
 * anywhere in the document, and each template in turn parses its direct group children into
 * LineGroup values. A missing attribute becomes an empty string, and a missing or unreadable
 * maximum count becomes -1. Clone rebuilds every template from the XML node it kept, so cloning
 * depends on those nodes still being present.
 */
using System;
using System.Xml;

namespace Selsano.IMDB.Client.Signatures
{
    [Serializable]
    public struct LineGroup
    {
        private string lineType;
        private int maxOccurences;
        private string groupPrefix;
        private string groupPostfix;
        private string lineBreak;

        public LineGroup(XmlNode lg)
        {
            // Attributes is non-null only on element nodes, so lg must be an element, and each
            // optional attribute falls back to an empty string when it is absent.
            lineType = lg.Attributes["lineType"] != null ? lg.Attributes["lineType"].Value : "";
            try
            {
                // The value -1 stands for an absent count, and since a value such as "x3" or one
                // beyond int range makes int.Parse throw, the catch maps that to -1 too: "3" gives
                // 3, while "x3" gives -1.
                maxOccurences = lg.Attributes["maxOccurences"] != null ? int.Parse(lg.Attributes["maxOccurences"].Value) : -1;
            }
            catch (Exception)
            {
                maxOccurences = -1;
            }
            groupPrefix = lg.Attributes["groupPrefix"] != null ? lg.Attributes["groupPrefix"].Value : "";
            groupPostfix = lg.Attributes["groupPostfix"] != null ? lg.Attributes["groupPostfix"].Value : "";
            lineBreak = lg.Attributes["lineBreak"] != null ? lg.Attributes["lineBreak"].Value : "";
        }

        public string LineType
        {
            get { return lineType; }
        }

        public int MaxOccurences
        {
            get { return maxOccurences; }
        }

        public string GroupPrefix
        {
            get { return groupPrefix; }
        }

        public string GroupPostfix
        {
            get { return groupPostfix; }
        }

        public string LineBreak
        {
            get { return lineBreak; }
        }
    }

    [Serializable]
    public struct SignatureTemplate
    {
        /// <summary>
        /// LineGroups hands this array out without copying it, so writing to its elements changes
        /// this template.
        /// </summary>
        private LineGroup[] lg_arr;
        [NonSerialized]
        private XmlNode xmlNode;

        /// <summary>
        /// Keeps the source node so Clone can re-parse the groups from it. The node is not
        /// serialized, so a copy that a client receives has its groups but no node to clone from.
        /// </summary>
        public SignatureTemplate(XmlNode st)
        {
            xmlNode = st;
            // The relative path matches only direct group children, and a template with none is
            // rejected with an exception rather than left empty.
            XmlNodeList xmlLineGroups = st.SelectNodes("group");
            if (xmlLineGroups.Count == 0) throw new Exception("No signature groups found");
            lg_arr = new LineGroup[xmlLineGroups.Count];
            for (int i = 0; i < xmlLineGroups.Count; i++)
            {
                lg_arr[i] = new LineGroup(xmlLineGroups[i]);
            }
        }

        public LineGroup[] LineGroups
        {
            get { return lg_arr; }
        }

        public SignatureTemplate Clone()
        {
            // Starts from the default struct and shares the same XML node, but re-parses the
            // groups so the copy gets its own array; with a null node, SelectNodes throws
            // NullReferenceException.
            SignatureTemplate ret = new SignatureTemplate();
            ret.xmlNode = xmlNode;
            XmlNodeList xmlLineGroups = xmlNode.SelectNodes("group");
            if (xmlLineGroups.Count == 0) throw new Exception("No signature groups found");
            ret.lg_arr = new LineGroup[xmlLineGroups.Count];
            for (int i = 0; i < xmlLineGroups.Count; i++)
            {
                ret.lg_arr[i] = new LineGroup(xmlLineGroups[i]);
            }
            return ret;
        }
    }

    [Serializable]
    public class SignatureSchema
    {
        private DynamicField[] df;
        private LineType[] lt;
        private SignatureTemplate[] st;

        public SignatureSchema(XmlDocument xmlDocument)
        {
            // Each // path searches the whole document, so a missing section leaves an empty array
            // rather than null, while any signature without groups stops the whole parse.
            XmlNodeList xmlDynamicFields = xmlDocument.SelectNodes("//DynamicFields/DynamicField");
            df = new DynamicField[xmlDynamicFields.Count];
            for (int i = 0; i < xmlDynamicFields.Count; i++)
            {
                df[i] = new DynamicField(xmlDynamicFields[i]);
            }

            XmlNodeList xmlLineTypes = xmlDocument.SelectNodes("//LineTypes/LineSchema");
            lt = new LineType[xmlLineTypes.Count];
            for (int i = 0; i < xmlLineTypes.Count; i++)
            {
                lt[i] = new LineType(xmlLineTypes[i]);
            }

            XmlNodeList xmlSignatures = xmlDocument.SelectNodes("//signatures/signature");
            st = new SignatureTemplate[xmlSignatures.Count];
            for (int i = 0; i < xmlSignatures.Count; i++)
            {
                st[i] = new SignatureTemplate(xmlSignatures[i]);
            }
        }

        /// <summary>
        /// This parameterless constructor is private, and Clone uses it to start a copy without
        /// parsing.
        /// </summary>
        private SignatureSchema()
        {
        }

        public DynamicField[] DynamicFields
        {
            get
            {
                return df;
            }
        }

        public LineType[] LineTypes
        {
            get
            {
                return lt;
            }
        }

        public SignatureTemplate[] Signatures
        {
            get
            {
                return st;
            }
        }

        public SignatureSchema Clone()
        {
            SignatureSchema copy = new SignatureSchema();
            // Fresh arrays mean that replacing an entry in the copy leaves the original untouched,
            // while templates are rebuilt through SignatureTemplate.Clone instead of being copied.
            copy.df = new DynamicField[df.Length];
            for (int i = 0; i < copy.df.Length; i++)
            {
                copy.df[i] = df[i];
            }
            copy.lt = new LineType[lt.Length];
            for (int i = 0; i < copy.lt.Length; i++)
            {
                copy.lt[i] = lt[i];
            }
            copy.st = new SignatureTemplate[st.Length];
            for (int i = 0; i < st.Length; i++)
            {
                copy.st[i] = st[i].Clone();
            }
            return copy;
        }

    }
}
