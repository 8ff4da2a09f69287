/*
 * Configures log4net from a file next to the site when the application starts, then loads the
 * global configuration. That configuration is handed to AdminOperations, and its locale id is
 * stored in application state as "Culture". New sessions get a fixed timeout.
 */
using System;
using System.Web;
using System.Web.SessionState;
using Selsano.IMDB.Client;
using log4net;
using log4net.Config;

namespace ASP 
{
    [System.Runtime.CompilerServices.CompilerGlobalScopeAttribute()]
    /// <summary>
    ///		Summary description for Global.
    ///	</summary>
    public class global_asax : System.Web.HttpApplication
    {
        private void Application_Start(object sender, EventArgs e)
        {
            string configPath = "./log4net.config";
            string fullpath = Server.MapPath(configPath);
            System.IO.FileInfo finfo = new System.IO.FileInfo(fullpath);

            // Logging is set up first so the log calls below, including the error path, have
            // somewhere to write.
            XmlConfigurator.Configure(finfo);

            ILog log = LogManager.GetLogger("soltalor");
            NDC.Push("soltalor WebApp");
            log.Info("Loging configured.");

            try 
            {
                SelsanoConfigurationInfo configinfo = IMDBFactory.CampaignServices.GetGlobalConfiguration();

                AdminOperations.Configuration = configinfo;
                // Locking keeps concurrent requests from touching shared Application state during
                // the write.
                Application.Lock();

                Application["Culture"] = configinfo.LocaleId;

                Application.UnLock();
            
            }
            catch ( Exception exp )
            {
                // The failure is only logged and startup continues, so "Culture" stays unset.
                log.Error("Failed to read configuration data", exp );
            }
        }
    
        private void Application_End(object sender, EventArgs e)
        {
        }
        
        private void Application_Error(object sender, EventArgs e)
        {
        }

        private void Session_Start(object sender, EventArgs e)
        {
            // The value is in minutes, so a session ends after 20 idle minutes.
            Session.Timeout = 20;
        }

        private void Session_End(object sender, EventArgs e)
        {
        }
    }
}
