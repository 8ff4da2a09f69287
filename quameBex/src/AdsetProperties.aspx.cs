/*
 * Runs an ASP.NET Web Forms page that edits one ad set of one, two or three ad slots in the
 * campaign held in session. The Campaign and AdSet properties read and write session keys, so
 * every request works on the same AdSet object. On first load the page trims choices by license,
 * then either shows the stored ad set or builds a new one from the controls and stores it. Radio,
 * list and delete handlers redraw the visible slot controls and update AdSet in place. Add/edit,
 * preview and OK handlers first copy the typed links into AdSet, then register client script or
 * redirect.
 */
using System;
using System.Text;
using System.Threading;
using System.Web.UI.WebControls;
using Selsano.IMDB.Client;
using System.Web.UI.HtmlControls;

public partial class AdsetProperties_ : quameBex.UI.BaseWebPage, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Used only by the position-change handler to log a failed enum parse.
    /// </summary>
    private static log4net.ILog logger = log4net.LogManager.GetLogger("AdsetProperties");
    /// <summary>
    /// Placeholder {0} is the height and {1} the width; btnPreview_Click passes them in that order.
    /// </summary>
    private const string OpenWindowOptionsTemplate = "directories=no,height={0},width={1},status=no,toolbar=no,menubar=no,location=no";

    public string CampaignName
    {
        get
        {
            // Gives a fixed label when no campaign is in session.
            return (Campaign == null) ? "New Campaign" : Campaign.Name;
        }
    }

    protected CampaignInfo Campaign
    {
        // The "as" cast yields null when the key is missing or holds another type.
        get { return (Session["ActiveCampaign"] as CampaignInfo); }
        set { Session["ActiveCampaign"] = value; }
    }

    protected AdsetInfo AdSet
    {
        // Handlers change the object returned here in place rather than storing a new one, except
        // on a new ad set's first load.
        get { return (Session["CurrentCampaignAd"] as AdsetInfo); }
        set { Session["CurrentCampaignAd"] = value; }
    }

    /// <summary>
    /// After a new ad set's first load, SetProperties has already stored an AdSet, so this is true
    /// on every later request, such as the delete handlers' calls to SetProperties.
    /// </summary>
    protected bool IsEditMode { get { return AdSet != null; } }

    protected override void InitializeCulture()
    {
        // An empty or missing application-wide "Culture" leaves the thread's cultures unchanged.
        // The UI culture drives the MultiLang resource lookups. CurrentCulture uses a specific
        // culture because .NET Framework cannot format with a neutral one.
        string currentCulture = (string)Application["Culture"];
        if (currentCulture != null && currentCulture != "")
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(currentCulture);
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(currentCulture);
        }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        soldelixMasterPage masterPage = this.Master as soldelixMasterPage;
        masterPage.RightBGPath = "5.gif";
        masterPage.LeftBGPath = "5big.gif";
        // Event subscriptions do not survive between requests, so the PreRender handler is
        // attached again on every load.
        PreRender += AdsetProperties_PreRender;
       
        if (!IsPostBack)
        {
            lstPositions.SelectedIndex = 1;
            lblSizeChecking.Text = Resources.MultiLang.bannerSize1Vertical;

            // License trimming runs before SetProperties so that its FindByValue search only sees
            // the positions that remain.
            SetLicensedItems();
            SetProperties();
        }
        if (AdSet != null)
        {
            // The Ad ids are nullable, and a null id makes both the null test and the > 0 test
            // false. For example, Ad2Id = 5 with the others null disables the banner type list.
            // With all three null, the list keeps the state it already had.
            if (AdSet.Ad1Id != null || AdSet.Ad2Id != null || AdSet.Ad3Id != null)
            {
                lstBannerTypes.Enabled = !(AdSet.Ad1Id > 0 || AdSet.Ad2Id > 0 || AdSet.Ad3Id > 0);
            }
        }
    }

    void AdsetProperties_PreRender(object sender, EventArgs e)
    {
        // Added in PreRender so that every response renders the client-side blur check on all four
        // link boxes.
        txtLinkUrl.Attributes.Add("onblur", "javascript:checkField(this)");
        txtLinkUrl1.Attributes.Add("onblur", "javascript:checkField(this)");
        txtLinkUrl2.Attributes.Add("onblur", "javascript:checkField(this)");
        txtLinkUrl3.Attributes.Add("onblur", "javascript:checkField(this)");
    }

    private void SetProperties()
    {
        // In edit mode the controls are rebuilt from AdSet. Otherwise a new AdsetInfo is built
        // from the default controls and stored in session.
        if (IsEditMode)
        {
            AdsetInfo ainfo = AdSet;
            if (ainfo.BannerType == BannerTypes.AdText)
                lstBannerTypes.SelectedIndex = 1;
            else
                lstBannerTypes.SelectedIndex = 0;

            // AdPosition's enum name is matched against the item values, which is the reverse of
            // the Enum.Parse in SetAdsetInfoFromUI. If the position was removed by license, the
            // code falls back to index 1.
            ListItem item = lstPositions.Items.FindByValue(ainfo.AdPosition.ToString());
            int positionIndex = 1;
            if (item != null)
                positionIndex = lstPositions.Items.IndexOf(item);
            lstPositions.SelectedIndex = positionIndex;

            // All slot controls are hidden first, and the Show calls then reveal them
            // cumulatively. With AdsPerMail = 3, slots 1, 2 and 3 show, and rbThree ends up
            // checked because each Show call unchecks the other radios.
            ClearItems();

            ShowFirstItemDetails();

            if (ainfo.AdsPerMail > 1)
                ShowSecondItemDetails();

            if (ainfo.AdsPerMail > 2)
                ShowThirdItemDetails();
        }
        else  // new adset
        {
            lstBannerTypes.SelectedIndex = 0;
            ClearItems();

            AdsetInfo ai = new AdsetInfo();
            // Requires a campaign in session, because Campaign.ID is read.
            SetAdsetInfoFromUI(ai);

            AdSet = ai;
            ShowFirstItemDetails();
        }
    }

    private void SetAdsetInfoFromUI(AdsetInfo ai)
    {
        // If both rbTwo and rbThree were checked, rbThree wins because it is tested last.
        ai.AdsPerMail = 1;
        if (rbTwo.Checked)
            ai.AdsPerMail = 2;
        if (rbThree.Checked)
            ai.AdsPerMail = 3;

        ai.CampaignId = Campaign.ID;

        // Enum.Parse throws if the selected value is not an AdPositions name.
        ai.AdPosition = (AdPositions)Enum.Parse(typeof(AdPositions), lstPositions.SelectedValue);

        // Only AdText or EmbededBanner can come from here, never LinkedBanner.
        if (lstBannerTypes.SelectedValue == "AdText")
            ai.BannerType = BannerTypes.AdText;
        else
            ai.BannerType = BannerTypes.EmbededBanner;
    }

    private void ShowFirstItemDetails()
    {
        // Shows slot 1 and makes rbOne the only checked radio. The second and third Show methods
        // follow the same pattern for their own slots.
        lblItem1.Visible = btnAddEdit1.Visible = true;
        lblLinkUrl1.Visible = txtLinkUrl.Visible = true;

        rbOne.Checked = true;
        rbTwo.Checked = false;
        rbThree.Checked = false;

        // A saved ad (id > 0) gets a delete button, and its stored link is split into the protocol
        // list and the address box.
        if (AdSet != null && AdSet.Ad1Id > 0)
        {
            btnDelete1.Visible = true;
            lstLinkType1.Visible = true;

            // If the protocol is not a list value, IndexOf returns -1, and setting SelectedIndex
            // to -1 clears the selection.
            int index = lstLinkType1.Items.IndexOf(lstLinkType1.Items.FindByValue(GetProtocolFromLink(AdSet.Ad1LinkUrl)));
		
            lstLinkType1.SelectedIndex = index;
            txtLinkUrl.Text = GetAddressFromLink(AdSet.Ad1LinkUrl);
        }
        else
        {
            lstLinkType1.Visible = true;
        }
    }
    private void ShowSecondItemDetails()
    {
        // Called after ShowFirstItemDetails, so its radio settings replace the first one's.
        lblItem2.Visible = btnAddEdit2.Visible = true;
        lblLinkUrl2.Visible = txtLinkUrl2.Visible = true;

        rbOne.Checked = false;
        rbTwo.Checked = true;
        rbThree.Checked = false;

        if (AdSet != null && AdSet.Ad2Id > 0)
        {
            btnDelete2.Visible = true;
            lstLinkType2.Visible = true;
            
            int index = lstLinkType2.Items.IndexOf(lstLinkType2.Items.FindByValue(GetProtocolFromLink(AdSet.Ad2LinkUrl)));

            lstLinkType2.SelectedIndex = index;
            txtLinkUrl2.Text = GetAddressFromLink(AdSet.Ad2LinkUrl);
        }
        else
        {
            lstLinkType2.Visible = true;
        }
    }
    private void ShowThirdItemDetails()
    {
        // Called last when three ads are shown, so rbThree ends up checked.
        lblItem3.Visible = btnAddEdit3.Visible = true;
        lblLinkUrl3.Visible = txtLinkUrl3.Visible = true;

        rbOne.Checked = false;
        rbTwo.Checked = false;
        rbThree.Checked = true;

        if (AdSet != null && AdSet.Ad3Id > 0)
        {
            btnDelete3.Visible = true;
            lstLinkType3.Visible = true;
            
            int index = lstLinkType3.Items.IndexOf(lstLinkType3.Items.FindByValue(GetProtocolFromLink(AdSet.Ad3LinkUrl)));

            lstLinkType3.SelectedIndex = index;
            txtLinkUrl3.Text = GetAddressFromLink(AdSet.Ad3LinkUrl);
        }
        else
        {
            lstLinkType3.Visible = true;
        }
    }

    private static string GetAddressFromLink(string linkUrl)
    {
        linkUrl = linkUrl.Trim();
        if (linkUrl == "")
            return "";

        string rvalue = linkUrl;

        int pos = linkUrl.IndexOf(":");
        int increment = linkUrl.StartsWith("mailto:") ? 1 : 3;

        if (pos > 0 && pos < linkUrl.Length - increment)
        {
            rvalue = linkUrl.Substring(pos + increment);

            // If the "&til=" marker appears after index 0 with text following it, only the part
            // after the 5-character marker is kept.
            pos = rvalue.IndexOf("&til="); // remove icontact site referral string
            if (pos > 0 && pos < rvalue.Length - 5)
                rvalue = rvalue.Substring(pos + 5);
        }

        return rvalue;
    }
    private static string GetProtocolFromLink(string linkUrl)
    {
        linkUrl = linkUrl.Trim();
        if (linkUrl == "")
            return "http://";
        else if (linkUrl.StartsWith("mailto:"))
            return "mailto:";
        else
            return "http://";
    }
    private void ClearItems()
    {
        // Hides all three slots' controls so callers can re-show exactly the slots they need.
        lblItem1.Visible = lblItem2.Visible = lblItem3.Visible = false;
        btnAddEdit1.Visible = btnAddEdit2.Visible = btnAddEdit3.Visible = false;
        btnDelete1.Visible = btnDelete2.Visible = btnDelete3.Visible = false;
        lblLinkUrl1.Visible = lblLinkUrl2.Visible = lblLinkUrl3.Visible = false;
        txtLinkUrl.Visible = txtLinkUrl2.Visible = txtLinkUrl3.Visible = false;
        lstLinkType1.Visible = lstLinkType2.Visible = lstLinkType3.Visible = false;
    }
    private void SetLicensedItems()
    {
        // A null license leaves every option available. When bit 0x02 is clear, Top and Bottom are
        // removed. When 0x08 is clear, the AdText type is removed. When 0x04 is clear, the two-
        // and three-ad radios are disabled.
        Selsano.LicensingClient.LicenseInfo licInfo = IMDBFactory.LicensingServices.GetLicense();

        if (licInfo != null)
        {
            if ((licInfo.BannerTypes & 0x02) == 0)
            {
                ListItem topItem = lstPositions.Items.FindByValue("Top");
                ListItem bottomItem = lstPositions.Items.FindByValue("Bottom");
                lstPositions.Items.Remove(topItem);
                lstPositions.Items.Remove(bottomItem);
            }
            if ((licInfo.BannerTypes & 0x08) == 0)
            {
                ListItem atItem = lstBannerTypes.Items.FindByValue("AdText");
                lstBannerTypes.Items.Remove(atItem);
            }
            if ((licInfo.BannerTypes & 0x04) == 0)
            {
                rbTwo.Enabled = false;
                rbThree.Enabled = false;
            }
        }
    }

    #region Ads Count Events

    protected void rbThree_CheckedChanged(object sender, EventArgs e)
    {
        // Clears the other radios, redraws slots 1 to 3, picks the size hint (Top and Bottom count
        // as horizontal, all else as vertical) and records three ads per mail. The two- and one-ad
        // handlers below do the same for their own counts.
        rbOne.Checked = false;
        rbTwo.Checked = false;
        if (rbThree.Checked)
        {
            ClearItems();
            ShowFirstItemDetails();
            ShowSecondItemDetails();
            ShowThirdItemDetails();

            if (lstPositions.SelectedValue == "Top" || lstPositions.SelectedValue == "Bottom")
                lblSizeChecking.Text = Resources.MultiLang.bannerSize3;
            else
                lblSizeChecking.Text = Resources.MultiLang.bannerSize3Vertical; 

            if (AdSet != null)
                AdSet.AdsPerMail = 3;
        }
    }
    protected void rbTwo_CheckedChanged(object sender, EventArgs e)
    {
        rbOne.Checked = false;
        rbThree.Checked = false;
        if (rbTwo.Checked)
        {
            ClearItems();
            ShowFirstItemDetails();
            ShowSecondItemDetails();

            if (lstPositions.SelectedValue == "Top" || lstPositions.SelectedValue == "Bottom")
                lblSizeChecking.Text = Resources.MultiLang.bannerSize2;
            else
                lblSizeChecking.Text = Resources.MultiLang.bannerSize2Vertical;

            if (AdSet != null)
                AdSet.AdsPerMail = 2;
        }
    }
    protected void rbOne_CheckedChanged(object sender, EventArgs e)
    {
        rbThree.Checked = false;
        rbTwo.Checked = false;
        if (rbOne.Checked)
        {
            ClearItems();
            ShowFirstItemDetails();

            if (lstPositions.SelectedValue == "Top" || lstPositions.SelectedValue == "Bottom")
                lblSizeChecking.Text = Resources.MultiLang.bannerSize1;
            else
                lblSizeChecking.Text = Resources.MultiLang.bannerSize1Vertical;

            if (AdSet != null)
                AdSet.AdsPerMail = 1;
        }
    }

    #endregion Ads Count Events

    protected void btnAddEdit2_Click(object sender, EventArgs e)
    {
        // All three link boxes are saved, including hidden ones, and empty text becomes "". The
        // slot number is then passed to the client dialog that matches the banner type.
        if (AdSet == null) return;
        AdSet.Ad1LinkUrl = GetLink(lstLinkType1.SelectedValue, txtLinkUrl.Text);
        AdSet.Ad2LinkUrl = GetLink(lstLinkType2.SelectedValue, txtLinkUrl2.Text);
        AdSet.Ad3LinkUrl = GetLink(lstLinkType3.SelectedValue, txtLinkUrl3.Text);

        if (AdSet != null)
        {
            if (AdSet.BannerType == BannerTypes.EmbededBanner || AdSet.BannerType == BannerTypes.LinkedBanner)
            {
                ShowBannerSelectorPopup(2);
            }
        }
        if (AdSet != null && AdSet.BannerType == BannerTypes.AdText)
        {
            ShowAdTextEditor(2);
        }
    }
    protected void btnAddEdit3_Click(object sender, EventArgs e)
    {
        if (AdSet == null) return;
        AdSet.Ad1LinkUrl = GetLink(lstLinkType1.SelectedValue, txtLinkUrl.Text);
        AdSet.Ad2LinkUrl = GetLink(lstLinkType2.SelectedValue, txtLinkUrl2.Text);
        AdSet.Ad3LinkUrl = GetLink(lstLinkType3.SelectedValue, txtLinkUrl3.Text);

        if (AdSet != null)
        {
            if (AdSet.BannerType == BannerTypes.EmbededBanner || AdSet.BannerType == BannerTypes.LinkedBanner)
            {
                ShowBannerSelectorPopup(3);
            }
        }
        if (AdSet != null && AdSet.BannerType == BannerTypes.AdText)
        {
            ShowAdTextEditor(3);
        }
    }
    private void GoBack()
    {
        // Response.Redirect ends the response, so no code after GoBack runs.
        Response.Redirect("CampaignAdsets.aspx");
    }

    protected void OnBack_Click(object sender, EventArgs e)
    {
        GoBack();
    }
    protected void btnOK_Click(object sender, EventArgs e)
    {
        // Only slots that have a saved ad (id > 0) and lie within AdsPerMail get their links
        // saved. Contains stops the ad set from being added twice when an existing one is edited.
        if (AdSet == null) return;
        if (AdSet.Ad1Id > 0)
            AdSet.Ad1LinkUrl = GetLink(lstLinkType1.SelectedValue, txtLinkUrl.Text);

        if (AdSet.AdsPerMail > 1)
        {
            if (AdSet.Ad2Id > 0)
                AdSet.Ad2LinkUrl = GetLink(lstLinkType2.SelectedValue, txtLinkUrl2.Text);
        }
        if (AdSet.AdsPerMail > 2)
        {
            if (AdSet.Ad3Id > 0)
                AdSet.Ad3LinkUrl = GetLink(lstLinkType3.SelectedValue, txtLinkUrl3.Text);
        }

        if (!Campaign.Ads.Contains(AdSet))
            Campaign.Ads.Add(AdSet);
        GoBack();
    }
    protected void btnOK1_Click(object sender, EventArgs e)
    {
        // Does the same save as btnOK_Click but stays on the page instead of redirecting.
        if (AdSet == null) return;
        if (AdSet.Ad1Id > 0)
            AdSet.Ad1LinkUrl = GetLink(lstLinkType1.SelectedValue, txtLinkUrl.Text);

        if (AdSet.AdsPerMail > 1)
        {
            if (AdSet.Ad2Id > 0)
                AdSet.Ad2LinkUrl = GetLink(lstLinkType2.SelectedValue, txtLinkUrl2.Text);
        }
        if (AdSet.AdsPerMail > 2)
        {
            if (AdSet.Ad3Id > 0)
                AdSet.Ad3LinkUrl = GetLink(lstLinkType3.SelectedValue, txtLinkUrl3.Text);
        }

        if (!Campaign.Ads.Contains(AdSet))
            Campaign.Ads.Add(AdSet);
    }
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        Response.Redirect("CampaignAdsets.aspx");
    }
    
 
    protected void lstPositions_SelectedIndexChanged(object sender, EventArgs e)
    {
        // The first two list positions use the "-2" layout images, and every later position uses
        // the plain ones.
        if (lstPositions.SelectedIndex < 2)
        {
            imgrbone.Src = "quameBex-images/layOut01-2.gif";
            imgrbtwo.Src = "quameBex-images/layOut02-2.gif";
            imgrbthree.Src = "quameBex-images/layOut03-2.gif";
        }
        else
        {
            imgrbone.Src = "quameBex-images/layOut01.gif";
            imgrbtwo.Src = "quameBex-images/layOut02.gif";
            imgrbthree.Src = "quameBex-images/layOut03.gif";
        }
        if (AdSet != null)
        {
            // A parse failure is logged and swallowed, which leaves the position and the size hint
            // unchanged.
            try
            {
                AdSet.AdPosition = (AdPositions)Enum.Parse(typeof(AdPositions), lstPositions.SelectedValue);

                if (rbTwo.Checked)
                {
                    if (lstPositions.SelectedValue == "Top" || lstPositions.SelectedValue == "Bottom")
                        lblSizeChecking.Text = Resources.MultiLang.bannerSize2;
                    else
                        lblSizeChecking.Text = Resources.MultiLang.bannerSize2Vertical;
                }
                else if (rbThree.Checked)
                {
                    if (lstPositions.SelectedValue == "Top" || lstPositions.SelectedValue == "Bottom")
                        lblSizeChecking.Text = Resources.MultiLang.bannerSize3;
                    else
                        lblSizeChecking.Text = Resources.MultiLang.bannerSize3Vertical;
                }
                else
                {
                    if (lstPositions.SelectedValue == "Top" || lstPositions.SelectedValue == "Bottom")
                        lblSizeChecking.Text = Resources.MultiLang.bannerSize1;
                    else
                        lblSizeChecking.Text = Resources.MultiLang.bannerSize1Vertical;
                }

            }
            catch (Exception ex)
            {
                logger.Error("Failed to set AdSet Position: ", ex);
            }
        }
    }
    protected void lstBannerTypes_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Requires AdSet to be non-null. Any index other than 0 maps to AdText.
        if (lstBannerTypes.SelectedIndex == 0)
            AdSet.BannerType = BannerTypes.EmbededBanner;
        else
            AdSet.BannerType = BannerTypes.AdText;
    }

    protected void btnPreview_Click(object sender, EventArgs e)
    {
        if (AdSet == null)
            return;
        if (AdSet.Ad1Id > 0)
            AdSet.Ad1LinkUrl = GetLink(lstLinkType1.SelectedValue, txtLinkUrl.Text);

        if (AdSet.AdsPerMail > 1)
        {
            if (AdSet.Ad2Id > 0)
                AdSet.Ad2LinkUrl = GetLink(lstLinkType2.SelectedValue, txtLinkUrl2.Text);
        }
        if (AdSet.AdsPerMail > 2)
        {
            if (AdSet.Ad3Id > 0)
                AdSet.Ad3LinkUrl = GetLink(lstLinkType3.SelectedValue, txtLinkUrl3.Text);
        }


        // Top and Bottom open a window 500 wide by 160 high, and other positions open one 160 wide
        // by 500 high. For example, Top gives "height=160,width=500".
        int width = (AdSet.AdPosition == AdPositions.Top || AdSet.AdPosition == AdPositions.Bottom)
                        ? 500
                        : 160;
        int height = (AdSet.AdPosition == AdPositions.Top || AdSet.AdPosition == AdPositions.Bottom)
                        ? 160
                        : 500;

        string windowOptions = String.Format(OpenWindowOptionsTemplate, height, width);
        string script = string.Format("window.open(\"AdsetPreview.aspx\",\"_blank\",\"{0}\", true)", windowOptions);

        ClientScript.RegisterStartupScript(GetType(), "ShowAdsetPreview", script, true);
    }
    protected void btnDelete1_Click(object sender, EventArgs e)
    {
        // An id of -1 fails every > 0 check, so the slot counts as empty. SetProperties then runs
        // in edit mode and redraws the slots from AdsPerMail. The banner type list is re-enabled
        // once no slot has a positive id, for example Ad1Id = -1 with the others null.
        AdSet.Ad1Id = -1;
        AdSet.Ad1LinkUrl = "";
        AdSet.Ad1Name = "";
        txtLinkUrl.Text = "";
        SetProperties();
        if (AdSet != null)
        {
            lstBannerTypes.Enabled = !(AdSet.Ad1Id > 0 || AdSet.Ad2Id > 0 || AdSet.Ad3Id > 0);
        }
     }
    protected void btnDelete2_Click(object sender, EventArgs e)
    {
        AdSet.Ad2Id = -1;
        AdSet.Ad2LinkUrl = "";
        AdSet.Ad2Name = "";
        txtLinkUrl2.Text = "";
        SetProperties();
        if (AdSet != null)
        {
            lstBannerTypes.Enabled = !(AdSet.Ad1Id > 0 || AdSet.Ad2Id > 0 || AdSet.Ad3Id > 0);
        }
    }
    protected void btnDelete3_Click(object sender, EventArgs e)
    {
        AdSet.Ad3Id = -1;
        AdSet.Ad3LinkUrl = "";
        AdSet.Ad3Name = "";
        txtLinkUrl3.Text = "";
        SetProperties();
        if (AdSet != null)
        {
            lstBannerTypes.Enabled = !(AdSet.Ad1Id > 0 || AdSet.Ad2Id > 0 || AdSet.Ad3Id > 0);
        }
    }
    protected void ImageButton1_Click(object sender, System.Web.UI.ImageClickEventArgs e)
    {
        // Saves links the same way as btnOK_Click, then registers the client preview call only
        // once per response.
        if (AdSet == null) return;

        if (AdSet.Ad1Id > 0)
            AdSet.Ad1LinkUrl = GetLink(lstLinkType1.SelectedValue, txtLinkUrl.Text);

        if (AdSet.AdsPerMail > 1)
        {
            if (AdSet.Ad2Id > 0)
                AdSet.Ad2LinkUrl = GetLink(lstLinkType2.SelectedValue, txtLinkUrl2.Text);
        }
        if (AdSet.AdsPerMail > 2)
        {
            if (AdSet.Ad3Id > 0)
                AdSet.Ad3LinkUrl = GetLink(lstLinkType3.SelectedValue, txtLinkUrl3.Text);
        }
        // Now we can call the preview dialo
        string script = "IMG1_onclick();";
        if (!ClientScript.IsStartupScriptRegistered("CallPreview"))
        {
            ClientScript.RegisterStartupScript(GetType(), "CallPreview", script, true);
        }
    }
    protected void btnAddEdit1_Click(object sender, System.Web.UI.ImageClickEventArgs e)
    {
        // Works the same as the slot 2 and 3 handlers, for slot 1.
        if (AdSet == null) return;
        AdSet.Ad1LinkUrl = GetLink(lstLinkType1.SelectedValue, txtLinkUrl.Text);
        AdSet.Ad2LinkUrl = GetLink(lstLinkType2.SelectedValue, txtLinkUrl2.Text);
        AdSet.Ad3LinkUrl = GetLink(lstLinkType3.SelectedValue, txtLinkUrl3.Text);

        if (AdSet != null)
        {
            if (AdSet.BannerType == BannerTypes.EmbededBanner || AdSet.BannerType == BannerTypes.LinkedBanner)
            {
                ShowBannerSelectorPopup(1);
            }
        }
        if (AdSet != null && AdSet.BannerType == BannerTypes.AdText)
        {
            ShowAdTextEditor(1);
        }
    }
    /// <summary>
    /// ShowAdTextEditor()
    /// </summary>
    private void ShowAdTextEditor(int adIndex)
    {
        StringBuilder sb = new StringBuilder();
        // The client ShowAdtextEditor function receives the slot number. A second registration
        // with the same type and key in one response is ignored, so only the first call runs.
        sb.AppendFormat("ShowAdtextEditor({0});", adIndex);
        ClientScript.RegisterStartupScript(GetType(), "AdTextEditorPopup", sb.ToString(), true);
    }
    /// <summary>
    /// ShowBannerSelectorPopup()
    /// </summary>
    private void ShowBannerSelectorPopup(int adIndex)
    {
        StringBuilder sb = new StringBuilder();
        // The client ShowBannerSelectionDialog function receives the slot number under a fixed
        // key, so only one dialog opens per response.
        sb.AppendFormat("ShowBannerSelectionDialog({0});",adIndex);
        ClientScript.RegisterStartupScript(GetType(), "ShowBannerSelectorPopup", sb.ToString(), true);
    }
    private static string GetLink(string protocol, string linkUrl)
    {
        // first, remove http: from the linkurl
        linkUrl = linkUrl.Trim();
        // Empty text gives "" with no protocol, which is how empty slots are stored.
        if (linkUrl.Length == 0)
            return "";
        int positionOfColon = linkUrl.IndexOf(":");
        int increment = protocol == "mailto:" ? 1 : 3;
        if (positionOfColon >= 0 && positionOfColon < linkUrl.Length - increment)
            linkUrl = linkUrl.Substring(positionOfColon + increment);

        linkUrl = protocol + linkUrl;
        return linkUrl;
    }

    protected new System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            // Hides the base Profile with a typed cast of Context.Profile.
            return ((System.Web.Profile.DefaultProfile)(Context.Profile));
        }
    }

    protected new ASP.global_asax ApplicationInstance
    {
        get
        {
            // Hides the base ApplicationInstance with a cast to the application's global class.
            return ((ASP.global_asax)(Context.ApplicationInstance));
        }
    }
}
