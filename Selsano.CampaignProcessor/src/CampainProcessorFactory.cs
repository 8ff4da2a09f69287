/*
 * Supplies callers with an ICampaignProcessor, which is a new Selsano4CampaignProcessor on every
 * call.
 */
using Selsano.CampaignProcessor.Implementations;
namespace Selsano.CampaignProcessor
{
    public static class CampainProcessorFactory
    {
        public static ICampaignProcessor GetCampainProcessor()
        {
            return new Selsano4CampaignProcessor();
        }
    }
}
