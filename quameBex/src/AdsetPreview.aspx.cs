/*
 * Renders a preview of the adset held in session as an HTML table and puts it in Literal1, only on
 * the first load and not on postbacks. Top and Bottom positions put AdsPerMail cells side by side
 * in one row, and every other position stacks one cell per row. Each cell's markup comes from
 * GetContentHtml, which maps the index to the Ad1 to Ad3 fields and either reads a text file from
 * the Banners folder or builds a linked image tag.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using System.IO;
using Selsano.IMDB.Client;
using quameBex.UI;
using System.Text;



public partial class AdsetPreview : BaseWebPage , IRequiresSessionState
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {

            ShowPreview();
        }
    }
    /// <summary>
    /// Placeholder {0} is the link href and {1} the image src; GetContentHtml fills both with
    /// attribute-encoded values.
    /// </summary>
    private const string bannerTemplate = "<a href=\"{0}\"><img style=\"border: 0px solid ;\" alt=\"\" src=\"{1}\"></a>";

    protected CampaignInfo Campaign
    {
        get
        {
            return Session["ActiveCampaign"] as CampaignInfo;
        }
        set
        {
            Session["ActiveCampaign"] = value;
        }
    }
    protected AdsetInfo CampaignAd
    {
        get
        {
            return Session["CurrentCampaignAd"] as AdsetInfo;
        }
        set
        {
            Session["CurrentCampaignAd"] = value;
        }
    }
    private void ShowPreview()
    {
        // Without a selected adset a heading is written straight to the response and Literal1 is
        // left unset.
        if (CampaignAd == null)
        {
            Response.Write("<h2>No Adset was selected</h2>");
            return;
        }
        StringBuilder sb = new StringBuilder();
        sb.Append("<table>");

        if (CampaignAd.AdPosition == AdPositions.Bottom || CampaignAd.AdPosition == AdPositions.Top)
        {
            sb.Append("<tr>");
            // AdsPerMail above 3 gives extra empty cells, because GetContentHtml returns "" for
            // any index from 3 on; for example, 4 at Top gives four td elements, the last one
            // empty.
            for (int i = 0; i < CampaignAd.AdsPerMail; i++)
            {
                sb.AppendFormat("<td>{0}</td>", GetContentHtml(i));

            }
            sb.Append("</tr>");
        }
        else
        {
            // add cell to mid the html cell will be rep. as a table
            for (int i = 0; i < CampaignAd.AdsPerMail; i++)
                sb.AppendFormat("<tr><td>{0}</td></tr>", GetContentHtml(i));
        }

        sb.Append("</table>");

        Literal1.Text = sb.ToString();
    }
    private string GetContentHtml(int i)
    {
        string banner;
        string link;
        if (i == 0)
        {
            banner = CampaignAd.Ad1Name;
            link = CampaignAd.Ad1LinkUrl;
        }
        else if (i == 1)
        {
            banner = CampaignAd.Ad2Name;
            link = CampaignAd.Ad2LinkUrl;
        }
        else if (i == 2)
        {
            banner = CampaignAd.Ad3Name;
            link = CampaignAd.Ad3LinkUrl;
        }
        else
            return "";

        // A name of only whitespace gives an empty cell rather than a path to the folder itself.
        if (banner.Trim() == "")
            return "";

        banner = "./Banners/" + banner;

        // AdText banners are file contents returned as raw HTML, with a read failure giving an
        // empty cell; other types become an image wrapped in a link.
        if (CampaignAd.BannerType == BannerTypes.AdText)
        {
            string filePath = Server.MapPath(banner);
            string content;
            try
            {
                content = File.ReadAllText(filePath);
            }
            catch
            {
                content = string.Empty;
            }

            return content;
        }
        else
        {
            // Is banner
            return string.Format(bannerTemplate,
                HttpUtility.HtmlAttributeEncode(link),
                HttpUtility.HtmlAttributeEncode(banner));

        }
    }


}
