/*
 * Keeps campaigns, ads, filters, global filters, configuration and registered senders in one
 * static typed DataSet that is read from an XML file and written back to it, and answers campaign,
 * licensing and signature requests from that store. Configure must run first: it records the
 * configuration, loads the store file and the signature schema beside it, then starts a save
 * thread that also charges demo time each SaveInterval, and a background thread that may launch a
 * report program every fourteen days. Every instance shares the same static store; campaign, ad,
 * filter and configuration edits lock on it, as does the save. Mail-time requests go through
 * GetActiveCampaignAdset, which checks the license, picks an adset through CampaignLogic and
 * counts the sender against the user limit; GetActiveCampaignAdsetEx wraps that call in an XML
 * request and response and can add directory data for a signature. ShutDown stops the save thread
 * and writes the store once more.
 */
using System;
using System.Data;
using System.Text;
using System.Data.Common;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Web.Services;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using log4net;
using Selsano.IMDB.Client;
using Selsano.IMDB.Client.Signatures;
using Selsano.IMDB.Parser;
using Selsano.LicensingClient;
using Selsano.IMDB.BusinessLogic;
using LicenseUtils;
using BannerTypes = Selsano.IMDB.Client.BannerTypes;

using Selsano.DirectoryServices;

namespace Selsano.IMDB.DataProviders
{
    /// <summary>
    /// All state is static, so every instance reads and writes the same store, and two instances
    /// behave as one provider.
    /// </summary>
    public class XmlDataProvider : ICampaignServices, ILicensingServices, ISignatureService
    {
        #region Private Members
        static ILog logger = LogManager.GetLogger("Selsano.IMDB.DataProviders.XmlDataProvider");
        /// <summary>
        /// The in-memory store and also the lock object for every edit and every save; it is
        /// created once and never replaced, so locking on it stays consistent across threads.
        /// </summary>
        static SelsanoStore data = new SelsanoStore();
        /// <summary>
        /// Set by Configure; the store path, the schema path and the save interval all come from
        /// here, so no other member works before Configure runs.
        /// </summary>
        static ConfigurationData config;
        /// <summary>
        /// Checked by both worker loops at the top of each pass; ShutDown sets it to true and
        /// Configure resets it to false.
        /// </summary>
        static bool stopThread = false;
        static Thread storeBackupThread;
        static Thread ServiceReportsThread;
        /// <summary>
        /// Built once from signatureschema.xml; it stays null when that file is missing or cannot
        /// be parsed.
        /// </summary>
        static SignatureSchema signSchema;

        #endregion Private Members

        #region Static Methods
        /// <summary>
        /// Order matters: config must be set before ReadDataFromFile and ReadSignatureSchema,
        /// because both take their paths from config.XMLStorePath, and the store must be loaded
        /// before the save thread starts or the first save would overwrite the file with an empty
        /// store.
        /// </summary>
        public static void Configure(ConfigurationData configuration)
        {
            config = configuration;

            ReadDataFromFile();
            ReadSignatureSchema();

            // Reset so that the loops run again if Configure is called after an earlier ShutDown.
            stopThread = false;

            // Start backup thread
            ThreadStart storeBackupThreadStart = new ThreadStart(StoreBackupThreadFunc);


            // IsBackground is left at its default of false, so this thread keeps the process alive
            // until ShutDown stops it.
            storeBackupThread = new Thread(storeBackupThreadStart);
            storeBackupThread.Name = "StoreBackupThread";

            ThreadStart ServiceReportsThreadStart = new ThreadStart(ServiceReportsThreadFunc);
            ServiceReportsThread = new Thread(ServiceReportsThreadStart);
            ServiceReportsThread.Name = "ServiceReportsThread";
            // A background thread, so it does not hold the process open; ShutDown does not wait
            // for it.
            ServiceReportsThread.IsBackground = true;
            ServiceReportsThread.Priority = ThreadPriority.BelowNormal;

            storeBackupThread.Start();
            ServiceReportsThread.Start();
        }

        /// <summary>
        /// The schema file lives in the same folder as the store file: a store at D\store.xml gives
        /// D\signatureschema.xml. A missing or unreadable file is logged and leaves signSchema and
        /// the directory query fields as they were.
        /// </summary>
        private static void ReadSignatureSchema()
        {
            string basePath = Path.GetDirectoryName(config.XMLStorePath);
            string filePath = Path.Combine(basePath,"signatureschema.xml");
            if (!File.Exists(filePath))
            {
                logger.Error("Signatureschema.xml file not exist at "+filePath);
                return;
            }
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(filePath);
            }
            catch (Exception ex)
            {
                logger.Error("Signatureschema.xml can't be loaded due following exception:\n ", ex);
                return;
            }
            try
            {
                // Only the first successful load builds the schema; later calls to Configure keep
                // the existing object but still reach the line below.
                if (signSchema == null)
                {
                    signSchema = new SignatureSchema(doc);
                }
            }
            catch (Exception ex)
            {
                logger.Error("Fail to create SignatureSchema object", ex);
                return;
            }
            
            // Publishes the schema's dynamic fields as extra fields for directory queries, so the
            // lookups made in GetActiveCampaignAdsetEx ask for them.
            Selsano.DirectoryServices.ActiveDirectoryServices.ExtraQueryFields = QueryItem.GetQueryFields(signSchema.DynamicFields);
        }        


        /// <summary>
        /// Sets the stop flag, waits up to five seconds for the save thread, aborts it if it is
        /// still running, then saves once more so that changes made since the last pass are
        /// written.
        /// </summary>
        public static void ShutDown()
        {
            logger.Info("Shutting down IMDB.");
            // Taking the lock means the flag is set only after any save in progress has finished.
            lock (data)
            {
                stopThread = true;
            }

            // The save thread checks the flag only after its Thread.Sleep(config.SaveInterval)
            // returns, so with a SaveInterval above about five seconds this wait usually ends in
            // Abort.
            DateTime deadline = DateTime.Now.AddSeconds(5);
            while (storeBackupThread.ThreadState != System.Threading.ThreadState.Stopped)
            {
                // Polls every 500 ms, so the wait lasts at most about ten polls before the
                // deadline is passed.
                Thread.Sleep(500);
                if (DateTime.Now > deadline)
                {
                    logger.Warn("Thread shutdown grace period expired - Aborting thread.");
                    storeBackupThread.Abort();
                    Thread.Sleep(200);
                    break;
                }
            }
            logger.Debug("Saving to ensure store is up-to-date");
            // Runs whether the thread stopped on its own or was aborted; an exception from opening
            // the file is not caught here and reaches the caller.
            SaveStoreToFile();

            logger.Debug("Save DB Persitance Complete");
        }

        #region ICampaignServices Members

        #region ILicenseService Members

        /// <summary>
        /// Hands the customer id and raw license bytes straight to LicensingProvider; the result is
        /// whatever it reports.
        /// </summary>
        public bool InstallLicence(int cid, byte[] licence)
        {
            return LicensingProvider.InstallLicence(cid, licence);
        }

        /// <summary>
        /// Loads the license on first use from the customer id in the stored configuration, then
        /// returns the machine-code check; no license after loading gives false.
        /// </summary>
        public bool HasValidLicense()
        {
            logger.Debug("HasValidLicense():execBegin");
            
            if (LicensingProvider.License == null)
            {
                logger.Warn("HasValidLicense(): License was not found, trying to load it from disk or web");
                // With no configuration row this is a new info object, so CustomerId carries that
                // type's default.
                SelsanoConfigurationInfo info = GetGlobalConfiguration();
                LicensingProvider.LoadLicense(info.CustomerId);
            }

            if (LicensingProvider.License == null )
            {
                logger.Warn("HasValidLicense(): failed to load license - returning FALSE");
                return false;
            }
            return LicensingProvider.ValidateMachineCode();
        }

        /// <summary>
        /// daysLeft is 0 whenever no license can be loaded; otherwise it is filled from the demo
        /// counter even when the license is not a demo one.
        /// </summary>
        public bool IsInDemoMode(out int daysLeft)
        {
            daysLeft=0;

            if (LicensingProvider.License == null)
            {
                logger.Warn("IsInDemoMode() License was not found, trying to load it from disk or web");
                SelsanoConfigurationInfo info = GetGlobalConfiguration();
                LicensingProvider.LoadLicense(info.CustomerId);
            }

            if (LicensingProvider.License == null)
            {
                logger.Warn("IsInDemoMode(): failed to load license - returning FALSE");
                return false;
            }

            daysLeft = LicenseUtils.Activator.LeftDemoDays();
            return LicensingProvider.License.DemoMode;
        }

