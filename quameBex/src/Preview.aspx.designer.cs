public partial class Preview {
    
    /// <summary>
    /// link1 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.HyperLink link1;
    
    /// <summary>
    /// link2 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.HyperLink link2;
    
    /// <summary>
    /// link3 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.HyperLink link3;
}
