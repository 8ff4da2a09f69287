public partial class DefCamp {
    
    /// <summary>
    /// txtName control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtName;
    
    /// <summary>
    /// txtDescription control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtDescription;
    
    /// <summary>
    /// ddlTarget control.
    /// </summary>
    protected global::System.Web.UI.WebControls.DropDownList ddlTarget;
    
    /// <summary>
    /// ddlStatus control.
    /// </summary>
    protected global::System.Web.UI.WebControls.DropDownList ddlStatus;
    
    /// <summary>
    /// txtActiveFrom control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtActiveFrom;
    
    /// <summary>
    /// txtActiveUntil control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtActiveUntil;
    
    /// <summary>
    /// txtMaxSends control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtMaxSends;
    
    /// <summary>
    /// lblError control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblError;
}