        /// <summary>
        /// features is a bit mask and any shared bit is enough: a license mask of 0b0010 and a
        /// request of 0b0110 give 0b0010, which is not zero, so the call returns true.
        /// </summary>
        public bool FeatureIsAllowed(int features)
        {
            logger.DebugFormat("FeatureIsAllowed() was called with features={0}", features);
            if (LicensingProvider.License == null)
            {
                logger.Warn("FeatureIsAllowed() License was not found, trying to load it from disk or web");

                SelsanoConfigurationInfo info = GetGlobalConfiguration();
                LicensingProvider.LoadLicense(info.CustomerId);

                if (LicensingProvider.License == null)
                {
                    logger.Warn("FeatureIsAllowed(): failed to load license - returning FALSE");
                    return false;
                }

            }

            return ((LicensingProvider.License.Features & features) != 0);

        }

        /// <summary>
        /// Registers a sender against the license's user count. true means the mail may go on: the
        /// sender was already registered, the license sets no limit, or there was room and the
        /// sender was just added. false means an empty or unparsable sender, no loadable license,
        /// or a full table.
        /// </summary>
        public bool CheckIfExceedsUserLimit(string[] from)
        {
            logger.Debug("CheckIfExceedsUserLimit() was called");
            // Only the first sender entry is used; any further entries are ignored.
            if (from == null || from.Length == 0 || from[0] == null)
            {
                logger.Warn("CheckIfExceedsUserLimit(): Empty sender field - returning false");
                return false;
            }

            string fromAddress = FilterProcessor.CleanEmailAddres(from[0]);
            if (fromAddress == "")
            {
                logger.WarnFormat("CheckIfExceedsUserLimit(): Failed to retrieve sender {0} mail address - returning false", from[0]);
                return false;
            }

            System.Text.Encoding enc = System.Text.Encoding.UTF8;
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();

            // The address is trimmed and lower-cased before hashing, so different casings of one
            // address give the same uid.
            byte[] result = md5.ComputeHash(enc.GetBytes(fromAddress.Trim().ToLower()));
           

            StringBuilder sb = new StringBuilder();
            foreach (byte b in result)
            {
                // X1 sets a minimum of one hex digit, so 0x0A becomes "A" and 0x3F becomes "3F";
                // the uid is the concatenation of the sixteen byte strings.
                sb.Append(String.Format("{0:X1}", b));
            }
            string anwser = sb.ToString().ToUpper();

            // Checked before the license, so a sender already in SendStat is accepted even when
            // the table has reached MaxUsers.
            if (data.SendStat.Select(string.Format("uid='{0}'", anwser)).Length > 0)
            {
                logger.Info("CheckIfExceedsUserLimit(): sender is already registered - returning true");
                return true;
            }

            if (LicensingProvider.License == null) { 
                logger.Warn("FeatureIsAllowed() License was not found, trying to load it from disk or web");

                SelsanoConfigurationInfo info = GetGlobalConfiguration();
                LicensingProvider.LoadLicense(info.CustomerId);

                if (LicensingProvider.License == null)
                {
                    logger.Warn("FeatureIsAllowed(): failed to load license - returning FALSE");
                    return false;
                }
            }
            // A MaxUsers of 0 means no limit; in that case the sender is not added to SendStat, so
            // SlotsInUse does not count it.
            if (LicensingProvider.License.MaxUsers == 0)
            {
                logger.Info("CheckIfExceedsUserLimit(): license do not limit max Users - returning true");
                return true;
            }
            // With MaxUsers = 5 and five rows already present, the sixth new sender is refused;
            // the count only grows here, one row per new uid.
            if (data.SendStat.Count >= LicensingProvider.License.MaxUsers)
            {
                logger.Warn("FeatureIsAllowed(): Exceeded users limit - returning FALSE");
                return false;
            }
            // The new row reaches the file at the next save of the store.
            data.SendStat.AddSendStatRow(anwser);
            logger.Info("CheckIfExceedsUserLimit(): MaxUsers was not exceeded - returning true");
            return true;

        }

        /// <summary>
        /// Number of senders registered in SendStat, which is the count compared with MaxUsers
        /// above.
        /// </summary>
        public int SlotsInUse()
        {
            return data.SendStat.Count;
        }


        /// <summary>
        /// Never returns null: when no license can be loaded, a demo license for the configured
        /// customer id is returned instead.
        /// </summary>
        public LicenseInfo GetLicense()
        {
            logger.Debug("GetLicense() was called");

            if (LicensingProvider.License == null)
            {
                logger.Warn("License was not found, trying to load it from disk or web");

                SelsanoConfigurationInfo info = GetGlobalConfiguration();
                LicensingProvider.LoadLicense(info.CustomerId);
            }
            if (LicensingProvider.License == null)
            {
                logger.Warn("License was not found, trying to load it from disk or web");

                logger.Warn("failed to load license - returning Demo license");
                SelsanoConfigurationInfo info = GetGlobalConfiguration();
                return LicensingProvider.GetDemoLicense(info.CustomerId);
            }

            return LicensingProvider.License;

        }
        #endregion

