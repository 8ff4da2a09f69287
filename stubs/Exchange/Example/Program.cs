// Plays Exchange Server's part for the store connector (part 004): a sender saves an outgoing HTML message,
// and the store calls the connector's OnSyncSave in the begin phase with the saved item's record. Prints the
// record's HTML body and related parts afterwards. Usage: Exchange.Example.exe [from] [to]
using System;
using System.Text.RegularExpressions;
using ADODB;
using CDO;

namespace Exchange.Example
{
    internal class EventInfo : IExStoreEventInfo, IExStoreDispEventInfo
    {
        public Record Record = new Record();

        public object EventRecord
        {
            get { return Record; }
        }

        public void Abort(int lErrorCode)
        {
            Console.WriteLine("The connector aborted the save: " + lErrorCode);
        }
    }

    internal static class Program
    {
        private static void Main(string[] args)
        {
            EventInfo info = new EventInfo();
            Fields fields = info.Record.Fields;
            fields["urn:schemas:httpmail:from"].Value = args.Length > 0 ? args[0] : "ann@selsano.example";
            fields["urn:schemas:httpmail:to"].Value = args.Length > 1 ? args[1] : "bob@selsano.example";
            fields["urn:schemas:httpmail:subject"].Value = "Quarterly figures";
            fields["urn:schemas:httpmail:htmldescription"].Value = "<html><head></head><body><p>Hello Bob, the figures are attached.</p></body></html>";
            fields["http://schemas.microsoft.com/exchange/outlookmessageclass"].Value = "IPM.Note";

            new Selsano.ExchangeStore.Connector().OnSyncSave(info, "file://./backofficestorage/selsano.example/MBX/ann/Outbox/Quarterly figures.EML",
                (int)Flagenum.csfBegin | (int)CdoEventStatus.cdoWillSaveChanges | (int)CdoEventStatus.cdoSyncTypeItem);

            string body = (string)fields["urn:schemas:httpmail:htmldescription"].Value;
            Console.WriteLine(body);
            foreach (Match cid in Regex.Matches(body, "cid:[^'\"]+"))
            {
                Console.WriteLine("related part " + cid.Value + " = " + fields[cid.Value].Value);
            }
        }
    }
}
