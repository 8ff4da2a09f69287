using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.IO;
using soltalor.Framework.Helpers;
using quameBex.Users;


/// <summary>
/// Web page for editing sender and recipient address filters, either for the campaign held in
/// session or, in global edit mode, for the global filters, and for growing a shared CSV address
/// book. Page_Load restores filters and updates the CSV store; click handlers save and redirect;
/// PreRender then pushes every list to the browser as JavaScript arrays.
/// </summary>
public class FilterDesigner : quameBex.UI.BaseWebPage, System.Web.SessionState.IRequiresSessionState {
    
    /// <summary>
    /// Created in Page_Load on every request and backed by App_Data/GlobalFilterItems.csv. It stays
    /// null if that construction throws, and ComposeAddressBookDataSet allows for that.
    /// </summary>
    private CSVAddressBookProvider csvProvider;
    
    /// <summary>
    /// Recipient filter for this request: taken from the saved filters on first load and rebuilt
    /// from posted fields on postback. Null means no recipient filtering.
    /// </summary>
    private Selsano.IMDB.Client.FilterInfo recAddressBook;
    
    /// <summary>
    /// Sender counterpart of recAddressBook, filled the same way. Null means every sender is
    /// included.
    /// </summary>
    private Selsano.IMDB.Client.FilterInfo senAddressBook;
    
    public bool importStatus;
    
    protected System.Web.UI.WebControls.FileUpload idABImport;
    
    protected System.Web.UI.WebControls.TextBox idNewAddressBox;
    
    protected System.Web.UI.WebControls.TextBox idCABFilter;
    
    protected System.Web.UI.WebControls.CheckBox idIncludeAllSender;
    
    protected System.Web.UI.WebControls.RadioButton idIncludeSenders;
    
    protected System.Web.UI.WebControls.RadioButton idExcludeSenders;
    
    protected System.Web.UI.WebControls.CheckBox idIncludeAllRecipients;
    
    protected System.Web.UI.WebControls.RadioButton idIncludeRecipients;
    
    protected System.Web.UI.WebControls.RadioButton idExcludeRecipients;
    
    protected System.Web.UI.WebControls.ImageButton idBack;
    
    protected System.Web.UI.WebControls.ImageButton idSave;
    
    protected System.Web.UI.WebControls.ImageButton idContinue;
    
    private static log4net.ILog logger = log4net.LogManager.GetLogger("FilterDesigner");
    
    /// <summary>
    /// True only when the request's query or form values hold globaledit exactly equal to "true".
    /// It routes loading and saving to the global filters instead of the session campaign.
    /// </summary>
    protected bool IsGlobalEditMode {
        get {
            return (this.Page.Request.Params["globaledit"] == "true");
        }
    }
    
    /// <summary>
    /// Stored under the same session key as CampaignAdsets.Campaign, so both pages work on one
    /// in-progress campaign object.
    /// </summary>
    protected Selsano.IMDB.Client.CampaignInfo Campaign {
        get {
            return (this.Session["ActiveCampaign"] as Selsano.IMDB.Client.CampaignInfo);
        }
        set {
            this.Session["ActiveCampaign"] = value;
        }
    }
    
    public string CampaignName {
        get {
            if ((this.Campaign == null)) {
                return "New Campaign";
            }
            else {
                return this.Campaign.Name;
            }
        }
    }
    
    /// <summary>
    /// Reused by ComposeAddressBookDataSet, which clears and refills it each time before it becomes
    /// the client-side addressBook array.
    /// </summary>
    private Selsano.IMDB.Client.FilterInfo addressBook = new Selsano.IMDB.Client.FilterInfo();
    
    public FilterDesigner() {
        // Registering the client arrays in PreRender means they are built after postback click
        // handlers have run, not during Page_Load.
        this.PreRender += new System.EventHandler(this.FilterDesigner_PreRender);
    }
    
    protected void Page_Load(object sender, EventArgs e) {
        this.Title = "Filter Editor";
        soldelixMasterPage master = (this.Master as soldelixMasterPage);
        master.RightBGPath = "6.gif";
        master.LeftBGPath = "6big.gif";
        // First load reads the stored filters. A postback rebuilds them from the hidden fields and
        // radio/checkbox state the browser posted, so the user's unsaved edits survive the round
        // trip.
        if (!this.Page.IsPostBack) {
            this.LoadSavedFilters();
        }
        else {
            senAddressBook = GetSenderFilterFromRequest();
            recAddressBook = GetRecipientFilterFromRequest();
        }
        try {
            // Any exception here, from creating the provider or from updating it, is logged and
            // swallowed, so the page still renders with whatever address book can be built.
            csvProvider = new CSVAddressBookProvider(this.Page.MapPath("~/App_Data/GlobalFilterItems.csv"));
            this.UpdateAddressBook();
        }
        catch (Exception ex) {
            logger.Error("Page_Load:Fail to Load or update AddressBook", ex);
        }
    }
    
