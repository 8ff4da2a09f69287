/*
 * Service contract for campaigns, ads, the global configuration and the global filters, exchanged
 * as CampaignInfo, AdInfo, FilterInfo and SelsanoConfigurationInfo objects. Campaigns and ads each
 * have get, create, update and delete calls, and create hands back an info object. Its three adset
 * and mail-sent members have the same signatures as those in IRemoteIMDB, and GetAds takes its
 * type filter as an int rather than an enum.
 */
namespace Selsano.IMDB.Client
{
    public interface ICampaignServices
    {
        CampaignInfo GetCampaign(int campaignId);

        CampaignInfo[] GetAllCampaigns();

        CampaignInfo[] GetAllCampaignsFiltered(bool includeDeleted);

        CampaignInfo CreateCampaign(CampaignInfo campaignInfo);

        void UpdateCampaign(CampaignInfo campaignInfo);

        void DeleteCampaign(int campaignId);

        AdsetInfo GetActiveCampaignAdset(CampaignTargets target, string[] to, string[] from);

        void CampaignMailSent(CampaignTargets target, int campaignId);

        string GetActiveCampaignAdsetEx(string inputXML);

        void SetGlobalConfiguration(SelsanoConfigurationInfo config);

        SelsanoConfigurationInfo GetGlobalConfiguration();

        FilterInfo[] GetGlobalFilters();

        void SetGlobalFilters(FilterInfo fromFilter, FilterInfo toFilter);

        AdInfo CreateAd(AdInfo ad);

        void DeleteAd(int adId);

        void UpdateAd(AdInfo ad);

        AdInfo[] GetAds();

        AdInfo[] GetAds(int types);

        AdInfo GetAd(int adId);
    }
}
