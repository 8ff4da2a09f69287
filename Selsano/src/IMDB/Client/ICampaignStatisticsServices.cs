/*
 * Has no access modifier, so it is internal: it reads statistics and counts sends and clicks per
 * campaign id.
 */
namespace Selsano.IMDB.Client
{
    interface ICampaignStatisticsServices
    {
        CampaignStatisticsInfo GetCampaignStatistics(int campaignId);

        void AddCampaignSend(int campaignId);

        void AddCampaignClicked(int customerId, int campaignId);
    }
}
