/*
 * Edits a text ad with a title, two lines and a link, stored as an .htm file under ./Banners/ for
 * one of the three slots of the session adset. Page_Load sets per-field length limits, shorter for
 * Top and Bottom positions, and wires client-side counters. On first load it stores the slot from
 * "itemId" in ViewState and PopulateFields reads any existing file back into the fields. Save
 * fills a template with the HTML-encoded text and writes it to the slot's existing .htm file or to
 * a newly created AdText ad, then reloads the opener and closes the window.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Selsano.IMDB.Client;

using System.Threading;
using System.Globalization;

public partial class FormAdwPopup : quameBex.UI.BaseWebPage, System.Web.SessionState.IRequiresSessionState
{
	/// <summary>
	/// The defaults are 30 for body lines and 25 for the title. Page_Load lowers them to 25 and 20
	/// for Top or Bottom positions before any field uses them.
	/// </summary>
	private int maxLineRegular = 30;
    private int maxLineTitle = 25;
	
    protected void Page_Load(object sender, EventArgs e)
    {
        if (AdSet != null)
        {
            if (AdSet.AdPosition == AdPositions.Bottom || AdSet.AdPosition == AdPositions.Top)
            {
                maxLineRegular = 25;
                maxLineTitle = 20;
            }
        }

    	// Each field calls textCounter on key down and key up, passing its own client id, its
    	// counter label id and its limit. MaxLength enforces the same limit in the browser.
    	txtFirst.Attributes.Add("onKeyDown", "textCounter( '" + txtFirst.ClientID + "'  ,  '" + lblCnt1.ClientID + "'  , " + maxLineRegular + ")");
		txtFirst.Attributes.Add("onKeyUp", "textCounter( '" + txtFirst.ClientID + "'  ,  '" + lblCnt1.ClientID + "'  , " + maxLineRegular + ")");
		txtFirst.MaxLength = maxLineRegular;
        // The counters start at the full limit. PopulateFields overwrites them with the remaining
        // count when it loads existing text.
        lblCnt1.Text = maxLineRegular.ToString();

        txtSecond.Attributes.Add("onKeyDown", "textCounter( '" + txtSecond.ClientID + "'  ,  '" + lblCnt2.ClientID + "'  , " + maxLineRegular + ")");
        txtSecond.Attributes.Add("onKeyUp", "textCounter('" + txtSecond.ClientID + "'  ,  '" + lblCnt2.ClientID + "'  , " + maxLineRegular + ")");
		txtSecond.MaxLength = maxLineRegular;
        lblCnt2.Text = maxLineRegular.ToString();
			
        txtTitle.Attributes.Add("onKeyDown", "textCounter( '" + txtTitle.ClientID + "'  ,  '" + lblCntTitle.ClientID + "'  , " + maxLineTitle + ")");
		txtTitle.Attributes.Add("onKeyUp", "textCounter( '" + txtTitle.ClientID + "' ,  '" + lblCntTitle.ClientID + "'  , " + maxLineTitle + ")");
		txtTitle.MaxLength = maxLineTitle;
		lblCntTitle.Text = maxLineTitle.ToString();
        
        txtLink.Attributes.Add("onKeyDown", "textCounter( '" + txtLink.ClientID + "'  ,  '" + lblCntLink.ClientID + "'  , " + maxLineRegular + ")");
        txtLink.Attributes.Add("onKeyUp", "textCounter( '" + txtLink.ClientID + "'  ,  '" + lblCntLink.ClientID + "'  , " + maxLineRegular + ")");
		txtLink.MaxLength = maxLineRegular;
        lblCntLink.Text = maxLineRegular.ToString();
		
		if (!IsPostBack)
        {
            if (Request["itemId"] == null)
            {
                this.ViewState["ItemId"] = 1;
            }
            else
            {
                this.ViewState["ItemId"] = Request["itemId"];
            }

            PopulateFields();
        }
    }

    /// <summary>
    /// Loads text only when the slot has an id of at least 1 and a name ending in ".htm". A slot
    /// holding an image banner therefore leaves the fields empty.
    /// </summary>
    private void PopulateFields()
    {
        if (AdSet == null)
            return;

        int adId = -1;
        string adName = "";
        int itemId = Int32.Parse(this.ViewState["ItemId"].ToString());

        switch (itemId)
        {
            case 2:
				adId = (AdSet.Ad2Id != null ? AdSet.Ad2Id.Value : -1);
                adName = (AdSet.Ad2Name.EndsWith(".htm", StringComparison.InvariantCultureIgnoreCase) ? AdSet.Ad2Name : "");
                break;
            case 3:
				adId = (AdSet.Ad3Id != null ? AdSet.Ad3Id.Value : -1);
                adName = (AdSet.Ad3Name.EndsWith(".htm", StringComparison.InvariantCultureIgnoreCase) ? AdSet.Ad3Name : "");
                break;
            default:
				adId = (AdSet.Ad1Id != null ? AdSet.Ad1Id.Value : -1);
                adName = (AdSet.Ad1Name.EndsWith(".htm", StringComparison.InvariantCultureIgnoreCase) ? AdSet.Ad1Name : "");
                break;
        }

        if (adId < 1 || adName == "")
            return;

        string path = GetBannersPath(adName);
        string physicalPath = Server.MapPath(path);

        if (System.IO.File.Exists(physicalPath))
        {
            string content = System.IO.File.ReadAllText(physicalPath);
            int iPos;
            int iPosNext;

            // The four fields are read in order: title, first line, second line, link. Each is the
            // text between the next size="2"> marker, whose 9 characters explain the +9, and the
            // following </FONT>. Example: a marker at 100 and a close at 120 give Substring(109,
            // 11). Each search resumes after the previous close, so the order must match the
            // template.
            iPos = content.IndexOf("size=\"2\">");
            iPosNext = content.IndexOf("</FONT>", iPos + 1);
            

            // HtmlDecode reverses the HtmlEncode applied in btnSave_Click.
            txtTitle.Text = HttpUtility.HtmlDecode(content.Substring(iPos + 9, iPosNext - iPos - 9));
            // The counter shows the characters left. Example: an 8-character title with a limit of
            // 25 shows 17.
            lblCntTitle.Text = (maxLineTitle - txtTitle.Text.Length).ToString();
           
            iPos = content.IndexOf("size=\"2\">", iPosNext + 1);
            iPosNext = content.IndexOf("</FONT>", iPos + 1);

            txtFirst.Text = HttpUtility.HtmlDecode(content.Substring(iPos + 9, iPosNext - iPos - 9));
            lblCnt1.Text = (maxLineRegular - txtFirst.Text.Length).ToString();

            iPos = content.IndexOf("size=\"2\">", iPosNext + 1);
            iPosNext = content.IndexOf("</FONT>", iPos + 1);

			txtSecond.Text = HttpUtility.HtmlDecode(content.Substring(iPos + 9, iPosNext - iPos - 9));
            lblCnt2.Text = (maxLineRegular - txtSecond.Text.Length).ToString();

            iPos = content.IndexOf("size=\"2\">", iPosNext + 1);
            iPosNext = content.IndexOf("</FONT>", iPos + 1);

            txtLink.Text = HttpUtility.HtmlDecode(content.Substring(iPos + 9, iPosNext - iPos - 9));
            lblCntLink.Text = (maxLineRegular - txtLink.Text.Length).ToString();
        }
    }

    protected static string GetBannersPath(string name)
    {
        return "./Banners/" + name;
    }

    protected override void InitializeCulture()
    {
        string culture = (string)Application["Culture"];

        if (culture != null && culture != "")
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(culture);
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(culture);
        }
    }
    
    /// <summary>
    /// Overwrites the whole file on each save. Each {%...%} placeholder in ./res/AdWordTempl.htm is
    /// replaced by encoded text, so PopulateFields can decode it later.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        string name = GetAdTextFileName();

        string path = GetBannersPath(name);
        string physicalPath = Server.MapPath(path);

        string content = System.IO.File.ReadAllText(Server.MapPath("./res/AdWordTempl.htm"));
        content = content.Replace("{%TITLE%}", HttpUtility.HtmlEncode(txtTitle.Text));
        content = content.Replace("{%FIRST%}", HttpUtility.HtmlEncode(txtFirst.Text));
        content = content.Replace("{%SECOND%}", HttpUtility.HtmlEncode(txtSecond.Text));
        content = content.Replace("{%LINK%}", HttpUtility.HtmlEncode(txtLink.Text));
        
        System.IO.File.WriteAllText(physicalPath, content);
        string script = "window.opener.location.href='AdsetProperties.aspx'; window.close();";
        ClientScript.RegisterClientScriptBlock(GetType(), "WinCloseScript", script, true);
    }

    /// <summary>
    /// Reuses the slot's .htm name, trimmed, when present. Otherwise it creates an ad with an empty
    /// name, uses the returned ID to name it (for example ID 42 gives AdText42.htm), saves that
    /// name, and stores the id and name in the session slot.
    /// </summary>
    private string GetAdTextFileName()
    {
        int adId = -1;
        string adName = "";
        int itemId = Int32.Parse(this.ViewState["ItemId"].ToString());

        switch (itemId)
        {
            case 2:
                if (AdSet.Ad2Name.EndsWith(".htm", StringComparison.InvariantCultureIgnoreCase))
                {
                    adId = (AdSet.Ad2Id != null ? AdSet.Ad2Id.Value : -1);
                    adName = AdSet.Ad2Name.Trim();
                }
                break;
            case 3:
                if (AdSet.Ad3Name.EndsWith(".htm", StringComparison.InvariantCultureIgnoreCase))
                {
                    adId = (AdSet.Ad3Id != null ? AdSet.Ad3Id.Value : -1);
                    adName = AdSet.Ad3Name.Trim();
                }
                break;
            default:
                if (AdSet.Ad1Name.EndsWith(".htm", StringComparison.InvariantCultureIgnoreCase))
                {
                    adId = (AdSet.Ad1Id != null ? AdSet.Ad1Id.Value : -1);
                    adName = AdSet.Ad1Name.Trim();
                }
                break;
        }

        // The name is only set for .htm slots, so this returns an existing text-ad name and never
        // an image banner's name.
        if (adId > 0 || adName != "")
            return adName;

        AdInfo ai = new AdInfo();
        ai.AdType = BannerTypes.AdText;
        ai.Name = "";
        // The ID is only known after CreateAd returns the stored ad, which is why the name is set
        // afterwards with a second UpdateAd call.
        ai = IMDBFactory.CampaignServices.CreateAd(ai);
        ai.Name = String.Format("AdText{0}.htm", ai.ID);
        IMDBFactory.CampaignServices.UpdateAd(ai);

        switch (itemId)
        {
            case 2:
                AdSet.Ad2Id = ai.ID;
                AdSet.Ad2Name = ai.Name;
                break;
            case 3:
                AdSet.Ad3Id = ai.ID;
                AdSet.Ad3Name = ai.Name;
                break;
            default:
                AdSet.Ad1Id = ai.ID;
                AdSet.Ad1Name = ai.Name;
                break;
        }

        return ai.Name;
    }

    /// <summary>
    /// Closes the popup without reloading the opener, so nothing is saved. It uses the page-level
    /// RegisterClientScriptBlock, which takes a complete script tag.
    /// </summary>
    protected void btnCancel_Click(object sender, EventArgs e)
    {

        System.Text.StringBuilder stb = new System.Text.StringBuilder("<script type=\"text/javascript\">");
        stb.Append("window.close();").Append("</script>");
        RegisterClientScriptBlock("WinCloseScript", stb.ToString());
    }

    protected void cbBold_CheckedChanged(object sender, EventArgs e)
    {

    }

    protected CampaignInfo Campaign
    {
        get { return Session["ActiveCampaign"] as CampaignInfo; }
        set { Session["ActiveCampaign"] = value; }
    }

    /// <summary>
    /// The same "CurrentCampaignAd" session key as BannersPreview, so slot changes made by
    /// GetAdTextFileName are seen by the other pages.
    /// </summary>
    protected AdsetInfo AdSet
    {
        get { return Session["CurrentCampaignAd"] as AdsetInfo; }
        set { Session["CurrentCampaignAd"] = value; }
    }
}
