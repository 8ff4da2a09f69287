/*
 * Drives the store connector the way a synchronous save of an outgoing message reaches it, then
 * checks the saved record's fields. SaveEvent supplies a record that Store.Save fills with sender,
 * recipient, subject, bodies and message class before passing it to Connector.OnSyncSave. Each
 * test first makes one internal campaign the only open one, so the connector can pick nothing
 * else. Tests that change the global configuration or create campaigns set it back or delete them
 * in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ADODB;
using Record = ADODB.Record;
using CDO;
using Selsano.ExchangeStore;
using Selsano.IMDB.Client;
using Xunit;

namespace Selsano.Exchange.Tests
{
    /// <summary>
    /// The store's part: the record of a saved item and the event that hands it to the connector.
    /// </summary>
    internal class SaveEvent : IExStoreEventInfo, IExStoreDispEventInfo
    {
        /// <summary>
        /// A new record for each event. The test fills its Fields, and the connector reads and
        /// rewrites them through EventRecord.
        /// </summary>
        public readonly Record Record = new Record();

        public object EventRecord
        {
            get { return Record; }
        }

        public void Abort(int lErrorCode)
        {
            // Abort throws, so a connector that aborts the save fails the test instead of passing
            // silently.
            throw new InvalidOperationException("The connector aborted the save");
        }
    }

    internal static class Store
    {
        /// <summary>
        /// The web root that c:\scripts4\config.txt names, as the campaign processor reads it.
        /// </summary>
        public static readonly string Web = File.ReadAllText(@"c:\scripts4\config.txt");

        /// <summary>
        /// Turns automatic signatures on with the directory stand-in's settings; returns the configuration before.
        /// </summary>
        public static SelsanoConfigurationInfo SignaturesOn(ICampaignServices imdb)
        {
            SelsanoConfigurationInfo original = imdb.GetGlobalConfiguration();
            // Fetched twice, so the returned original is not the copy edited below.
            SelsanoConfigurationInfo config = imdb.GetGlobalConfiguration();
            Selsano.Tests.DirectoryStandIn.Configure(config);
            config.AutomaticSignatureEnabled = true;
            imdb.SetGlobalConfiguration(config);
            return original;
        }

        /// <summary>
        /// Closes every open campaign, then opens one for internal mail with one banner per ad slot.
        /// </summary>
        public static int OpenTheOnlyCampaign(ICampaignServices imdb, AdPositions position, int adsPerMail)
        {
            // Closing every open campaign and clearing the global filters makes the new campaign
            // the only choice for any sender.
            foreach (CampaignInfo open in imdb.GetAllCampaigns() ?? new CampaignInfo[0])
            {
                imdb.DeleteCampaign(open.ID);
            }
            imdb.SetGlobalFilters(null, null);
            int ad = imdb.CreateAd(new AdInfo { Name = "banner.gif", AdType = BannerTypes.EmbededBanner }).ID;
            CampaignInfo ci = new CampaignInfo { Name = "Exchange", CustomerID = 1, Target = CampaignTargets.Internal, Description = "test" };
            // The same ad fills all three slots; AdsPerMail decides how many of them are used.
            ci.Ads.Add(new AdsetInfo { AdPosition = position, BannerType = BannerTypes.EmbededBanner, AdsPerMail = adsPerMail, Ad1Id = ad, Ad2Id = ad, Ad3Id = ad, Ad1LinkUrl = "http://shop.example/spring" });
            return imdb.CreateCampaign(ci).ID;
        }

        /// <summary>
        /// Saves an outgoing message from Ann to Bob as the store does and returns the saved record's fields.
        /// </summary>
        public static Fields Save(string subject, string htmlBody, string messageClass = "IPM.Note")
        {
            SaveEvent save = new SaveEvent();
            Fields fields = save.Record.Fields;
            fields["urn:schemas:httpmail:from"].Value = "ann@selsano.example";
            fields["urn:schemas:httpmail:to"].Value = "bob@selsano.example";
            fields["urn:schemas:httpmail:subject"].Value = subject;
            fields["urn:schemas:httpmail:htmldescription"].Value = htmlBody;
            fields["urn:schemas:httpmail:textdescription"].Value = "Hello Bob";
            // Ordinary notes are the default; tests pass other classes to check that such items
            // are left alone.
            fields["http://schemas.microsoft.com/exchange/outlookmessageclass"].Value = messageClass;
            // The flags combine the begin phase, will-save-changes and item-level sync. The
            // connector rewrites the fields in place, and they are returned for checking.
            new Connector().OnSyncSave(save, "file://./backofficestorage/selsano.example/MBX/ann/Outbox/test.EML",
                (int)Flagenum.csfBegin | (int)CdoEventStatus.cdoWillSaveChanges | (int)CdoEventStatus.cdoSyncTypeItem);
            return fields;
        }
    }

    public class ConnectorTests
    {
        private const string Body = "<html><head></head><body><p>Hello Bob</p></body></html>";

        [Fact]
        public void SavingAnOutgoingMessage_PutsTheCampaignsAdsAndTheSendersSignatureIntoIt()
        {
            ICampaignServices imdb = Selsano.Tests.DataService.Remote<ICampaignServices>();
            SelsanoConfigurationInfo original = Store.SignaturesOn(imdb);
            int id = Store.OpenTheOnlyCampaign(imdb, AdPositions.Bottom, 2);
            try
            {
                Fields saved = Store.Save("Figures", Body);

                string body = (string)saved["urn:schemas:httpmail:htmldescription"].Value;
                string template = File.ReadAllText(Path.Combine(Store.Web, "mails/Adword_Bottom_2.htm"));
                // For the bottom position, the template text before {%SOURCE%} comes right after
                // the head and body tags, followed by the original paragraph.
                Assert.StartsWith("<html><head></head><body>" + template.Substring(0, template.IndexOf("{%SOURCE%}")) + "<p>Hello Bob</p>", body);
                // Each match value keeps its cid: prefix, which is also the field name under which
                // the banner was stored. Two distinct ids appear even though the same ad fills
                // both slots.
                string[] cids = Regex.Matches(body, "cid:([^']+)").Cast<Match>().Select(m => m.Value).ToArray();
                Assert.Equal(2, cids.Distinct().Count());
                Assert.All(cids, cid => Assert.EndsWith("banner.gif", (string)saved[cid].Value));
                // One save counts as one sent mail.
                Assert.Equal(1, imdb.GetCampaign(id).SentMails);
                // The sender's name must appear before </body>.
                Assert.InRange(body.IndexOf("Ann Smith"), 0, body.IndexOf("</body>"));
            }
            finally
            {
                imdb.DeleteCampaign(id);
                imdb.SetGlobalConfiguration(original);
            }
        }

        [Fact]
        public void RepliesForwardsPlainTextProcessedMailAndOtherItems_AreLeftAsTheyAre()
        {
            ICampaignServices imdb = Selsano.Tests.DataService.Remote<ICampaignServices>();
            int id = Store.OpenTheOnlyCampaign(imdb, AdPositions.Top, 1);
            try
            {
                // A body whose paragraph carries this id attribute is expected back unchanged.
                string processed = Body.Replace("<p>", "<p id='28FCE90E-9FBC-44da-BBF7-D3997DC20E83'>");
                Assert.Equal(Body, Store.Save("RE: Figures", Body)["urn:schemas:httpmail:htmldescription"].Value);
                Assert.Equal(Body, Store.Save("FW: Figures", Body)["urn:schemas:httpmail:htmldescription"].Value);
                // An empty HTML body stays empty.
                Assert.Equal("", Store.Save("Figures", "")["urn:schemas:httpmail:htmldescription"].Value);
                Assert.Equal(processed, Store.Save("Figures", processed)["urn:schemas:httpmail:htmldescription"].Value);
                // A meeting request is left untouched because of its message class.
                Assert.Equal(Body, Store.Save("Figures", Body, "IPM.Schedule.Meeting.Request")["urn:schemas:httpmail:htmldescription"].Value);
                // None of these saves counts as a sent mail.
                Assert.Equal(0, imdb.GetCampaign(id).SentMails);
            }
            finally
            {
                imdb.DeleteCampaign(id);
            }
        }
    }
}
