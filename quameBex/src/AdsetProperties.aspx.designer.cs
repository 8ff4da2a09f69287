public partial class AdsetProperties_ {
    
    /// <summary>
    /// lstBannerTypes control.
    /// </summary>
    protected global::System.Web.UI.WebControls.DropDownList lstBannerTypes;
    
    /// <summary>
    /// lstPositions control.
    /// </summary>
    protected global::System.Web.UI.WebControls.DropDownList lstPositions;
    
    /// <summary>
    /// rbOne control.
    /// </summary>
    protected global::System.Web.UI.WebControls.RadioButton rbOne;
    
    /// <summary>
    /// imgrbone control.
    /// </summary>
    protected global::System.Web.UI.HtmlControls.HtmlImage imgrbone;
    
    /// <summary>
    /// rbTwo control.
    /// </summary>
    protected global::System.Web.UI.WebControls.RadioButton rbTwo;
    
    /// <summary>
    /// imgrbtwo control.
    /// </summary>
    protected global::System.Web.UI.HtmlControls.HtmlImage imgrbtwo;
    
    /// <summary>
    /// rbThree control.
    /// </summary>
    protected global::System.Web.UI.WebControls.RadioButton rbThree;
    
    /// <summary>
    /// imgrbthree control.
    /// </summary>
    protected global::System.Web.UI.HtmlControls.HtmlImage imgrbthree;
    
    /// <summary>
    /// lblItem11 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblItem11;
    
    /// <summary>
    /// btnAddEdit11 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.ImageButton btnAddEdit11;
    
    /// <summary>
    /// btnDelete11 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.ImageButton btnDelete11;
    
    /// <summary>
    /// lblLinkUrl11 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblLinkUrl11;
    
    /// <summary>
    /// txtLinkUrl1 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtLinkUrl1;
    
    /// <summary>
    /// lstLinkType11 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.DropDownList lstLinkType11;
    
    /// <summary>
    /// lblItem1 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblItem1;
    
    /// <summary>
    /// btnAddEdit1 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.ImageButton btnAddEdit1;
    
    /// <summary>
    /// btnDelete1 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.ImageButton btnDelete1;
    
    /// <summary>
    /// lblLinkUrl1 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblLinkUrl1;
    
    /// <summary>
    /// txtLinkUrl control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtLinkUrl;
    
    /// <summary>
    /// lstLinkType1 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.DropDownList lstLinkType1;
    
    /// <summary>
    /// lblItem2 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblItem2;
    
    /// <summary>
    /// btnAddEdit2 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.ImageButton btnAddEdit2;
    
    /// <summary>
    /// btnDelete2 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.ImageButton btnDelete2;
    
    /// <summary>
    /// lblLinkUrl2 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblLinkUrl2;
    
    /// <summary>
    /// txtLinkUrl2 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtLinkUrl2;
    
    /// <summary>
    /// lstLinkType2 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.DropDownList lstLinkType2;
    
    /// <summary>
    /// lblItem3 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblItem3;
    
    /// <summary>
    /// btnAddEdit3 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.ImageButton btnAddEdit3;
    
    /// <summary>
    /// btnDelete3 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.ImageButton btnDelete3;
    
    /// <summary>
    /// lblLinkUrl3 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblLinkUrl3;
    
    /// <summary>
    /// txtLinkUrl3 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtLinkUrl3;
    
    /// <summary>
    /// lstLinkType3 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.DropDownList lstLinkType3;
    
    /// <summary>
    /// ImageButton1 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.ImageButton ImageButton1;
    
    /// <summary>
    /// idBack control.
    /// </summary>
    protected global::System.Web.UI.WebControls.ImageButton idBack;
    
    /// <summary>
    /// btnOK control.
    /// </summary>
    protected global::System.Web.UI.WebControls.ImageButton btnOK;
    
    /// <summary>
    /// btnCont control.
    /// </summary>
    protected global::System.Web.UI.WebControls.ImageButton btnCont;
    
    /// <summary>
    /// lblSizeChecking control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblSizeChecking;
}
