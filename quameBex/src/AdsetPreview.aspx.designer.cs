public partial class AdsetPreview {
    
    /// <summary>
    /// Literal1 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Literal Literal1;
}
