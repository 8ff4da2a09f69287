/*
 * Tests the campaign processor's body rewriting. It checks how a position template is filled with
 * the original body and banners, how linked and text ads are written, and how a sender's signature
 * is added before the body end. Some tests change the shared global configuration through the
 * remote data service and restore it in finally. The signature test asks for an adset first so the
 * later ProcessMessage calls know the sender.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Selsano.CampaignProcessor;
using Selsano.IMDB.Client;
using Xunit;

namespace Selsano.Exchange.Tests
{
    /// <summary>
    /// The campaign processor's rules, called as the connector and the web site's test mail call it.
    /// </summary>
    public class CampaignProcessorTests
    {
        /// <summary>
        /// xUnit makes a new test class instance per test, so each test gets its own processor from
        /// the factory.
        /// </summary>
        private readonly ICampaignProcessor processor = CampainProcessorFactory.GetCampainProcessor();

        [Fact]
        public void NewBody_FillsTheTemplateOfThePositionAndAdCountAndIsMarkedAsProcessed()
        {
            AdsetInfo set = new AdsetInfo { AdPosition = AdPositions.Right, AdsPerMail = 2, BannerType = BannerTypes.EmbededBanner, Ad1LinkUrl = "http://shop.example/spring" };
            // The expected body is the Right_2 template, with the source replaced by the original
            // body. Slot one gets a linked image on Ad1UID's content id, and slot two a span,
            // since it has no link.
            string expected = "<html><head></head><body>" + File.ReadAllText(Path.Combine(Store.Web, "mails/Adword_Right_2.htm"))
                .Replace("{%SOURCE%}", "Hi")
                .Replace("{%ADWORD1%}", "<a href='http://shop.example/spring' target='_blank' title='Click to navigate'><img src='cid:" + set.Ad1UID + "' border='0'></a>")
                .Replace("{%ADWORD2%}", "<span><img src='cid:" + set.Ad2UID + "' border='0'></span>") + "</body></html>";

            string body = processor.GetNewBody(set, EmailBodyType.Html, "Hi");

            // {%PowerLink%} stays in the expected text and becomes http[^"]+ in the pattern, so
            // any link may stand there while the rest must match exactly.
            Assert.Matches("^" + Regex.Escape(expected).Replace(Regex.Escape("{%PowerLink%}"), "http[^\"]+") + "$", body);
            // Passing the rewritten body back returns it unchanged, so a body is processed only
            // once.
            Assert.Equal(body, processor.GetNewBody(set, EmailBodyType.Html, body));
            // Plain-text bodies are returned as given.
            Assert.Equal("Hi", processor.GetNewBody(set, EmailBodyType.PlainText, "Hi"));
        }

        [Fact]
        public void LinkedBanners_AreAddressedAtTheBannerUrlSetting()
        {
            ICampaignServices imdb = Selsano.Tests.DataService.Remote<ICampaignServices>();
            SelsanoConfigurationInfo original = imdb.GetGlobalConfiguration();
            // The configuration is fetched twice, so the copy restored in finally is not the one
            // edited.
            SelsanoConfigurationInfo config = imdb.GetGlobalConfiguration();
            config.BannerUrl = "http://www.selsano.example/soltalor/Banners/";
            imdb.SetGlobalConfiguration(config);
            try
            {
                AdsetInfo set = new AdsetInfo { AdPosition = AdPositions.Top, AdsPerMail = 1, BannerType = BannerTypes.LinkedBanner, Ad1Name = "linked.gif", Ad1LinkUrl = "http://shop.example/spring" };
                // For a linked banner, the image source is BannerUrl followed by Ad1Name, and the
                // anchor has no title attribute, unlike the embedded one.
                Assert.Contains("<a href='http://shop.example/spring' target='_blank'><img src='http://www.selsano.example/soltalor/Banners/linked.gif' border='0'></a>",
                    processor.GetNewBody(set, EmailBodyType.Html, "Hi"));
            }
            finally
            {
                imdb.SetGlobalConfiguration(original);
            }
        }

        [Fact]
        public void TextAds_AreReadFromTheBannersFolderWithTheirLinkOrWithoutTheAnchor()
        {
            // A random file name keeps the test from touching an existing banner. The file is
            // deleted in finally.
            string name = Guid.NewGuid().ToString("N") + ".htm";
            string file = Path.Combine(Store.Web, "Banners", name);
            File.WriteAllText(file, "<A href=\"{%REAL_LINK%}\" target=\"_blank\">Spring sale</A>");
            try
            {
                AdsetInfo set = new AdsetInfo { AdPosition = AdPositions.Top, AdsPerMail = 1, BannerType = BannerTypes.AdText, Ad1Name = name, Ad1LinkUrl = "http://shop.example/spring" };
                // {%REAL_LINK%} takes the adset's link and the ad is wrapped in a div. With an
                // empty link the anchor is removed and only its text is kept.
                Assert.Contains("<div><A href=\"http://shop.example/spring\" target=\"_blank\">Spring sale</A></div>", processor.GetNewBody(set, EmailBodyType.Html, "Hi"));
                set.Ad1LinkUrl = "";
                Assert.Contains("<div>Spring sale</div>", processor.GetNewBody(set, EmailBodyType.Html, "Hi"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Signature_IsAddedBeforeTheBodyEndButNotToRepliesForwardsOrABodyWithoutOne()
        {
            ICampaignServices imdb = Selsano.Tests.DataService.Remote<ICampaignServices>();
            SelsanoConfigurationInfo original = Store.SignaturesOn(imdb);
            try
            {
                // Called first with the sender's display name and address. The later
                // ProcessMessage calls are expected to add that sender's signature.
                processor.GetActiveAdset(CampaignTargets.Internal, "Ann Smith <ann@selsano.example>", "bob@selsano.example", "", "");

                // An in-reply-to header, or a subject starting Re: or FW:, leaves the message
                // unprocessed and returns false.
                Assert.False(processor.ProcessMessage(Mail("Figures", "in-reply-to")));
                Assert.False(processor.ProcessMessage(Mail("Re: Figures", "x-mailer")));
                Assert.False(processor.ProcessMessage(Mail("FW: Figures", "x-mailer")));
                MailMessage mail = Mail("Figures", "x-mailer");
                Assert.True(processor.ProcessMessage(mail));
                // The signature goes after a spacer div and just before </body>.
                Assert.Matches("^<html><body>Hi<div >&nbsp;</div><div>.*Ann Smith.*Tel: \\+1 555 0100.*</div></body></html>$", mail.Body);

                MailMessage noBodyEnd = Mail("Figures", "x-mailer");
                noBodyEnd.Body = "Hello Bob";
                // Without </body> nothing is inserted, the call returns false and the body is kept
                // as is.
                Assert.False(processor.ProcessMessage(noBodyEnd));
                Assert.Equal("Hello Bob", noBodyEnd.Body);
            }
            finally
            {
                imdb.SetGlobalConfiguration(original);
            }
        }

        /// <summary>
        /// Only the header name matters to these tests; its value is a placeholder.
        /// </summary>
        private static MailMessage Mail(string subject, string header)
        {
            return new MailMessage
            {
                Subject = subject,
                Body = "<html><body>Hi</body></html>",
                Headers = new Dictionary<string, string> { { header, "x" } }
            };
        }
    }
}
