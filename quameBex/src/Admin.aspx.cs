/*
 * Administration settings page that reads the global configuration through the campaign services,
 * shows it in form controls, and writes it back when Apply is pressed. On the first request the
 * controls are filled from the stored configuration, and every request shows license slot usage.
 * Apply saves an uploaded default banner, installs an uploaded license file if there is one,
 * copies each form field onto a freshly fetched configuration, stores it and redirects to the
 * campaign status page. The culture is read from application state before the page runs, and a
 * successful save replaces it, so later requests use the chosen language.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using ASP;
using Selsano.IMDB.Client;

using Selsano.CampaignProcessor;
using quameBex.UI;

public partial class Admin : System.Web.UI.Page
{
    /// <summary>
    /// Static logger shared by every request to this page.
    /// </summary>
    static log4net.ILog logger = log4net.LogManager.GetLogger("Admin");

	#region *properties*

	protected DefaultProfile Profile 
    {
		get { return ((DefaultProfile) (this.Context.Profile)); }
	}
	
	protected global_asax ApplicationInstance 
    {
		get { return ((global_asax) (this.Context.ApplicationInstance)); }
	}

    #endregion

    /// <summary>
    /// Runs before controls load. A missing or empty "Culture" leaves the thread culture unchanged.
    /// CreateSpecificCulture turns a neutral name into a specific culture so that number and date
    /// formatting works.
    /// </summary>
    protected override void InitializeCulture()
    {
        string Language = (string)Application["Culture"];
        if (Language != null && Language != "")
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Language);

            System.Threading.Thread.CurrentThread.CurrentCulture =
            System.Globalization.CultureInfo.CreateSpecificCulture(Language);
        }
    }

    #region *Page events*

    protected void Page_Load(object sender, EventArgs e)
    {
        soldelixMasterPage masterPage = Master as soldelixMasterPage;
        masterPage.RightBGPath = "admin.gif";
        masterPage.LeftBGPath = "adminbig.gif";


        // Event subscriptions do not carry over between requests, so the handler is attached on
        // postbacks as well.
        PreRender += new EventHandler(Admin_PreRender);
        // Fields are filled only on the first request, so the values posted on Apply are not
        // overwritten by the stored configuration.
        if (!IsPostBack)
        {
            InitUIFromConfiguration();
        }
        string licenseTemplate = "{0} / {1}";
        ILicensingServices services = IMDBFactory.LicensingServices;
        int daysRemined;

        // The days-remaining output is not used here. With a license, 12 slots in use and MaxUsers
        // of 50, the label reads "12 / 50".
        if (!services.IsInDemoMode(out daysRemined))
        {
            idLicenseCount.Text = String.Format(licenseTemplate, services.SlotsInUse(), services.GetLicense().MaxUsers);
        }
        else
        {
            idLicenseCount.Text = "No License";
        }
    }

    /// <summary>
    /// Once a positive customer id is shown, the field becomes read-only. A blank or non-numeric
    /// id left by a failed save keeps it editable.
    /// </summary>
    void Admin_PreRender(object sender, EventArgs e)
    {
        int customerId;
        if (int.TryParse(txtCustomerId.Text, out customerId) && customerId > 0)
        {
            txtCustomerId.ReadOnly = true;
        }
    }

    protected void btnApply_Click(object sender, EventArgs e) 
    {
        if (fupDefBanner.FileName != "")
        {     
            // GetFileName strips any directory part sent by the browser, so "C:\pics\top.gif"
            // becomes "top.gif".
            string bannerFileName = Path.GetFileName(fupDefBanner.FileName);
            string resFolder = Path.GetFullPath(Server.MapPath("./res/"));
            // A trailing separator makes the prefix check match whole folder names. Without it, a
            // path under a sibling folder "res2" would pass a check against "res".
            if (!resFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                resFolder += Path.DirectorySeparatorChar;
            }
            // GetFullPath resolves any ".." segments, so the prefix check below sees the real
            // target.
            string bannerPath = Path.GetFullPath(Path.Combine(resFolder, bannerFileName));
            // Empty, "." and ".." names are rejected, as is a path equal to the folder itself, so
            // the upload only ever lands on a file directly under res. As on the banner upload, only
            // .gif, .jpeg and .jpg files are taken.
            if (bannerFileName != "" && bannerFileName != "." && bannerFileName != ".."
                && bannerPath.StartsWith(resFolder, StringComparison.OrdinalIgnoreCase)
                && bannerPath.Length > resFolder.Length
                && Array.IndexOf(Constants.BannerExtensions, Path.GetExtension(bannerFileName).ToLower()) >= 0)
            {
                fupDefBanner.SaveAs(bannerPath);
                // The text box takes the new name only after a successful save, and that name is
                // persisted below.
                txtDefBanner.Text = bannerFileName;
            }
            else
            {
                // A rejected upload is only logged. Apply continues with the banner name already
                // in the text box.
                logger.Warn("Default banner file name rejected: " + fupDefBanner.FileName);
            }
        }

        SelsanoConfigurationInfo info = null;

        // The license is installed for the customer id already stored, not for the one typed in
        // the form.
        if (idLicenceUpdate.HasFile)
        {
            info = IMDBFactory.CampaignServices.GetGlobalConfiguration();
            bool installed = IMDBFactory.LicensingServices.InstallLicence(info.CustomerId, idLicenceUpdate.FileBytes);
            if (!installed)
            {
                logger.Warn("Fail install License");
            }
            else
            {
                logger.Warn("License Installed");
            }
            IMDBFactory.LicensingServices.GetLicense();
        }

        // The configuration is fetched again after any license install, so the save starts from
        // the current stored state.
        info = IMDBFactory.CampaignServices.GetGlobalConfiguration();

        try
        {
            info.DefaultBanner = txtDefBanner.Text;
            info.DefaultDirection = ddlDir.SelectedValue;
            info.LocaleId = ddlLang.SelectedValue;
            // A blank or non-numeric id throws here and lands in the catch, before
            // SetGlobalConfiguration, so nothing is stored.
            info.CustomerId = int.Parse(txtCustomerId.Text);
            info.Domain = txtADDomain.Text;
            info.DomainUserName = txtDomainUserName.Text;
            // Blank or whitespace-only input keeps the stored password.
            if (txtDomainUserPassword.Text.Trim() != String.Empty)
            {

                info.DomainPassword = txtDomainUserPassword.Text;
            }
            info.BannerUrl = txtBannerURL.Text.Trim();
            info.MailFromAddress = txtMailFrom.Text.Trim();
            info.SmtpServer = txtSMTPServer.Text.Trim();
            // Index 0 means send reports. This matches the mapping used when the fields are
            // filled.
            info.SendReports = (rbSendReport.SelectedIndex == 0) ? true : false;
            // A blank limit is stored as 0. Non-numeric text throws into the catch.
            info.BannerSizeLimit = (txtSizeLimit.Text.Trim() == String.Empty) ? 0 : int.Parse(txtSizeLimit.Text);
            info.StatisticsWebSite = txtStatSite.Text;
            info.AutomaticSignatureEnabled = chkEnableSignature.Checked;
            info.EnableRedirectEncoding = idEnableRedirectEncoding.Checked;
            IMDBFactory.CampaignServices.SetGlobalConfiguration(info);
            AdminOperations.Configuration = info;
            Application["Culture"] = ddlLang.SelectedValue;
            // Passing false avoids the ThreadAbortException that a plain redirect raises, which
            // this catch would otherwise report as a failed save.
            Response.Redirect("CampStatus.aspx", false);
        }
        catch (Exception ex)
        {            
            logger.Error("Failed to set configuration: ", ex);
            lblError.Text = "The settings could not be saved.";
        }
    }

    #endregion

    protected void btnUpdateList_Click(object sender, EventArgs e)
    {
        // Server.Transfer keeps Admin.aspx in the browser's address bar and hands globaledit=true
        // to the filter editor.
        Server.Transfer("FilterEditor.aspx?globaledit=true");
    }

    #region *UI data*

    void InitUIFromConfiguration() 
    {
        SelsanoConfigurationInfo info = IMDBFactory.CampaignServices.GetGlobalConfiguration();
        txtBannerURL.Text = info.BannerUrl;
        txtCustomerId.Text = info.CustomerId.ToString();
        txtDefBanner.Text = info.DefaultBanner;

        txtADDomain.Text = info.Domain;
        txtDomainUserName.Text = info.DomainUserName;
        txtDomainUserPassword.Text = info.DomainPassword;

        txtMailFrom.Text = info.MailFromAddress;

        txtSizeLimit.Text = info.BannerSizeLimit.ToString();
        txtSMTPServer.Text = info.SmtpServer;
        txtStatSite.Text = info.StatisticsWebSite;
        rbSendReport.SelectedIndex = (info.SendReports) ? 0 : 1;

        // The stored direction and locale must match values in their lists, because FindByValue
        // returns null for an unknown value.
        ddlDir.Items.FindByValue(info.DefaultDirection).Selected = true;
        ddlLang.Items.FindByValue(info.LocaleId).Selected = true;

        chkEnableSignature.Checked = info.AutomaticSignatureEnabled;
        idEnableRedirectEncoding.Checked = info.EnableRedirectEncoding;
    }

    #endregion
}
