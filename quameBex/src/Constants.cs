/// <summary>
/// Summary description for Constants
/// </summary>
public class Constants
{
	public Constants()
	{}

    public const string ActiveCampaignTopicId = "ActiveCampaign";
    public const string CampaignAdTopicId = "CurrentCampaignAd";
    public const string PreviewCampaignAdTopicId = "PreviewCampaignAd";
    // The file types that a banner upload takes.
    public static readonly string[] BannerExtensions = new string[] { ".gif", ".jpeg", ".jpg" };
}
