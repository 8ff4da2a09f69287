/*
 * These tests drive CampaignLogic.GetActiveCampaignAdset with the External target and a
 * configuration with no directory, then test FilterProcessor's sender checks and
 * GetRedirectionLink directly. The helpers build campaigns whose single ad set id encodes the
 * campaign, so an asserted Id tells which campaign was chosen.
 */
using System;
using System.Web;
using Selsano.IMDB.BusinessLogic;
using Selsano.IMDB.Client;
using Selsano.IMDB.DataProviders;
using Selsano.IMDB.Helpers;
using Xunit;

namespace Selsano.Tests
{
    /// <summary>
    /// The rules by which the data service chooses a campaign's ad set for a mail.
    /// </summary>
    public class CampaignRulesTests
    {
        /// <summary>
        /// A configuration with nothing set. Directory filter items never match against it.
        /// </summary>
        private static readonly SelsanoConfigurationInfo NoDirectory = new SelsanoConfigurationInfo();
        /// <summary>
        /// A display-name form; the sender filter tests show that the address inside the angle
        /// brackets is what gets compared.
        /// </summary>
        private static readonly string[] From = { "Ann <ann@corp.example>" };

        /// <summary>
        /// Each campaign gets one ad set with Id id*10, so campaign 7 yields ad set 70.
        /// </summary>
        private static CampaignInfo Campaign(int id, params FilterInfo[] filters)
        {
            CampaignInfo ci = new CampaignInfo();
            ci.ID = id;
            ci.Ads.Add(new AdsetInfo { Id = id * 10, CampaignId = id });
            ci.Filters.AddRange(filters);
            return ci;
        }

        /// <summary>
        /// A one-item filter. DefaultAction applies when the item does not match; a match gives the
        /// opposite, as the tests below show.
        /// </summary>
        private static FilterInfo Filter(FilterTypes type, DefaultActions action, FilterItemTypes itemType, string value)
        {
            FilterInfo filter = new FilterInfo { Type = type, DefaultAction = action };
            filter.Items.Add(new FilterItem { Type = itemType, Value = value });
            return filter;
        }

        /// <summary>
        /// The from argument defaults to the shared sender; passing new string[0] tests a mail with
        /// no sender.
        /// </summary>
        private static AdsetInfo Choose(CampaignInfo[] campaigns, string[] to, string[] from = null, FilterInfo[] globalFilters = null)
        {
            return CampaignLogic.GetActiveCampaignAdset(campaigns, CampaignTargets.External, to, from ?? From, NoDirectory, globalFilters);
        }

        [Fact]
        public void OnlyAnOpenCampaignOfTheTargetInsideItsDatesAndUnderItsCapIsChosen()
        {
            // Campaigns 1 to 6 each fail one condition: closed status, internal target, starting
            // tomorrow, ended yesterday, cap reached at 5 of 5, no ad sets.
            CampaignInfo closed = Campaign(1); closed.Status = CampaignStatuses.Closed;
            CampaignInfo internalOnly = Campaign(2); internalOnly.Target = CampaignTargets.Internal;
            CampaignInfo notYet = Campaign(3); notYet.ActiveFrom = DateTime.Today.AddDays(1);
            CampaignInfo ended = Campaign(4); ended.ActiveUntil = DateTime.Today.AddDays(-1);
            CampaignInfo capped = Campaign(5); capped.MaxSends = 5; capped.SentMails = 5;
            CampaignInfo noAdsets = Campaign(6); noAdsets.Ads.Clear();
            // A start and end of today still count as active, and 4 of 5 sends is under the cap.
            CampaignInfo open = Campaign(7); open.ActiveFrom = DateTime.Today; open.ActiveUntil = DateTime.Today;
            open.MaxSends = 5; open.SentMails = 4;
            CampaignInfo[] all = { closed, internalOnly, notYet, ended, capped, noAdsets, open };

            // The loop checks that the same ad set comes back on every call.
            for (int i = 0; i < 20; i++)
            {
                Assert.Equal(70, Choose(all, new[] { "bob@partner.example" }).Id);
            }
            // With no eligible campaign the result is null rather than an exception.
            Assert.Null(Choose(new[] { closed, capped }, new[] { "bob@partner.example" }));
            // An empty sender list gives null even though campaign 7 qualifies.
            Assert.Null(Choose(all, new[] { "bob@partner.example" }, new string[0]));
        }

