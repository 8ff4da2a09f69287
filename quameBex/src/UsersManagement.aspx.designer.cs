public partial class UsersManagementP {
    
    /// <summary>
    /// pnlUserManagement control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Panel pnlUserManagement;
    
    /// <summary>
    /// txtAdminPass control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtAdminPass;
    
    /// <summary>
    /// txtUserPass control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtUserPass;
    
    /// <summary>
    /// lnkSave control.
    /// </summary>
    protected global::System.Web.UI.WebControls.LinkButton lnkSave;
    
    /// <summary>
    /// lblDebug control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblDebug;
    
    /// <summary>
    /// pnlAllOkMessage control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Panel pnlAllOkMessage;
    
    /// <summary>
    /// lblAllOk control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblAllOk;
}
