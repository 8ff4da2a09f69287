public partial class Admin {
    
    /// <summary>
    /// txtCustomerId control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtCustomerId;
    
    /// <summary>
    /// txtADDomain control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtADDomain;
    
    /// <summary>
    /// txtDomainUserName control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtDomainUserName;
    
    /// <summary>
    /// txtDomainUserPassword control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtDomainUserPassword;
    
    /// <summary>
    /// txtSMTPServer control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtSMTPServer;
    
    /// <summary>
    /// txtMailFrom control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtMailFrom;
    
    /// <summary>
    /// txtBannerURL control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtBannerURL;
    
    /// <summary>
    /// txtDefBanner control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtDefBanner;
    
    /// <summary>
    /// fupDefBanner control.
    /// </summary>
    protected global::System.Web.UI.WebControls.FileUpload fupDefBanner;
    
    /// <summary>
    /// txtSizeLimit control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtSizeLimit;
    
    /// <summary>
    /// ddlDir control.
    /// </summary>
    protected global::System.Web.UI.WebControls.DropDownList ddlDir;
    
    /// <summary>
    /// ddlLang control.
    /// </summary>
    protected global::System.Web.UI.WebControls.DropDownList ddlLang;
    
    /// <summary>
    /// rbSendReport control.
    /// </summary>
    protected global::System.Web.UI.WebControls.RadioButtonList rbSendReport;
    
    /// <summary>
    /// txtStatSite control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtStatSite;
    
    /// <summary>
    /// chkEnableSignature control.
    /// </summary>
    protected global::System.Web.UI.WebControls.CheckBox chkEnableSignature;
    
    /// <summary>
    /// idEnableRedirectEncoding control.
    /// </summary>
    protected global::System.Web.UI.WebControls.CheckBox idEnableRedirectEncoding;
    
    /// <summary>
    /// idLicenceUpdate control.
    /// </summary>
    protected global::System.Web.UI.WebControls.FileUpload idLicenceUpdate;
    
    /// <summary>
    /// idLicenseCount control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label idLicenseCount;
    
    /// <summary>
    /// btnApply control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnApply;
    
    /// <summary>
    /// btnUpdateList control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnUpdateList;
    
    /// <summary>
    /// lblError control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblError;
}
