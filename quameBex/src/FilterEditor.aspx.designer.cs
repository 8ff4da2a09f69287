public partial class FilterEditor {
    
    /// <summary>
    /// rbFromFilter control.
    /// </summary>
    protected global::System.Web.UI.WebControls.RadioButton rbFromFilter;
    
    /// <summary>
    /// rbToFilter control.
    /// </summary>
    protected global::System.Web.UI.WebControls.RadioButton rbToFilter;
    
    /// <summary>
    /// rbNoFilter control.
    /// </summary>
    protected global::System.Web.UI.WebControls.RadioButton rbNoFilter;
    
    /// <summary>
    /// idSearchHolder control.
    /// </summary>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl idSearchHolder;
    
    /// <summary>
    /// lblSearchFilter control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblSearchFilter;
    
    /// <summary>
    /// txtSearchFilter control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtSearchFilter;
    
    /// <summary>
    /// btnSearchFilter control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnSearchFilter;
    
    /// <summary>
    /// btnUploadEmail control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnUploadEmail;
    
    /// <summary>
    /// tofilterUpload control.
    /// </summary>
    protected global::System.Web.UI.WebControls.FileUpload tofilterUpload;
    
    /// <summary>
    /// btnUpload control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnUpload;
    
    /// <summary>
    /// idListHolder control.
    /// </summary>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl idListHolder;
    
    /// <summary>
    /// lstAvailableItems control.
    /// </summary>
    protected global::System.Web.UI.WebControls.ListBox lstAvailableItems;
    
    /// <summary>
    /// idCotrolsHolder control.
    /// </summary>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl idCotrolsHolder;
    
    /// <summary>
    /// lstDefaultAction control.
    /// </summary>
    protected global::System.Web.UI.WebControls.DropDownList lstDefaultAction;
    
    /// <summary>
    /// lblSelected control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblSelected;
    
    /// <summary>
    /// lstFromSelected control.
    /// </summary>
    protected global::System.Web.UI.WebControls.ListBox lstFromSelected;
    
    /// <summary>
    /// lstToSelected control.
    /// </summary>
    protected global::System.Web.UI.WebControls.ListBox lstToSelected;
    
    /// <summary>
    /// lblError control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblError;
}
