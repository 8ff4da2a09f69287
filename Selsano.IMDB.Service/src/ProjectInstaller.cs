/*
 * Installs, activates, configures and removes the IMDB host Windows service. Install clears any
 * running "soltalor" processes and the old service before the base install. Commit shows a
 * configuration dialog and activates the customer ID with the back-office SOAP service. Only after
 * activation succeeds does it run the path, SMTP connector, IIS and IMDB setup and then the base
 * commit. IMDB setup starts the service, polls it, and reaches it over the remoting URL to store
 * the customer ID and seed a default campaign. The config dictionary and installPath are shared by
 * Commit and Uninstall, and Uninstall undoes the IIS and SMTP connector setup.
 */
namespace Selsano.IMDB.Service
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.Remoting;
    using System.ServiceProcess;
    using System.Threading;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using soltalor.Framework.Helpers;
    using Selsano.IMDB.Client;
    using LicenseUtils;
    using Selsano.IMDB.Service.com.soltalor.BackOffice;

    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        #region Constructor
        public ProjectInstaller()
        {            
            InitializeComponent();
            //Default configuration
            config[CtxParam_CustomerID]="1";

            //SMTP Configure
            config["SMTP#"]="1";
            RegistryKey k = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Exchange\Setup");
            // Whether the Exchange Setup key exists picks the sink event passed to the SMTP
            // scripts: "OnSessionStart" when the key is present, "onArival" when it is absent.
            config["SMTPEvent"] = k == null ? "onArival" : "OnSessionStart";
        }
        #endregion

        #region  Custom Events

        public override void Install(IDictionary stateSaver)
        {
            // Clearing the running processes and the existing service first lets base.Install
            // register the service again; a failure here is only logged.
            try
            {
                KillProcess();
                WMIHelpers.DeleteService(soltalorIMDBServiceController.ServiceName);
            }
            catch
            {
                Context.LogMessage("override Install: Fail to Kill Process or DeleteService continue to base.Install()");
            }
            base.Install(stateSaver);
        }

        //Used to activate the software with the remote activation service
        public override void Commit(IDictionary savedState)
        {

            Configuration conf = new Configuration();
			conf.TopMost = true;
			try
			{
				conf.Focus();
			}
			catch {}
            // Any result other than OK makes Commit return with no activation, no configuration
            // and no base.Commit.
            DialogResult result = conf.ShowDialog();
            if (result != DialogResult.OK)
                return;
            // From here on, "SMTP#" and the customer ID come from the dialog's dictionary; only
            // "SMTPEvent" is worked out again below.
            config = conf.Config;
            //SMTP Configure
            RegistryKey k = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Exchange\Setup");
            config["SMTPEvent"] = k == null ? "onArival" : "OnSessionStart";

            
            string guid = config[CtxParam_CustomerID];
            bool activationSucceded=true;
			try
			{
				// Any exception from the SOAP call is wrapped as a registration-service failure,
				// while a plain false result leads to the Msg_CantActivate exception further down.
				activationSucceded = this.RegisterInstallation(guid);
			}
			catch(Exception exc)
			{
				throw new Exception(string.Format("Fail connect to registration service."), exc);
			}
            if (activationSucceded)
            {
                try
                {
                    CommitInstall(guid);
                    // base.Commit runs only if every step in CommitInstall succeeded; any failure
                    // there is rethrown as an InstallException carrying the inner message.
                    base.Commit(savedState);
                }
                catch (Exception exc)
                {
                    throw new InstallException(exc.Message, exc);
                }
            }
            else
            {
                    throw new Exception(string.Format(Msg_CantActivate, guid));
            }

        }

        public override void Rollback(IDictionary savedState)
        {
            try
            {
                WMIHelpers.DeleteService(this.soltalorIMDBServiceController.ServiceName);
            }
            catch (Exception exc) {
                EventLog.WriteEntry("quameBexInstaller", "quameBexInstaller_Rollback:"+ exc.Message);
            }
            base.Rollback(savedState);
        }

        public override void Uninstall(IDictionary savedState)
        {
            // Both rollbacks build their script paths from installPath as it stands in this
            // instance, which is the field's default unless CommitInstall has set it.
            this.IISRollback();
            this.ConnectorsRollback();
            base.Uninstall(savedState);
        }

	#endregion
        
	#region Custom Methods

        private bool RegisterInstallation(string guid)
        {
            string tokenOrigSting = string.Empty;
            // The processor ID is sent as the activation token, together with the customer ID and
            // the fixed product name "quameBex".
            tokenOrigSting = LicenseUtils.Activator.GetProcessorId();
            BackOfficeService service = new BackOfficeService();
            bool activated = service.ActivateProduct(guid, "quameBex", tokenOrigSting);
            return activated;
        }

        private void KillProcess()
        {
            try
            {
                // Every process with this name is killed; the first exception stops the loop and
                // is logged once, so later processes may be left running.
                Process[] procs = Process.GetProcessesByName("soltalor");
                if (procs.Length > 0)
                {
                    foreach (Process p in procs)
                    {
                        String pn = p.ProcessName;
                        p.Kill();
                        this.Context.LogMessage(string.Format("Process[{0}] Killed.", pn));
                    }
                }
            }
            catch (Exception)
            {
                this.Context.LogMessage("Cant Kill Process");
            }
        }

        private void IISRollback()
        {
            // RunIt returns -1 without starting anything when the script is missing, so a missing
            // iisrollback.cmd does not stop the uninstall.
            this.RunIt(this.installPath + @"tools\", "iisrollback.cmd");
            try
            {
                InstallerHelpers.DeleteApplicationPool();
            }
            catch (Exception exc)
            {
                this.Context.LogMessage(string.Format("Exception during the Deleting Application Poll. Details:{0}", exc.ToString()));
            }
        }

        private void ConnectorsRollback()
        {
            this.RunIt(this.installPath + @"smtp\", "UnregisterSink.bat", string.Format(" {0} {1}", config["SMTP#"], config["SMTPEvent"]));
        }

        private void CommitInstall(string gcid)
        {
            // Example: with an assembly path of C:\P\IMDB\svc.exe, the parent folder is C:\P\IMDB,
            // and removing "\IMDB" gives C:\P, with no trailing backslash.
            installPath = Directory.GetParent(this.Context.Parameters["assemblypath"]).FullName;
            this.installPath = this.installPath.Replace(@"\IMDB", string.Empty);
            // The order matters: connector and IIS setup use the installPath set above, and the
            // web page is opened only after the IMDB has been configured.
            this.ConfigureConnectors();
            // Configure IIS With soltalor
            this.ConfigureIIS();
            this.ConfigureIMDB(gcid);
            Process.Start(this.quameBexWebUrl);
        }

        private int ConfigureIMDB(string gcid)
        {
            ICampaignServices cservices = null;
            SelsanoConfigurationInfo config = null;
            const int MaxFailsCount = 5;
            int failsCount = 0;

            this.Context.LogMessage("ConfigureIMDB:Try Start Service");
            
            // Start only asks the service to start; the loop below polls Status until it reports
            // Running.
            this.soltalorIMDBServiceController.Start();
            this.Context.LogMessage("ConfigureIMDB:Service Started");
            
            // failsCount counts from 0 and the throw fires once it reaches 5, so there are at most
            // six polls about 3 seconds apart, roughly 18 seconds in all. A Running status with a
            // reachable remote object ends the loop early.
            while (true)
            {
                try
                {
                    this.Context.LogMessage("ConfigureIMDB:Whait to service Running ");
                    Thread.Sleep(3000);
                    this.Context.LogMessage(string.Format("ConfigureIMDB:Test the SetviceProcess status. Status[{0}]", this.soltalorIMDBServiceController.Status.ToString()));
                    // Wait until the service is up and running
                    if (this.soltalorIMDBServiceController.Status == ServiceControllerStatus.Running)
                    {
                        
                        this.Context.LogMessage(String.Format("ConfigureIMDB:Try obtain IMDB[{0}] remote object", remotingUrl));
                        cservices = (ICampaignServices)System.Activator.GetObject(typeof(ICampaignServices), this.remotingUrl);
                        
                        this.Context.LogMessage("ConfigureIMDB:GetGlobalConfiguration");
                        config = cservices.GetGlobalConfiguration();
                        break;
                    }
                }
                catch (Exception exc)
                {
                    EventLog.WriteEntry("quameBexInstaller", exc.ToString());
                    this.Context.LogMessage(string.Format("ConfigureIMDB:Exception[{0}]:\n{1}", failsCount, exc.ToString()));
                    // On the last allowed attempt, the remoting exception is kept as the inner
                    // exception of the connection failure.
                    if (failsCount == MaxFailsCount)
                    {
                        throw new Exception(this.Msg_CantConnectToIMDBService, exc);
                    }
                }

                if (failsCount == MaxFailsCount)
                {
                    this.Context.LogMessage(string.Format("ConfigureIMDB:Reach MaxFailsCount[{0}]", MaxFailsCount));
                    throw new Exception(this.Msg_CantConnectToIMDBService);
                }

                failsCount++;
            }
            this.Context.LogMessage(string.Format("ConfigureIMDB:Try parse Customer ID[{0}]", gcid));
            // A customer ID that is not a whole number makes int.Parse throw here, and Commit
            // reports it as an InstallException.
            int gid = int.Parse(gcid);
            this.Context.LogMessage(string.Format("ConfigureIMDB:Set Customer ID[{0}]", gid));
            config.CustomerId = gid;
            
            this.Context.LogMessage(string.Format("ConfigureIMDB:SetGlobalConfiguration"));
            cservices.SetGlobalConfiguration(config);

            //Create default campaign
            this.Context.LogMessage(string.Format("ConfigureIMDB: Configure default campaign"));
            // A default campaign is made only when the store holds none, or when listing fails. A
            // failure to create it is just logged and does not stop the install.
            try
            {
                cservices.GetAllCampaigns();

                if (cservices.GetAllCampaigns().Length == 0)
                {

                    this.Context.LogMessage(string.Format("ConfigureIMDB: No Campigns exist create Default campaign."));
                    this.CreateDefaultCampaign(cservices, gid);
                }
                else
                {
                    this.Context.LogMessage(string.Format("ConfigureIMDB: Allready has campaigns no default campaign created."));
                }
            }
            catch
            {
                this.Context.LogMessage(string.Format("ConfigureIMDB: Fail to list current campaigns; try to create default campaign "));
                try
                {
                    this.CreateDefaultCampaign(cservices, gid);
                }
                catch
                {
                    this.Context.LogMessage(string.Format("ConfigureIMDB: Fail to create Default Campign"));
                }
            }
            this.Context.LogMessage(string.Format("ConfigureIMDB: Finish Configuring default campaign"));
            // Finish Configure;
            this.Context.LogMessage(string.Format("ConfigureIMDB: Finish IMDB Configuration"));

            // The result is always 0; failures show up only as exceptions.
            return 0;
        }

        private void CreateDefaultCampaign(ICampaignServices cservices, int gcid)
        {
            this.Context.LogMessage(string.Format("CreateDefaultCampaign: Start"));

            this.Context.LogMessage(string.Format("CreateDefaultCampaign: Create 'Default Banner' AdInfo..."));

            // Create Default Ad
            AdInfo adinfo = new AdInfo();
            adinfo.AdType = BannerTypes.EmbededBanner;
            adinfo.Name = this.defaultBanner;
            // The Ad returned by CreateAd supplies the ID, and the AdSet is then filled from the
            // stored Ad that GetAd fetches by that ID.
            adinfo = cservices.CreateAd(adinfo);

            
            this.Context.LogMessage(string.Format("CreateDefaultCampaign: Complete"));

            this.Context.LogMessage(string.Format("CreateDefaultCampaign: Create default adSetInfo..."));

            //Create Default AdSet
            AdInfo tempAdInfo = cservices.GetAd(adinfo.ID);
            AdsetInfo adSetInfo = new AdsetInfo();
            adSetInfo.AdPosition = AdPositions.Bottom;
            adSetInfo.BannerType = BannerTypes.EmbededBanner;
            // The AdSet carries one embedded banner at the bottom of each mail, in the Ad1 slot.
            adSetInfo.AdsPerMail = 1;
            adSetInfo.Ad1Id = tempAdInfo.ID;
            adSetInfo.Ad1Name = tempAdInfo.Name;

            this.Context.LogMessage(string.Format("CreateDefaultCampaign: Complete"));

            this.Context.LogMessage(string.Format("CreateDefaultCampaign: Create default Campaign ..."));
            //Create Defautl Campaign
            CampaignInfo campaignInfo = new CampaignInfo();
            campaignInfo.CustomerID = gcid;
            campaignInfo.Name = this.defaultCampaignName;
            campaignInfo.Status = CampaignStatuses.Open;
            campaignInfo.Ads.Add(adSetInfo);
            // The campaign is created Open for the activated customer ID, with the single AdSet
            // built above.
            cservices.CreateCampaign(campaignInfo);

            this.Context.LogMessage(string.Format("CreateDefaultCampaign: Complete"));

            this.Context.LogMessage(string.Format("CreateDefaultCampaign: Finish"));

        }

        private int ConfigureConnectors()
        {
            this.Context.LogMessage(string.Format("ConfigureConnectors: Start"));

            // Trimming backslashes from both ends lets the code append its own "\SMTP\" without
            // doubling the separator.
            string installUriPath =this.installPath.Trim(@"\".ToCharArray());
            string configPath = @"c:\Scripts4\config.txt";
            // The [quameBexductPath] placeholder in this fixed file is replaced with the install
            // path. A missing file throws here and aborts Commit.
            string content = File.ReadAllText(configPath);
            content = content.Replace(@"[quameBexductPath]", installUriPath);
            File.WriteAllText(configPath, content);
            
            //connector configure
            int rc= this.RunIt(installUriPath + @"\SMTP\", "RegisterSink.bat ", string.Format(" {0} {1}",this.config["SMTP#"], this.config["SMTPEvent"]));

            this.Context.LogMessage(string.Format("ConfigureConnectors: Finish with RC[{0}]", rc));

            return rc;
        }

        private int ConfigureIIS()
        {
            string installUriPath = this.installPath.Trim(@"\".ToCharArray());
            string iisconfig = installUriPath + @"\config\glooqweb.xml";

            this.Context.LogMessage(string.Format("ConfigureConnectors: Start"));

            // The same placeholder substitution is done in the IIS XML under the install's config
            // folder before iisconfig.cmd reads it.
            string content = File.ReadAllText(iisconfig);
            content = content.Replace(@"[quameBexductPath]", installUriPath);
            File.WriteAllText(iisconfig, content);

            int rc=this.RunIt(installUriPath + @"\config\", "iisconfig.cmd");

            this.Context.LogMessage(string.Format("ConfigureConnectors: Finish with RC[{0}]", rc));

            return rc;
        }
        
        private int  RunIt(string workingFolder, string fileName, string argv)
        {
            if (!string.IsNullOrEmpty(workingFolder))
            {
                // The folder and file name are joined with no separator, so workingFolder must end
                // in a backslash. A missing script returns -1 without running; with no folder
                // given, the check is skipped.
                if (!File.Exists(string.Format("{0}{1}", workingFolder, fileName)))
                    return - 1;
            }
            Process p = null;
            ProcessStartInfo sti = new ProcessStartInfo();
            sti.WorkingDirectory = workingFolder;
            sti.FileName = fileName;
            sti.WindowStyle = ProcessWindowStyle.Hidden;
            if (!string.IsNullOrEmpty(argv))
            {
                sti.Arguments = argv;
            }
            // The call blocks until the script exits and returns its exit code, which the
            // configure steps only log.
            using (p = Process.Start(sti))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }
        private int RunIt(string workingFolder, string fileName)
        {

            return this.RunIt(workingFolder, fileName, string.Empty);
        }
        
        #endregion

    }

    class InstallerHelpers
    {
        internal static void DeleteApplicationPool()
        {
            // IISRollback catches and logs anything this call throws.
            WMIHelpers.RecycleApplicationPool();
        }

    }
}
