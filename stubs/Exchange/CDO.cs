// Stand-in for CDO for Exchange (CDOEX): the Message a store event sink opens on the event's record, with
// only the members the store connector calls. Opening copies the record's fields into the message; its
// addresses, subject and bodies are those fields; Save writes them back into the record, and with them each
// related body part, under the cid: reference that the HTML body uses for it, its value the part's file.
using System.Collections.Generic;
using System.IO;

namespace CDO
{
    public enum CdoEventStatus
    {
        cdoWillSaveChanges = 0x00000001,
        cdoSyncTypeItem = 0x00000002
    }

    public enum CdoReferenceType
    {
        cdoRefTypeId = 0,
        cdoRefTypeLocation = 1
    }

    public interface IBodyPart
    {
    }

    public interface IDataSource
    {
        void OpenObject(object source, string interfaceName);
        void Save();
    }

    public class Message : IDataSource
    {
        private readonly ADODB.Fields fields = new ADODB.Fields();
        private readonly List<BodyPart> relatedParts = new List<BodyPart>();
        private ADODB.Record record;

        public IDataSource DataSource
        {
            get { return this; }
        }

        public ADODB.Fields Fields
        {
            get { return fields; }
        }

        public string From { get { return Text("urn:schemas:httpmail:from"); } }
        public string To { get { return Text("urn:schemas:httpmail:to"); } }
        public string CC { get { return Text("urn:schemas:httpmail:cc"); } }
        public string BCC { get { return Text("urn:schemas:httpmail:bcc"); } }
        public string Subject { get { return Text("urn:schemas:httpmail:subject"); } }
        public string TextBody { get { return Text("urn:schemas:httpmail:textdescription"); } }

        public string HTMLBody
        {
            get { return Text("urn:schemas:httpmail:htmldescription"); }
            set { fields["urn:schemas:httpmail:htmldescription"].Value = value; }
        }

        private string Text(string name)
        {
            return fields[name].Value as string ?? "";
        }

        /// <summary>
        /// Embeds the file at url as a part that the HTML body refers to by reference (its content id);
        /// a file that cannot be read throws, as in CDO.
        /// </summary>
        public IBodyPart AddRelatedBodyPart(string url, string reference, CdoReferenceType referenceType)
        {
            BodyPart part = new BodyPart { FileName = url, ContentId = reference, Content = File.ReadAllBytes(url) };
            relatedParts.Add(part);
            return part;
        }

        public void OpenObject(object source, string interfaceName)
        {
            record = (ADODB.Record)source;
            foreach (KeyValuePair<string, ADODB.Field> field in record.Fields.items)
            {
                fields[field.Key].Value = field.Value.Value;
            }
        }

        public void Save()
        {
            foreach (KeyValuePair<string, ADODB.Field> field in fields.items)
            {
                record.Fields[field.Key].Value = field.Value.Value;
            }
            foreach (BodyPart part in relatedParts)
            {
                record.Fields["cid:" + part.ContentId].Value = part.FileName;
            }
        }
    }

    internal class BodyPart : IBodyPart
    {
        public string FileName;
        public string ContentId;
        public byte[] Content;
    }
}
