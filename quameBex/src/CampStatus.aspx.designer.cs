public partial class CampStatus {
    
    /// <summary>
    /// gvCampaigns control.
    /// </summary>
    protected global::System.Web.UI.WebControls.GridView gvCampaigns;
    
    /// <summary>
    /// lnkNewCampaign control.
    /// </summary>
    protected global::System.Web.UI.WebControls.LinkButton lnkNewCampaign;
}
