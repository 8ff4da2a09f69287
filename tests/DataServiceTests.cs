/*
 * Tests the data service's campaign, ad, global configuration, filter, ad selection and licensing
 * operations against an XML store, and also drives the running service over IPC and runs the
 * installer script. All in-process tests share one store that DataStoreFixture configures on the
 * static XmlDataProvider. Tests that depend on which campaign gets chosen first close every open
 * campaign and clear the global filters. Tests that change shared settings set them back at the
 * end. The store is saved every second, and one test waits for that save before reading the file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Selsano.IMDB;
using Selsano.IMDB.Client;
using Selsano.IMDB.Client.Signatures;
using Selsano.IMDB.DataProviders;
using Xunit;

namespace Selsano.Tests
{
    /// <summary>
    /// The data store as the service configures it, in a folder of its own with a one-second save interval.
    /// </summary>
    public class DataStoreFixture : IDisposable
    {
        /// <summary>
        /// Full path of the store file in the fixture's new folder. The interval test reads this
        /// file to see what the provider wrote.
        /// </summary>
        public readonly string StorePath;

        public DataStoreFixture()
        {
            string dir = Tool.NewFolder();
            // The signature schema goes into the same folder as the store file, which is the
            // folder the provider is pointed at.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "signatureschema.xml"), Path.Combine(dir, "signatureschema.xml"));
            StorePath = Path.Combine(dir, "SelsanoStore.xml");
            // Configure is static, so this one call sets the store for every RemoteIMDBImpl the
            // tests create. The one-second SaveInterval is the interval that the save test waits
            // past.
            XmlDataProvider.Configure(new ConfigurationData { XMLStorePath = StorePath, SaveInterval = TimeSpan.FromSeconds(1) });
        }

        public void Dispose()
        {
            // xUnit disposes a collection fixture once, after the last test of the collection, so
            // the provider shuts down only then.
            XmlDataProvider.ShutDown();
        }
    }

    /// <summary>
    /// Binds the name used by [Collection("data store")] to DataStoreFixture. xUnit then builds one
    /// fixture for the whole collection and runs its tests one after another, not in parallel.
    /// </summary>
    [CollectionDefinition("data store")]
    public class DataStoreCollection : ICollectionFixture<DataStoreFixture>
    {
    }

    /// <summary>
    /// The jobs of the data service, called on RemoteIMDBImpl through the interfaces its clients cast it to.
    /// </summary>
    [Collection("data store")]
    public class DataServiceTests
    {
        /// <summary>
        /// xUnit passes the same fixture to each test instance of the collection.
        /// </summary>
        private readonly DataStoreFixture store;
        /// <summary>
        /// These are two separate service objects, each seen through one interface. The tests
        /// expect them to share data: SlotsInUse on licensing counts adset requests made through
        /// campaigns.
        /// </summary>
        private readonly ICampaignServices campaigns = new RemoteIMDBImpl();
        private readonly ILicensingServices licensing = new RemoteIMDBImpl();

        public DataServiceTests(DataStoreFixture store)
        {
            this.store = store;
        }

        /// <summary>
        /// Builds an unsaved campaign for customer 1 with one bottom, embedded-banner adset whose
        /// first ad slot holds adId. Callers that create no ad pass -1. It is internal static so
        /// the IPC tests can reuse it.
        /// </summary>
        internal static CampaignInfo NewCampaign(string name, int adId, CampaignTargets target = CampaignTargets.External)
        {
            CampaignInfo ci = new CampaignInfo { Name = name, CustomerID = 1, Target = target, Description = "test" };
            ci.Ads.Add(new AdsetInfo { AdPosition = AdPositions.Bottom, BannerType = BannerTypes.EmbededBanner, AdsPerMail = 1, Ad1Id = adId, Ad1LinkUrl = "http://shop.example/spring" });
            return ci;
        }

        internal static void CloseAllCampaigns(ICampaignServices imdb)
        {
            // GetAllCampaigns lists only open campaigns and may return null when there are none,
            // hence the empty-array fallback. Deleting each campaign closes it.
            foreach (CampaignInfo ci in imdb.GetAllCampaigns() ?? new CampaignInfo[0])
            {
                imdb.DeleteCampaign(ci.ID);
            }
        }

        [Fact]
        public void Campaigns_AreCreatedReadListedUpdatedAndSoftDeleted()
        {
            // The ad is created first so the campaign can hold its ID and the read-back can show
            // the ad's name.
            AdInfo ad = campaigns.CreateAd(new AdInfo { Name = "spring.gif", AdType = BannerTypes.EmbededBanner });
            CampaignInfo ci = NewCampaign("Spring", ad.ID);
            ci.ActiveUntil = DateTime.Today.AddDays(30);
            FilterInfo to = new FilterInfo { Type = FilterTypes.ToFilter, DefaultAction = DefaultActions.Deny };
            to.Items.Add(new FilterItem { Type = FilterItemTypes.ExternalDomain, Value = "partner.example" });
            ci.Filters.Add(to);

            // The returned campaign carries the new positive ID. Every later check works on this
            // ID alone, because the shared store may hold campaigns from other tests.
            int id = campaigns.CreateCampaign(ci).ID;
            Assert.True(id > 0);

            CampaignInfo read = campaigns.GetCampaign(id);
            Assert.Equal("Spring", read.Name);
            Assert.Equal(DateTime.Today.AddDays(30), read.ActiveUntil);
            Assert.Equal(CampaignStatuses.Open, read.Status);
            // Ad1Name is never set on the adset; the read-back is expected to fill it from the ad
            // record that Ad1Id names.
            Assert.Equal("spring.gif", read.Ads.Single().Ad1Name);
            Assert.Equal(AdPositions.Bottom, read.Ads[0].AdPosition);
            Assert.Equal("partner.example", read.Filters.Single(f => f.Type == FilterTypes.ToFilter).Items.Single().Value);

            // The update starts from the read copy, adds an adset with no ad and clears the
            // filters. Two adsets and no filters afterwards show that UpdateCampaign replaces the
            // filter list rather than merging it.
            read.Name = "Summer";
            read.Ads.Add(new AdsetInfo { AdPosition = AdPositions.Top, BannerType = BannerTypes.AdText, AdsPerMail = 1 });
            read.Filters.Clear();
            campaigns.UpdateCampaign(read);
            CampaignInfo updated = campaigns.GetCampaign(id);
            Assert.Equal("Summer", updated.Name);
            Assert.Equal(2, updated.Ads.Count);
            Assert.Empty(updated.Filters);
            Assert.Contains(campaigns.GetAllCampaigns(), c => c.ID == id);

            // The delete is soft: the campaign leaves GetAllCampaigns, but
            // GetAllCampaignsFiltered(true) still returns it with status Closed.
            campaigns.DeleteCampaign(id);
            Assert.DoesNotContain(campaigns.GetAllCampaigns() ?? new CampaignInfo[0], c => c.ID == id);
            Assert.Equal(CampaignStatuses.Closed, campaigns.GetAllCampaignsFiltered(true).Single(c => c.ID == id).Status);
            // An ID that no campaign has gives null rather than an exception.
            Assert.Null(campaigns.GetCampaign(-5));
        }

        [Fact]
        public void Ads_AreCreatedReadUpdatedListedByTypeAndDeleted()
        {
            AdInfo linked = campaigns.CreateAd(new AdInfo { Name = "linked.gif", AdType = BannerTypes.LinkedBanner });
            AdInfo embedded = campaigns.CreateAd(new AdInfo { Name = "embedded.gif", AdType = BannerTypes.EmbededBanner });
            Assert.Equal("linked.gif", campaigns.GetAd(linked.ID).Name);

            linked.Name = "linked2.gif";
            campaigns.UpdateAd(linked);
            Assert.Equal("linked2.gif", campaigns.GetAd(linked.ID).Name);

            Assert.Contains(campaigns.GetAds(), a => a.ID == embedded.ID);
            // Given the int value of a banner type, GetAds returns only ads of that type; the
            // overload without arguments returns both ads.
            AdInfo[] onlyEmbedded = campaigns.GetAds((int)BannerTypes.EmbededBanner);
            Assert.Contains(onlyEmbedded, a => a.ID == embedded.ID);
            Assert.All(onlyEmbedded, a => Assert.Equal(BannerTypes.EmbededBanner, a.AdType));

            campaigns.DeleteAd(linked.ID);
            Assert.Null(campaigns.GetAd(linked.ID));
        }

        [Fact]
        public void GlobalConfigurationAndFilters_AreStoredAndReadBack()
        {
            // Starts from the stored configuration so that fields this test doesn't set keep their
            // values when it is written back.
            SelsanoConfigurationInfo config = campaigns.GetGlobalConfiguration();
            config.SmtpServer = "mail.corp.example";
            config.BannerSizeLimit = 77;
            config.MailFromAddress = "ads@corp.example";
            config.StatisticsWebSite = "http://stats.example/";
            campaigns.SetGlobalConfiguration(config);
            SelsanoConfigurationInfo read = campaigns.GetGlobalConfiguration();
            Assert.Equal("mail.corp.example", read.SmtpServer);
            Assert.Equal(77, read.BannerSizeLimit);
            Assert.Equal("ads@corp.example", read.MailFromAddress);

            FilterInfo from = new FilterInfo { Type = FilterTypes.FromFilter, DefaultAction = DefaultActions.Allow };
            from.Items.Add(new FilterItem { Type = FilterItemTypes.ExternalUser, Value = "ceo@corp.example" });
            FilterInfo to = new FilterInfo { Type = FilterTypes.ToFilter, DefaultAction = DefaultActions.Deny };
            to.Items.Add(new FilterItem { Type = FilterItemTypes.ExternalDomain, Value = "partner.example" });
            campaigns.SetGlobalFilters(from, to);
            // The same pair is set twice. Exactly two filters afterwards show that a second call
            // replaces the global pair instead of adding to it.
            campaigns.SetGlobalFilters(from, to);

            FilterInfo[] filters = campaigns.GetGlobalFilters();
            Assert.Equal(2, filters.Length);
            Assert.Equal("ceo@corp.example", filters.Single(f => f.Type == FilterTypes.FromFilter).Items.Single().Value);
            FilterInfo readTo = filters.Single(f => f.Type == FilterTypes.ToFilter);
            Assert.Equal(DefaultActions.Deny, readTo.DefaultAction);
            Assert.Equal(FilterItemTypes.ExternalDomain, readTo.Items.Single().Type);

            // Null for both filters clears them, and GetGlobalFilters then returns an empty array.
            campaigns.SetGlobalFilters(null, null);
            Assert.Empty(campaigns.GetGlobalFilters());
        }

        [Fact]
        public void ActiveAdset_IsChosenByTheRequestAndCountedAsSent()
        {
            // Closing all campaigns and clearing the filters makes this test's campaign the only
            // open candidate, with no global filter rejecting the addresses.
            CloseAllCampaigns(campaigns);
            SelsanoConfigurationInfo config = campaigns.GetGlobalConfiguration();
            config.StatisticsWebSite = "http://stats.example/";
            // With redirect encoding off, the ad link comes back as a plain redirect through the
            // statistics site, which the StartsWith check relies on. With automatic signatures
            // off, SignatureInfo stays out of the XML response.
            config.EnableRedirectEncoding = false;
            config.AutomaticSignatureEnabled = false;
            campaigns.SetGlobalConfiguration(config);
            campaigns.SetGlobalFilters(null, null);
            AdInfo ad = campaigns.CreateAd(new AdInfo { Name = "autumn.gif", AdType = BannerTypes.EmbededBanner });
            int id = campaigns.CreateCampaign(NewCampaign("Autumn", ad.ID)).ID;
            // Baseline slot count. The requests below are expected to raise it by one in all, not
            // once per request.
            int slots = licensing.SlotsInUse();

            // The second array holds the sender. The campaign targets external mail, so the same
            // addresses with the Internal target get null.
            AdsetInfo set = campaigns.GetActiveCampaignAdset(CampaignTargets.External, new[] { "bob@partner.example" }, new[] { "zed@corp.example" });
            Assert.Equal(id, set.CampaignId);
            Assert.StartsWith("http://stats.example/Redirect.aspx?cid=", set.Ad1LinkUrl);
            Assert.Null(campaigns.GetActiveCampaignAdset(CampaignTargets.Internal, new[] { "bob@partner.example" }, new[] { "zed@corp.example" }));
            Assert.Equal(slots + 1, licensing.SlotsInUse());

            XmlDocument response = new XmlDocument();
            // The XML form carries the same request as Target, Sender and Recipiants elements. It
            // answers with a Response document holding the campaign and its ads.
            response.LoadXml(campaigns.GetActiveCampaignAdsetEx(
                "<CampaignRequest><Target>External</Target><Sender>zed@corp.example</Sender><Recipiants><Recipiant>bob@partner.example</Recipiant></Recipiants></CampaignRequest>"));
            Assert.Equal(id.ToString(), response.SelectSingleNode("/Response/CampaignInfo/CampaignID").InnerText);
            Assert.Equal("autumn.gif", response.SelectSingleNode("/Response/Ads/AdInfo/Name").InnerText);
            Assert.Null(response.SelectSingleNode("/Response/SignatureInfo"));
            Assert.Equal(slots + 1, licensing.SlotsInUse());
            // A request with a target but no sender or recipients yields an empty string instead
            // of a Response document.
            Assert.Equal("", campaigns.GetActiveCampaignAdsetEx("<CampaignRequest><Target>External</Target></CampaignRequest>"));

            // Each call adds one to SentMails. A new campaign starts at zero, so two calls read
            // back as 2.
            campaigns.CampaignMailSent(CampaignTargets.External, id);
            campaigns.CampaignMailSent(CampaignTargets.External, id);
            Assert.Equal(2, campaigns.GetCampaign(id).SentMails);
            campaigns.DeleteCampaign(id);
        }

        [Fact]
        public void ActiveAdset_UsesDirectoryGroupsAndAddsTheSendersSignature()
        {
            CloseAllCampaigns(campaigns);
            SelsanoConfigurationInfo config = campaigns.GetGlobalConfiguration();
            // DirectoryStandIn.Configure writes its directory settings into config. Signatures are
            // switched on so the XML response carries SignatureInfo for the sender.
            DirectoryStandIn.Configure(config);
            config.AutomaticSignatureEnabled = true;
            campaigns.SetGlobalConfiguration(config);
            campaigns.SetGlobalFilters(null, null);
            CampaignInfo ci = NewCampaign("Staff only", campaigns.CreateAd(new AdInfo { Name = "staff.gif" }).ID);
            FilterInfo from = new FilterInfo { Type = FilterTypes.FromFilter, DefaultAction = DefaultActions.Deny };
            // The from filter denies by default and allows the staff directory group. A sender in
            // that group therefore gets the campaign, and a sender outside it gets null.
            from.Items.Add(new FilterItem { Type = FilterItemTypes.DirectoryGroup, Value = DirectoryStandIn.StaffGroupName() });
            ci.Filters.Add(from);
            int id = campaigns.CreateCampaign(ci).ID;

            Assert.Equal(id, campaigns.GetActiveCampaignAdset(CampaignTargets.External, new[] { "x@partner.example" }, new[] { "ann@selsano.example" }).CampaignId);
            Assert.Null(campaigns.GetActiveCampaignAdset(CampaignTargets.External, new[] { "x@partner.example" }, new[] { "eve@elsewhere.example" }));

            XmlDocument response = new XmlDocument();
            // The sender is a display name around the address, escaped as &lt; and &gt; inside the
            // XML. The signature fields come back by label, and the Phone value shows the schema's
            // "Tel: " literal placed before the directory value.
            response.LoadXml(campaigns.GetActiveCampaignAdsetEx(
                "<CampaignRequest><Target>External</Target><Sender>Ann Smith &lt;ann@selsano.example&gt;</Sender><Recipiants><Recipiant>x@partner.example</Recipiant></Recipiants></CampaignRequest>"));
            Assert.Equal("Signature1.xsl", response.SelectSingleNode("/Response/SignatureInfo/SignatureStyleSheet").InnerText);
            Assert.Equal("Tel: +1 555 0100", response.SelectSingleNode("/Response/SignatureInfo/UserInfo/DynamicField[@name='Phone']/@value").Value);
            Assert.Equal("Ann Smith", response.SelectSingleNode("/Response/SignatureInfo/UserInfo/DynamicField[@name='Name']/@value").Value);

            campaigns.DeleteCampaign(id);
            // Signatures are switched back off in the shared store so later tests that don't set
            // the flag get no signature info.
            config.AutomaticSignatureEnabled = false;
            campaigns.SetGlobalConfiguration(config);
        }

        [Fact]
        public void Licensing_RunsTheTrialAndRefusesAnUnsignedLicenceFile()
        {
            int daysLeft;
            // A fresh store is expected to be in trial mode with 13 or 14 days left. In the trial,
            // the external and internal features are allowed, the statistics-site feature is not,
            // and the licence reports 100 users.
            Assert.True(licensing.IsInDemoMode(out daysLeft));
            Assert.InRange(daysLeft, 13, 14);
            Assert.True(licensing.FeatureIsAllowed((int)LicensingClient.Features.Externall));
            Assert.True(licensing.FeatureIsAllowed((int)LicensingClient.Features.Internal));
            Assert.False(licensing.FeatureIsAllowed((int)LicensingClient.Features.StatiscsSite));
            Assert.True(licensing.GetLicense().DemoMode);
            Assert.Equal(100, licensing.GetLicense().MaxUsers);

            int cid = campaigns.GetGlobalConfiguration().CustomerId;
            // The licence file for this customer ID sits beside the test binaries. An earlier file
            // is written first so the test can tell whether a refused install touched it.
            string licencePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license_" + cid + ".xml");
            File.WriteAllText(licencePath, "<license>the one before</license>");
            byte[] unsigned = System.Text.Encoding.UTF8.GetBytes("<license><customerId>" + cid + "</customerId><maxUsers>0</maxUsers><version>4.0.0.0</version></license>");
            // The bytes carry no signature, so InstallLicence returns false. The earlier file
            // keeps its exact text and the service stays in trial mode.
            Assert.False(licensing.InstallLicence(cid, unsigned));
            Assert.Equal("<license>the one before</license>", File.ReadAllText(licencePath));
            Assert.True(licensing.GetLicense().DemoMode);
        }

        [Fact]
        public void Store_IsSavedOnItsIntervalAndTheTrialCountsDown()
        {
            int daysLeft;
            licensing.IsInDemoMode(out daysLeft);
            // Trial seconds left, read before the wait so they can be compared with the value
            // after it.
            double before = LicenseUtils.Activator.LeftDemoSecondsValue();
            campaigns.CreateCampaign(NewCampaign("Saved on interval", -1, CampaignTargets.Internal));

            // The wait covers more than two of the fixture's one-second save intervals. The new
            // campaign must be in the file by then, and the trial's remaining seconds must have
            // dropped by at least one.
            Thread.Sleep(2500);
            Assert.Contains("Saved on interval", File.ReadAllText(store.StorePath));
            Assert.True(LicenseUtils.Activator.LeftDemoSecondsValue() <= before - 1);
        }

        [Fact]
        public void Store_KeepsADamagedFileThatItStartsOn()
        {
            string path = Path.Combine(Tool.NewFolder(), "SelsanoStore.xml");
            // The text stops in the middle of an element, so the file is not well-formed XML.
            const string damaged = "<SelsanoStore><Campaigns><id>1</id><name>Precious";
            File.WriteAllText(path, damaged);
            // A store of its own, started and stopped as the service does, in an application domain of its own.
            AppDomain domain = AppDomain.CreateDomain("damaged store", null, AppDomain.CurrentDomain.SetupInformation);
            // StartAndStopStore is static and takes no arguments, so the path reaches it through
            // the new domain's data. The fixture's provider in this domain is left untouched.
            domain.SetData("path", path);
            domain.DoCallBack(StartAndStopStore);
            AppDomain.Unload(domain);
            // After the unload, some file in the folder, either the store file or another one the
            // provider made, must still hold the damaged text exactly.
            Assert.Contains(Directory.GetFiles(Path.GetDirectoryName(path)), f => File.ReadAllText(f) == damaged);
        }

        private static void StartAndStopStore()
        {
            // Runs inside the new domain, so Configure and ShutDown act on that domain's static
            // provider, giving the damaged file one start and one stop.
            XmlDataProvider.Configure(new ConfigurationData { XMLStorePath = (string)AppDomain.CurrentDomain.GetData("path"), SaveInterval = TimeSpan.FromSeconds(1) });
            XmlDataProvider.ShutDown();
        }
    }

    /// <summary>
    /// The data service started by the test command (Selsano.IMDB.Service/imdb.sh), reached over IPC as its
    /// clients reach it.
    /// </summary>
    public class DataServiceOverIpcTests
    {
        private static void Service(string command)
        {
            // Runs imdb.sh through bash with the command and, as a quoted second argument, the
            // SELSANO_IMDB_DIR environment value. It waits and requires exit code 0, so a failed
            // stop or start fails the test at once.
            Process p = Process.Start("bash", Tool.CheckoutPath("Selsano.IMDB.Service/imdb.sh") + " " + command + " \"" + Environment.GetEnvironmentVariable("SELSANO_IMDB_DIR") + "\"");
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }

        [Fact]
        public void CampaignsAreKeptAcrossARestartOfTheService()
        {
            ICampaignServices imdb = DataService.Remote<ICampaignServices>();
            int id = imdb.CreateCampaign(DataServiceTests.NewCampaign("Kept", -1)).ID;

            // Stopping and starting makes the service load the campaigns back from its store.
            Service("stop");
            Service("start");

            // A new proxy is taken for the restarted service.
            imdb = DataService.Remote<ICampaignServices>();
            Assert.Equal("Kept", imdb.GetCampaign(id).Name);
            // The next ID is expected to be one more than the kept campaign's, so the ID counter
            // survives the restart along with the campaigns.
            Assert.Equal(id + 1, imdb.CreateCampaign(DataServiceTests.NewCampaign("Next", -1)).ID);
            int daysLeft;
            Assert.True(DataService.Remote<ILicensingServices>().IsInDemoMode(out daysLeft));
            imdb.DeleteCampaign(id);
            imdb.DeleteCampaign(id + 1);
        }

        [Fact]
        public void SignatureSchemaReachesItsClients()
        {
            SignatureSchema schema = DataService.Remote<ISignatureService>().GetSignatureSchema();
            // The schema's Phone field holds the expression text itself, not an evaluated value.
            // The second line group of the only signature allows up to three lines.
            Assert.Equal("\"Tel: \" + telephoneNumber", schema.DynamicFields.Single(f => f.Label == "Phone").Value);
            Assert.Equal(3, schema.Signatures.Single().LineGroups[1].MaxOccurences);
        }
    }
}

namespace Selsano.Tests
{
    public class InstallerTests
    {
        [Fact]
        public void InstallerAsksForTheCustomerAndEndsWhenTheBackOfficeRefusesActivation()
        {
            string dir = Tool.NewFolder();
            // Every file of the built service output is copied into a new folder, so the install
            // runs on a copy.
            foreach (string file in System.IO.Directory.GetFiles(Tool.CheckoutPath("Selsano.IMDB.Service/bin/Debug/net48")))
            {
                System.IO.File.Copy(file, System.IO.Path.Combine(dir, System.IO.Path.GetFileName(file)));
            }
            var info = new System.Diagnostics.ProcessStartInfo("bash", Tool.CheckoutPath("Selsano.IMDB.Service/install.sh") + " " + dir)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var p = System.Diagnostics.Process.Start(info))
            {
                // Standard output is read to the end before WaitForExit. Waiting first could block
                // once the redirected pipe fills.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Contains("Configuration dialog opened", output);
                // The install is expected to open the configuration dialog and then stop when
                // activation for customer ID 1 is refused.
                Assert.Contains("Can't register and activate the software with provided Customer ID:1", output);
            }
        }
    }
}
