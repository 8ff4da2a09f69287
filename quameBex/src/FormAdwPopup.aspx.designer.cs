public partial class FormAdwPopup {
    
    /// <summary>
    /// txtTitle control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtTitle;
    
    /// <summary>
    /// lblCntTitle control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblCntTitle;
    
    /// <summary>
    /// txtFirst control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtFirst;
    
    /// <summary>
    /// lblCnt1 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblCnt1;
    
    /// <summary>
    /// txtSecond control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtSecond;
    
    /// <summary>
    /// lblCnt2 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblCnt2;
    
    /// <summary>
    /// txtLink control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtLink;
    
    /// <summary>
    /// lblCntLink control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblCntLink;
}
