/*
 * Lets the user choose, upload or delete banner files for one of three ad slots of the adset held
 * in session. Page_Load loads the global configuration, records the slot from the "itemId" query
 * value (default 1) in ViewState and binds the banner list. An upload is checked for extension and
 * size, saved under ./Banners/ and registered as an ad. A list command either deletes an ad that
 * no campaign uses, or assigns it to the slot on the session AdsetInfo, then reloads the opener
 * window and closes this one.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Selsano.IMDB.Client;
using quameBex.Users;

public partial class BannersPreview : quameBex.UI.BaseWebPage, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Reloaded in every Page_Load. The upload size check and its error message read it, so they
    /// depend on Load having run before the click handlers, as the page lifecycle ensures.
    /// </summary>
    private SelsanoConfigurationInfo config;
    /// <summary>
    /// HasValidExtension lowercases the extension before comparing, so entries here only match when
    /// they are lowercase and include the dot, as Path.GetExtension returns it.
    /// </summary>
    private string[] allowedExtensions = Constants.BannerExtensions;
    private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("BannersPreview");

    /// <summary>
    /// Kept in session under "ActiveCampaign", the same key FormAdwPopup uses, so every page sees
    /// the same object.
    /// </summary>
    protected CampaignInfo Campaign
    {
        get { return Session["ActiveCampaign"] as CampaignInfo; }
        set { Session["ActiveCampaign"] = value; }
    }

    /// <summary>
    /// The session adset whose Ad1 to Ad3 slots this page reads and assigns. Changes made here are
    /// seen by other pages that read "CurrentCampaignAd".
    /// </summary>
    protected AdsetInfo AdSet
    {
        get { return Session["CurrentCampaignAd"] as AdsetInfo; }
        set { Session["CurrentCampaignAd"] = value; }
    }

    /// <summary>
    /// The UI culture accepts a neutral culture name, while CreateSpecificCulture turns it into a
    /// specific culture suitable for formatting. An empty or missing setting leaves the thread
    /// defaults.
    /// </summary>
    protected override void InitializeCulture()
    {
        string culture = (string)Application["Culture"];

        if (culture != null && culture != "")
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(culture);
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(culture);
        }
    }
    
    protected void Page_Load(object sender, EventArgs e)
    {
        // Event wiring is not kept between requests, so the PreRender handler is attached again on
        // each load.
        this.PreRender += new EventHandler(BannersPreview_PreRender);

        // Label text survives postbacks through ViewState. Clearing it here means only a message
        // set during this request is shown, and PreRender hides the empty label.
        lblStatus.Text = string.Empty;

        config = IMDBFactory.CampaignServices.GetGlobalConfiguration();
        if (config != null)
        {
            lblBannerSizeLimit.Text = String.Format("Banner weight limited to {0}KB.", config.BannerSizeLimit);
        }
        
        if (!IsPostBack)
        {
            if (Request["itemId"] == null)
            {
                // ViewState keeps the slot across postbacks. It holds either the int 1 or the
                // query string, and readers compare it through ToString(), so both forms match
                // "1".
                this.ViewState["ItemId"] = 1; 
            }
            else
            {
                this.ViewState["ItemId"] = Request["itemId"];
            }

            RebuildBannersList();
        }

        // Re-evaluated on every request, so only UserType.User sessions can upload.
        btnUpload.Enabled = (UsersManager.ActiveUserType == UserType.User);
    }

    /// <summary>
    /// Shows the status label only when it holds text.
    /// </summary>
    void BannersPreview_PreRender(object sender, EventArgs e)
    {
        lblStatus.Visible = (lblStatus.Text != string.Empty);
    }

    protected void btnBack_Click(object sender, EventArgs e)
    {
        Response.Redirect("AdsetProperties.aspx");
    }

    /// <summary>
    /// The same relative path serves as the image URL in the list and, through Server.MapPath, as
    /// the file location.
    /// </summary>
    protected static string GetBannersPath(string name)
    {
        return "./Banners/" + name;
    }

    protected void btnUpload_Click(object sender, EventArgs e)
    {
        if (!FileUpload1.HasFile)
            return;

        if (!HasValidExtension(FileUpload1.PostedFile))
        {
            lblStatus.Text = "Cannot accept files of this type.";
            return;
        }

        if (!FitToWeightLimit(FileUpload1.PostedFile))
        {
            lblStatus.Text = String.Format(Resources.MultiLang.ErrorBannerExceedsMaxSize, config.BannerSizeLimit);
            return;
        }

        // The uploaded file name becomes both the disk file name and the ad's Name.
        // RebuildBannersList and DeleteAd rebuild the path from Name, so the two must stay equal.
        string path = GetBannersPath(FileUpload1.FileName);
        string physicalPath = Server.MapPath(path);

        try
        {
            AdInfo adinfo = new AdInfo();
            adinfo.AdType = AdSet.BannerType;
            adinfo.Name = FileUpload1.FileName;
            // The file is written before the ad record is created. An exception from either step
            // is shown in lblStatus.
            FileUpload1.PostedFile.SaveAs(physicalPath);
            IMDBFactory.CampaignServices.CreateAd(adinfo);
            RebuildBannersList();
        }
        catch (Exception ex)
        {
            this.lblStatus.Text = ex.Message;
        }
    }

    private void RebuildBannersList()
    {
        AdInfo[] ads = IMDBFactory.CampaignServices.GetAds((int)AdSet.BannerType);
        
        // With no ads the method returns before DataBind, so the list keeps its previous binding.
        if (ads == null || ads.Length == 0)
            return;

        int selectedIndex = -1;
        int selectedAdId = -1;

        if (this.ViewState["ItemId"] != null)
        {
            switch (this.ViewState["ItemId"].ToString())
            {
                case "1":
                    // Unset slots, and slot values other than 1 to 3, leave selectedAdId at -1,
                    // which matches no row.
                    selectedAdId = (AdSet.Ad1Id != null ? AdSet.Ad1Id.Value : -1);
                    break;
                case "2":
                    selectedAdId = (AdSet.Ad2Id != null ? AdSet.Ad2Id.Value : -1);
                    break;
                case "3":
                    selectedAdId = (AdSet.Ad3Id != null ? AdSet.Ad3Id.Value : -1);
                    break;
            }
        }

        DataTable dt = new DataTable("Ads");
        dt.Columns.Add("id", typeof(int));
        dt.Columns.Add("name", typeof(string));
        dt.Columns.Add("type", typeof(string));
        dt.Columns.Add("imageUrl", typeof(string));


        int cnt = 0;
        // Rows are added in reverse service order, and cnt counts in that same order. Example: ids
        // [5,7,9] become [9,7,5], and if the slot holds ad 7, selectedIndex is 1.
        Array.Reverse(ads);
        foreach (AdInfo item in ads)
        {
            DataRow row = dt.NewRow();
            row["id"] = item.ID;
            row["name"] = item.Name;
            row["type"] = item.AdType.ToString();
            row["imageUrl"] = GetBannersPath(item.Name);
            dt.Rows.Add(row);

            if (item.ID == selectedAdId)
                selectedIndex = cnt;

            cnt++;
        }

        // The selection is set before DataBind, from the row position computed above.
        lstBanners.SelectedIndex = selectedIndex;

        lstBanners.DataSource = dt;
        lstBanners.DataBind();
    }

    protected void lstBanners_SelectedIndexChanged(object sender, EventArgs e)
    {
    }

    protected void lstBanners_ItemCommand(object source, DataListCommandEventArgs e)
    {
        if (this.ViewState["ItemId"] == null)
            return;

        // CommandArgument carries the ad id. "Delete" removes the ad, and every other command
        // assigns it to the current slot.
        int adId = Int32.Parse(e.CommandArgument.ToString());
        AdInfo ai = IMDBFactory.CampaignServices.GetAd(adId);
        if (ai == null)
            return;

        if (e.CommandName == "Delete")
        {
            if (this.DeleteAd(ai))
            {
                this.RebuildBannersList();
            }
            return;
        }

        switch (this.ViewState["ItemId"].ToString())
        {
            case "1":
                AdSet.Ad1Id = ai.ID;
                AdSet.Ad1Name = ai.Name;
                break;
            case "2":
                AdSet.Ad2Id = ai.ID;
                AdSet.Ad2Name = ai.Name;
                break;
            case "3":
                AdSet.Ad3Id = ai.ID;
                AdSet.Ad3Name = ai.Name;
                break;
        }
        // Reloads the opener on AdsetProperties.aspx so it shows the new slot values, then closes
        // this window.
        string script = "window.opener.location.href='AdsetProperties.aspx'; window.close();";
        ClientScript.RegisterClientScriptBlock(GetType(), "WinCloseScript", script, true);
    }


    /// <summary>
    /// Returns true only after both the ad record and its file are removed. It returns false when
    /// any adset slot of any campaign references the ad (after showing an alert), or when an
    /// exception is logged.
    /// </summary>
    private bool DeleteAd(AdInfo ai)
    {
        try
        {
// check if this ad is used in another campaign
            bool found = false;

            // GetAllCampaigns answers null when there are none.
            CampaignInfo[] campaigns = IMDBFactory.CampaignServices.GetAllCampaigns() ?? new CampaignInfo[0];
            foreach (CampaignInfo item in campaigns)
            {
                foreach (AdsetInfo ad in item.Ads)
                {
                    // Slots are nullable, so an empty slot never equals ai.ID.
                    if (ai.ID != ad.Ad1Id && ai.ID != ad.Ad2Id && ai.ID != ad.Ad3Id)
                        continue;

                    found = true;
                    break;
                }
                
                if (found)
                    break;
            }

            if (found)
            {
                string script = String.Format("window.alert(\"{0}\");", Resources.MultiLang.AlertCannotDeleteAdWhichIsPartOfCampaign);
                ClientScript.RegisterStartupScript(GetType(), "AdDeleteAlert", script, true);
                return false;
            }

            IMDBFactory.CampaignServices.DeleteAd(ai.ID);
            string path = GetBannersPath(ai.Name);
            string physicalPath = Server.MapPath(path);
            // The record is deleted first. File.Delete does not throw when the file is already
            // gone.
            System.IO.File.Delete(physicalPath);
            return true;
        }
        catch (Exception ex)
        {
            string message = String.Format("Failed to delete banner {0} (id={1})", ai.Name, ai.ID);
            logger.Error(message, ex);
            return false;
        }
    }

    /// <summary>
    /// Both this handler and Button1_Click send the user back to the adset properties page.
    /// </summary>
    protected void LinkButton1_Click(object sender, EventArgs e)
    {
        GoBack();
    }

    protected void Button1_Click(object sender, EventArgs e)
    {
        GoBack();
    }

    private void GoBack()
    {
        Response.Redirect("AdsetProperties.aspx");
    }

    private bool HasValidExtension(HttpPostedFile file)
    {
        // Lowercasing makes the check case-insensitive, so ".GIF" matches ".gif".
        string extension = System.IO.Path.GetExtension(file.FileName).ToLower();

        for (int i = 0; i < allowedExtensions.Length; i++)
        {
            if (extension == allowedExtensions[i])
                return true;
        }

        return false;
    }

    private bool FitToWeightLimit(HttpPostedFile file)
    {
        // Example: a limit of 50 gives 51200 bytes. A 51200-byte file fails because the comparison
        // is strict.
        int allowedSize = config.BannerSizeLimit * 1024;
        int actualSize = file.ContentLength;
        
        return actualSize < allowedSize;
    }
}
