/*
 * Page that works on the campaign held in session state. It can send a test email of the
 * campaign's ad, save the campaign and go to the status page, or go back to the filter editor. The
 * campaign and its current ad are stored in session under "ActiveCampaign" and
 * "CurrentCampaignAd", so other pages using those keys share them. Each button first checks
 * HasError from the base page and does nothing if it reports an error. A test mail reads an HTML
 * template, lets the campaign processor rewrite it for the ad, and sends it through
 * MailOperations.
 */
using System;
using System.Text;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;

using ASP;
using Selsano.IMDB.Client;
using Selsano.CampaignProcessor;
using quameBex.UI;
using log4net;

public partial class TestEMail : BaseWebPage
{
    /// <summary>
    /// Resolved with Server.MapPath at send time and read as UTF-16 (Encoding.Unicode).
    /// </summary>
    readonly string TestMailPath = @"./mails/TestMail2.htm";
    private static ILog logger = LogManager.GetLogger("TestEMail");


	protected DefaultProfile Profile {
		get { return ((DefaultProfile) (this.Context.Profile)); }
	}
	
	protected global_asax ApplicationInstance {
		get { return ((global_asax) (this.Context.ApplicationInstance)); }
	}
	protected void Page_Load(object sender, EventArgs e)
    {
        Title = "Test Email";
        soldelixMasterPage masterPage = Master as soldelixMasterPage;
        masterPage.RightBGPath = "7.gif";
        masterPage.LeftBGPath = "7big.gif";  

    }

    /// <summary>
    /// Null when no campaign is in the session.
    /// </summary>
    protected CampaignInfo Campaign
    {
        get
        {            
            return Session["ActiveCampaign"]as CampaignInfo;
        }
        set
        {
            Session["ActiveCampaign"] = value;
        }
    }

    /// <summary>
    /// Returns the currently used create campaign in the session
    /// Can be null
    /// </summary>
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

    public string CampaignName
    {
        get
        {
            if (Campaign == null)
                return "New Campaign";
            return Campaign.Name;
        }
    }



    /// <summary>
    /// Same culture handling as the admin page: a missing or empty value leaves the thread culture
    /// unchanged.
    /// </summary>
    protected override void InitializeCulture()
    {
        string Language = (string)Application["Culture"];
        if (!String.IsNullOrEmpty(Language))
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Language);

            System.Threading.Thread.CurrentThread.CurrentCulture =
            System.Globalization.CultureInfo.CreateSpecificCulture(Language);
        }
    }

    protected void btnSend_Click(object sender, EventArgs e)
    {
        if (HasError())
            return;
        SendMail();
    }


    protected void btnBack_Click(object sender, EventArgs e)
    {
        if (HasError())
            return;
        GoPrevious();
    }
    

    protected void btnFinish_Click(object sender, EventArgs e)
    {
        if (HasError())
            return;
        try
        {
            // GoNext runs only if the save did not throw. Otherwise the user stays here with a
            // status message.
            CreateOrUpdateCampaign();
            GoNext();
        }
        catch (Exception x)
        {
            logger.Error("Campaign save failed: ", x);
            lblStatus.Text = "Campaign save failed.";
        }
    }



    /*****************************************************************************/
    /* Redirect methods
    /*****************************************************************************/
    void GoPrevious()
    {
        // The one-argument Redirect ends the response immediately.
        Response.Redirect("FilterEditor.aspx");
    }

    void GoNext()
    {
        // Passing false keeps the redirect from raising ThreadAbortException inside
        // btnFinish_Click's try block, where it would be logged as a failed save.
        Response.Redirect("CampStatus.aspx", false);
    }

    void CreateOrUpdateCampaign()
    {
        // With no campaign in the session nothing is saved, but the caller still redirects.
        if (Campaign == null)
            return;
        // An ID below 1 means the campaign is not stored yet: an ID of 0 creates it, and an ID of
        // 7 updates it.
        if (Campaign.ID < 1)
            IMDBFactory.CampaignServices.CreateCampaign(Campaign);
        else
            IMDBFactory.CampaignServices.UpdateCampaign(Campaign);

        lblStatus.Text = Resources.MultiLang.CampaignLaunched;
        // Clearing the session entry makes CampaignName fall back to "New Campaign".
        Campaign = null;
    }

    /// <summary>
    /// Trys to send mail for the current compain ad
    /// </summary>
    void SendMail()
    {
        try
        {
            lblStatus.Text = string.Empty;
            // If no ad is selected, the campaign's first ad is used and kept in session for later
            // sends.
            if (Campaign != null && CampaignAd == null && Campaign.Ads != null && Campaign.Ads.Count > 0)
                CampaignAd = Campaign.Ads[0];
            // A missing campaign, a missing ad or a blank address shows the failure message
            // without throwing.
            if (Campaign != null && CampaignAd != null && txtEMail.Text.Trim() != "")
            {

                string path = Server.MapPath(TestMailPath);
                string body = System.IO.File.ReadAllText(path, Encoding.Unicode);
                ICampaignProcessor processor = CampainProcessorFactory.GetCampainProcessor();

                string theBody = processor.GetNewBody(CampaignAd, EmailBodyType.Html, body);
                System.Net.Mail.MailMessage msg = MailOperations.GetMailMessage(theBody, txtEMail.Text);
                // Only embedded-banner ads get attachments added to the message.
                if (CampaignAd.BannerType == BannerTypes.EmbededBanner)
                    MailOperations.AddAttachments(CampaignAd, msg);
                MailOperations.SendMail(msg);
                lblStatus.Text = Resources.MultiLang.EMailTestSuccess;
            }
            else
            {
                lblStatus.Text = Resources.MultiLang.EMailTestFailure;
            }
        }
        catch (Exception ex)
        {
            lblStatus.Text = Resources.MultiLang.EMailTestFailure;
            logger.Warn("Test email failed look in log file for a reazons", ex);
            // Passes the exception to the base page's error handling as well as logging it.
            AddError(ex);
        }
    }
}