        [Fact]
        public void RecipientFiltersMatchDomainsOrWholeAddressesAndOneRefusedRecipientRefusesTheMail()
        {
            // Deny by default with the partner domain listed, so only recipients in that domain
            // pass.
            CampaignInfo onlyPartners = Campaign(1, Filter(FilterTypes.ToFilter, DefaultActions.Deny, FilterItemTypes.ExternalDomain, "partner.example"));
            // Domain matching ignores case and the display-name form.
            Assert.NotNull(Choose(new[] { onlyPartners }, new[] { "bob@PARTNER.example", "Eve <eve@partner.example>" }));
            // One recipient outside the domain refuses the whole mail.
            Assert.Null(Choose(new[] { onlyPartners }, new[] { "bob@partner.example", "joe@other.example" }));

            // The global filters apply on top of campaign 2, which has none of its own; this one
            // allows by default and blocks only joe.
            FilterInfo globalBlock = Filter(FilterTypes.ToFilter, DefaultActions.Allow, FilterItemTypes.ExternalUser, "joe@other.example");
            Assert.NotNull(Choose(new[] { Campaign(2) }, new[] { "bob@other.example" }, null, new[] { globalBlock }));
            // Adding joe to the recipients refuses the mail, even though bob alone passes.
            Assert.Null(Choose(new[] { Campaign(2) }, new[] { "bob@other.example", "joe@other.example" }, null, new[] { globalBlock }));
        }

        [Fact]
        public void SenderFiltersFlipTheirDefaultOnAMatch()
        {
            FilterInfo blockAnn = Filter(FilterTypes.FromFilter, DefaultActions.Allow, FilterItemTypes.ExternalUser, "ann@corp.example");
            // The address is read out of the display-name form and ann is refused; any other
            // sender gets the default Allow.
            Assert.False(FilterProcessor.AllowGlobalFromUser("Ann <ann@corp.example>", new[] { blockAnn }, NoDirectory));
            Assert.True(FilterProcessor.AllowGlobalFromUser("max@corp.example", new[] { blockAnn }, NoDirectory));

            CampaignInfo corpOnly = Campaign(1, Filter(FilterTypes.FromFilter, DefaultActions.Deny, FilterItemTypes.ExternalDomain, "corp.example"));
            Assert.True(FilterProcessor.AllowFromUser("max@corp.example", corpOnly, NoDirectory));
            Assert.False(FilterProcessor.AllowFromUser("max@else.example", corpOnly, NoDirectory));
            // A blank sender fails a Deny-default domain filter.
            Assert.False(FilterProcessor.AllowFromUser(" ", corpOnly, NoDirectory));

            // Directory items cannot match without a directory, and a directory without credentials refuses.
            CampaignInfo directoryUser = Campaign(2, Filter(FilterTypes.FromFilter, DefaultActions.Deny, FilterItemTypes.DirectoryUser, "max"));
            Assert.False(FilterProcessor.AllowFromUser("max@corp.example", directoryUser, NoDirectory));
            // A Domain is set but no credentials. With it, max is refused, although blockAnn alone
            // lets max through.
            SelsanoConfigurationInfo noCredentials = new SelsanoConfigurationInfo { Domain = "127.0.0.1/dc=corp" };
            Assert.False(FilterProcessor.AllowFromUser("max@corp.example", Campaign(3, blockAnn), noCredentials));
        }

        [Fact]
        public void LinksAreRewrittenToTheStatisticsRedirect()
        {
            string encoded = CampaignLogic.GetRedirectionLink(" http://shop.example/a?b=1 ", 9, 4, "stats.example/s", true);
            Assert.Equal("http://stats.example/s/Redirect.aspx?hash=" + StringHelper.ToBase64String("cid<9>camp<4>til<http://shop.example/a?b=1"), encoded);

            // In the plain form cid, camp and the URL-encoded link go into the query, and the
            // host's trailing slash is not doubled.
            string plain = CampaignLogic.GetRedirectionLink("http://shop.example/a?b=1", 9, 4, "http://stats.example/", false);
            Assert.Equal("http://stats.example/Redirect.aspx?cid=9&camp=4&til=" + HttpUtility.UrlEncode("http://shop.example/a?b=1"), plain);

            // An https host keeps its scheme, and a missing trailing slash is added.
            Assert.Equal("https://stats.example/Redirect.aspx?cid=9&camp=4&til=" + HttpUtility.UrlEncode("http://shop.example/"),
                CampaignLogic.GetRedirectionLink("http://shop.example/", 9, 4, "https://stats.example", false));
            // mailto links, and any link when the statistics host is empty, come back untouched.
            Assert.Equal("mailto:sales@shop.example", CampaignLogic.GetRedirectionLink("mailto:sales@shop.example", 9, 4, "stats.example", true));
            Assert.Equal("http://shop.example/", CampaignLogic.GetRedirectionLink("http://shop.example/", 9, 4, "", true));
        }
    }
}
