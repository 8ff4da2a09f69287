/*
 * Offers a fixed, offline ICampaignProcessor with no remote service or file access. GetActiveAdset
 * returns an adset whose only set field is CampaignId 42. GetNewBody appends a footer chosen by
 * body type. GetFilePath returns an empty path and ProcessMessage returns false.
 */
using Selsano.IMDB.Client;

namespace Selsano.CampaignProcessor.Implementations
{
    /// <summary>
    /// Stub processor that returns a constant adset and appends a fixed footer.
    /// CampainProcessorFactory returns Selsano4CampaignProcessor, not this class.
    /// </summary>
    public class LocalCampaignProcessor : ICampaignProcessor
    {
        public AdsetInfo GetActiveAdset(CampaignTargets target, string fromField, string toField, string ccField, string bccField)
        {
            AdsetInfo info = new AdsetInfo();
            info.CampaignId = 42;
            return info;
        }

        public string GetNewBody(AdsetInfo adset, EmailBodyType bodyType, string originalHtmlBody)
        {
            string result;
            // Any value other than Html, which with the current enum means PlainText, gets the
            // plain-text footer with line breaks.
            if (bodyType == EmailBodyType.Html)
            {
                result = originalHtmlBody + @"<p><p/><p>Powered by Glooqw</p>";
            }
            else
            {
                result = originalHtmlBody + "\n\n=======================\nPowered by Soltalor";
            }
            return result;
        }

        public string GetFilePath(string fileName)
        {
            return "";
        }

        public bool ProcessMessage(MailMessage msg)
        {
            return false;
        }
    }
}
