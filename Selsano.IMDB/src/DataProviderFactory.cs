/*
 * Gives out campaign, licensing and signature service objects, each typed as its Client interface
 * and all built as XmlDataProvider.
 */
namespace Selsano.IMDB
{
	public class DataProviderFactory
	{
		public DataProviderFactory()
		{
		}

        public static Client.ICampaignServices GetCampaignServicesDataProvider()
        {
            // Each call returns a new provider; none is cached or shared between calls.
            return (new DataProviders.XmlDataProvider());
        }

        public static Client.ILicensingServices GetLicesingServiceProvider()
        { 
            return (new DataProviders.XmlDataProvider());
        }

        public static Client.ISignatureService GetSignatureServiceProvider()
        { 
            return (new DataProviders.XmlDataProvider()); 
        }

	}
}
