/*
 * Exposes licensing, campaign, ad, filter, configuration and signature operations through one
 * MarshalByRefObject, so remote clients hold a proxy and calls run in this object's application
 * domain. Each method asks DataProviderFactory for the matching provider at call time and forwards
 * its arguments and result unchanged, with no checks, caching or state of its own. Three provider
 * getters are used: licensing, campaign services and signature. Exceptions from a provider are not
 * caught here and reach the caller.
 */
using System;

using log4net;

using Selsano.IMDB.Client;
using Selsano.IMDB.Client.Signatures;

using Selsano.IMDB.DataProviders;
using Selsano.LicensingClient;
using LicenseUtils;

namespace Selsano.IMDB
{
    /// <summary>
    /// All members of the four interfaces route to one of the three providers, so a new interface
    /// member needs one more one-line forwarder here.
    /// </summary>
    public class RemoteIMDBImpl : MarshalByRefObject, IRemoteIMDB, ICampaignServices, ILicensingServices, ISignatureService
    { 
        #region ILicensingServices Members 

        /// <summary>
        /// The returned boolean is exactly the licensing provider's own result for this cid and
        /// these bytes.
        /// </summary>
        public bool InstallLicence(int cid, byte[] license)
        {
            return DataProviderFactory.GetLicesingServiceProvider().InstallLicence(cid, license);
        }

        public bool HasValidLicense()
        {
            return DataProviderFactory.GetLicesingServiceProvider().HasValidLicense();
        }

        /// <summary>
        /// daysLeft is set by the provider call and handed straight back through the out parameter.
        /// </summary>
        public bool IsInDemoMode(out int daysLeft)
        {
            return DataProviderFactory.GetLicesingServiceProvider().IsInDemoMode(out daysLeft);
        }

        public bool FeatureIsAllowed(int features)
        {
            return DataProviderFactory.GetLicesingServiceProvider().FeatureIsAllowed(features);
        }

        public LicenseInfo GetLicense()
        {
            return DataProviderFactory.GetLicesingServiceProvider().GetLicense();
        }

        public int SlotsInUse()
        {
            return DataProviderFactory.GetLicesingServiceProvider().SlotsInUse();
        } 		 

        #endregion

        #region ICampaignServices members 
        public CampaignInfo GetCampaign(int campaignId)
        {
            return DataProviderFactory.GetCampaignServicesDataProvider().GetCampaign(campaignId);
        }

        public CampaignInfo[] GetAllCampaigns()
        {
            return DataProviderFactory.GetCampaignServicesDataProvider().GetAllCampaigns();
        }

        /// <summary>
        /// includeDeleted passes through unchanged; the unfiltered GetAllCampaigns is a separate
        /// provider call.
        /// </summary>
        public CampaignInfo[] GetAllCampaignsFiltered(bool includeDeleted)
        {
            return DataProviderFactory.GetCampaignServicesDataProvider().GetAllCampaignsFiltered(includeDeleted);
        }

        public CampaignInfo CreateCampaign(CampaignInfo campaignInfo)
        {
            return DataProviderFactory.GetCampaignServicesDataProvider().CreateCampaign(campaignInfo);
        }

        /// <summary>
        /// Updates and deletes return nothing, so a failure reaches the caller only as an exception
        /// from the provider.
        /// </summary>
        public void UpdateCampaign(CampaignInfo campaignInfo)
        {
            DataProviderFactory.GetCampaignServicesDataProvider().UpdateCampaign(campaignInfo);
        }

        public void DeleteCampaign(int campaignId)
        {
            DataProviderFactory.GetCampaignServicesDataProvider().DeleteCampaign(campaignId);
        }

        /// <summary>
        /// Callers supply only the target flags and the TO and FROM address arrays; campaigns,
        /// configuration and global filters are not parameters here.
        /// </summary>
        public AdsetInfo GetActiveCampaignAdset(CampaignTargets target, string[] to, string[] from)
        {
            return DataProviderFactory.GetCampaignServicesDataProvider().GetActiveCampaignAdset(target, to, from);
        }


        /// <summary>
        /// This functions can Return The FalseReason string instead of AdsetInfo
        /// IF Adset not found Return FalseReason in XML
        /// </summary>
        /// <param name="inputXML"></param>
        /// <returns></returns>
        public string GetActiveCampaignAdsetEx(string inputXML)
        {
            // Returns a string rather than an AdsetInfo, so the remote caller receives whatever
            // text the provider builds from inputXML.
            return DataProviderFactory.GetCampaignServicesDataProvider().GetActiveCampaignAdsetEx(inputXML);
        }
 

        /// <summary>
        /// Takes the same target flags as the adset lookup, plus the campaign id.
        /// </summary>
        public void CampaignMailSent(CampaignTargets target, int campaignId)
        {
            DataProviderFactory.GetCampaignServicesDataProvider().CampaignMailSent(target, campaignId);
        }

        public void SetGlobalConfiguration(SelsanoConfigurationInfo config)
        {
            DataProviderFactory.GetCampaignServicesDataProvider().SetGlobalConfiguration(config);
        }

        public SelsanoConfigurationInfo GetGlobalConfiguration()
        {
            return DataProviderFactory.GetCampaignServicesDataProvider().GetGlobalConfiguration();
        }

        public AdInfo CreateAd(AdInfo ad)
        {
            return DataProviderFactory.GetCampaignServicesDataProvider().CreateAd(ad);
        }

        public void DeleteAd(int adId)
        {
            DataProviderFactory.GetCampaignServicesDataProvider().DeleteAd(adId);
        }

        public AdInfo[] GetAds()
        {
            return DataProviderFactory.GetCampaignServicesDataProvider().GetAds();
        }

        /// <summary>
        /// This overload takes an int types argument; both GetAds overloads forward to the provider
        /// methods of the same name.
        /// </summary>
        public AdInfo[] GetAds(int types)
        {
            return DataProviderFactory.GetCampaignServicesDataProvider().GetAds(types);
        }

        public AdInfo GetAd(int adId)
        {
            return DataProviderFactory.GetCampaignServicesDataProvider().GetAd(adId);
        }

        public void UpdateAd(AdInfo ad)
        {
            DataProviderFactory.GetCampaignServicesDataProvider().UpdateAd(ad);
        }

        public FilterInfo[] GetGlobalFilters()
        {
            return DataProviderFactory.GetCampaignServicesDataProvider().GetGlobalFilters();
        }

        /// <summary>
        /// The two filters go in as separate arguments, while GetGlobalFilters returns filters as
        /// one array.
        /// </summary>
        public void SetGlobalFilters(FilterInfo fromFilter, FilterInfo toFilter)
        {
            DataProviderFactory.GetCampaignServicesDataProvider().SetGlobalFilters(fromFilter, toFilter);
        }

        #endregion

        #region Signature Service members

        /// <summary>
        /// The only signature member here, and the only caller of the third provider getter.
        /// </summary>
        public SignatureSchema GetSignatureSchema()
        {
            return DataProviderFactory.GetSignatureServiceProvider().GetSignatureSchema();
        }

        #endregion 
    }
}
