using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;
using Selsano.IMDB.Client;
using quameBex.UI;
using System.Web.SessionState;

public partial class AdsetPreview : BaseWebPage, IRequiresSessionState
{
	private const string bannerTemplate = "<a href=\"{0}\"><img style=\"border: 0px solid ;\" alt=\"\" src=\"{1}\"></a>";

	protected void Page_Load(object sender, EventArgs e)
	{
		if (!IsPostBack)
			ShowPreview();
	}

	protected CampaignInfo Campaign
	{
		get { return Session["ActiveCampaign"] as CampaignInfo; }
		set { Session["ActiveCampaign"] = value; }
	}
	protected AdsetInfo CampaignAd
	{
		get { return Session["CurrentCampaignAd"] as AdsetInfo; }
		set { Session["CurrentCampaignAd"] = value; }
	}


	private void ShowPreview()
	{
		if (CampaignAd == null)
		{
			Response.Write("<h2>No Adset was selected</h2>");
			return;
		}

		StringBuilder sb = new StringBuilder();
        sb.Append("<table>");
		if (CampaignAd.AdPosition == AdPositions.Top ||
			CampaignAd.AdPosition == AdPositions.Bottom)
		{
			sb.Append("<tr>");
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
			{
				sb.AppendFormat("<tr><td>{0}</td></tr>", GetContentHtml(i));
			}
		}

		sb.Append("</table>");

		Literal1.Text = sb.ToString();
	}

	private string GetContentHtml(int i)
	{
		string path;
		string linkUrl;
		if (i == 0)
		{
			path = CampaignAd.Ad1Name;
			linkUrl = CampaignAd.Ad1LinkUrl;
		}
		else if (i == 1)
		{
			path = CampaignAd.Ad2Name;
			linkUrl = CampaignAd.Ad2LinkUrl;
		}
		else if (i == 2)
		{
			path = CampaignAd.Ad3Name;
			linkUrl = CampaignAd.Ad3LinkUrl;
		}
		else
		{
			return "";
		}

		if (path.Trim() == "") return "";

		path = "./Banners/" + path;

		string html;
		if (CampaignAd.BannerType == BannerTypes.AdText)
		{
			var serverPath = Server.MapPath(path);
			try
			{
				html = System.IO.File.ReadAllText(serverPath);
			}
			catch
			{
				html = string.Empty;
			}
		}
		else
		{
			// Is banner
			return string.Format(bannerTemplate, linkUrl, path);
		}
		return html;
	}
}
