public partial class BannersPreview {
    
    /// <summary>
    /// lstBanners control.
    /// </summary>
    protected global::System.Web.UI.WebControls.DataList lstBanners;
    
    /// <summary>
    /// FileUpload1 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.FileUpload FileUpload1;
    
    /// <summary>
    /// btnUpload control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnUpload;
    
    /// <summary>
    /// lblBannerSizeLimit control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblBannerSizeLimit;
    
    /// <summary>
    /// lblStatus control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblStatus;
}
