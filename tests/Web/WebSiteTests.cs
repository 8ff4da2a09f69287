/*
 * Drives the web site over HTTP through Browser sessions and checks each page's effect in the
 * returned HTML, in the data service reached through DataService.Remote, and in files under the
 * web root. Login, the master page, settings, user passwords and the campaign list are covered,
 * plus a direct round trip through FilterListItem. Tests that change shared state read the old
 * state first and put it back in a finally block: the global configuration, the trial clock, the
 * admin password or a written file. AdminPasswordFixture runs before the class so the logins with
 * WebSite.AdminPassword start from a known password.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Selsano.IMDB.Client;
using Selsano.Tests;
using Xunit;

namespace Selsano.Web.Tests
{
    /// <summary>
    /// The admin's password for the served site, set the README's way before the tests log in.
    /// </summary>
    public class AdminPasswordFixture
    {
        /// <summary>
        /// Runs once for the test class through IClassFixture, before its first test, so admin
        /// logins work whatever password the site held before.
        /// </summary>
        public AdminPasswordFixture()
        {
            WebSite.SetAdminPassword(WebSite.AdminPassword);
        }
    }

    /// <summary>
    /// The web site's jobs over HTTP, against the site and the data service that the test command starts.
    /// </summary>
    public class WebSiteTests : IClassFixture<AdminPasswordFixture>
    {
        /// <summary>
        /// Distinguished name of a directory account, used as the login name; logins with it work
        /// only after UseTheDirectoryStandIn has stored the directory settings.
        /// </summary>
        private const string Ann = "cn=Ann Smith,dc=selsano,dc=example";

        /// <summary>
        /// Remote proxy to the data service, used to read the global configuration and write it
        /// back around the pages under test.
        /// </summary>
        private readonly ICampaignServices services = DataService.Remote<ICampaignServices>();

        /// <summary>
        /// Builds the trial notice the pages should show from the data service's own day count,
        /// after asserting the licence is still in demo mode; with 12 days left it returns text
        /// ending in "expire in 12 days.".
        /// </summary>
        private static string TrialMessage()
        {
            int daysLeft;
            Assert.True(DataService.Remote<ILicensingServices>().IsInDemoMode(out daysLeft));
            return "quameBex will expire in " + daysLeft + " days.";
        }

        /// <summary>
        /// Reads the global configuration, lets DirectoryStandIn.Configure rewrite it and saves it
        /// back, so the site checks directory logins against those settings.
        /// </summary>
        private void UseTheDirectoryStandIn()
        {
            SelsanoConfigurationInfo config = services.GetGlobalConfiguration();
            DirectoryStandIn.Configure(config);
            services.SetGlobalConfiguration(config);
        }

        /// <summary>
        /// Licence XML for the given customer with no signature element; because it uses the stored
        /// customer id, the missing signature is the only reason left for the refusals the tests
        /// expect.
        /// </summary>
        private static byte[] UnsignedLicence(int customerId)
        {
            return Encoding.UTF8.GetBytes("<license><customerId>" + customerId + "</customerId><maxUsers>500</maxUsers><version>4.0.0.0</version></license>");
        }

        [Fact]
        public void LogIn_AFileUserGetsInAndAWrongPasswordStaysOnTheLoginPage()
        {
            using (var browser = new Browser())
            {
                // Before any login, lblError carries the trial notice. A wrong password and one
                // differing only in its last digit both leave the browser on index.aspx, and only
                // the exact password reaches the campaign list.
                Assert.Equal(TrialMessage(), browser.Open("index.aspx").Text("lblError"));
                Assert.Equal("index.aspx", browser.LogIn("admin", "Wrong4321").Page);
                Assert.Equal("index.aspx", browser.LogIn("admin", "Admin4322").Page);
                Assert.Equal("CampStatus.aspx", browser.LogIn("admin", WebSite.AdminPassword).Page);
            }
        }

        [Fact]
        public void LogIn_ADirectoryUserGetsInWithItsBindDn()
        {
            // Must run before the browser logs in, so the directory settings are already stored
            // when the login is checked.
            UseTheDirectoryStandIn();
            using (var browser = new Browser())
            {
                Assert.Equal("index.aspx", browser.LogIn(Ann, "Wrong1234").Page);
                Assert.Equal("CampStatus.aspx", browser.LogIn(Ann, "Ann12345").Page);
            }
        }

        [Fact]
        public void LogIn_AfterTheTrialOnlyTheLicenceUploadShowsAndAnUnsignedLicenceIsRefused()
        {
            // The data service's own countdown of the trial, 15 days on.
            LicenseUtils.Activator.DecreaseDemoTime(15 * 24 * 3600);
            // Fifteen days is 15 × 24 × 3600 = 1,296,000 seconds. The finally block restores a
            // fresh trial whatever the asserts do, because the other tests expect the trial notice
            // and a working login.
            try
            {
                using (var browser = new Browser())
                {
                    browser.Open("index.aspx");
                    Assert.Equal("quameBex has expired and deactivated. Please submit a valid License Key file.", browser.Text("lblError"));
                    // With no password box in the HTML, the login form is hidden while the trial
                    // is over.
                    Assert.DoesNotContain("txtPwd", browser.Html);

                    int customerId = services.GetGlobalConfiguration().CustomerId;
                    // The upload is posted without pressing a named button. Afterwards the upload
                    // field is still shown, the login stays hidden and the licence is still the
                    // demo one, so the unsigned file was not taken.
                    browser.Submit(null, ("idLicenceUpdate", new Upload("license.xml", UnsignedLicence(customerId))));
                    Assert.Contains("idLicenceUpdate", browser.Html);
                    Assert.DoesNotContain("txtPwd", browser.Html);
                    Assert.True(DataService.Remote<ILicensingServices>().GetLicense().DemoMode);
                }
            }
            finally
            {
                Tool.FreshMachineTrial();
            }
        }

        [Fact]
        public void MasterPage_SendsVisitorsToLogInAndLinksTheAdminPageForAdminsOnly()
        {
            using (var visitor = new Browser())
            {
                // An anonymous request for the admin page lands on the login page.
                Assert.Equal("index.aspx", visitor.Open("Admin.aspx").Page);
            }
            using (var admin = new Browser())
            {
                admin.LogIn("admin", WebSite.AdminPassword);
                Assert.Equal(TrialMessage(), admin.Text("DemoMessage"));
                Assert.Contains("<a id=\"btnStatistics\" class=\"button_green\"", admin.Html);
                // The page is requested by its lowercase name. The admin button and its link
                // appear for this session, and the directory user's session below is checked
                // against that.
                admin.Open("admin.aspx");
                Assert.Equal(System.Net.HttpStatusCode.OK, admin.Status);
                Assert.Contains("<a id=\"btnAdmin\" class=\"button_green\" href=\"admin.aspx\"", admin.Html);
            }
            // The directory user logs in but gets no btnAdmin, so the link depends on the admin
            // login, not merely on being logged in.
            UseTheDirectoryStandIn();
            using (var user = new Browser())
            {
                Assert.Equal("CampStatus.aspx", user.LogIn(Ann, "Ann12345").Page);
                Assert.DoesNotContain("btnAdmin", user.Html);
            }
        }

        [Fact]
        public void Settings_ShowTheStoredConfigurationAndSaveEveryFieldWithTheDefaultBanner()
        {
            // Kept so the finally block can write every setting back through the data service.
            SelsanoConfigurationInfo before = services.GetGlobalConfiguration();
            // The content starts with the GIF signature and is later compared byte for byte with
            // the file the site wrote.
            byte[] banner = Encoding.ASCII.GetBytes("GIF89a default banner");
            try
            {
                using (var browser = new Browser())
                {
                    browser.LogIn("admin", WebSite.AdminPassword).Open("Admin.aspx");
                    // The form shows the stored values before anything is submitted, so the page
                    // reads the configuration on load.
                    Assert.Equal(before.SmtpServer, browser.Value("txtSMTPServer"));
                    Assert.Equal(before.BannerSizeLimit.ToString(), browser.Value("txtSizeLimit"));
                    Assert.Equal(before.StatisticsWebSite, browser.Value("txtStatSite"));

                    // Every editable field is posted together with the banner upload; a successful
                    // save goes on to the campaign list.
                    browser.Submit("btnApply", ("txtADDomain", "127.0.0.1:3389/dc=selsano,dc=example"),
                        ("txtDomainUserName", "cn=admin,dc=selsano,dc=example"), ("txtDomainUserPassword", "secret"),
                        ("txtSMTPServer", "mail.selsano.example"), ("txtMailFrom", "ads@selsano.example"),
                        ("txtBannerURL", "http://localhost/soltalor/Banners/"), ("fupDefBanner", new Upload("default-banner.gif", banner)),
                        ("txtSizeLimit", "80"), ("ddlDir", "Right"), ("rbSendReport", "yes"), ("txtStatSite", "http://stats.selsano.example/"),
                        ("chkEnableSignature", true), ("idEnableRedirectEncoding", false));
                    Assert.Equal("CampStatus.aspx", browser.Page);
                }

                SelsanoConfigurationInfo after = services.GetGlobalConfiguration();
                Assert.Equal("127.0.0.1:3389/dc=selsano,dc=example", after.Domain);
                Assert.Equal("cn=admin,dc=selsano,dc=example", after.DomainUserName);
                Assert.Equal("secret", after.DomainPassword);
                Assert.Equal("mail.selsano.example", after.SmtpServer);
                Assert.Equal("ads@selsano.example", after.MailFromAddress);
                Assert.Equal("http://localhost/soltalor/Banners/", after.BannerUrl);
                Assert.Equal("default-banner.gif", after.DefaultBanner);
                Assert.Equal(80, after.BannerSizeLimit);
                Assert.Equal("Right", after.DefaultDirection);
                // Locale and customer id are not posted, so they must come back unchanged.
                Assert.Equal(before.LocaleId, after.LocaleId);
                Assert.Equal(before.CustomerId, after.CustomerId);
                Assert.True(after.SendReports);
                Assert.Equal("http://stats.selsano.example/", after.StatisticsWebSite);
                Assert.True(after.AutomaticSignatureEnabled);
                Assert.False(after.EnableRedirectEncoding);
                // The uploaded default banner is written to the web root's res folder under its
                // uploaded file name.
                Assert.Equal(banner, File.ReadAllBytes(WebSite.PathOf("res/default-banner.gif")));
            }
            finally
            {
                services.SetGlobalConfiguration(before);
                // File.Delete does nothing when the file is missing, so this cleanup also works if
                // the save failed.
                File.Delete(WebSite.PathOf("res/default-banner.gif"));
            }
        }

        [Fact]
        public void Settings_SaveNoDefaultBannerOfAnotherTypeAndKeepABlankCustomerIdOnThePage()
        {
            SelsanoConfigurationInfo before = services.GetGlobalConfiguration();
            try
            {
                using (var browser = new Browser())
                {
                    browser.LogIn("admin", WebSite.AdminPassword).Open("Admin.aspx");
                    // A PNG default banner is neither written to disk nor stored as the default
                    // banner.
                    browser.Submit("btnApply", ("fupDefBanner", new Upload("default-banner.png", new byte[10])));
                    Assert.False(File.Exists(WebSite.PathOf("res/default-banner.png")));
                    Assert.Equal(before.DefaultBanner, services.GetGlobalConfiguration().DefaultBanner);

                    // A blank customer id keeps the page on Admin.aspx with status 200, instead of
                    // the redirect to the campaign list that a successful save gives.
                    browser.Open("Admin.aspx").Submit("btnApply", ("txtCustomerId", ""));
                    Assert.Equal(System.Net.HttpStatusCode.OK, browser.Status);
                    Assert.Equal("Admin.aspx", browser.Page);
                }
            }
            finally
            {
                services.SetGlobalConfiguration(before);
                File.Delete(WebSite.PathOf("res/default-banner.png"));
            }
        }

        [Fact]
        public void Settings_RefuseAnUnsignedLicenceAndShowNoLicenceCountInTheTrial()
        {
            using (var browser = new Browser())
            {
                browser.LogIn("admin", WebSite.AdminPassword).Open("Admin.aspx");
                // During the trial the licence count shows the No License text.
                Assert.Equal("No License", browser.Text("idLicenseCount"));

                int customerId = services.GetGlobalConfiguration().CustomerId;
                // The save itself goes through to the campaign list. The licence stays in demo
                // mode and the count is unchanged, so the unsigned file had no effect.
                browser.Submit("btnApply", ("idLicenceUpdate", new Upload("license.xml", UnsignedLicence(customerId))));
                Assert.Equal("CampStatus.aspx", browser.Page);
                Assert.True(DataService.Remote<ILicensingServices>().GetLicense().DemoMode);
                Assert.Equal("No License", browser.Open("Admin.aspx").Text("idLicenseCount"));
            }
        }

        [Fact]
        public void Users_TheAdminSetsBothPasswordsAndOthersAreSentToLogIn()
        {
            try
            {
                using (var admin = new Browser())
                {
                    admin.LogIn("admin", WebSite.AdminPassword).Open("UsersManagement.aspx");
                    // The admin password and the user password are changed in one save.
                    admin.Submit("lnkSave", ("txtAdminPass", "Admin9876"), ("txtUserPass", "User9876"));
                    Assert.Contains("The password(s) saved!", admin.Text("lblAllOk"));
                }
                using (var user = new Browser())
                {
                    // The plain user logs in with its new password but is sent back to the login
                    // page from user management.
                    Assert.Equal("CampStatus.aspx", user.LogIn("user", "User9876").Page);
                    Assert.Equal("index.aspx", user.Open("UsersManagement.aspx").Page);
                }
                using (var admin = new Browser())
                {
                    // The old admin password is now refused and the new one accepted. The finally
                    // block puts the fixture's password back so later tests can log in.
                    Assert.Equal("index.aspx", admin.LogIn("admin", WebSite.AdminPassword).Page);
                    Assert.Equal("CampStatus.aspx", admin.LogIn("admin", "Admin9876").Page);
                }
            }
            finally
            {
                WebSite.SetAdminPassword(WebSite.AdminPassword);
            }
        }

        [Fact]
        public void Users_PasswordsShorterThanSixOfOneRepeatedCharacterOrBothEmptyAreRefused()
        {
            // Snapshot of the login store, compared at the end to show that none of the refused
            // saves wrote anything.
            string logins = File.ReadAllText(WebSite.PathOf("App_Data/login.xml"));
            using (var admin = new Browser())
            {
                admin.LogIn("admin", WebSite.AdminPassword).Open("UsersManagement.aspx");
                // Eight copies of one letter are refused for the admin, five mixed characters are
                // refused for the user, and a save with both fields empty gets the not-empty
                // message.
                Assert.Contains("admin's pass didn't pas the validation", admin.Submit("lnkSave", ("txtAdminPass", "aaaaaaaa")).Text("lblDebug"));
                Assert.Contains("user's pass didn't pas the validation", admin.Submit("lnkSave", ("txtUserPass", "Ab3d5")).Text("lblDebug"));
                Assert.Contains("must be not empty", admin.Submit("lnkSave").Text("lblDebug"));
            }
            Assert.Equal(logins, File.ReadAllText(WebSite.PathOf("App_Data/login.xml")));
        }

        [Fact]
        public void CampaignList_ShowsEditsDeletesAndStartsCampaigns()
        {
            // The GUID suffix makes the name unique, so its row and links can be found by name.
            string name = "Spring sale " + Guid.NewGuid().ToString("N");
            int id = services.CreateCampaign(new CampaignInfo { Name = name, CustomerID = 1, Target = CampaignTargets.External, Description = "test" }).ID;
            using (var browser = new Browser())
            {
                browser.LogIn("admin", WebSite.AdminPassword);
                // Whitespace is stripped from the HTML so the row's name, Open and zero cells can
                // be matched as one string.
                Assert.Contains("<td>" + name + "</td><td>Open</td><td>0</td>", browser.Html.Replace("\n", "").Replace("\r", "").Replace("\t", ""));

                Assert.Equal("DefCamp.aspx", browser.Submit(browser.NameOf("lnkEdit", name)).Page);

                // Deleting from the list removes the row and the campaign in the data service; a
                // null campaign list from the service counts as empty.
                browser.Open("CampStatus.aspx").Submit(browser.NameOf("lnkDelete", name));
                Assert.Equal("CampStatus.aspx", browser.Page);
                Assert.DoesNotContain(name, browser.Html);
                Assert.DoesNotContain(services.GetAllCampaigns() ?? new CampaignInfo[0], c => c.ID == id);

                Assert.Equal("DefCamp.aspx", browser.Open("CampStatus.aspx").Submit("lnkNewCampaign").Page);
            }
        }

        [Fact]
        public void FilterListItem_ValueGivesBackTheNameAndTypeOfEveryKind()
        {
            // Every FilterItemTypes value is round-tripped with a name holding an ampersand,
            // quotes, angle brackets and a non-ASCII letter, and each must come back unchanged.
            foreach (FilterItemTypes type in Enum.GetValues(typeof(FilterItemTypes)))
            {
                var item = new FilterListItem { Name = "R&D \"Europe\" <Zürich>", Type = type };
                FilterListItem back = FilterListItem.FromValue(item.ToValue());
                Assert.Equal(item.Name, back.Name);
                Assert.Equal(type, back.Type);
            }
        }
    }
}
