/*
 * A page that requires session state, whose load handler adds no server-side behavior.
 */
using System;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using quameBex.UI;

public partial class previewtemplate : BaseWebPage, IRequiresSessionState
{
	protected void Page_Load(object sender, EventArgs e)
	{
       
	}
}
