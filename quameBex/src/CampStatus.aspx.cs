using System;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using Selsano.IMDB.Client;
using quameBex.UI;

/// <summary>
/// The campaign list: every page sends the user here after saving. Edit and new campaign lead to DefCamp.aspx
/// through Session["ActiveCampaign"].
/// </summary>
public partial class CampStatus : BaseWebPage, IRequiresSessionState
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            FillList();
        }
    }

    private void FillList()
    {
        // GetAllCampaigns answers null when there are none; the grid then shows its empty text.
        gvCampaigns.DataSource = IMDBFactory.CampaignServices.GetAllCampaigns();
        gvCampaigns.DataBind();
    }

    protected void gvCampaigns_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        int id = int.Parse(e.CommandArgument.ToString());
        if (e.CommandName == "EditCampaign")
        {
            Session[Constants.ActiveCampaignTopicId] = IMDBFactory.CampaignServices.GetCampaign(id);
            Response.Redirect("DefCamp.aspx");
        }
        else if (e.CommandName == "DeleteCampaign")
        {
            IMDBFactory.CampaignServices.DeleteCampaign(id);
            FillList();
        }
    }

    protected void lnkNewCampaign_Click(object sender, EventArgs e)
    {
        Session[Constants.ActiveCampaignTopicId] = null;
        Response.Redirect("DefCamp.aspx");
    }
}
