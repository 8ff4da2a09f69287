public partial class TestEMail {
    
    /// <summary>
    /// txtEMail control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtEMail;
    
    /// <summary>
    /// lblStatus control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblStatus;
}