        /// <summary>
        /// Commits all pending row changes and writes every table to config.XMLStorePath. It runs
        /// from the save thread, from ShutDown and from GetCampaigns.
        /// </summary>
        static void SaveStoreToFile()
        {
            if (data == null)
            {
                return;
            }
            lock (data)
            {
                if (data != null )
                {
                    logger.Info("backing store to file.");
                    // AcceptChanges commits every pending edit in the store, so row states are
                    // reset and rows marked deleted are removed before writing.
                    data.AcceptChanges();
                    string fileName = config.XMLStorePath;
                    // FileMode.Create truncates an existing file, so a failed write below can
                    // leave a short or empty file; an exception from opening the file is not
                    // caught here.
                    FileStream file = new FileStream(fileName, FileMode.Create);
                    // The file is written as UTF-16 and without an inline schema; ReadDataFromFile
                    // reads it back into the same typed tables.
                    XmlTextWriter writer = new XmlTextWriter(file, System.Text.Encoding.Unicode);
                    try
                    {
                        data.WriteXml(writer, XmlWriteMode.IgnoreSchema);
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Failed to save data to file: " + ex.Message, ex);
                    }
                    finally
                    {
                        // Closing the XmlTextWriter also closes the FileStream under it.
                        writer.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Saves first and sleeps afterwards, so a save happens as soon as Configure starts the
        /// thread; an exception in one pass is logged and the loop goes on.
        /// </summary>
        static void StoreBackupThreadFunc()
        {
            logger.Info("Starting Store backup thread.");
            while (!stopThread)
            {
                try
                {
                    SaveStoreToFile();
                    // Each pass charges one SaveInterval of demo time, so the demo counter moves
                    // with the save cadence.
                    UpdateDemodays();
                }
                catch (Exception ex)
                {
                    logger.Error("Error in CleanHouse thread: ", ex);
                }

                Thread.Sleep(config.SaveInterval);
            }
            logger.Info("Store backup thread stopped.");
        }

        /// <summary>
        /// Waits until a date fourteen days after today's midnight, then, if the stored
        /// configuration asks for reports, starts a separate program with the customer id as its
        /// only argument. Started on day D at 15:00, the first launch comes at the first poll after
        /// midnight at the start of D+14.
        /// </summary>
        static void ServiceReportsThreadFunc()
        {
            logger.Info("Starting ServiceReports thread.");
            DateTime dayToSend =  DateTime.Today.AddDays(14);
            while (!stopThread)
            {
                if (dayToSend < DateTime.Now)
                {
                    try
                    {
                        // Only the first configuration row is looked at, the same row that the
                        // configuration methods read and write.
                        if (data.Configuration.Rows.Count>0)
                        {
                            SelsanoStore.ConfigurationRow row = (SelsanoStore.ConfigurationRow)data.Configuration.Rows[0];     
                            // Here a null sendReports means no report, whereas
                            // GetGlobalConfiguration reports a null sendReports as true.
                            if (!row.IssendReportsNull() && row.sendReports)
                            {
                                // drop to stand alone appliation to send reports        
                                int customerId=row.customerId;
                                // The program is expected beside this application's base
                                // directory; the process is started and not waited on.
                                string appName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceReportGenerator.exe");                                
                                ProcessStartInfo info = new ProcessStartInfo();
                                info.CreateNoWindow = false;
                                info.Arguments = customerId.ToString();
                                info.ErrorDialog =  false;
                                info.FileName = appName;
                                info.UseShellExecute = false;
                                
                                System.Diagnostics.Process.Start(info);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Error in ServiceReports thread: ", ex);
                    }

                    // The next date is set after every attempt, whether it launched, was skipped
                    // or failed, so the next try is fourteen days after the day of this one.
                    dayToSend = DateTime.Today.AddDays(14);
                }

                // Polls every two seconds so that ShutDown's stop flag is seen quickly.
                Thread.Sleep(2000);
            }
            logger.Info("ServiceReports thread stopped.");
        }

        /// <summary>
        /// For a demo license, subtracts the save interval in seconds from the remaining demo time:
        /// with a SaveInterval of 60 s each save pass subtracts 60.
        /// </summary>
        static void UpdateDemodays()
        {
            if (LicensingProvider.License != null && LicensingProvider.License.DemoMode)
            {
                LicenseUtils.Activator.DecreaseDemoTime(config.SaveInterval.TotalSeconds);
            }
        }

        /// <summary>
        /// A missing file leaves the store empty. A read error is logged, the damaged file is
        /// copied to a ".damaged" file beside it, and the store keeps whatever ReadXml managed to
        /// load before the error.
        /// </summary>
        static void ReadDataFromFile()
        {
            // Runs from Configure before the worker threads start; the lock keeps that rule for
            // any later call.
            logger.Debug("Attempting to read data from file");
            lock (data)
            {
                string fileName = config.XMLStorePath;
                if (!File.Exists(fileName))
                {
                    logger.Warn("Data file does not exist - Using empty store");
                    return;
                }

                FileStream file = new FileStream(fileName, FileMode.Open);
                try
                {

                    // XmlReadMode.Auto loads rows into the existing typed tables.
                    data.ReadXml(file, XmlReadMode.Auto);

                }
                catch (Exception ex)
                {
                    logger.Error("Failed to read data from file: " + ex.Message, ex);
                    // The backup thread saves the store over the file: keep the damaged file first.
                    file.Close();
                    File.Copy(fileName, fileName + ".damaged", true);
                }
                finally
                {
                    file.Close();
                }
            }
        }

        /// <summary>
        /// Converts a campaign row and its child rows into a CampaignInfo; null in gives null out.
        /// </summary>
        static CampaignInfo GetCampaignFromDataRow(SelsanoStore.CampaignsRow dataRow)
        {
            if (dataRow == null)
            {
                logger.Warn("GetCampaignFromDataRow(): data row is null - aborting");
                return null;
            }
            CampaignInfo info = new CampaignInfo();
            info.ID = dataRow.id;

            info.Name = dataRow.name;
            // Null optional columns become "" for the description, null for the dates and 0 for
            // maxSends; a MaxSends of 0 is read elsewhere as no send limit.
            info.Description = dataRow.IsdescriptionNull() ? "" : dataRow.description;
            info.CustomerID = dataRow.customerId;
            if (dataRow.IsactiveFromNull())
            {
                info.ActiveFrom = null;
            }
            else
            {
                info.ActiveFrom = dataRow.activeFrom;
            }

            if (dataRow.IsactiveUntilNull())
            {
                info.ActiveUntil = null;
            }
            else
            {
                info.ActiveUntil = dataRow.activeUntil;
            }
            // Status comes only from the active column here; GetCampaigns may then close it for
            // the caller based on dates and send counts.
            info.Status = dataRow.active ? CampaignStatuses.Open : CampaignStatuses.Closed;
            info.MaxSends = dataRow.IsmaxSendsNull() ? 0 : dataRow.maxSends;
            info.SentMails = dataRow.sentMails;
            // target is stored as an int and cast straight to the enum.
            info.Target = (CampaignTargets)dataRow.target;

            // These read the child tables by campaign id, each taking the lock for its own select.
            info.Ads = GetCampaignAdsets(info.ID);
            info.Filters = GetCampaignFilters(info.ID);

            return info;
        }

        /// <summary>
        /// Builds an AdsetInfo for each AdSets row of the campaign, filling ad names from the Ads
        /// table. Any exception is logged and ends the loop, so the caller gets the adsets built so
        /// far rather than an error.
        /// </summary>
        static List<AdsetInfo> GetCampaignAdsets(int campaignId)
        {
            logger.DebugFormat("GetCampaignAdsets({0}) was invoked", campaignId);
            List<AdsetInfo> result = new List<AdsetInfo>();
            try
            {
                DataRow[] rows;

                lock (data)
                {
                    // The select is done under the lock; the returned rows are then read outside
                    // it.
                    rows = data.AdSets.Select("campaignId=" + campaignId);
                }

                logger.DebugFormat("GetCampaignAdsets(): Found {0} adsets for campaign {1}", rows.Length, campaignId);
                foreach (DataRow r in rows)
                {
                    SelsanoStore.AdSetsRow adRow = (SelsanoStore.AdSetsRow)r;
                    logger.DebugFormat("GetCampaignAdsets(): Loading Adset {0}", adRow.id);
                    AdsetInfo set = new AdsetInfo();
                    set.Id = adRow.id;
                    set.AdsPerMail = adRow.AdsPerMail;
                    // Position and banner type are stored as enum names, so a stored name the enum
                    // does not have makes Enum.Parse throw and ends the load.
                    set.AdPosition = (AdPositions)Enum.Parse(typeof(AdPositions), adRow.position);
                    set.BannerType = (BannerTypes)Enum.Parse(typeof(BannerTypes), adRow.bannerType);
                    set.CampaignId = campaignId;
                    // A null ad id becomes -1, which the name lookups below skip because they
                    // require an id above 0.
                    set.Ad1Id = adRow.IsAd1IdNull()?-1:adRow.Ad1Id;
                    set.Ad2Id = adRow.IsAd2IdNull()?-1:adRow.Ad2Id;
                    set.Ad3Id = adRow.IsAd3IdNull()?-1:adRow.Ad3Id;
                    set.Ad1LinkUrl = adRow.IsAd1LinkUrlNull() ? "" : adRow.Ad1LinkUrl;
                    set.Ad2LinkUrl = adRow.IsAd2LinkUrlNull() ? "" : adRow.Ad2LinkUrl;
                    set.Ad3LinkUrl = adRow.IsAd3LinkUrlNull() ? "" : adRow.Ad3LinkUrl;

                    lock (data)
                    {
                        if (set.Ad1Id > 0)
                        {
                            // FindByid gives null for an id missing from Ads, which throws on
                            // .name and ends the load through the catch.
                            SelsanoStore.AdsRow ad1 = data.Ads.FindByid(set.Ad1Id.Value);
                            set.Ad1Name = ad1.name;
                        }
                        if (set.Ad2Id > 0)
                        {
                            SelsanoStore.AdsRow ad2 = data.Ads.FindByid(set.Ad2Id.Value);
                            set.Ad2Name = ad2.name;
                        }
                        if (set.Ad3Id > 0)
                        {
                            SelsanoStore.AdsRow ad3 = data.Ads.FindByid(set.Ad3Id.Value);
                            set.Ad3Name = ad3.name;
                        }
                    }

                    result.Add(set);
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetCampaignAdsets() Failed: ", ex);
            }
            return result;
        }

        /// <summary>
        /// Builds a FilterInfo with its items for each filter row of the campaign; as with adsets,
        /// an exception stops the loop and the filters built so far are returned.
        /// </summary>
        static List<FilterInfo> GetCampaignFilters(int campaignId)
        {
            logger.DebugFormat("GetCampaignFilters({0}) was invoked", campaignId);
            List<FilterInfo> result = new List<FilterInfo>();
            try
            {
                DataRow[] rows;
                lock (data)
                {
                    rows = data.Filters.Select("campaignId=" + campaignId);
                }
                logger.DebugFormat("GetCampaignFilters(): Found {0} adsets for campaign {1}", rows.Length, campaignId);
                foreach (DataRow r in rows)
                {
                    SelsanoStore.FiltersRow filterRow = (SelsanoStore.FiltersRow)r;
                    logger.DebugFormat("GetCampaignFilters(): Loading Filter {0}", filterRow.id);
                    FilterInfo filter = new FilterInfo();
                    filter.CampaignID = campaignId;
                    // defaultAction is stored as an enum name and parsed back by name.
                    filter.DefaultAction = (DefaultActions)Enum.Parse(typeof(DefaultActions), filterRow.defaultAction);
                    filter.ID = filterRow.id;
                    // type is stored as an int, so its string form is parsed as a number: a stored
                    // 2 gives the FilterTypes value 2.
                    filter.Type = (FilterTypes)Enum.Parse(typeof(FilterTypes), filterRow.type.ToString());
                    GetFilterItems(filter);
                    result.Add(filter);
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetCampaignFilters() Failed: ", ex);
            }
            return result;
        }

        /// <summary>
        /// Adds items to the filter passed in rather than returning a list, so filterInfo.Items
        /// must already exist; an exception is logged and leaves the items added so far.
        /// </summary>
        static void GetFilterItems(FilterInfo filterInfo)
        {
            logger.DebugFormat("GetFilterItems() was invoked for filter {0}", filterInfo.ID);
            try
            {
                string filter = "filterId=" + filterInfo.ID;

                DataRow[] rows;
                lock (data)
                {
                    rows = data.FilterItems.Select(filter);
                }
                logger.DebugFormat("GetFilterItems(): Found {0} filterItems for Filter {1}", rows.Length, filterInfo.ID);
                foreach (DataRow r in rows)
                {
                    SelsanoStore.FilterItemsRow itemRow = (SelsanoStore.FilterItemsRow)r;
                    logger.DebugFormat("GetFilterItems(): Loading Filter {0}", itemRow.id);
                    FilterItem item = new FilterItem();
                    item.ID = itemRow.id;
                    item.Value = itemRow.value;
                    // The item type is stored as an enum name and parsed back by name.
                    item.Type = (FilterItemTypes)Enum.Parse(typeof(FilterItemTypes), itemRow.type);
                    filterInfo.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetFilterItems() Failed: ", ex);
            }
        }
        /// <summary>
        /// Replaces all adsets of a campaign: the old rows are removed and a new row is added for
        /// each AdsetInfo, so the adsets get new ids every time. The caller must hold the lock on
        /// data; CreateCampaign and UpdateCampaign do.
        /// </summary>
        static void SetCampaignAds(CampaignInfo ci, SelsanoStore.CampaignsRow cr, SelsanoConfigurationInfo selsanoConfig)
        {
            logger.DebugFormat("SetCampaignAds() was invoked for campaign={0} ", ci.ID);
            // First delete all old ad sets
            DeleteCampaignAdsets(cr);

            // Second tier - persist all to data store
            SelsanoStore.AdSetsRow adRow;
            foreach (AdsetInfo adSet in ci.Ads)
            {

                adRow = data.AdSets.NewAdSetsRow();
                adRow.bannerType = adSet.BannerType.ToString();
                adRow.AdsPerMail = adSet.AdsPerMail;
                adRow.position = adSet.AdPosition.ToString();
                adRow.campaignId = ci.ID;
                // Setting the parent row ties the adset to the campaign through the relation that
                // DeleteCampaignAdsets and GetAdSetsRows follow.
                adRow.CampaignsRow = cr;
                // An ad slot with no id is stored as a null id with an empty link, and the link
                // given in the AdsetInfo is dropped.
                if (adSet.Ad1Id != null)
                {
                    adRow.Ad1Id = adSet.Ad1Id.Value;
                    adRow.Ad1LinkUrl = adSet.Ad1LinkUrl;
                }
                else
                {
                    adRow.SetAd1IdNull();
                    adRow.Ad1LinkUrl = "";
                }

                if (adSet.Ad2Id != null)
                {
                    adRow.Ad2Id = adSet.Ad2Id.Value;
                    adRow.Ad2LinkUrl = adSet.Ad2LinkUrl;
                }
                else
                {
                    adRow.SetAd2IdNull();
                    adRow.Ad2LinkUrl = "";
                }
               
                if (adSet.Ad3Id != null)
                {
                    adRow.Ad3Id = adSet.Ad3Id.Value;
                    adRow.Ad3LinkUrl = adSet.Ad3LinkUrl;
                }
                else
                {
                    adRow.SetAd3IdNull();
                    adRow.Ad3LinkUrl = "";
                }

                data.AdSets.Rows.Add(adRow);
                // Writes the row's id back into the caller's AdsetInfo, so after CreateCampaign or
                // UpdateCampaign the campaign info carries the stored ids.
                adSet.Id = adRow.id;
            }
        }

        /// <summary>
        /// Removes each adset row that the campaign relation links to this campaign. Rows.Remove
        /// takes the row out of the table at once rather than marking it deleted; the array is a
        /// copy, so removing while looping over it is allowed.
        /// </summary>
        static void DeleteCampaignAdsets(SelsanoStore.CampaignsRow campaignsRow)
        {
            logger.DebugFormat("DeleteCampaignAdsets() was invoked for campaign={0} ", campaignsRow.id);
            SelsanoStore.AdSetsRow[] rowsToDelete = campaignsRow.GetAdSetsRows();
            logger.DebugFormat("DeleteCampaignAdsets() found {0} AdSets to delete", rowsToDelete.Length);
            foreach (SelsanoStore.AdSetsRow r in rowsToDelete)
            {
                int id = r.id;
                data.AdSets.Rows.Remove(r);
                logger.DebugFormat("DeleteCampaignAdsets() removed AdsetId={0}", id);
            }
        }

        /// <summary>
        /// Replaces all filters of a campaign the same way as the adsets: delete, then add one row
        /// per FilterInfo with its items. The filter and item ids written back are new on every
        /// call, and the caller must hold the lock on data.
        /// </summary>
        static void SetCampaignFilters(CampaignInfo ci, SelsanoStore.CampaignsRow cr)
        {
            logger.DebugFormat("SetCampaignFilters() was invoked for campaign={0} ", ci.ID);
            DeleteCampaignFilters(cr);
            SelsanoStore.FiltersRow filterRow;
            foreach (FilterInfo filter in ci.Filters)
            {
                filterRow = data.Filters.NewFiltersRow();
                filterRow.campaignId = ci.ID;
                filterRow.CampaignsRow = cr;
                // Filter types are stored as ints and default actions as names, matching how
                // GetCampaignFilters reads them back.
                filterRow.type = (int)filter.Type;
                filterRow.defaultAction = filter.DefaultAction.ToString();
                data.Filters.Rows.Add(filterRow);
                filter.ID = filterRow.id;
                CreateFilterItems(filter, filterRow);
            }
        }
        
        /// <summary>
        /// Removes the campaign's filter rows found through the relation; as in
        /// DeleteCampaignAdsets, Rows.Remove takes each row out at once.
        /// </summary>
        static void DeleteCampaignFilters(SelsanoStore.CampaignsRow campaignsRow)
        {
            logger.DebugFormat("DeleteCampaignFilters() was invoked for campaign={0} ", campaignsRow.id);
            SelsanoStore.FiltersRow[] rowsToDelete = campaignsRow.GetFiltersRows();
            logger.DebugFormat("DeleteCampaignFilters() found {0} Filters to delete",rowsToDelete.Length);
            foreach (SelsanoStore.FiltersRow row in rowsToDelete)
            {
                int id = row.id;
                data.Filters.Rows.Remove(row);
                logger.DebugFormat("DeleteCampaignFilters() removed Filter {0}", id);
            }            
        }

        /// <summary>
        /// Adds one item row per FilterItem under the given filter row and writes each new id back
        /// into the item.
        /// </summary>
        static void CreateFilterItems(FilterInfo filter, SelsanoStore.FiltersRow filterRow)
        {
            SelsanoStore.FilterItemsRow itemRow;
            foreach (FilterItem item in filter.Items)
            {
                itemRow = data.FilterItems.AddFilterItemsRow(item.Value, item.Type.ToString(), filterRow);
                item.ID = itemRow.id;
            }
        }

        /// <summary>
        /// Selects campaign rows with a DataTable filter expression, with "" selecting all of them,
        /// and turns each into a CampaignInfo. No matching rows gives null, not an empty array, and
        /// any exception is logged and rethrown.
        /// </summary>
        static CampaignInfo[] GetCampaigns(string filter)
        {
            logger.DebugFormat("GetCampaigns({0}) was called",filter);
            try
            {
                List<CampaignInfo> result;
                DataRow[] rows;
                lock (data)
                {
                    rows = data.Campaigns.Select(filter);
                }

                if (rows.Length == 0)
                {
                    logger.Warn("GetAllCampaigns(): Did not find any campaign");
                    return null;
                }
                result = new List<CampaignInfo>(rows.Length);
                foreach (DataRow row in rows)
                {
                    SelsanoStore.CampaignsRow campaignRow = (SelsanoStore.CampaignsRow)row;
                    CampaignInfo info = GetCampaignFromDataRow(campaignRow);

                    // A past ActiveUntil closes the campaign in the returned info only; the row's
                    // active column is left as it is, so the same check runs again on the next
                    // call.
                    if (info.ActiveUntil != null)
                    {
                        DateTime until = info.ActiveUntil.Value;
                        if (until < DateTime.Now)
                        {
                            info.Status = CampaignStatuses.Closed;
                            campaignRow.AcceptChanges();
                            // Each closed campaign triggers a full write of the store file, taken
                            // under the lock inside SaveStoreToFile.
                            SaveStoreToFile();
                        }
                    }

                    // A cap is applied only when MaxSends is above 0: with MaxSends 100 and
                    // SentMails 100 the campaign comes back Closed, and with MaxSends 0 it never
                    // closes on count.
                    if ( info.MaxSends>0  && info.SentMails>=info.MaxSends)
                    {
                        info.Status = CampaignStatuses.Closed;
                        campaignRow.AcceptChanges();
                        SaveStoreToFile();
                        
                    }
                    result.Add(info);
                }
                return result.ToArray();
            }
            catch (Exception ex)
            {
                logger.Error("GetAllCampaigns(): Failed: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Selects Ads rows with a filter expression, "" for all, and converts them while holding
        /// the lock. A failure is logged and gives an empty array rather than null.
        /// </summary>
        static AdInfo[] InternalGetAds(string filter)
        {
            logger.DebugFormat("InternalGetAds() was called with filter=\"{0}\"",filter);
            try
            {
                DataRow[] rows;
                AdInfo[] result;
                int index;
                lock (data)
                {
                    rows = data.Ads.Select(filter);
                    result = new AdInfo[rows.Length];
                    index = 0;
                    foreach (DataRow row in rows)
                    {
                        SelsanoStore.AdsRow adRow = (SelsanoStore.AdsRow)row;
                        result[index++] = InternalGetAd(adRow);
                    }

                }
                return result;
            }
            catch (Exception ex)
            {
                logger.Error("InternalGetAds() failed: ", ex);
                return new AdInfo[0];
            }
        }

        static AdInfo InternalGetAd(SelsanoStore.AdsRow adRow)
        {
            AdInfo info = new AdInfo();
            info.ID = adRow.id;
            // bannerType is stored as an int and cast to BannerTypes; GetAds(int) builds its
            // filter on the same int values.
            info.AdType = (BannerTypes)(adRow.bannerType);
            info.Name = adRow.name;
            return info;
        }

        #region Interface ICampaignServices Members
        #region Campaign Methods
        /// <summary>
        /// Looks up one campaign by id, including a soft-deleted one, and does not apply the date
        /// and send-count closing that GetCampaigns does. An unknown id gives null; an exception is
        /// logged and rethrown.
        /// </summary>
        public CampaignInfo GetCampaign(int campaignId)
        {
            logger.DebugFormat("GetCampaign({0} was called",campaignId);
            string filter = string.Format("id={0}", campaignId);
            try
            {
                DataRow[] rows;
                lock (data)
                {
                    rows = data.Campaigns.Select(filter);
                }

                if (rows.Length == 0)
                {
                    logger.Warn("GetCampaign(): Did not find campaign " + campaignId);
                    return null;
                }

                SelsanoStore.CampaignsRow campaignRow = (SelsanoStore.CampaignsRow)rows[0];

                return GetCampaignFromDataRow(campaignRow);
            }
            catch (Exception ex)
            {
                logger.Error("GetCampaign(): Failed to get campaign " + campaignId, ex);
                throw;
            }
        }

        public CampaignInfo[] GetAllCampaigns()
        {
            logger.DebugFormat("GetAllCampaigns() was called");
            // Soft-deleted campaigns are left out; like GetCampaigns, this returns null when none
            // match.
            return GetCampaigns("deleted=False");


        }

        public CampaignInfo[] GetAllCampaignsFiltered(bool includeDeleted)
        {
            logger.DebugFormat("GetAllCampaigns({0}) was called",includeDeleted.ToString());
            if (includeDeleted)
            {
                // An empty filter expression selects every row, deleted ones included.
                return GetCampaigns("");
            }
            else
            {
                return GetAllCampaigns();
            }
        }

        /// <summary>
        /// Adds a campaign row with sentMails at 0, then its adsets and filters, all under one lock
        /// so the save thread cannot write the store halfway through. The new id is written into
        /// campaignInfo and the same object is returned.
        /// </summary>
        public CampaignInfo CreateCampaign(CampaignInfo campaignInfo)
        {
            logger.Debug("CreateCampaign() was called");
            // Read before taking the lock; GetGlobalConfiguration does not lock on its own.
            SelsanoConfigurationInfo selsanoConfig = this.GetGlobalConfiguration();
            lock (data)
            {
                try
                {
                    SelsanoStore.CampaignsRow campaignRow;

                    campaignRow = data.Campaigns.NewCampaignsRow();
                    campaignRow.customerId = campaignInfo.CustomerID;
                    campaignRow.name = campaignInfo.Name;
                    campaignRow.description = campaignInfo.Description;
                    campaignRow.active = campaignInfo.Status==CampaignStatuses.Open;
                    if (campaignInfo.ActiveFrom.HasValue)
                    {
                        campaignRow.activeFrom = campaignInfo.ActiveFrom.Value;
                    }
                    else
                    {
                        campaignRow.SetactiveFromNull();
                    }
                    if (campaignInfo.ActiveUntil.HasValue)
                    {
                        campaignRow.activeUntil = campaignInfo.ActiveUntil.Value;
                    }
                    else
                    {
                        campaignRow.SetactiveUntilNull();
                    }
                    // MaxSends of 0 is stored as 0 and means no limit when campaigns are read
                    // back.
                    campaignRow.maxSends = campaignInfo.MaxSends;
                    campaignRow.sentMails = 0;
                    campaignRow.target = (int)campaignInfo.Target;

                    data.Campaigns.Rows.Add(campaignRow);
                    // The campaign id has to be known before the children are built, because each
                    // adset and filter row stores it.
                    campaignInfo.ID = campaignRow.id;

                    SetCampaignAds(campaignInfo, campaignRow,selsanoConfig);
                    SetCampaignFilters(campaignInfo, campaignRow);
                }
                catch (Exception ex)
                {
                    logger.Error("Failed to create campaign ", ex);
                    // Rows already added before the exception stay in the store; the exception
                    // reaches the caller after logging.
                    throw;
                }
            }
            return campaignInfo;
        }
        /// <summary>
        /// Overwrites the campaign's fields and replaces its adsets and filters; sentMails and the
        /// deleted flag are not touched, so an update keeps the send count. An unknown id makes
        /// FindByid return null, and the resulting exception is logged and rethrown.
        /// </summary>
        public void UpdateCampaign(CampaignInfo campaignInfo)
        {
            logger.DebugFormat("UpdateCampaign({0}) was called",campaignInfo.ID);
            lock (data)
            {
                try
                {
                    SelsanoConfigurationInfo selsanoConfig=GetGlobalConfiguration();
                    SelsanoStore.CampaignsRow campaignRow = data.Campaigns.FindByid(campaignInfo.ID);
                    // BeginEdit and EndEdit bracket only the campaign row; the adset and filter
                    // rows are replaced in their own tables in between.
                    campaignRow.BeginEdit();
                    campaignRow.customerId = campaignInfo.CustomerID;
                    campaignRow.name = campaignInfo.Name;
                    campaignRow.description = campaignInfo.Description;
                    campaignRow.active = campaignInfo.Status==CampaignStatuses.Open;
                    if (campaignInfo.ActiveFrom.HasValue)
                    {
                        campaignRow.activeFrom = campaignInfo.ActiveFrom.Value;
                    }
                    else
                    {
                        campaignRow.SetactiveFromNull();
                    }
                    if (campaignInfo.ActiveUntil.HasValue)
                    {
                        campaignRow.activeUntil = campaignInfo.ActiveUntil.Value;
                    }
                    else
                    {
                        campaignRow.SetactiveUntilNull();
                    }
                    campaignRow.maxSends = campaignInfo.MaxSends;
                    campaignRow.target = (int)campaignInfo.Target;

                    SetCampaignAds(campaignInfo,campaignRow,selsanoConfig);
                    SetCampaignFilters(campaignInfo,campaignRow);
                    campaignRow.EndEdit();
                }
                catch (Exception ex)
                {
                    logger.Error("Failed to update campaign ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// A soft delete: the row and its adsets and filters stay, and deleted plus inactive keep
        /// it out of GetAllCampaigns and of adset selection. Unlike create and update, a failure
        /// such as an unknown id is only logged.
        /// </summary>
        public void DeleteCampaign(int campaignId)
        {
            logger.DebugFormat("DeleteCampaign({0}) was called",campaignId);
            lock (data)
            {
                try
                {
                    SelsanoStore.CampaignsRow campaignRow = data.Campaigns.FindByid(campaignId);
                    campaignRow.BeginEdit();
                    campaignRow.deleted = true;
                    campaignRow.active = false;
                    campaignRow.EndEdit();
                }
                catch (Exception ex)
                {
                    logger.Error("DeleteCampaign() failed: ", ex);
                }
            }
        }

        #endregion

        #region Service Methods
        /// <summary>
        /// Decides which adset, if any, goes into an outgoing mail. The steps run in order: license
        /// feature for the target, demo expiry, selection among active undeleted campaigns with the
        /// global filters through CampaignLogic, the sender user limit, then link rewriting. Any
        /// refusal or exception gives null.
        /// </summary>
        public AdsetInfo GetActiveCampaignAdset(CampaignTargets target, string[] to, string[] from)
        {
            logger.Debug("GetActiveCampaignAdset() was called");
            try
            {
                logger.Debug("Test Is Feature Is Allowed");

                // The External target needs the Externall feature. Every other target needs
                // the Internal feature.
                Features getFeauter = ( target == CampaignTargets.External ? Features.Externall : Features.Internal );
                if (!FeatureIsAllowed((int)getFeauter))
                {
                    logger.ErrorFormat("License error: {0} connector is not allowed", target);
                    return null;
                }

                logger.Debug("Test is it in Demo mode and has days left.");
                int daysleft ;
                // A demo license with 0 days left fails this test, so the demo ends when the
                // counter drops below one day.
                if (this.IsInDemoMode(out daysleft) && daysleft<1)
                {
                    logger.Error("License error: DEMO license has expired");
                    return null;
                }

                SelsanoConfigurationInfo selsanoConfig = this.GetGlobalConfiguration();
    
                logger.Debug("Get all active and not deleted campaigns");
                // May be null when no campaign matches; that value goes to CampaignLogic as it is.
                CampaignInfo[] activeCampaigns = GetCampaigns("active=true AND deleted=false");
               
                FilterInfo[] globalFilter = GetGlobalFilters();

                AdsetInfo set = CampaignLogic.GetActiveCampaignAdset(activeCampaigns, target, to, from,
                        selsanoConfig, globalFilter
                    );

                if (set != null)
                {
                    logger.Debug("Has Active AdsetInfo ");
               
                    logger.Debug("Check If Exceeds from MAX License User Limit");
                    // The user limit is checked only once an adset has been chosen, so senders who
                    // get no ad are not registered or counted.
                    if (!CheckIfExceedsUserLimit(from))
                    {
                        logger.Warn("License error: The system exceeded the number of licensed users");
                        return null;
                    }
                }
                else
                {
                    logger.Debug("No Active AdsetInfo");
                }

                if (set != null)
                {
                    // Links are rewritten only on the adset that is returned.
                    CampaignLogic.ReplaceAdsetLinks(set, selsanoConfig);
                }

                return set;
            }
            catch (Exception ex)
            {

                logger.Error("GetActiveCampaignAdset() failed: ", ex);
            }
            return null;
        }

        /// <summary>
        /// Takes an XML request with a CampaignRequest root holding Target, Sender and
        /// Recipiants/Recipiant elements, runs GetActiveCampaignAdset, and returns a Response
        /// document as a string. A request that does not parse, or that has no valid Target or no
        /// recipient, gives an empty string.
        /// </summary>
        public string GetActiveCampaignAdsetEx(string inputXML)
        {
            XmlDocument campaignRequest=new XmlDocument();
            // With no resolver, the document does not fetch external DTDs or entities while
            // loading.
            campaignRequest.XmlResolver = null;
            try
            {
                campaignRequest.LoadXml(inputXML);
            }
            catch (Exception ex)
            {
                logger.Error("Cannot load xml document from provided string", ex);
                return string.Empty;
            }

            CampaignTargets target;
            const string Targets = "//CampaignRequest/Target";
            const string Sender = "//CampaignRequest/Sender";
            const string Recipiants = "//CampaignRequest/Recipiants/Recipiant";
            try
            {
                XmlNode xmlNode = campaignRequest.SelectSingleNode(Targets);
                // The trimmed text must be a CampaignTargets name or number; a missing Target node
                // gives a null node, and both cases end in an empty string.
                target = (CampaignTargets) Enum.Parse(typeof (CampaignTargets), xmlNode.InnerText.Trim());
            } 
            catch(Exception ex)
            {
                logger.Error("Cannot parse Campain Targets.", ex);
                return "";
            }

            string[] from;
            try
            {
                XmlNode xmlNode = campaignRequest.SelectSingleNode(Sender);
                from = new string[] { xmlNode.InnerText };
            }
            catch (Exception ex)
            {
                logger.Error("Error getting sender.", ex);
                // A missing Sender gives an empty sender list; CheckIfExceedsUserLimit then
                // returns false, so no adset is returned, and from[0] below fails, so no signature
                // section is added either.
                from = new string[0];
            }

            string[] to;
            try
            {
                XmlNodeList xmlNodeList = campaignRequest.SelectNodes(Recipiants);
                if (xmlNodeList == null || xmlNodeList.Count == 0)
                {
                    throw new Exception("No recipiants found in provided xml string.");
                }

                to = new string[xmlNodeList.Count];
                for (int i = 0; i < xmlNodeList.Count; i++)
                {
                    // Recipients are taken in document order with their text as is, not trimmed.
                    to[i] = xmlNodeList[i].InnerText;
                }
            }
            catch (Exception ex)
            {
                logger.Error("No recipiants found in provided xml string.", ex);
                return "";
            }
            
            
            
            AdsetInfo set = GetActiveCampaignAdset(target, to, from);

            XmlDocument result = new XmlDocument();

            XmlDeclaration xmlDeclaration = result.CreateXmlDeclaration("1.0", "utf-8", "");
            result.AppendChild(xmlDeclaration);

            // The root is built here but appended only at the end, after both sections have been
            // tried.
            XmlNode root = result.CreateNode(XmlNodeType.Element, "Response", "");

            try
            {
                // With no adset the Response has no campaign section and may still carry a
                // signature section.
                if (set != null)
                {
                    XmlNode campaignInfoNode = result.CreateNode(XmlNodeType.Element, "CampaignInfo", "");


                    XmlNode adsNode = result.CreateNode(XmlNodeType.Element, "Ads", "");

                    XmlNode curr = result.CreateNode(XmlNodeType.Element, "AdsetID", "");
                    curr.InnerText = set.Id.ToString();
                    campaignInfoNode.AppendChild(curr);

                    curr = result.CreateNode(XmlNodeType.Element, "CampaignID", "");
                    curr.InnerText = set.CampaignId.ToString();
                    campaignInfoNode.AppendChild(curr);

                    curr = result.CreateNode(XmlNodeType.Element, "AdsPerMail", "");
                    curr.InnerText = set.AdsPerMail.ToString();
                    campaignInfoNode.AppendChild(curr);

                    curr = result.CreateNode(XmlNodeType.Element, "BannerType", "");
                    curr.InnerText = set.BannerType.ToString();
                    campaignInfoNode.AppendChild(curr);

                    curr = result.CreateNode(XmlNodeType.Element, "BannerPosition", "");
                    curr.InnerText = set.AdPosition.ToString();
                    campaignInfoNode.AppendChild(curr);

                    // CampaignInfo is added to the root before the Ads node is built, so a failure
                    // further down leaves CampaignInfo without Ads.
                    root.AppendChild(campaignInfoNode);


                    XmlNode adInfoNode = result.CreateNode(XmlNodeType.Element, "AdInfo", "");
                    
                    XmlNode item = result.CreateNode(XmlNodeType.Element, "ID", "");
                    // A null id prints as an empty string and a -1 from GetCampaignAdsets prints
                    // as "-1".
                    item.InnerText = set.Ad1Id.ToString();
                    adInfoNode.AppendChild(item);

                    item = result.CreateNode(XmlNodeType.Element, "Name", "");
                    item.InnerText = set.Ad1Name;
                    adInfoNode.AppendChild(item);
                    
                    item = result.CreateNode(XmlNodeType.Element, "LinkURL", "");
                    item.InnerText = set.Ad1LinkUrl;
                    adInfoNode.AppendChild(item);

                    

                    adsNode.AppendChild(adInfoNode);

                    // The first ad is always written; the second and third follow only when
                    // AdsPerMail exceeds 1 and 2. With AdsPerMail 2 the response holds Ad1 and
                    // Ad2.
                    if (set.AdsPerMail > 1)
                    {
                        adInfoNode = result.CreateNode(XmlNodeType.Element, "AdInfo", "");
                    
                        item = result.CreateNode(XmlNodeType.Element, "ID", "");
                        item.InnerText = set.Ad2Id.ToString();
                        adInfoNode.AppendChild(item);
                        
                        item = result.CreateNode(XmlNodeType.Element, "Name", "");
                        item.InnerText = set.Ad2Name;
                        adInfoNode.AppendChild(item);

                        item = result.CreateNode(XmlNodeType.Element, "LinkURL", "");
                        item.InnerText = set.Ad2LinkUrl;
                        adInfoNode.AppendChild(item);
                        
                        adsNode.AppendChild(adInfoNode);
                    }

                    if (set.AdsPerMail > 2)
                    {
                        adInfoNode = result.CreateNode(XmlNodeType.Element, "AdInfo", "");
                    
                        item = result.CreateNode(XmlNodeType.Element, "ID", "");
                        item.InnerText = set.Ad3Id.ToString();
                        adInfoNode.AppendChild(item);
                        
                        item = result.CreateNode(XmlNodeType.Element, "Name", "");
                        item.InnerText = set.Ad3Name;
                        adInfoNode.AppendChild(item);

                        item = result.CreateNode(XmlNodeType.Element, "LinkURL", "");
                        item.InnerText = set.Ad3LinkUrl;
                        adInfoNode.AppendChild(item);
                        
                        adsNode.AppendChild(adInfoNode);
                    }
                    
                    root.AppendChild(adsNode);

                    // end campaign info
                }
            }
            catch(Exception ex)
            {
                logger.Error("Fail To Compose CampignInfo Responce",ex);
            }
            try
            {
                SelsanoConfigurationInfo selsanoConfig = this.GetGlobalConfiguration();
                // The signature section is added only when the stored configuration enables it;
                // its nodes join the root only at the end of this block, so any failure inside
                // leaves no partial section.
                if (selsanoConfig.AutomaticSignatureEnabled)
                {
                    XmlNode signatureInfoNode = result.CreateNode(XmlNodeType.Element, "SignatureInfo", "");

                    XmlNode curr = result.CreateNode(XmlNodeType.Element, "SignatureStyleSheet", "");
                    // The style sheet name is fixed text, not taken from the configuration.
                    curr.InnerText="Signature1.xsl";
                    XmlNode userInfoNode = result.CreateNode(XmlNodeType.Element, "UserInfo", "");
                    
                    // Throws when no schema was loaded at Configure, since GetSignatureSchema then
                    // returns null; the catch below logs it and the section is left out.
                    DynamicField[] fields = this.GetSignatureSchema().DynamicFields;
                    
                    QueryItem qi = new QueryItem(fields, from[0]);

                    // Queries the directory with the domain and account from the stored
                    // configuration for the first sender.
                    ActiveDirectoryServices ads = new ActiveDirectoryServices(selsanoConfig.Domain, selsanoConfig.DomainUserName, selsanoConfig.DomainPassword);
                    
                    XmlDocument metaInfo = qi.CreateSignatureDocument(ads,true);

                    // Only the first UserData element is used; if there is none, the null result
                    // throws and the section is left out.
                    XmlNode accUserData = metaInfo.GetElementsByTagName("UserData")[0];
                    
                    XmlNodeList childNodes = accUserData.ChildNodes;
                    for (int i=0; i<childNodes.Count; i++)
                    {
                        // Each child is copied as markup, so the element names and values of
                        // UserData appear unchanged under UserInfo.
                        userInfoNode.InnerXml+=childNodes[i].OuterXml;
                    }

                    signatureInfoNode.AppendChild(curr);
                    signatureInfoNode.AppendChild(userInfoNode);
                    root.AppendChild(signatureInfoNode);                                
                }
            }
            catch (Exception ex)
            {
                logger.Error("Fail To Compose Signature Responce", ex);
            }
            
            result.AppendChild(root);
            return result.OuterXml;
        }

        /// <summary>
        /// Adds one to the campaign's sentMails under the lock, so concurrent calls from several
        /// mails are counted one after another. An unknown id is only logged.
        /// </summary>
        public void CampaignMailSent(CampaignTargets target, int campaignId)
        {
            logger.DebugFormat("CampaignMailSent() was called for campaignId = {0}", campaignId);
            lock (data)
            {
                try
                {
                    SelsanoStore.CampaignsRow campaignRow = data.Campaigns.FindByid(campaignId);
                    campaignRow.BeginEdit();
                    int sentMails=campaignRow.sentMails;
                    // The increment works on a local copy, so the store gets the old count plus
                    // one.
                    campaignRow.sentMails = Interlocked.Increment(ref sentMails);
                    campaignRow.EndEdit();
                }
                catch (Exception ex)
                {
                    logger.Error("Failed to increase campaign sent mails: ", ex);
                }
            }
        }


        #endregion

        #region Configuration methods

        /// <summary>
        /// Writes the single configuration row: the first call creates it and later calls edit row
        /// 0. Inside this method config is the parameter, which hides the static ConfigurationData
        /// field of the same name. Failures are logged and rethrown.
        /// </summary>
        public void SetGlobalConfiguration(SelsanoConfigurationInfo config)
        {
            logger.Debug("SetGlobalConfiguration was called");

            try
            {
                lock (data)
                {
                    SelsanoStore.ConfigurationRow configRow = null;
                    if (data.Configuration.Rows.Count == 0)
                    {
                        configRow = data.Configuration.NewConfigurationRow();
                        configRow.domainName = config.Domain;
                        configRow.domainUserName = config.DomainUserName;
                        configRow.domainPassword = config.DomainPassword;
                        configRow.customerId = config.CustomerId;
                        // Both branches set the same columns, so a created row and an edited row
                        // hold the same values.
                        configRow.lacaleId = config.LocaleId;
                        configRow.defaultDirection = config.DefaultDirection;
                        configRow.defaultBanner = config.DefaultBanner;
                        configRow.SmtpServer = config.SmtpServer;
                        configRow.sendReports = config.SendReports;
                        configRow.sizeLimit = config.BannerSizeLimit;
                        configRow.statSite = config.StatisticsWebSite;
                        configRow.BannersUrl = config.BannerUrl;
                        configRow.BannersPath = config.BannerPath; 
                        configRow.mailFrom = config.MailFromAddress;
                        configRow.AutomaticSignatureEnabled = config.AutomaticSignatureEnabled;
                        configRow.EnableRedirectEncoding = config.EnableRedirectEncoding;
                                                
                        data.Configuration.Rows.Add(configRow);
                    }
                    else
                    {
                        configRow = (SelsanoStore.ConfigurationRow)data.Configuration.Rows[0];
                        configRow.BeginEdit();
                        configRow.domainName = config.Domain;
                        configRow.domainUserName = config.DomainUserName;
                        configRow.domainPassword = config.DomainPassword;
                        configRow.customerId = config.CustomerId;                        
                        configRow.defaultBanner = config.DefaultBanner;
                        configRow.defaultDirection = config.DefaultDirection;
                        configRow.lacaleId = config.LocaleId;                        
                        configRow.sendReports = config.SendReports;
                        configRow.sizeLimit = config.BannerSizeLimit;
                        configRow.SmtpServer = config.SmtpServer;
                        configRow.statSite = config.StatisticsWebSite;                        
                        configRow.BannersUrl = config.BannerUrl;
                        configRow.BannersPath = config.BannerPath;
                        configRow.mailFrom = config.MailFromAddress;
                        configRow.AutomaticSignatureEnabled = config.AutomaticSignatureEnabled;
                        configRow.EnableRedirectEncoding = config.EnableRedirectEncoding;
                        
                        configRow.EndEdit();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Failed to set global configuration", ex);
                throw;
            }
        }

        /// <summary>
        /// Reads row 0 without taking the lock. With no row the result is a new info object
        /// carrying its own type defaults, not the fallbacks below; with a row, null columns get
        /// the fallbacks shown.
        /// </summary>
        public SelsanoConfigurationInfo GetGlobalConfiguration()
        {
            logger.Debug("GetGlobalConfiguration() was invoked");

            SelsanoStore.ConfigurationRow configRow = null;
            if (data.Configuration.Rows.Count == 0 )
            {
                return new SelsanoConfigurationInfo();
            }

            configRow = (SelsanoStore.ConfigurationRow)data.Configuration.Rows[0];
            
            SelsanoConfigurationInfo info = new SelsanoConfigurationInfo ();
            // A null size limit reads as 120.
            info.BannerSizeLimit = configRow.IssizeLimitNull()?120:configRow.sizeLimit;
            info.CustomerId = configRow.customerId;
            info.DefaultBanner =(configRow.IsdefaultBannerNull())?"UI_backcolor.gif":configRow.defaultBanner;
            info.DefaultDirection = (configRow.IsdefaultDirectionNull()) ? "Right" : configRow.defaultDirection;
            info.Domain = configRow.IsdomainNameNull() ? string.Empty : configRow.domainName;
            info.DomainPassword = configRow.IsdomainPasswordNull() ? string.Empty : configRow.domainPassword;
            info.DomainUserName = configRow.IsdomainUserNameNull() ? string.Empty : configRow.domainUserName;
            info.LocaleId = configRow.IslacaleIdNull() ? "en-US" : configRow.lacaleId;
            // A null sendReports or EnableRedirectEncoding reads as true, so both features are on
            // until a value is stored.
            info.SendReports = configRow.IssendReportsNull() || configRow.sendReports;
            info.SmtpServer = configRow.IsSmtpServerNull() ? "localhost" : configRow.SmtpServer;
            info.StatisticsWebSite = configRow.IsstatSiteNull() ? "http://www.stats.example/Statistics/" : configRow.statSite;
            info.EnableRedirectEncoding = configRow.IsEnableRedirectEncodingNull() || configRow.EnableRedirectEncoding;
            // BannersUrl, mailFrom and AutomaticSignatureEnabled are read through the typed
            // getters with no null test.
            info.BannerUrl = configRow.BannersUrl;
            info.BannerPath = configRow.IsBannersPathNull() ? string.Empty : configRow.BannersPath;            
            info.MailFromAddress = configRow.mailFrom;
            info.AutomaticSignatureEnabled = configRow.AutomaticSignatureEnabled;            
            return info;
        }
        #endregion

        #region Ad Methods

        /// <summary>
        /// Adds an Ads row and writes its id back into the same AdInfo, which is returned; failures
        /// are logged and rethrown.
        /// </summary>
        public AdInfo CreateAd(AdInfo ad)
        {
            logger.Debug("CreateAd() was invoked");
            lock (data)
            {
                try
                {
                    SelsanoStore.AdsRow adRow = data.Ads.NewAdsRow();
                    adRow.bannerType = (int)ad.AdType;
                    adRow.name = ad.Name;
                    data.Ads.Rows.Add(adRow);
                    ad.ID = adRow.id;
                }
                catch (Exception ex)
                {
                    logger.Error("CreateAd() failed: ", ex);
                    throw;
                }
                return ad;
            }
        }

        /// <summary>
        /// Overwrites the type and name of an existing ad; an id missing from Ads makes FindByid
        /// return null and the next line throws to the caller.
        /// </summary>
        public void UpdateAd(AdInfo ad)
        {
            lock (data)
            {
                SelsanoStore.AdsRow adRow = data.Ads.FindByid(ad.ID);

                adRow.BeginEdit();

                adRow.bannerType = (int)ad.AdType;
                adRow.name = ad.Name;

                adRow.EndEdit();
            }
        }

        /// <summary>
        /// Removes the Ads row outright rather than marking it deleted; an unknown id fails and is
        /// logged and rethrown.
        /// </summary>
        public void DeleteAd(int adId)
        {
            logger.DebugFormat("DeleteAd({0}) was invoked",adId);
            lock (data)
            {
                try
                {
                    SelsanoStore.AdsRow adRow = data.Ads.FindByid(adId);
                    data.Ads.RemoveAdsRow(adRow);
                }
                catch (Exception ex)
                {
                    logger.Error("DeleteAd() failed: ", ex);
                    throw;
                }
            }
        }

        public AdInfo[] GetAds()
        {
            logger.Debug("GetAds() was called");
            return InternalGetAds("");
        }

        /// <summary>
        /// Selects by id through InternalGetAds; an unknown id gives an empty array there and null
        /// here.
        /// </summary>
        public AdInfo GetAd(int adId)
        {
            logger.Debug("GetAd was called");
            AdInfo[] ads = InternalGetAds("id=" + adId);
            if (ads == null || ads.Length == 0)
            {
                return null;
            }
            return ads[0];
        }

        /// <summary>
        /// Builds an OR filter from the bits of types: both banner bits give "bannerType=L OR
        /// bannerType=E" with the two enum values, one bit gives a single test, and neither bit
        /// leaves the filter empty, which selects all ads.
        /// </summary>
        public AdInfo[] GetAds(int types)
        {
            logger.Debug("GetAds() was called");
            // started is true until the first condition is written, and " OR " is added only when
            // it has turned false.
            bool started = true;
            StringBuilder filter = new StringBuilder();
            if ((types & (int)BannerTypes.LinkedBanner) != 0)
            {
                if (!started)
                {
                    filter.Append(" OR ");
                }
                filter.AppendFormat("bannerType=").Append((int)BannerTypes.LinkedBanner);
                started = false;
            }
            if ((types & (int)BannerTypes.EmbededBanner) != 0)
            {
                if (!started)
                {
                    filter.Append(" OR ");
                }
                filter.AppendFormat("bannerType=").Append((int)BannerTypes.EmbededBanner);
            }
            return InternalGetAds(filter.ToString());
        }

        #endregion

        #region GlobalFilter Methods

        /// <summary>
        /// Returns every global filter with its items; a failure is logged and the filters built so
        /// far are returned.
        /// </summary>
        public FilterInfo[] GetGlobalFilters()
        {
            DataRow[] rows;
            List<FilterInfo> result = new List<FilterInfo>();
            try
            {

                lock (data)
                {
                    rows = data.GlobalFilter.Select();
                }

                FilterInfo filter;
                FilterItem item;

                foreach (DataRow r in rows)
                {
                    SelsanoStore.GlobalFilterRow row = (SelsanoStore.GlobalFilterRow)r;
                    filter = new FilterInfo();
                    filter.DefaultAction = (DefaultActions)Enum.Parse(typeof(DefaultActions), row.defaultAction);
                    filter.ID = row.id;
                    // Global filter types are stored as ints and cast directly, while default
                    // actions and item types are stored as names and parsed.
                    filter.Type = (FilterTypes)row.type;
                     SelsanoStore.GlobalFilterItemsRow[] items;
                    lock (data)
                    {
                        items = row.GetGlobalFilterItemsRows();

                    }
                    foreach (SelsanoStore.GlobalFilterItemsRow itemRow in items)
                    {
                        item = new FilterItem();
                        item.ID = itemRow.id;
                        item.Type = (FilterItemTypes)Enum.Parse(typeof(FilterItemTypes), itemRow.type);
                        item.Value = itemRow.value;
                        filter.Items.Add(item);
                    }
                    result.Add(filter);
                }
            }
            catch (Exception ex)
            {
                logger.Error("Failed to get global filter: ", ex);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Replaces the whole global filter set with at most two filters, fromFilter then toFilter;
        /// a null argument adds nothing, so passing two nulls clears the set. New ids are written
        /// back into the filters and their items.
        /// </summary>
        public void SetGlobalFilters(FilterInfo fromFilter, FilterInfo toFilter)
        {
            DataRow[] rows;
            lock (data)
            {
                rows = data.GlobalFilter.Select();
                foreach (DataRow r in rows)
                {
                    SelsanoStore.GlobalFilterRow row = (SelsanoStore.GlobalFilterRow)r;
                    // Every existing global filter row is removed before the new ones are added,
                    // so stored filters never mix with those passed in.
                    data.GlobalFilter.RemoveGlobalFilterRow(row);
                }

                if (fromFilter != null)
                {
                    SelsanoStore.GlobalFilterRow row = data.GlobalFilter.AddGlobalFilterRow((int)fromFilter.Type, fromFilter.DefaultAction.ToString());
                    fromFilter.ID = row.id;
                    if (fromFilter.Items != null)
                    {
                        foreach (FilterItem item in fromFilter.Items)
                        {
                            // The items row takes its arguments as value, parent row, type name,
                            // in a different order from AddFilterItemsRow.
                            SelsanoStore.GlobalFilterItemsRow itemRow = data.GlobalFilterItems.AddGlobalFilterItemsRow(item.Value, row, item.Type.ToString());
                            item.ID = itemRow.id;
                        }
                    }
                }

                if (toFilter!=null)
                {
                    SelsanoStore.GlobalFilterRow row = data.GlobalFilter.AddGlobalFilterRow((int)toFilter.Type, toFilter.DefaultAction.ToString());
                    toFilter.ID = row.id;
                    if (toFilter.Items != null)
                    {
                        foreach (FilterItem item in toFilter.Items)
                        {
                            SelsanoStore.GlobalFilterItemsRow itemRow = data.GlobalFilterItems.AddGlobalFilterItemsRow(item.Value, row, item.Type.ToString());
                            item.ID = itemRow.id;
                        }
                    }
                }


            }
        }

        #endregion

        #endregion

        #endregion
        #region SignatureService
        /// <summary>
        /// Hands out the result of Clone rather than the shared field; null means no schema was
        /// loaded at Configure.
        /// </summary>
        public SignatureSchema GetSignatureSchema()
        {
            if (signSchema!=null)
            {
                return signSchema.Clone();
            }
            return null;
        }
        #endregion
        #endregion
    }
}
