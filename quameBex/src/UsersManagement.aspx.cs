/*
 * Lets an administrator set new passwords for the single admin account and the single user
 * account. Non-admins are redirected away on load. Each non-empty password is validated first, and
 * then each one is reset separately, so a failure on one does not stop the other. The confirmation
 * panel replaces the form only when every requested reset succeeded.
 */
using System;

using System.Web;

using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using quameBex.UI;
using quameBex.Users;
using log4net;
using System.Web.SessionState;

public partial class UsersManagementP : System.Web.UI.Page, IRequiresSessionState
{
    private static readonly ILog logger = LogManager.GetLogger("UsersManagement");
    private readonly string errValidateAdminPass = "<span style='color:red;'>Error: the admin's pass didn't pas the validation<br /> The password must comtain minimu 6 symbols, but not the same symbol 6 times</span>";
    private readonly string errValidateUserPass = "<span style='color:red;'>Error: the user's pass didn't pas the validation<br /> The password must comtain minimu 6 symbols, but not the same symbol 6 times</span>";
    private readonly string errPasswordsEmpty = "<span style='color:red;'>Error: the password(s) must be not empty string</span>";


    protected void Page_Load(object sender, EventArgs e)
    {
        if (!UsersManager.IsAdmin())
        {
            logger.Info("A non admin user accesed this page. User redirected.");
            // Response.Redirect with a single argument ends the response, so the code below does
            // not run for non-admins.
            Response.Redirect("~/index.aspx");
        }

        if (!this.IsPostBack)
        {
            pnlAllOkMessage.Visible = false;
            pnlUserManagement.Visible = true;
        }
    }
    protected void lnkSave_Click(object sender, EventArgs e)
    {
        var report = "";

        var newAdminPassword = txtAdminPass.Text.Trim();
        var newUserPassword = txtUserPass.Text.Trim();

        

        // Both passwords are checked before anything is saved, so one invalid entry blocks both
        // changes.
        if (newAdminPassword != "" && !UsersManager.ValidatePassword(newAdminPassword))
        {
            lblDebug.Text = errValidateAdminPass;
            return;
        }

        if (newUserPassword != "" && !UsersManager.ValidatePassword(newUserPassword))
        {
            lblDebug.Text = errValidateUserPass;
            return;
        }

        // At least one password must be given; blank fields mean "leave unchanged".
        if (newUserPassword == "" && newAdminPassword=="")
        {
            lblDebug.Text = errPasswordsEmpty;
            return;
        }

        var um = new UsersManager();

        var resultAdmin = true;
        var resultUser  = true;
        try
        {
            if (newAdminPassword != "")
            {
                um.Reset(UserType.Admin, "", newAdminPassword);
                report += "Admin's pass saved.<br />";
            }
        }
        catch (Exception ex)
        {
            resultAdmin = false;
            report += ex.Message;
            logger.Error("Error saving admin's password", ex);
        }

        // This reset sits in its own try, so it still runs if the admin reset threw. The report
        // then holds the messages from both.
        try
        {
            if (newUserPassword != "")
            {
                um.Reset(UserType.User, "", newUserPassword);
                report += "User's pass saved.<br />";
            }
        }
        catch (Exception ex)
        {
            resultUser = false;
            report += ex.Message;
            logger.Error("Error saving user's password", ex);
        }

        if (resultAdmin && resultUser)
        {
            pnlAllOkMessage.Visible = true;
            pnlUserManagement.Visible = false;
            var msg = "The password(s) saved! click on 'Close' to go back to Administration Page.";
            lblAllOk.Text = string.Format("<span style='color:green'>{0}</span>", msg);
            // Save is disabled so the completed form cannot be submitted again.
            lnkSave.Enabled = false;
        }
        else
        {
            lblDebug.Text = string.Format("<span style='color:red;'>{0}</span>", report);
        }
    }

}
