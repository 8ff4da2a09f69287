/*
 * Shows the login screen, applies an application-wide culture, installs an uploaded licence file
 * and locks login once a demo period has expired. Logging in stores the user through UsersManager
 * and moves on to the campaign status page.
 */
using System;
using Selsano.IMDB.Client;
using System.Web.UI;
using quameBex.UI;
using log4net;
using System.Web.SessionState;
using System.Globalization;
using System.Threading;


public partial class index : BaseWebPage, IRequiresSessionState
{

    protected override void InitializeCulture()
    {
        var culture = (string)Application["Culture"];
        if (culture != null && culture != "")
        {
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(culture);
            // The UI culture uses the name as given, while formatting uses a specific culture:
            // "de" becomes de-DE.
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(culture);
        }
    }


    protected void Page_Load(object sender, EventArgs e)
    {
        // An uploaded licence is installed for the configured customer id and the login controls
        // are re-enabled. The demo check below can still disable them again on the same request.
        if (idLicenceUpdate.HasFile)
        {
            bool success = IMDBFactory.LicensingServices.InstallLicence(IMDBFactory.CampaignServices.GetGlobalConfiguration().CustomerId, idLicenceUpdate.FileBytes);
            if (!success)
            {
                lblError.Text = "Fail install License";
            }
            else
            {
                lblError.Text = "License Installed";
            }
            txtPwd.Enabled = true;
            lblUserName.Enabled = true;
            txtUser.Enabled = true;
            lblPassword.Enabled = true;
            btnLogin.Enabled = true;
        }

        idMultiView.SetActiveView(this.idLoginView);

        int remainingDays;
        // When the demo has expired (zero or fewer days left), login is disabled and the
        // licence-upload view is shown instead.
        if (IMDBFactory.LicensingServices.IsInDemoMode(out remainingDays))
        {
            lblError.Visible = true;
            lblError.Text = remainingDays > 0 ? Messages.Alert_DemoDaysToExpire(remainingDays) : Messages.Alert_DemoExpired();

            if (remainingDays <= 0)
            {
                txtPwd.Enabled = false;
                lblUserName.Enabled = false;
                txtUser.Enabled = false;
                lblPassword.Enabled = false;
                btnLogin.Enabled = false;
                idMultiView.SetActiveView(this.idLoadLicenseView);
            }
            else
            {
                txtPwd.Enabled = true;
                lblUserName.Enabled = true;
                txtUser.Enabled = true;
                lblPassword.Enabled = true;
                btnLogin.Enabled = true;
                idMultiView.SetActiveView(this.idLoginView);
            }
        }
    }

    //This is the Login Button Event
    protected void btnLogin_Click(object sender, ImageClickEventArgs e)
    {

        if (quameBex.Users.UsersManager.SetActive(txtUser.Text, txtPwd.Text))
        {
            Response.Redirect("CampStatus.aspx");
        }
        else
        {
            // A failed login clears any user already stored in the session.
            this.Session["User"] = null;
        }

    }

}
