public partial class soldelixMasterPage {
    
    /// <summary>
    /// DemoMessage control.
    /// </summary>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl DemoMessage;
}
