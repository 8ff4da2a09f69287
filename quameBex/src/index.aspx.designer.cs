public partial class index {
    
    /// <summary>
    /// idMultiView control.
    /// </summary>
    protected global::System.Web.UI.WebControls.MultiView idMultiView;
    
    /// <summary>
    /// idLoginView control.
    /// </summary>
    protected global::System.Web.UI.WebControls.View idLoginView;
    
    /// <summary>
    /// lblUserName control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblUserName;
    
    /// <summary>
    /// txtUser control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtUser;
    
    /// <summary>
    /// lblPassword control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblPassword;
    
    /// <summary>
    /// txtPwd control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtPwd;
    
    /// <summary>
    /// btnLogin control.
    /// </summary>
    protected global::System.Web.UI.WebControls.ImageButton btnLogin;
    
    /// <summary>
    /// idLoadLicenseView control.
    /// </summary>
    protected global::System.Web.UI.WebControls.View idLoadLicenseView;
    
    /// <summary>
    /// idLicenceUpdate control.
    /// </summary>
    protected global::System.Web.UI.WebControls.FileUpload idLicenceUpdate;
    
    /// <summary>
    /// lblError control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblError;
}
