using System;
using System.Linq;
using System.Runtime.Remoting;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using System.Runtime.Remoting.Channels;
using System.Web.UI.WebControls;
using Selsano.IMDB.Client;
using log4net;

/// <summary>
/// Summary description for IMDBFactory
/// </summary>
public static class IMDBFactory
{
    // hold the remote server address
    private static string serviceUri = @"ipc://Selsano/IMDB.rem";

    static IMDBFactory()
    {
        // read the uri from cofiguration file
        Initialize();
    }

    public static void Initialize()
    {
        string configPath = HttpContext.Current.Server.MapPath("~/web.config");
        RemotingConfiguration.Configure(configPath, false);

        WellKnownClientTypeEntry[] wellKnownClientTypes =
                            RemotingConfiguration.GetRegisteredWellKnownClientTypes();

        // Iterate through all registered WellKnownClient entries found in current appDomain
        foreach (WellKnownClientTypeEntry wellKnownClientTypeEntry in wellKnownClientTypes)
        {
            // determine if this entry is for our type
            if (wellKnownClientTypeEntry.TypeName ==
                          typeof(IRemoteIMDB).FullName)
            {
                serviceUri = wellKnownClientTypeEntry.ObjectUrl;
                break;
            }
        }
    }

    /// <summary>
    /// Return an instance of the campaign services of the IMDB.
    /// </summary>
    public static ICampaignServices CampaignServices
    {
        get
        {
            try
            {
                return (ICampaignServices)Activator.GetObject(typeof(ICampaignServices), serviceUri);
            }
            catch (Exception ex)
            {
                ILog logger = LogManager.GetLogger("IMDBFactory");
                logger.Error("Failed to get IMDB servive: ", ex);
            }

            return null;
        }
    }

    /// <summary>
    /// Return an instance of the licensing services of the IMDB.
    /// </summary>
    public static ILicensingServices LicensingServices
    {
        get
        {
            try
            {
                return (ILicensingServices)Activator.GetObject(typeof(ILicensingServices), serviceUri);
            }
            catch (Exception ex)
            {
                ILog logger = LogManager.GetLogger("IMDBFactory");
                logger.Error("Failed to get IMDB servive: ", ex);
            }

            return null;
        }
    }

    /// <summary>
    /// Return an instance of the signature services of the IMDB.
    /// </summary>
    public static ISignatureService SignatureService
    {
        get
        {
            try
            {
                return (ISignatureService)Activator.GetObject(typeof(ISignatureService), serviceUri);
            }
            catch (Exception ex)
            {
                ILog logger = LogManager.GetLogger("IMDBFactory");
                logger.Error("Failed to get IMDB servive: ", ex);
            }

            return null;
        }
    }

    /// <summary>
    /// Sets the campaign filter for a campaign.
    /// </summary>
    /// <param name="ci">The campaign for which the filter items shall be set.</param>
    /// <param name="defaultAction">The default action.</param>
    /// <param name="items">The filter items.</param>
    public static void SetCampaignFilter(CampaignInfo ci, string defaultAction, ListItem[] items)
    {
    }
}