    private void FilterDesigner_PreRender(object sender, EventArgs e) {
        // Order does not matter between these three; each registers an independent JavaScript
        // array declaration.
        this.RegisterAddressBook();
        this.RegisterRecipientList();
        this.RegisterSendersList();
        // stub for following operations 
        this.Page.ClientScript.RegisterHiddenField("idRecipients", "");
        this.Page.ClientScript.RegisterHiddenField("idSenders", "");
        
        bool hasSenderFilter = ((this.senAddressBook != null)
                    && (this.senAddressBook.Items.Count != 0));
        // With no sender filter, "include all" is checked and both radios render disabled. Exclude
        // ends up checked because include is false.
        this.idIncludeAllSender.Checked = !hasSenderFilter;
        // DefaultAction Deny maps to the "include listed senders" radio, the reverse of the
        // mapping in GetSenderFilterFromRequest. For example, a saved filter with two items and
        // Deny checks include and unchecks exclude.
        this.idIncludeSenders.Checked = (hasSenderFilter
                    && (this.senAddressBook.DefaultAction == Selsano.IMDB.Client.DefaultActions.Deny));
        if (!hasSenderFilter) {
            this.idIncludeSenders.InputAttributes.Add("disabled", "true");
            this.idExcludeSenders.InputAttributes.Add("disabled", "true");
        }
        this.idExcludeSenders.Checked = !this.idIncludeSenders.Checked;
        // Client script runs when the box is clicked: checking "include all" disables both radios
        // and the senders list, and unchecking enables them again.
        this.idIncludeAllSender.Attributes.Add("onclick", string.Format("toggleEnable(getById('{0}'),!this.checked);toggleEnable(getById('{1}'),!this.checked);toggleEnable(getById('{2}'),!this.checked);", this.idIncludeSenders.ClientID, this.idExcludeSenders.ClientID, "idSendersList"));
        
        bool hasRecipientFilter = ((this.recAddressBook != null)
                    && (this.recAddressBook.Items.Count != 0));
        // Recipient side follows the same rules as the sender block above: no filter or zero items
        // means include-all is checked and the radios are disabled.
        this.idIncludeAllRecipients.Checked = !hasRecipientFilter;
        this.idIncludeRecipients.Checked = (hasRecipientFilter
                    && (this.recAddressBook.DefaultAction == Selsano.IMDB.Client.DefaultActions.Deny));
        if (!hasRecipientFilter) {
            this.idIncludeRecipients.InputAttributes.Add("disabled", "true");
            this.idExcludeRecipients.InputAttributes.Add("disabled", "true");
        }
        this.idExcludeRecipients.Checked = !this.idIncludeRecipients.Checked;
        // The list element id is passed exactly as written and must match the client-side element.
        this.idIncludeAllRecipients.Attributes.Add("onclick", string.Format("toggleEnable(getById('{0}'),!this.checked);toggleEnable(getById('{1}'),!this.checked);toggleEnable(getById('{2}'),!this.checked);", this.idIncludeRecipients.ClientID, this.idExcludeRecipients.ClientID, "idRescipientsList"));
    }
    
