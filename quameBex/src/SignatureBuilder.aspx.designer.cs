public partial class SignatureBuilder {
    
    /// <summary>
    /// pnlFields control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Literal pnlFields;
    
    /// <summary>
    /// txtSignatureXsl control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtSignatureXsl;
    
    /// <summary>
    /// lblErrorReport control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblErrorReport;
    
    /// <summary>
    /// txtSendTestEmailTo control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtSendTestEmailTo;
}
