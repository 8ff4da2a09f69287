/*
 * Drives the campaign wizard page by page over HTTP, from the campaign list through definition, ad
 * sets, banners, text ads and filters to the test mail. It then checks what the data service, the
 * web root's files and a mail directory hold. The static Wizard class holds the step sequences
 * that the tests chain together: Define comes first and leaves the browser on the ad set list,
 * then NewAdset opens the ad set page that UploadAndChoose and WriteTextAd work on. The helpers
 * open the popup pages themselves and then reopen the ad set page that each popup's reply points
 * its opener at. SiteSettingsFixture saves directory and SMTP settings once for the class and
 * restores the stored settings at the end, and tests that store a campaign delete it by its unique
 * name in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Selsano.IMDB.Client;
using Selsano.Web.Tests;
using Xunit;

namespace Selsano.Wizard.Tests
{
    /// <summary>
    /// The admin's password, and the site's settings saved on its settings page as an admin does: the directory
    /// stand-in and this machine as SMTP server (the SMTP stand-in). The stored settings are put back after.
    /// </summary>
    public class SiteSettingsFixture : IDisposable
    {
        /// <summary>
        /// Global configuration as read before the fixture's changes; Dispose writes it back.
        /// </summary>
        private readonly SelsanoConfigurationInfo before;

        /// <summary>
        /// The admin password is set first because Apply logs in. The directory and SMTP values go
        /// through the settings page so that the page's own save logic runs.
        /// </summary>
        public SiteSettingsFixture()
        {
            WebSite.SetAdminPassword(WebSite.AdminPassword);
            before = Wizard.Services.GetGlobalConfiguration();
            Apply(("txtADDomain", "127.0.0.1:3389/dc=selsano,dc=example"), ("txtDomainUserName", "cn=admin,dc=selsano,dc=example"),
                ("txtDomainUserPassword", "secret"), ("txtSMTPServer", "localhost"));
        }

        /// <summary>
        /// Logs in, posts the given fields on the settings page with btnApply, and asserts the
        /// redirect to the campaign list that a successful save gives; with no fields it saves the
        /// page as loaded.
        /// </summary>
        private static void Apply(params (string id, object value)[] fields)
        {
            using (var browser = Wizard.LoggedIn())
            {
                Assert.Equal("CampStatus.aspx", browser.Open("Admin.aspx").Submit("btnApply", fields).Page);
            }
        }

        /// <summary>
        /// The stored settings go back through the data service first. Then the settings page is
        /// saved once more unchanged, so the page's save runs again on the restored values.
        /// </summary>
        public void Dispose()
        {
            Wizard.Services.SetGlobalConfiguration(before);
            Apply();
        }
    }

    /// <summary>
    /// The wizard's steps as a user takes them in the browser; the popups' script opens the selector and editor pages.
    /// </summary>
    internal static class Wizard
    {
        /// <summary>
        /// One remote proxy to the data service, shared by the helpers, the fixture and the tests.
        /// </summary>
        public static readonly ICampaignServices Services = Selsano.Tests.DataService.Remote<ICampaignServices>();

        /// <summary>
        /// A new browser session logged in as admin; callers dispose it.
        /// </summary>
        public static Browser LoggedIn()
        {
            return new Browser().LogIn("admin", WebSite.AdminPassword);
        }

        /// <summary>
        /// Starts a new campaign from the campaign list and goes on to its ad sets; returns its name.
        /// </summary>
        public static string Define(Browser b, string status = "Closed")
        {
            // The GUID in the name lets Stored and Delete find exactly this campaign. Nothing is
            // stored yet: Next only keeps the campaign for the later steps until Save or Finish.
            string name = "Wizard " + Guid.NewGuid().ToString("N");
            // Target is Internal and the status defaults to Closed; Open is passed where the data
            // service must offer the campaign.
            b.Open("CampStatus.aspx").Submit("lnkNewCampaign").Submit("btnNext", ("txtName", name), ("ddlTarget", "Internal"), ("ddlStatus", status));
            Assert.Equal("CampaignAdsets.aspx", b.Page);
            return name;
        }

        /// <summary>
        /// The type list is posted before the position list, each in its own postback; the defaults
        /// give a Standard banner on the right.
        /// </summary>
        public static Browser NewAdset(Browser b, string type = "Standard", string position = "Right")
        {
            b.Submit("btnNewBanner").Submit(null, ("lstBannerTypes", type)).Submit(null, ("lstPositions", position));
            Assert.Equal("AdsetProperties.aspx", b.Page);
            return b;
        }

        public static byte[] Banner(string name)
        {
            // The content starts with the GIF signature and then the name, so each banner is
            // distinct and can later be found base64-encoded in the test mail.
            return Encoding.ASCII.GetBytes("GIF89a " + name);
        }

        /// <summary>
        /// Opens the banner selector for the slot, uploads a new banner there and chooses it; the selector then
        /// reloads the ad set page. Returns the banner's name.
        /// </summary>
        public static string UploadAndChoose(Browser b, int slot, params (string id, object value)[] links)
        {
            // A GUID file name keeps this banner apart from the others in the shared Banners
            // folder.
            string name = "banner-" + Guid.NewGuid().ToString("N") + ".gif";
            // Pressing the slot's add button posts the link fields with it, and the reply must
            // hold the script call for that slot. For slot 2 the call is
            // ShowBannerSelectionDialog(2); and the selector then opens as
            // BannersPreview.aspx?itemId=2.
            Assert.Contains("ShowBannerSelectionDialog(" + slot + ");", b.Submit("btnAddEdit" + slot, links).Html);
            b.Open("BannersPreview.aspx?itemId=" + slot).Submit("btnUpload", ("FileUpload1", new Upload(name, Banner(name))));
            // The choose link is found by the banner's name. Its reply only points the opener back
            // at AdsetProperties.aspx, so that page is opened here.
            Assert.Contains("window.opener.location.href='AdsetProperties.aspx'", b.Submit(b.NameOf("lnkChoose", name)).Html);
            b.Open("AdsetProperties.aspx");
            return name;
        }

        public static void WriteTextAd(Browser b, int slot, string title)
        {
            // Same pattern as UploadAndChoose: the reply names the editor for the slot, and the
            // editor is opened directly. It is saved with the given title and a fixed body, and
            // its reply points back at the ad set page.
            Assert.Contains("ShowAdtextEditor(" + slot + ");", b.Submit("btnAddEdit" + slot).Html);
            Assert.Contains("window.opener.location.href='AdsetProperties.aspx'", b.Open("FormAdwPopup.aspx?itemId=" + slot).Submit("btnSave",
                ("txtTitle", title), ("txtFirst", "All shoes half price"), ("txtSecond", "Until Sunday"), ("txtLink", "shop.example")).Html);
            b.Open("AdsetProperties.aspx");
        }

        /// <summary>
        /// Uploads a list of recipients on the filter page and selects the one given.
        /// </summary>
        public static void SelectRecipient(Browser b, string list, string recipient)
        {
            // Switches the filter page to the recipient filter, uploads the list as a CSV file,
            // then selects the recipient from the list that the upload filled.
            b.Submit(null, ("filterType", "rbToFilter")).Submit("btnUpload", ("tofilterUpload", new Upload("recipients.csv", Encoding.ASCII.GetBytes(list))));
            // The option's value is read from the page after the upload, because only its visible
            // text is known beforehand.
            b.Submit("btnSelect", ("lstAvailableItems", Option(b, "lstAvailableItems", recipient)));
        }

        /// <summary>
        /// The value of the list's option whose text holds the given text.
        /// </summary>
        public static string Option(Browser b, string list, string text)
        {
            // Finds the select whose id ends in the list name, allowing a prefix of word
            // characters such as those ASP.NET adds to nested controls. The lazy match with
            // Singleline stops at the first closing select tag.
            string select = Regex.Match(b.Html, "<select[^>]*id=\"\\w*" + list + "\".*?</select>", RegexOptions.Singleline).Value;
            // The option's text only has to contain the escaped text after its start, and the
            // first matching option wins. The captured value is HTML-decoded, so value="a&amp;b"
            // returns a&b.
            Match option = Regex.Match(select, "<option[^>]*value=\"([^\"]*)\"[^>]*>[^<]*" + Regex.Escape(text));
            // Fails with a readable message instead of returning an empty value.
            Assert.True(option.Success, text + " is not in " + list);
            return WebUtility.HtmlDecode(option.Groups[1].Value);
        }

        public static string[] Options(Browser b, string list)
        {
            // Same select lookup as Option. The values come back in page order and are not
            // HTML-decoded.
            string select = Regex.Match(b.Html, "<select[^>]*id=\"\\w*" + list + "\".*?</select>", RegexOptions.Singleline).Value;
            return Regex.Matches(select, "<option[^>]*value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        public static string Flat(string html)
        {
            // Removes whitespace only between tags, so a row spread over indented lines matches as
            // one string of cells; text inside a cell keeps its spaces.
            return Regex.Replace(html, ">\\s+<", "><");
        }

        public static CampaignInfo Stored(string name)
        {
            // Single throws when no campaign, or more than one, has the name; the unique names
            // from Define prevent both. A null list from the service counts as empty.
            return (Services.GetAllCampaigns() ?? new CampaignInfo[0]).Single(c => c.Name == name);
        }

        public static void Delete(string name)
        {
            // Deletes every campaign with the name and does nothing when none was stored, so
            // finally blocks can call it even when the wizard never saved.
            foreach (CampaignInfo campaign in (Services.GetAllCampaigns() ?? new CampaignInfo[0]).Where(c => c.Name == name))
            {
                Services.DeleteCampaign(campaign.ID);
            }
        }

        public static void SetGlobalFilters(FilterInfo[] filters)
        {
            // The service takes one sender filter and one recipient filter. The first filter of
            // each type is passed, or null when the array has none.
            Services.SetGlobalFilters(filters.FirstOrDefault(f => f.Type == FilterTypes.FromFilter), filters.FirstOrDefault(f => f.Type == FilterTypes.ToFilter));
        }
    }

    /// <summary>
    /// The campaign wizard's jobs over HTTP, against the site and the data service that the test command starts.
    /// </summary>
    public class WizardTests : IClassFixture<SiteSettingsFixture>
    {
        private readonly ICampaignServices services = Wizard.Services;

        [Fact]
        public void DefineCampaign_NextKeepsTheCampaignForTheNextStepsAndSavingStoresItForTheStoredCustomer()
        {
            string name = "Wizard " + Guid.NewGuid().ToString("N");
            using (var b = Wizard.LoggedIn())
            {
                Assert.Equal("DefCamp.aspx", b.Open("CampStatus.aspx").Submit("lnkNewCampaign").Page);
                // Every field of the first step is filled. The target uses the flags enum's text
                // form, which must come back stored as both flags.
                b.Submit("btnNext", ("txtName", name), ("txtDescription", "Spring shoes"), ("ddlTarget", "Internal, External"),
                    ("ddlStatus", "Closed"), ("txtActiveFrom", "2030-03-01"), ("txtActiveUntil", "2030-05-31"), ("txtMaxSends", "500"));
                Assert.Equal("CampaignAdsets.aspx", b.Page);
                // Back returns to the definition page with the values kept. Next then goes on
                // without posting them again, and Save ends on the campaign list.
                Assert.Equal(name, b.Submit("btnBack").Value("txtName"));
                Assert.Equal("Internal, External", b.Value("ddlTarget"));
                Assert.Equal("CampStatus.aspx", b.Submit("btnNext").Submit("btnSave").Page);
            }
            try
            {
                CampaignInfo stored = Wizard.Stored(name);
                // The customer id is not on the form; the saved campaign takes it from the global
                // configuration.
                Assert.Equal(services.GetGlobalConfiguration().CustomerId, stored.CustomerID);
                Assert.Equal("Spring shoes", stored.Description);
                Assert.Equal(CampaignTargets.Internal | CampaignTargets.External, stored.Target);
                Assert.Equal(CampaignStatuses.Closed, stored.Status);
                Assert.Equal(new DateTime(2030, 3, 1), stored.ActiveFrom);
                Assert.Equal(new DateTime(2030, 5, 31), stored.ActiveUntil);
                Assert.Equal(500, stored.MaxSends);
            }
            finally
            {
                Wizard.Delete(name);
            }
        }

        [Fact]
        public void DefineCampaign_ADateOrACountItCannotReadKeepsTheUserOnThePage()
        {
            using (var b = Wizard.LoggedIn())
            {
                // A day-first dotted date keeps the page on DefCamp.aspx with an error naming the
                // expected yyyy-MM-dd format. A blank date with a non-numeric send count is
                // refused as well.
                b.Open("CampStatus.aspx").Submit("lnkNewCampaign").Submit("btnNext", ("txtName", "Dates"), ("txtActiveFrom", "31.12.2030"));
                Assert.Equal("DefCamp.aspx", b.Page);
                Assert.Contains("yyyy-MM-dd", b.Text("lblError"));
                Assert.Equal("DefCamp.aspx", b.Submit("btnNext", ("txtActiveFrom", ""), ("txtMaxSends", "many")).Page);
            }
        }

        [Fact]
        public void CampaignAdsets_ListsAdsetsWithPositionAndTypeEditsPreviewsDeletesContinuesAndSaves()
        {
            using (var b = Wizard.LoggedIn())
            {
                string name = Wizard.Define(b);
                try
                {
                    // Two ad sets: a Top banner set with two ads per mail, and a text ad with the
                    // default Right position and one ad.
                    Wizard.NewAdset(b, position: "Top").Submit(null, ("adsPerMail", "rbTwo")).Submit("btnOK");
                    Wizard.NewAdset(b, type: "AdText").Submit("btnOK");
                    // Row cells are the index, ads per mail, the position and the type's display
                    // text.
                    Assert.Contains("<td>1</td><td>2</td><td>Top</td><td>Embedded banner</td>", Wizard.Flat(b.Html));
                    Assert.Contains("<td>2</td><td>1</td><td>Right</td><td>Text ad</td>", Wizard.Flat(b.Html));

                    // __EVENTARGUMENT carries the grid command and the row index, so Edit$1 edits
                    // the second row (the text ad set) and preview$0 previews the first.
                    Assert.Equal("AdText", b.Submit("gvAdsets", ("__EVENTARGUMENT", "Edit$1")).Value("lstBannerTypes"));
                    Assert.Contains("window.open(\"AdsetPreview.aspx\"", b.Submit("idBack").Submit("gvAdsets", ("__EVENTARGUMENT", "preview$0")).Html);
                    // The first set has no banners chosen, so its preview holds two empty cells,
                    // one for each ad per mail.
                    Assert.Contains("<table><tr><td></td><td></td></tr></table>", b.Open("AdsetPreview.aspx").Html);
                    Assert.Equal("FilterEditor.aspx", b.Open("CampaignAdsets.aspx").Submit("btnCont").Page);

                    // Deleting row 0 removes the Top set, so the saved campaign holds only the
                    // text ad set on the right.
                    b.Open("CampaignAdsets.aspx").Submit("gvAdsets", ("__EVENTARGUMENT", "Delete$0"));
                    Assert.DoesNotContain("<td>Top</td>", Wizard.Flat(b.Html));
                    Assert.Equal("CampStatus.aspx", b.Submit("btnSave").Page);
                    AdsetInfo stored = Wizard.Stored(name).Ads.Single();
                    Assert.Equal(BannerTypes.AdText, stored.BannerType);
                    Assert.Equal(AdPositions.Right, stored.AdPosition);
                }
                finally
                {
                    Wizard.Delete(name);
                }
            }
        }

        [Fact]
        public void AdsetProperties_KeepPositionCountTypeAndEachAdsBannerWithItsProtocolLink()
        {
            using (var b = Wizard.LoggedIn())
            {
                string name = Wizard.Define(b);
                try
                {
                    // Two ads per mail at the bottom: one slot links without a protocol, and the
                    // other chooses mailto:.
                    Wizard.NewAdset(b, position: "Bottom").Submit(null, ("adsPerMail", "rbTwo"));
                    string first = Wizard.UploadAndChoose(b, 1, ("txtLinkUrl", "shop.example/spring"));
                    string second = Wizard.UploadAndChoose(b, 2, ("lstLinkType2", "mailto:"), ("txtLinkUrl2", "sales@shop.example"));
                    // The link fields posted before each upload are still on the page after it is
                    // reopened.
                    Assert.Equal("shop.example/spring", b.Value("txtLinkUrl"));
                    Assert.Equal("mailto:", b.Value("lstLinkType2"));
                    // The first link is changed on OK. The stored links carry their protocol, so
                    // the address typed with mailto: chosen is stored with mailto: in front.
                    b.Submit("btnOK", ("txtLinkUrl", "http://shop.example/summer"));
                    Assert.Contains("<td>1</td><td>2</td><td>Bottom</td><td>Embedded banner</td>", Wizard.Flat(b.Html));
                    b.Submit("btnSave");

                    AdsetInfo stored = Wizard.Stored(name).Ads.Single();
                    Assert.Equal(2, stored.AdsPerMail);
                    Assert.Equal(AdPositions.Bottom, stored.AdPosition);
                    Assert.Equal(BannerTypes.EmbededBanner, stored.BannerType);
                    Assert.Equal(new[] { first, second }, new[] { stored.Ad1Name, stored.Ad2Name });
                    Assert.Equal("http://shop.example/summer", stored.Ad1LinkUrl);
                    Assert.Equal("mailto:sales@shop.example", stored.Ad2LinkUrl);
                }
                finally
                {
                    Wizard.Delete(name);
                }
            }
        }

        [Fact]
        public void AdsetProperties_RemovingTheOnlyBannerUnlocksTheBannerType()
        {
            // Matches only the opening select tag of the banner type list, which is where ASP.NET
            // puts the aspNetDisabled class of a disabled control.
            string types = "<select[^>]*id=\"\\w*lstBannerTypes\"[^>]*>";
            using (var b = Wizard.LoggedIn())
            {
                Wizard.Define(b);
                Wizard.UploadAndChoose(Wizard.NewAdset(b), 1);
                // With one banner chosen the type list is locked; deleting that banner unlocks it.
                Assert.Contains("aspNetDisabled", Regex.Match(b.Html, types).Value);
                Assert.DoesNotContain("aspNetDisabled", Regex.Match(b.Submit("btnDelete1").Html, types).Value);
            }
        }

        /// <summary>
        /// Calls a private static method of AdsetProperties_ by reflection. GetMethod returns null
        /// for an unknown name, so a mistyped name ends in a NullReferenceException.
        /// </summary>
        private static string Link(string method, params object[] args)
        {
            return (string)typeof(AdsetProperties_).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void AdsetProperties_LinksJoinTheChosenProtocolAndSplitBackIntoProtocolAndAddress()
        {
            // GetLink trims the address and replaces any protocol written in it with the chosen
            // one, without doubling a matching one. A colon without slashes stays part of the
            // address, and a blank address gives an empty string.
            Assert.Equal("http://shop.example/a", Link("GetLink", "http://", " https://shop.example/a "));
            Assert.Equal("mailto:ann@shop.example", Link("GetLink", "mailto:", "mailto:ann@shop.example"));
            Assert.Equal("http://abc:", Link("GetLink", "http://", "abc:"));
            Assert.Equal("", Link("GetLink", "mailto:", "  "));
            Assert.Equal("mailto:", Link("GetProtocolFromLink", "mailto:ann@shop.example"));
            Assert.Equal("http://", Link("GetProtocolFromLink", "ftp://files.example"));
            Assert.Equal("ann@shop.example", Link("GetAddressFromLink", "mailto:ann@shop.example"));
            Assert.Equal("shop.example/spring", Link("GetAddressFromLink", "http://clicks.example/?id=1&til=shop.example/spring"));
        }

        [Fact]
        public void AdsetProperties_TheTrialsLicenceOffersEveryPositionTheTextAdAndUpToThreeAds()
        {
            // The trial licence's BannerTypes value is pinned first, so the option lists below are
            // tied to that licence.
            Assert.Equal(15, Selsano.Tests.DataService.Remote<ILicensingServices>().GetLicense().BannerTypes);
            using (var b = Wizard.LoggedIn())
            {
                Wizard.Define(b);
                Wizard.NewAdset(b);
                Assert.Equal(new[] { "Left", "Right", "Top", "Bottom" }, Wizard.Options(b, "lstPositions"));
                Assert.Equal(new[] { "Standard", "AdText" }, Wizard.Options(b, "lstBannerTypes"));
                // Only the opening input tag of the three-ads radio button is searched for a
                // disabled attribute.
                Assert.DoesNotContain("disabled", Regex.Match(b.Html, "<input[^>]*id=\"\\w*rbThree\"[^>]*>").Value);
            }
        }

        [Fact]
        public void BannersPreview_UploadsABannerChoosesItForTheSlotAndDeletesOnlyBannersNoCampaignUses()
        {
            using (var b = Wizard.LoggedIn())
            {
                string name = Wizard.Define(b);
                try
                {
                    Wizard.NewAdset(b);
                    // The upload stores the file in the web root's Banners folder and registers it
                    // with the data service as an embedded banner ad.
                    string used = Wizard.UploadAndChoose(b, 1);
                    Assert.True(File.Exists(WebSite.PathOf("Banners/" + used)));
                    Assert.Contains(services.GetAds((int)BannerTypes.EmbededBanner), a => a.Name == used);
                    Assert.Contains("btnDelete1", b.Html);
                    // Saving the campaign makes this banner part of a stored campaign.
                    b.Submit("btnOK").Submit("btnSave");

                    // A banner that is uploaded but not chosen; a .jpg extension is accepted as
                    // well as .gif.
                    string unused = "banner-" + Guid.NewGuid().ToString("N") + ".jpg";
                    b.Open("BannersPreview.aspx?itemId=1").Submit("btnUpload", ("FileUpload1", new Upload(unused, Wizard.Banner(unused))));
                    // Deleting the used banner shows a message and keeps the file. The unused
                    // banner is removed from the page, the folder and the data service.
                    Assert.Contains("This banner is part of a campaign and cannot be deleted.", b.Submit(b.NameOf("lnkDelete", used)).Html);
                    Assert.True(File.Exists(WebSite.PathOf("Banners/" + used)));
                    Assert.DoesNotContain(unused, b.Submit(b.NameOf("lnkDelete", unused)).Html);
                    Assert.False(File.Exists(WebSite.PathOf("Banners/" + unused)));
                    Assert.DoesNotContain(services.GetAds(), a => a.Name == unused);
                }
                finally
                {
                    Wizard.Delete(name);
                }
            }
        }

        [Fact]
        public void BannersPreview_RefusesOtherFileTypesAndBannersNotUnderTheSizeLimit()
        {
            SelsanoConfigurationInfo config = services.GetGlobalConfiguration();
            int limit = config.BannerSizeLimit;
            // An upper-case extension, so the size check below is reached only if the type check
            // ignores case.
            string name = "banner-" + Guid.NewGuid().ToString("N") + ".JPG";
            using (var b = Wizard.LoggedIn())
            {
                Wizard.Define(b);
                Wizard.NewAdset(b).Open("BannersPreview.aspx?itemId=1");
                // A PNG is refused by type before any size check.
                Assert.Equal("Cannot accept files of this type.", b.Submit("btnUpload", ("FileUpload1", new Upload("banner.png", new byte[10]))).Text("lblStatus"));
                // With a limit of 1 KB, the 1024-byte file is exactly 1 × 1024 bytes and is still
                // refused, so a banner must be smaller than the limit.
                config.BannerSizeLimit = 1;
                services.SetGlobalConfiguration(config);
                try
                {
                    b.Open("BannersPreview.aspx?itemId=1").Submit("btnUpload", ("FileUpload1", new Upload(name, new byte[1024])));
                    Assert.Equal("The banner is larger than the limit of 1 KB.", b.Text("lblStatus"));
                    Assert.False(File.Exists(WebSite.PathOf("Banners/" + name)));
                }
                finally
                {
                    // The same configuration object is written back with the old limit, so later
                    // tests keep their size limit.
                    config.BannerSizeLimit = limit;
                    services.SetGlobalConfiguration(config);
                }
            }
        }

        [Fact]
        public void TextAdEditor_WritesTheAdFromTheTemplateCreatesItInTheDataServiceAndReadsItBack()
        {
            using (var b = Wizard.LoggedIn())
            {
                Wizard.Define(b);
                Wizard.NewAdset(b, type: "AdText");
                // The empty editor shows 25 in the title counter. After the 11-character title it
                // shows 14, which is 25 − 11.
                Assert.Equal("25", b.Open("FormAdwPopup.aspx?itemId=1").Text("lblCntTitle"));
                Wizard.WriteTextAd(b.Open("AdsetProperties.aspx"), 1, "Spring sale");

                // The newest text ad by id is taken as the one just created. Its name is AdText
                // followed by the id, so id 42 gives AdText42.htm.
                AdInfo ad = services.GetAds().Where(a => a.AdType == BannerTypes.AdText).OrderBy(a => a.ID).Last();
                Assert.Equal("AdText" + ad.ID + ".htm", ad.Name);
                // The title is written into the ad's HTML file under the Banners folder.
                Assert.Contains(">Spring sale</FONT>", File.ReadAllText(WebSite.PathOf("Banners/" + ad.Name)));
                b.Open("FormAdwPopup.aspx?itemId=1");
                Assert.Equal("Until Sunday", b.Value("txtSecond"));
                Assert.Equal("14", b.Text("lblCntTitle"));

                // Editing again rewrites the same file. The ampersand is HTML-encoded there but
                // shown decoded in the editor.
                Wizard.WriteTextAd(b.Open("AdsetProperties.aspx"), 1, "Socks & shoes");
                Assert.Contains(">Socks &amp; shoes</FONT>", File.ReadAllText(WebSite.PathOf("Banners/" + ad.Name)));
                Assert.Equal("Socks & shoes", b.Open("FormAdwPopup.aspx?itemId=1").Value("txtTitle"));
            }
        }

        [Fact]
        public void AdsetPreview_ShowsTheAdsetsBannersFromTheWebRootWithTheirLinks()
        {
            using (var b = Wizard.LoggedIn())
            {
                Wizard.Define(b);
                Wizard.NewAdset(b);
                string banner = Wizard.UploadAndChoose(b, 1, ("txtLinkUrl", "shop.example/spring"));
                // The preview button's reply holds the script call that would open the preview.
                Assert.Contains("IMG1_onclick();", b.Submit("ImageButton1").Html);
                Assert.Contains("<a href=\"http://shop.example/spring\"><img style=\"border: 0px solid ;\" alt=\"\" src=\"./Banners/" + banner + "\"></a>",
                    b.Open("AdsetPreview.aspx").Html);
            }
        }

        [Fact]
        public void FilterEditor_PutsSendersFromTheDirectoryAndTheCsvListAndUploadedRecipientsIntoTheCampaign()
        {
            // A unique sender address, so the search below finds only this entry.
            string partner = "news-" + Guid.NewGuid().ToString("N") + "@partner.example";
            using (var b = Wizard.LoggedIn())
            {
                string name = Wizard.Define(b);
                try
                {
                    // The filter editor is switched to the sender filter. btnUploadEmail appends
                    // the typed address to the site's global CSV list, which the search then
                    // reads.
                    b.Submit("btnCont").Submit(null, ("filterType", "rbFromFilter")).Submit("btnUploadEmail", ("txtSearchFilter", partner));
                    Assert.Contains(partner, File.ReadAllText(WebSite.PathOf("App_Data/GlobalFilterItems.csv")));
                    b.Submit("btnSearchFilter", ("txtSearchFilter", partner));
                    b.Submit("btnSelect", ("lstAvailableItems", Wizard.Option(b, "lstAvailableItems", partner)));
                    // A trailing-star search lists directory entries, and the one whose text holds
                    // the directory account's name is chosen. Senders that match no item are
                    // allowed by default.
                    b.Submit("btnSearchFilter", ("txtSearchFilter", "Ann*"));
                    b.Submit("btnSelect", ("lstAvailableItems", Wizard.Option(b, "lstAvailableItems", "Ann Smith")));
                    b.Submit(null, ("lstDefaultAction", "Allow"));

                    // An address and a domain are uploaded and both selected, then the domain is
                    // unselected, leaving only the address.
                    Wizard.SelectRecipient(b, "bob@selsano.example, partner.example", "bob@selsano.example");
                    b.Submit("btnSelect", ("lstAvailableItems", Wizard.Option(b, "lstAvailableItems", "partner.example")));
                    b.Submit("btnUnselect", ("lstToSelected", Wizard.Option(b, "lstToSelected", "partner.example")));
                    // OK stores the campaign from the filter page and ends on the campaign list.
                    Assert.Equal("CampStatus.aspx", b.Submit("btnOK").Page);

                    CampaignInfo stored = Wizard.Stored(name);
                    FilterInfo senders = stored.Filters.Single(f => f.Type == FilterTypes.FromFilter);
                    Assert.Equal(DefaultActions.Allow, senders.DefaultAction);
                    // The typed address is stored as an external user, and the directory entry as
                    // a directory user.
                    Assert.Contains(senders.Items, i => i.Value == partner && i.Type == FilterItemTypes.ExternalUser);
                    Assert.Contains(senders.Items, i => i.Value.Contains("Ann Smith") && i.Type == FilterItemTypes.DirectoryUser);
                    FilterInfo recipients = stored.Filters.Single(f => f.Type == FilterTypes.ToFilter);
                    // The recipient filter's default action comes back as Deny, although this test
                    // never sets it.
                    Assert.Equal(DefaultActions.Deny, recipients.DefaultAction);
                    Assert.Equal("bob@selsano.example", recipients.Items.Single().Value);
                }
                finally
                {
                    Wizard.Delete(name);
                }
            }
        }

        [Fact]
        public void FilterEditor_NoFilterSavesTheCampaignWithoutTheFiltersChosenBefore()
        {
            using (var b = Wizard.LoggedIn())
            {
                string name = Wizard.Define(b);
                try
                {
                    // A recipient is chosen first, to show that choosing rbNoFilter afterwards
                    // throws that choice away.
                    Wizard.SelectRecipient(b.Submit("btnCont"), "bob@selsano.example", "bob@selsano.example");
                    Assert.Equal("CampStatus.aspx", b.Submit(null, ("filterType", "rbNoFilter")).Submit("btnOK").Page);
                    Assert.Empty(Wizard.Stored(name).Filters);
                }
                finally
                {
                    Wizard.Delete(name);
                }
            }
        }

        [Fact]
        public void FilterEditor_OpenedFromTheSettingsSavesTheGlobalFilters()
        {
            FilterInfo[] before = services.GetGlobalFilters();
            try
            {
                using (var b = Wizard.LoggedIn())
                {
                    // btnUpdateList opens the filter editor for the global filters; continuing
                    // returns to the settings page, not the campaign list.
                    b.Open("Admin.aspx").Submit("btnUpdateList");
                    Wizard.SelectRecipient(b, "partner.example", "partner.example");
                    Assert.Equal("Admin.aspx", b.Submit("btnCont").Page);
                }
                FilterInfo recipients = services.GetGlobalFilters().Single(f => f.Type == FilterTypes.ToFilter);
                // A bare domain is stored as an external domain.
                Assert.Contains(recipients.Items, i => i.Value == "partner.example" && i.Type == FilterItemTypes.ExternalDomain);
            }
            finally
            {
                // Written back through Wizard.SetGlobalFilters, which splits the array into the
                // sender filter and the recipient filter.
                Wizard.SetGlobalFilters(before);
            }
        }

        [Fact]
        public void TestMail_ArrivesWithTheBannersEmbeddedAndFinishStoresTheCampaignThatTheDataServiceThenOffers()
        {
            FilterInfo[] globalFilters = services.GetGlobalFilters();
            // The global filters are cleared so that only this campaign's filters decide who is
            // offered its ads; finally restores them.
            services.SetGlobalFilters(null, null);
            // Mails sent through the SMTP server that the fixture set are expected as files in the
            // new folder of the directory named by SELSANO_MAILDIR.
            string mailbox = Path.Combine(Environment.GetEnvironmentVariable("SELSANO_MAILDIR"), "new");
            using (var b = Wizard.LoggedIn())
            {
                string name = Wizard.Define(b, status: "Open");
                try
                {
                    // Two ad sets: a text ad, and a bottom banner set with two uploaded banners,
                    // of which only the first is linked.
                    Wizard.NewAdset(b, type: "AdText");
                    Wizard.WriteTextAd(b, 1, "Spring sale");
                    b.Submit("btnOK");
                    Wizard.NewAdset(b, position: "Bottom").Submit(null, ("adsPerMail", "rbTwo"));
                    string first = Wizard.UploadAndChoose(b, 1, ("txtLinkUrl", "shop.example/spring"));
                    string second = Wizard.UploadAndChoose(b, 2);
                    b.Submit("btnOK").Submit("btnCont");
                    Wizard.SelectRecipient(b, "bob@selsano.example", "bob@selsano.example");
                    Assert.Equal("TestEMail.aspx", b.Submit("btnCont").Page);

                    // Counted before both sends. The count afterwards rises by exactly one, so the
                    // send with an empty address delivered nothing.
                    int mails = Directory.GetFiles(mailbox).Length;
                    Assert.Equal("The test e-mail could not be sent.", b.Submit("btnSend", ("txtEMail", "")).Text("lblStatus"));
                    Assert.Equal("The test e-mail was sent.", b.Submit("btnSend", ("txtEMail", "bob@selsano.example")).Text("lblStatus"));
                    Assert.Equal(mails + 1, Directory.GetFiles(mailbox).Length);
                    // The newest file by write time is taken as the mail just sent.
                    string mail = File.ReadAllText(Directory.GetFiles(mailbox).OrderBy(File.GetLastWriteTimeUtc).Last());
                    Assert.Contains("bob@selsano.example", mail);
                    // There are exactly two inline image parts, and each uploaded banner's bytes
                    // appear in base64.
                    Assert.Equal(2, Regex.Matches(mail, "content-id: <SelsanoImg", RegexOptions.IgnoreCase).Count);
                    Assert.Contains(Convert.ToBase64String(Wizard.Banner(first)), mail);
                    Assert.Contains(Convert.ToBase64String(Wizard.Banner(second)), mail);

                    Assert.Equal("CampStatus.aspx", b.Submit("btnFinish").Page);
                    Assert.Contains("<td>" + name + "</td><td>Open</td>", Wizard.Flat(b.Html));
                    CampaignInfo stored = Wizard.Stored(name);
                    // Every other open campaign is closed, so each offer below can only come from
                    // this campaign.
                    foreach (CampaignInfo other in services.GetAllCampaigns().Where(c => c.ID != stored.ID && c.Status == CampaignStatuses.Open))
                    {
                        other.Status = CampaignStatuses.Closed;
                        services.UpdateCampaign(other);
                    }
                    int banners = stored.Ads.Single(a => a.BannerType == BannerTypes.EmbededBanner).Id;
                    // Twenty requests are gathered because each offer is one of the campaign's ad
                    // sets. First throws if none of them is the banner set; otherwise that set's
                    // two ad names are checked in order.
                    AdsetInfo[] offered = Enumerable.Range(0, 20).Select(i => services.GetActiveCampaignAdset(CampaignTargets.Internal,
                        new[] { "bob@selsano.example" }, new[] { "ann@selsano.example" })).ToArray();
                    Assert.All(offered, set => Assert.Equal(stored.ID, set.CampaignId));
                    AdsetInfo offer = offered.First(set => set.Id == banners);
                    Assert.Equal(new[] { first, second }, new[] { offer.Ad1Name, offer.Ad2Name });
                    // When the first address list holds only an address missing from the uploaded
                    // recipient list, no ad set is offered.
                    Assert.Null(services.GetActiveCampaignAdset(CampaignTargets.Internal, new[] { "carol@elsewhere.example" }, new[] { "ann@selsano.example" }));
                }
                finally
                {
                    Wizard.Delete(name);
                    Wizard.SetGlobalFilters(globalFilters);
                }
            }
        }

        [Fact]
        public void MailPreview_ShowsTheTestMailWithTheAdsetsBannersFromTheWebRoot()
        {
            using (var b = Wizard.LoggedIn())
            {
                Wizard.Define(b);
                Wizard.NewAdset(b);
                string banner = Wizard.UploadAndChoose(b, 1, ("txtLinkUrl", "shop.example/spring"));
                string preview = b.Submit("btnOK").Open("previewnew.aspx").Html;
                Assert.Contains("This is a test mail", preview);
                Assert.Contains("<a href='http://shop.example/spring' target='_blank' title='Click to navigate'><img src='Banners/" + banner + "' border='0'></a>", preview);
                // The banner file is served unchanged from the Banners folder.
                Assert.Equal(Encoding.ASCII.GetString(Wizard.Banner(banner)), b.Open("Banners/" + banner).Html);

                string template = WebSite.PathOf("mails/TestMail2.htm");
                // The mail template is moved aside so the preview fails; finally moves it back so
                // other tests find it.
                File.Move(template, template + ".away");
                try
                {
                    preview = b.Open("previewnew.aspx").Html;
                    Assert.Contains("The preview could not be built.", preview);
                    // The error page does not show the template's file name.
                    Assert.DoesNotContain("TestMail2.htm", preview);
                }
                finally
                {
                    File.Move(template + ".away", template);
                }
            }
        }
    }
}