    private void ComposeAddressBookDataSet() {
        // Starts from every stored CSV entry, or from none when Page_Load could not create the
        // provider. An entry is classed as Email when it contains '@' and as Domain otherwise.
        string[] csvAddresses = ((this.csvProvider != null) ? this.csvProvider.Find("*") : new string[0]);
        // Clearing first keeps repeated calls from stacking duplicate entries within one request.
        this.addressBook.Items.Clear();
        Selsano.IMDB.Client.FilterItem newItem;
        foreach (string item in csvAddresses) {
            newItem = new Selsano.IMDB.Client.FilterItem();
            newItem.Value = item;
            newItem.Type = (item.Contains("@")
                        ? Selsano.IMDB.Client.FilterItemTypes.ExternalUser
                        : Selsano.IMDB.Client.FilterItemTypes.ExternalDomain);
            this.addressBook.Items.Add(newItem);
        }
        Selsano.IMDB.Client.SelsanoConfigurationInfo configuration;
        string domain;
        string domainUserName;
        string domainPasswordName;
        string searchFilter;
        Selsano.DirectoryServices.IDirectoryServices directoryServices;
        try {
            configuration = AdminOperations.Configuration;
            domain = configuration.Domain;
            domainUserName = configuration.DomainUserName;
            domainPasswordName = configuration.DomainPassword;
            searchFilter = this.idCABFilter.Text.Trim();
            // Directory search runs only when domain, user name, password and the typed search
            // text are all non-empty. Otherwise only the CSV entries are offered.
            if ((!string.IsNullOrEmpty(domain)
                        && (!string.IsNullOrEmpty(domainUserName)
                        && (!string.IsNullOrEmpty(domainPasswordName)
                        && !string.IsNullOrEmpty(searchFilter))))) {
                directoryServices = new Selsano.DirectoryServices.ActiveDirectoryServices(domain, domainUserName, domainPasswordName);
                // Forces a prefix search. For example, "jo" becomes "jo*", and "jo*" stays
                // unchanged.
                searchFilter = (searchFilter.EndsWith("*")
                            ? searchFilter
                            : (searchFilter + "*"));
                // Directory results are appended after the CSV entries, so the same address can
                // appear twice. No de-duplication is done.
                foreach (Selsano.IMDB.Client.FilterItem foundItem in directoryServices.Search(searchFilter)) {
                    this.addressBook.Items.Add(foundItem);
                }
            }
        }
        catch (Exception ex) {
            // A failed directory lookup is logged and leaves the CSV-derived items in addressBook
            // untouched.
            logger.Error("Fail to load AB from AD", ex);
        }
    }
    
    private void UpdateAddressBook() {
        char[] slicers = ";,\r\n".ToCharArray();
        // Split keeps empty segments, and those are passed to csvProvider.Add like any other
        // entry.
        string[] newAddresses = this.idNewAddressBox.Text.Split(slicers);
        this.UpdateAddressBook(newAddresses);
        // Uploaded files are read only when the extension is .csv, compared case-insensitively
        // through ToLower. The whole file is split with the same separators as the text box.
        if ((this.idABImport.HasFile
                    && (Path.GetExtension(this.idABImport.FileName).ToLower() == ".csv"))) {
            string fileData;
            using (StreamReader reader = new StreamReader(this.idABImport.PostedFile.InputStream)) {
                fileData = reader.ReadToEnd();
            }
            string[] fileAddresses = fileData.Split(slicers);
            this.UpdateAddressBook(fileAddresses);
        }
        // Every address currently in the posted sender and recipient filters is also written to
        // the CSV store, so addresses used in filters reappear in the address book.
        UpdateAddressBook(senAddressBook);
        UpdateAddressBook(recAddressBook);
    }
    
    /// <summary>
    /// Adds each entry, then commits once. This relies on csvProvider being non-null; a null
    /// provider throws, which Page_Load's catch logs.
    /// </summary>
    private void UpdateAddressBook(string[] addresses) {
        foreach (string item in addresses) {
            this.csvProvider.Add(item);
        }
        this.csvProvider.AcceptChanges();
    }
    
    private void UpdateAddressBook(Selsano.IMDB.Client.FilterInfo filterInfo) {
        // Null means that side has no filter, so there is nothing to store.
        if ((filterInfo == null)) {
            return;
        }
        foreach (Selsano.IMDB.Client.FilterItem item in filterInfo.Items) {
            this.csvProvider.Add(item.Value);
        }
        this.csvProvider.AcceptChanges();
    }
    
    private string[] GetRecipientAddressesFromRequest() {
        if (string.IsNullOrEmpty(this.Request.Params["idRecipients"])) {
            return new string[0];
        }
        // Doubled separators are collapsed once, and leading and trailing ones are removed. For
        // example, "a;;b;" becomes "a;b;", then "a;b", then ["a","b"]. Only one Replace pass runs,
        // so ";;;" still leaves an empty entry.
        string idRecipientsString = this.Request.Params["idRecipients"].Replace(";;", ";").Trim(";".ToCharArray());
        return idRecipientsString.Split(";".ToCharArray());
    }
    
    private string[] GetSenderAddressesFromRequest() {
        // Missing or empty field gives an empty array, which GetSenderFilterFromRequest treats as
        // no filter.
        if (string.IsNullOrEmpty(this.Request.Params["idSenders"])) {
            return new string[0];
        }
        string idSendersString = this.Request.Params["idSenders"].Replace(";;", ";").Trim(";".ToCharArray());
        return idSendersString.Split(";".ToCharArray());
    }
    
    private void RegisterAddressBook() {
        // The address book is recomposed on every render, so it reflects entries just stored by
        // UpdateAddressBook and the current search text.
        this.ComposeAddressBookDataSet();
        string[] addressBookItems = this.ToJS2DArrayElements(this.addressBook);
        this.Register2DArray("addressBook", addressBookItems);
    }
    
