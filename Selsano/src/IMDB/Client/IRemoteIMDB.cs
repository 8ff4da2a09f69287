/*
 * A narrow contract with just the adset lookup and mail-sent calls, whose signatures match those
 * in ICampaignServices.
 */
namespace Selsano.IMDB.Client
{
    public interface IRemoteIMDB
    {
        AdsetInfo GetActiveCampaignAdset(CampaignTargets target, string[] to, string[] from);

        void CampaignMailSent(CampaignTargets target, int campaignId);

        string GetActiveCampaignAdsetEx(string inputXML);
    }
}
