namespace Selsano.IMDB.Service
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.Runtime.Remoting;
    using System.ServiceProcess;
    using System.Windows.Forms;
    using soltalor.Framework.Helpers;
    using Selsano.IMDB.Client;
    using LicenseUtils;
    using Selsano.IMDB.Service.com.soltalor.BackOffice;
    
	partial class ProjectInstaller
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Release the managed resources used by the component
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            this.soltalorIMDBServiceController = new System.ServiceProcess.ServiceController("soltalorIMDB");
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.DisplayName = "soltalor IMDB Host service";
            this.serviceInstaller1.ServiceName = "soltalorIMDB";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});

        }
        #endregion
        readonly public string CtxParam_CustomerID="GUID";
        
        //Warning!
        //please DO NOT CHANGE STRINGS!
        readonly public string Msg_CantActivate = "Can't register and activate the software with provided Customer ID:{0}";
        readonly public string Msg_CantConnectToIMDBService = "Failed to initialize soltalor Apliication. Details: Fail to connect to IMDB configuration.";
        readonly public string defaultCampaignName = "Default";
        readonly public string defaultBanner = "defaultBanner.jpg".Trim();
        readonly public string defaultTargetUrl="http://www.vendor.example";
        readonly public string quameBexWebUrl="http://localhost/soltalor/index.aspx";        
        readonly public string remotingUrl="ipc://Selsano/IMDB.rem";
        public string installPath= @"C:\Program Files\soltalorServer\";
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;
        private ServiceController soltalorIMDBServiceController;
        private Dictionary<string, string> config=new Dictionary<string,string>();
	}
}