    private void RegisterSendersList() {
        string[] sendersItems = this.ToJS2DArrayElements(this.senAddressBook);
        this.Register2DArray("senders", sendersItems);
    }
    
    private void RegisterRecipientList() {
        string[] recipientsItems = this.ToJS2DArrayElements(this.recAddressBook);
        this.Register2DArray("recipients", recipientsItems);
    }
    
    /// <summary>
    /// Each entry becomes a "'display','value'" pair of JavaScript string literals for
    /// Register2DArray. A null filter yields an empty array, which renders as an empty JavaScript
    /// array.
    /// </summary>
    private string[] ToJS2DArrayElements(Selsano.IMDB.Client.FilterInfo filterInfo) {
        if ((filterInfo == null)) {
            return new string[0];
        }
        System.Collections.ArrayList itemsList = new System.Collections.ArrayList();
        FilterListItem uiItem;
        foreach (Selsano.IMDB.Client.FilterItem item in filterInfo.Items) {
            uiItem = new FilterListItem();
            uiItem.Name = item.Value;
            uiItem.Type = item.Type;
            // Both parts are escaped so the literal cannot break out of its quotes or the
            // surrounding script block.
            itemsList.Add(string.Format("'{0}','{1}'", EncodeJSString(uiItem.ToString()), EncodeJSString(uiItem.ToValue())));
        }
        // The whole formatted pair is what gets passed to SortStrings, so any ordering depends on
        // the leading display text.
        return CollectionHelpers.SortStrings(CollectionHelpers.ArrayListToStringArray(itemsList));
    }
    
