using System;
using System.ServiceProcess;
using log4net;
using log4net.Config;
using System.Runtime.Remoting;
using System.ComponentModel;
using Selsano.IMDB.DataProviders;
using Selsano.IMDB.Service.Properties;

namespace Selsano.IMDB.Service
{
	/// <summary>
	/// Windows service that hosts the IMDB.
	/// </summary>
	public class IMDBHostService : System.ServiceProcess.ServiceBase
	{
        static public ILog logger = LogManager.GetLogger("IMDBHostService");
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.ServiceName = "soltalor IMDB Host service";
			this.AutoLog = true;
		}

		protected override void Dispose( bool disposing )
		{
			if(disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
        #endregion
        
        #region Construction and Finalization

        public IMDBHostService()
		{
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            var xmlStorePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"SelsanoStore.xml");
            XmlDataProvider.Configure(new ConfigurationData
            {
                SaveInterval = TimeSpan.FromSeconds(Settings.Default.SaveIntervalInSeconds),
                XMLStorePath = xmlStorePath,
                UseDirectLinks = Settings.Default.UseDirectLinks
            });
        }
        #endregion

        /// <summary>
		/// Set things in motion so your service can do its work.
		/// </summary>
		protected override void OnStart(string[] args)
		{
            try
            {
                RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
                logger.Info("IMDB service Started");
            }
            catch (Exception ex)
            {
                logger.Error("Failed to initialize IMDB: ", ex);
                // The service does not start: stop the store's threads, which would keep the process alive.
                XmlDataProvider.ShutDown();
                throw;
            } 
        }
 
		/// <summary>
		/// Stop this service.
		/// </summary>
		protected override void OnStop()
		{
			try
			{
                //Stop Components
                XmlDataProvider.ShutDown();
                logger.Info("IMDB host was shut down");
			}
			catch (Exception ex)
			{
				logger.Error("Failed to shutdown IMDB: ", ex);
			}
        }
	}
}
