/*
 * A master page that sends anonymous users to index.aspx and shows the demo licence notice or
 * hides it. It marks the active navigation button by setting one of Adm, Lc or Cs to "_green",
 * chosen from the current file name. Admin status decides AdminButtonLink.
 */
using System;
using System.Web;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.WebControls;


public partial class soldelixMasterPage : System.Web.UI.MasterPage
{
	private string rightBGPath = string.Empty;
	public string RightBGPath
	{
		get { return rightBGPath; }
		set { rightBGPath = value; }
	}

	private string leftBGPath = string.Empty;
	public string LeftBGPath
	{
		get { return leftBGPath; }
		set { leftBGPath = value; }
	}

	private string lc = "";
	public string Lc
	{
		get { return lc; }
		set { lc = value; }
	}

	private string cs = "";
	public string Cs
	{
		get { return cs; }
		set { cs = value; }
	}

	private string adm = "";
	public string Adm
	{
		get { return adm; }
		set { adm = value; }
	}

    public string AdminButtonLink
    {
        get {
            if (quameBex.Users.UsersManager.IsAdmin()) return "admin.aspx";
            else return "#";

        }
    }

    public bool IsAdminUser() {
        return quameBex.Users.UsersManager.IsAdmin();
    }

	protected void Page_Load( object sender, EventArgs e )
	{
        if (!quameBex.Users.UsersManager.IsAuthenticated())
        {
            // Response.Redirect with only a URL ends the response by default, so the rest of
            // Page_Load does not run for anonymous users.
            this.Response.Redirect("~/index.aspx");
        }

		int remainDays;
		if( IMDBFactory.LicensingServices.IsInDemoMode( out remainDays ) )
		{
			// Zero or fewer remaining days shows the expired notice instead of the countdown.
			DemoMessage.InnerHtml = remainDays > 0 ? Messages.Alert_DemoDaysToExpire( remainDays ) : Messages.Alert_DemoExpired();
		}
		else
		{
			DemoMessage.Visible = false;
		}

		// The last path segment is kept, so "/app/sub/campaign.aspx" gives "campaign.aspx"; a path
		// without a slash stays whole, since LastIndexOf returns -1.
		string fileName = this.Page.Request.FilePath;
		int lastIndex = fileName.LastIndexOf('/');
		fileName = fileName.Substring(lastIndex + 1) ;
		string activeButtonName = ButtonsManager.GetActiveButtonName( fileName );
		// Only one suffix is set; the others stay empty strings.
		if( activeButtonName == "admin" ) Adm = "_green";
		else if( activeButtonName == "launchcampain") Lc = "_green";
		else if( activeButtonName == "statistics") Cs = "_green";
	}
}