    private static string EncodeJSString(string value) {
        if ((value == null)) {
            return string.Empty;
        }
        System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
        foreach (char c in value) {
            if (((c < ' ') || (c == '\'') || (c == '"') || (c == '\\') || (c == '<') || (c == '>') || (c == '&') || (c == '\u2028') || (c == '\u2029'))) {
                sb.AppendFormat("\\u{0:x4}", (int)c);
            }
            else {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }
    
    /// <summary>
    /// Wraps each pair in brackets and joins them with commas. For example, "'a','b'" and "'c','d'"
    /// become "['a','b'],['c','d']", which RegisterArrayDeclaration emits as a declared array of
    /// two-element arrays. Items must already be escaped.
    /// </summary>
    private void Register2DArray(string name, string[] array) {
        string arrayResult = string.Empty;
        foreach (string item in array) {
            arrayResult += string.Format("[{0}],", item);
        }
        arrayResult = arrayResult.TrimEnd(",".ToCharArray());
        this.Page.ClientScript.RegisterArrayDeclaration(name, arrayResult);
    }
    
    protected void idBack_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
        // if flow is started from book campaigns - redirect to admin page
        if (this.IsGlobalEditMode) {
            this.Response.Redirect("Admin.aspx");
            return;
        }
        // redirect to campaign page
        this.Response.Redirect("CampaignAdsets.aspx");
    }
    
    protected void idSave_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
        // Filters are written before the campaign is persisted, so the stored campaign includes
        // them.
        this.SaveFilters();
        // With no campaign in session there is nothing to store. This covers global edit mode,
        // where SaveFilters already wrote global filters.
        if (this.Campaign == null) {
            this.Response.Redirect("Admin.aspx");
            return;
        }
        try {
            // An ID below 1 is treated as not yet stored, so the campaign is created; otherwise
            // the existing one is updated.
            if (this.Campaign.ID < 1) {
                IMDBFactory.CampaignServices.CreateCampaign(this.Campaign);
            }
            else {
                IMDBFactory.CampaignServices.UpdateCampaign(this.Campaign);
            }
            // Session is cleared only after a successful create or update. On failure the campaign
            // stays in session, the error is logged, and the redirect still happens.
            this.Campaign = null;
        }
        catch (Exception x) {
            logger.Error("Campaign save failed: ", x);
        }
        this.Response.Redirect("CampStatus.aspx");
    }
    protected void idContinue_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
        // In campaign mode this only updates the session object. Nothing is persisted before
        // moving on to the test e-mail page.
        this.SaveFilters();
        this.Response.Redirect("TestEMail.aspx");
    }
    
    private void SaveFilters() {
        // Users of any type other than User leave without saving, and the caller's redirect still
        // proceeds.
        if ((UsersManager.ActiveUserType != UserType.User)) {
            return;
        }
        if (this.IsGlobalEditMode) {
            // if global mode - save filters via server
            this.SaveGlobalFilters();
            return;
        }
        // if it's part of the campaign creation flow, just save the filters in a campaign object
        SaveCampaignFilters();
    }
    
    private void SaveGlobalFilters() {
        // Filters are read again from the posted fields, not from senAddressBook or
        // recAddressBook. Either argument may be null when that side includes everyone.
        Selsano.IMDB.Client.FilterInfo senFilterInfo = GetSenderFilterFromRequest();
        Selsano.IMDB.Client.FilterInfo recFilterInfo = GetRecipientFilterFromRequest();
        IMDBFactory.CampaignServices.SetGlobalFilters(senFilterInfo, recFilterInfo);
    }
    
    private void SaveCampaignFilters() {
        // Without a session campaign there is nothing to attach filters to, and the posted filters
        // are dropped.
        if ((this.Campaign == null)) {
            return;
        }
        Selsano.IMDB.Client.FilterInfo senFilterInfo = GetSenderFilterFromRequest();
        Selsano.IMDB.Client.FilterInfo recFilterInfo = GetRecipientFilterFromRequest();
        // save to campaign
        this.Campaign.Filters.Clear();
        if ((senFilterInfo != null)) {
            this.Campaign.Filters.Add(senFilterInfo);
        }
        if ((recFilterInfo != null)) {
            this.Campaign.Filters.Add(recFilterInfo);
        }
    }
    
    private Selsano.IMDB.Client.FilterInfo GetSenderFilterFromRequest() {
        string[] senArray = this.GetSenderAddressesFromRequest();
        // No posted addresses, or "include all" checked, means no sender filter. The method
        // returns null, not an empty filter.
        if (((senArray.Length == 0) 
                    || this.idIncludeAllSender.Checked)) {
            return null;
        }
        // Include checked gives DefaultAction Deny, meaning only the listed senders pass; exclude
        // gives Allow. The same mapping is undone in FilterDesigner_PreRender.
        Selsano.IMDB.Client.DefaultActions senAction = (this.idIncludeSenders.Checked
                    ? Selsano.IMDB.Client.DefaultActions.Deny
                    : Selsano.IMDB.Client.DefaultActions.Allow);
        Selsano.IMDB.Client.FilterInfo senFilter = this.ToFilterInfo(senArray, senAction);
        // ToFilterInfo always returns a FromFilter, so the type is set here explicitly. The
        // recipient version sets ToFilter.
        senFilter.Type = Selsano.IMDB.Client.FilterTypes.FromFilter;
        return senFilter;
    }
    
    private Selsano.IMDB.Client.FilterInfo GetRecipientFilterFromRequest() {
        string[] recArray = this.GetRecipientAddressesFromRequest();
        if (((recArray.Length == 0) 
                    || this.idIncludeAllRecipients.Checked)) {
            return null;
        }
        Selsano.IMDB.Client.DefaultActions recAction = (this.idIncludeRecipients.Checked
                    ? Selsano.IMDB.Client.DefaultActions.Deny
                    : Selsano.IMDB.Client.DefaultActions.Allow);
        Selsano.IMDB.Client.FilterInfo recFilter = this.ToFilterInfo(recArray, recAction);
        recFilter.Type = Selsano.IMDB.Client.FilterTypes.ToFilter;
        return recFilter;
    }
    
    /// <summary>
    /// Builds a filter from posted client values. Each value is decoded by FilterListItem.FromValue
    /// into name and type, the reverse of ToValue in ToJS2DArrayElements. The type defaults to
    /// FromFilter and callers override it as needed.
    /// </summary>
    private Selsano.IMDB.Client.FilterInfo ToFilterInfo(string[] addresses, Selsano.IMDB.Client.DefaultActions defaultAction) {
        Selsano.IMDB.Client.FilterInfo result = new Selsano.IMDB.Client.FilterInfo();
        result.Type = Selsano.IMDB.Client.FilterTypes.FromFilter;
        result.DefaultAction = defaultAction;
        Selsano.IMDB.Client.FilterItem newItem;
        FilterListItem uiItem;
        foreach (string item in addresses) {
            newItem = new Selsano.IMDB.Client.FilterItem();
            uiItem = FilterListItem.FromValue(item);
            newItem.Value = uiItem.Name;
            newItem.Type = uiItem.Type;
            result.Items.Add(newItem);
        }
        return result;
    }
    
    /// <summary>
    /// Only the first FromFilter and the first ToFilter found are kept; any further filters of
    /// those types are ignored. If nothing is found, both sides end up null.
    /// </summary>
    private void LoadSavedFilters() {
        Selsano.IMDB.Client.FilterInfo senFilter = null;
        Selsano.IMDB.Client.FilterInfo recFilter = null;
        System.Collections.Generic.List<Selsano.IMDB.Client.FilterInfo> filters = new System.Collections.Generic.List<Selsano.IMDB.Client.FilterInfo>();
        if (this.IsGlobalEditMode) {
            Selsano.IMDB.Client.FilterInfo[] globalFilters = IMDBFactory.CampaignServices.GetGlobalFilters();
            filters.AddRange(globalFilters);
        }
        else if (((this.Campaign != null) 
                    && ((this.Campaign.Filters != null) 
                    && (this.Campaign.Filters.Count > 0)))) {
            // Assigns the campaign's own list, not a copy. The loop below only reads it.
            filters = this.Campaign.Filters;
        }
        foreach (Selsano.IMDB.Client.FilterInfo filter in filters) {
            if (((filter.Type == Selsano.IMDB.Client.FilterTypes.FromFilter) 
                        && (senFilter == null))) {
                senFilter = filter;
            }
            else if (((filter.Type == Selsano.IMDB.Client.FilterTypes.ToFilter) 
                        && (recFilter == null))) {
                recFilter = filter;
            }
        }
        this.senAddressBook = senFilter;
        this.recAddressBook = recFilter;
    }
    
    /// <summary>
    /// Typed shortcuts to the request's profile and application objects. The casts throw if those
    /// objects are of other types.
    /// </summary>
    protected System.Web.Profile.DefaultProfile Profile {
        get {
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    protected ASP.global_asax ApplicationInstance {
        get {
            return ((ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }
}

/// <summary>
/// Client-script helper that declares a one-dimensional JavaScript array of escaped strings. It is
/// separate from FilterDesigner's two-dimensional Register2DArray.
/// </summary>
public class JSHelper {
    
    public static void RegisterArray(System.Web.UI.Page page, string name, string[] array) {
        string arrayResult = string.Empty;
        foreach (string item in array) {
            arrayResult += string.Format("'{0}',", EncodeJSString(item));
        }
        arrayResult = arrayResult.TrimEnd(",".ToCharArray());
        page.ClientScript.RegisterArrayDeclaration(name, arrayResult);
    }
    
    private static string EncodeJSString(string value) {
        if ((value == null)) {
            return string.Empty;
        }
        System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
        foreach (char c in value) {
            if (((c < ' ') || (c == '\'') || (c == '"') || (c == '\\') || (c == '<') || (c == '>') || (c == '&') || (c == '\u2028') || (c == '\u2029'))) {
                sb.AppendFormat("\\u{0:x4}", (int)c);
            }
            else {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }
}

/// <summary>
/// Page that lists the ad sets of the session campaign in a grid and lets the user preview, edit or
/// delete them, add new ones, or save the campaign.
/// </summary>
public class CampaignAdsets : quameBex.UI.BaseWebPage, System.Web.SessionState.IRequiresSessionState {
    
    protected System.Web.UI.WebControls.Button btnNewBanner;
    
    protected System.Web.UI.WebControls.Label lblexist;
    
    protected System.Web.UI.HtmlControls.HtmlGenericControl divexis;
    
    protected System.Web.UI.WebControls.GridView gvAdsets;
    
    protected System.Web.UI.WebControls.ImageButton btnBack;
    
    protected System.Web.UI.WebControls.ImageButton btnSave;
    
    protected System.Web.UI.WebControls.ImageButton btnCont;
    
    protected System.Web.UI.WebControls.Label lblDebug;
    
    private static log4net.ILog logger = log4net.LogManager.GetLogger("CampaignAdsets");
    
    public string CampaignName {
        get {
            if ((this.Campaign == null)) {
                return "New Campaign";
            }
            else {
                return this.Campaign.Name;
            }
        }
    }
    
    protected void Page_Load(object sender, EventArgs e) {
        this.Title = "Campaign Packages";
        soldelixMasterPage master = (this.Master as soldelixMasterPage);
        master.RightBGPath = "4.gif";
        master.LeftBGPath = "4big.gif";
        // Hidden by default on every request; FillList shows it only when the grid has rows.
        lblexist.Visible = false;
        // On postback the grid restores itself from view state. FillList runs again only after a
        // deletion or a page change.
        if (!this.IsPostBack) {
            this.FillList();
        }
    }
    
    protected override void InitializeCulture() {
        // Takes the application-wide Culture value. When it is missing or empty the thread keeps
        // its default cultures.
        string culture = ((string)(Application["Culture"]));
        if (((culture != null) 
                    && (culture != ""))) {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(culture);
            // CreateSpecificCulture turns a neutral name such as "fr" into a specific culture, so
            // number and date formatting has concrete rules.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(culture);
        }
    }
    
    /// <summary>
    /// Same session key as FilterDesigner.Campaign. Setting it to null ends the in-progress
    /// campaign for both pages.
    /// </summary>
    protected Selsano.IMDB.Client.CampaignInfo Campaign {
        get {
            return (Session["ActiveCampaign"] as Selsano.IMDB.Client.CampaignInfo);
        }
        set {
            Session["ActiveCampaign"] = value;
        }
    }
    
    private void FillList() {
        // With no campaign or no ad list the grid is not rebound, so its current contents stay.
        if (((this.Campaign == null) 
                    || (this.Campaign.Ads == null))) {
            this.lblexist.Visible = false;
            return;
        }
        DataTable table = new DataTable();
        table.Columns.Add("id", typeof(int));
        table.Columns.Add("adsPerMail", typeof(int));
        table.Columns.Add("position", typeof(string));
        table.Columns.Add("type", typeof(string));
        string position;
        string bannerType;
        DataRow row;
        // Each ad becomes one row. The row's id is its 1-based position in Campaign.Ads, and the
        // grid handlers subtract 1 to get back to the list index.
        foreach (Selsano.IMDB.Client.AdsetInfo ad in this.Campaign.Ads) {
            position = "";
            switch (ad.AdPosition) {
                case Selsano.IMDB.Client.AdPositions.Bottom:
                    position = Resources.MultiLang.LiteralBottom;
                    break;
                case Selsano.IMDB.Client.AdPositions.Top:
                    position = Resources.MultiLang.LiteralTop;
                    break;
                case Selsano.IMDB.Client.AdPositions.Left:
                    position = Resources.MultiLang.LiteralLeft;
                    break;
                // Any position other than Bottom, Top or Left is shown as Right.
                default:
                    position = Resources.MultiLang.LiteralRight;
                    break;
            }
            switch (ad.BannerType) {
                case Selsano.IMDB.Client.BannerTypes.AdText:
                    bannerType = Resources.MultiLang.AdTypeAdText;
                    break;
                case Selsano.IMDB.Client.BannerTypes.LinkedBanner:
                    bannerType = Resources.MultiLang.AdTypeAdLinkedBanner;
                    break;
                // Any banner type other than AdText or LinkedBanner is shown as embedded.
                default:
                    bannerType = Resources.MultiLang.AdTypeEmbededBanner;
                    break;
            }
            row = table.NewRow();
            // IndexOf searches from the start, so an ad object that appears twice in the list gets
            // the first position for both rows.
            row["id"] = (this.Campaign.Ads.IndexOf(ad) + 1);
            row["adsPerMail"] = ad.AdsPerMail;
            row["position"] = position;
            row["type"] = bannerType;
            table.Rows.Add(row);
        }
        if ((table.Rows.Count > 0)) {
            this.lblexist.Visible = true;
        }
        gvAdsets.DataSource = table;
        gvAdsets.DataBind();
    }
    
    protected void gvAdsets_RowCommand(object sender, System.Web.UI.WebControls.GridViewCommandEventArgs e) {
        int id = -1;
        try {
            // CommandArgument holds the grid row index set in gvAdsets_RowCreated. Cell 0 holds
            // the 1-based id, so a row showing 3 previews Campaign.Ads[2]. Parse errors end the
            // command silently.
            int row = int.Parse(e.CommandArgument.ToString());
            id = int.Parse(gvAdsets.Rows[row].Cells[0].Text);
            id -= 1;
        }
        catch {
            return;
        }
        if (e.CommandName == "preview") {
            this.PreviewAdset(id);
        }
    }
    
    private void DeleteAdSet(Selsano.IMDB.Client.AdsetInfo ai) {
        // Removal shifts later ads down by one, so FillList rebinds at once and the displayed ids
        // match list positions again.
        this.Campaign.Ads.Remove(ai);
        this.FillList();
    }
    
    private void EditAdSet(Selsano.IMDB.Client.AdsetInfo ai) {
        // AdsetProperties.aspx finds the ad to edit through this session key.
        this.Session["CurrentCampaignAd"] = ai;
        this.Response.Redirect("AdsetProperties.aspx");
    }
    
    private void PreviewAdset(int id) {
        Selsano.IMDB.Client.AdsetInfo ai = this.Campaign.Ads[id];
        this.Session["CurrentCampaignAd"] = ai;
        // The preview window reads the ad from the CurrentCampaignAd session key set just above.
        // The script runs when the page reloads in the browser.
        this.ClientScript.RegisterStartupScript(this.GetType(), "ShowAdsetPreview", "window.open(\"AdsetPreview.aspx\",\"_blank\");", true);
    }
    
    protected void gvAdsets_RowCreated(object sender, GridViewRowEventArgs e) {
        if ((e.Row.RowType == DataControlRowType.DataRow)) {
            // Assumes cells 4, 5 and 6 each hold a LinkButton as their first control. Any other
            // layout throws during row creation.
            System.Web.UI.WebControls.LinkButton linkEdit = ((System.Web.UI.WebControls.LinkButton)(e.Row.Cells[4].Controls[0]));
            System.Web.UI.WebControls.LinkButton linkDelete = ((System.Web.UI.WebControls.LinkButton)(e.Row.Cells[5].Controls[0]));
            System.Web.UI.WebControls.LinkButton linkPreview = ((System.Web.UI.WebControls.LinkButton)(e.Row.Cells[6].Controls[0]));
            // The row index is stored on each link so gvAdsets_RowCommand can find the row again
            // after postback.
            linkEdit.CommandArgument = e.Row.RowIndex.ToString();
            linkDelete.CommandArgument = e.Row.RowIndex.ToString();
            linkPreview.CommandArgument = e.Row.RowIndex.ToString();
        }
    }
    
    private void CreateNewAdset() {
        // Clearing the key tells the properties page there is no existing ad to edit.
        this.Session["CurrentCampaignAd"] = null;
        this.Response.Redirect("AdsetProperties.aspx");
    }
    
    /// <summary>
    /// Linear search by the ad's Id property, not by list position. Returns null when no ad
    /// matches.
    /// </summary>
    private Selsano.IMDB.Client.AdsetInfo GetCampaignAdset(int adsetId) {
        foreach (Selsano.IMDB.Client.AdsetInfo ai in this.Campaign.Ads) {
            if ((ai.Id == adsetId)) {
                return ai;
            }
        }
        return null;
    }
    
    protected void btnBack_Click(object sender, System.EventArgs e) {
        this.Response.Redirect("DefCamp.aspx");
    }
    
    protected void btnNewBanner_Click(object sender, System.EventArgs e) {
        this.CreateNewAdset();
    }
    
    protected void gvAdsets_RowEditing(object sender, System.Web.UI.WebControls.GridViewEditEventArgs e) {
        int id = -1;
        try {
            int row = e.NewEditIndex;
            // Same lookup as in gvAdsets_RowCommand: the displayed 1-based id minus 1 gives the
            // index into Campaign.Ads.
            id = int.Parse(gvAdsets.Rows[row].Cells[0].Text);
            id -= 1;
        }
        catch {
            return;
        }
        // Guards against an id of 0 or below, which would give a negative list index.
        if ((id >= 0)) {
            this.EditAdSet(this.Campaign.Ads[id]);
        }
    }
    
    protected void gvAdsets_RowDeleting(object sender, System.Web.UI.WebControls.GridViewDeleteEventArgs e) {
        // Only users of type User can delete. For anyone else the event is ignored.
        if ((UsersManager.ActiveUserType != quameBex.Users.UserType.User)) {
            return;
        }
        int id = -1;
        try {
            int row = e.RowIndex;
            id = int.Parse(gvAdsets.Rows[row].Cells[0].Text);
            id -= 1;
        }
        catch {
            return;
        }
        if ((id >= 0)) {
            this.DeleteAdSet(this.Campaign.Ads[id]);
        }
    }
    
    protected void btnCont_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
        this.Response.Redirect("FilterEditor.aspx");
    }
    
    protected void btnSave_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
        // With no session campaign the page redirects without saving anything.
        if ((this.Campaign != null)) {
            try {
                if ((this.Campaign.ID < 1)) {
                    IMDBFactory.CampaignServices.CreateCampaign(this.Campaign);
                }
                else {
                    IMDBFactory.CampaignServices.UpdateCampaign(this.Campaign);
                }
                this.Campaign = null;
            }
            catch (Exception x) {
                logger.Error("Campaign save failed: ", x);
                this.lblDebug.Text = "Campaign save failed.";
                return;
            }
        }
        this.Response.Redirect("CampStatus.aspx");
    }
    
    protected void gvAdsets_PageIndexChanging(object sender, GridViewPageEventArgs e) {
        // The grid does not keep its data source between requests, so after the page index changes
        // FillList rebinds it.
        gvAdsets.PageIndex = e.NewPageIndex;
        this.FillList();
    }
    
    /// <summary>
    /// Same typed profile and application accessors as on FilterDesigner.
    /// </summary>
    protected System.Web.Profile.DefaultProfile Profile {
        get {
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    protected ASP.global_asax ApplicationInstance {
        get {
            return ((ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }
}
