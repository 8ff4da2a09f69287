/*
 * Backs an ASP.NET page that edits two recipient filter lists, From and To, for the campaign held
 * in session or, when opened with globaledit=true, for the global filters. On first load
 * FillFilters copies the first filter of each type into two list boxes and puts their default
 * actions in ViewState. Radio buttons then choose which list is shown and edited. Items reach the
 * available list from a directory search, an uploaded file or a typed entry, and the select
 * buttons move them across. Saving rebuilds FilterInfo objects from the list values and ViewState,
 * and btnOK_Click then stores the session campaign.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using System.Xml.Linq;
using System.Collections;
using System.Collections.Generic;
using Selsano.IMDB.Client;
using Selsano.DirectoryServices;

public partial class FilterEditor: quameBex.UI.BaseWebPage, IRequiresSessionState                        
{

    private static log4net.ILog logger = log4net.LogManager.GetLogger("FilterEditor");

    /// <summary>
    /// Fixed text: the getter returns the same literal whatever campaign is active.
    /// </summary>
    public string CampaignName
    {
        get
        {
            return "New Campaign";
        }
    }

    /// <summary>
    /// Shared with other pages through the "ActiveCampaign" session key. SaveCampaignFilters only
    /// changes this in-memory object; nothing is stored until btnOK_Click calls the campaign
    /// services.
    /// </summary>
    protected Selsano.IMDB.Client.CampaignInfo Campaign
    {
        get
        {
            return Session["ActiveCampaign"] as Selsano.IMDB.Client.CampaignInfo;
        }
        set
        {
            Session["ActiveCampaign"] = value;
        }
    }

    /// <summary>
    /// Set once from the query string on the first request and kept in ViewState, so later
    /// postbacks keep the same mode without reading the query string again.
    /// </summary>
    protected bool IsGlobalEditMode
    {
        get
        {

            return ViewState["GlobalEdit"] != null && ViewState["GlobalEdit"].ToString() == "true";
        }
    }

    /// <summary>
    /// Runs before controls load. UI culture drives resource lookups such as Resources.MultiLang.
    /// CreateSpecificCulture turns a neutral name into a specific one (for example "de" becomes
    /// "de-DE") so that it can be used for number and date formatting.
    /// </summary>
    protected override void InitializeCulture()
    {
        String culture = (String)Application["Culture"];
        if (culture != null && culture != "")
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture =
                new System.Globalization.CultureInfo(culture);
            System.Threading.Thread.CurrentThread.CurrentCulture =
                System.Globalization.CultureInfo.CreateSpecificCulture(culture);
        }
    }


    /// <summary>
    /// Wires PreRender on every request because each request builds a new page instance. The
    /// first-load block seeds both default-action keys from the dropdown's initial value, so
    /// FillFilters and ShowFilter can read them even when no stored filter replaces them.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        this.Title = "Filter Editor";
        soldelixMasterPage masterPage = this.Master as soldelixMasterPage;
        masterPage.RightBGPath = "6.jpg";
        masterPage.LeftBGPath = "6big.jpg";
        this.PreRender += new EventHandler(FilterEditor_PreRender);
        if (!IsPostBack)
        {
            this.ViewState["FromFilterDefaultAction"] = ViewState["ToFilterDefaultAction"] = lstDefaultAction.SelectedValue;
            if (Request["globaledit"] == "true")
            {
                this.ViewState["GlobalEdit"] = "true";
            }
            // A campaign whose filter list exists but is empty is shown as "no filter".
            // SaveCampaignFilters leaves the list empty when both lists are empty or no-filter is
            // checked, so this restores the choice saved earlier.
            if (Campaign != null && Campaign.Filters != null && Campaign.Filters.Count == 0)
            {
                rbNoFilter.Checked = true;
                SetNoFilterState();
            }
            FillFilters();
            // ShowFilter makes the holders visible again even after SetNoFilterState hid them.
            // PreRender hides them again when no-filter is checked.
            ShowFilter();
            lblSelected.Text = "Denied Items:";
        }
    }

    /// <summary>
    /// Runs after the click and change handlers, so it sees their final control state. It hides the
    /// holders again for no-filter and copies the dropdown value into the ViewState key of the
    /// selected filter. It then sorts the lists so that additions from any handler appear in text
    /// order.
    /// </summary>
    void FilterEditor_PreRender(object sender, EventArgs e)
    {
        if (rbNoFilter.Checked)
        {
            SetNoFilterState();
        }
        SetDefaultAction();
        SortListByText(lstAvailableItems);
        SortListByText(lstFromSelected);
        SortListByText(lstToSelected);
    }

    /// <summary>
    /// Loads saved filters into the From and To list boxes. Only the first filter of each type is
    /// used, from the global store or from the session campaign. For example, filters [To A, From
    /// B, To C] give toFilter A and fromFilter B, and C is ignored.
    /// </summary>
    private void FillFilters()
    {
        lstAvailableItems.Items.Clear();

        FilterInfo fromFilter = null;
        FilterInfo toFilter = null;

        if (IsGlobalEditMode)
        {
            FilterInfo[] filters = IMDBFactory.CampaignServices.GetGlobalFilters();
            if (filters != null && filters.Length > 0)
            {
                foreach (FilterInfo filter in filters)
                {
                    if (filter.Type == FilterTypes.ToFilter && toFilter == null)
                    {
                        toFilter = filter;
                        continue;
                    }
                    if (filter.Type == FilterTypes.FromFilter && fromFilter == null)
                    {
                        fromFilter = filter;
                        continue;
                    }
                }
            }
        }
        else
        {
            if (Campaign != null
                && Campaign.Filters != null
                && Campaign.Filters.Count > 0)
            {
                foreach (FilterInfo filter in Campaign.Filters)
                {
                    if (filter.Type == FilterTypes.ToFilter && toFilter == null)
                    {
                        toFilter = filter;
                        continue;
                    }
                    if (filter.Type == FilterTypes.FromFilter && fromFilter == null)
                    {
                        fromFilter = filter;
                        continue;
                    }
                }
            }
        }

        lstToSelected.Items.Clear();

        // Each stored FilterItem becomes a ListItem whose value is FilterListItem.ToValue().
        // GetFromFilter and GetToFilter decode that value with FilterListItem.FromValue, so both
        // sides must keep the same format.
        if (toFilter != null)
        {
            foreach (FilterItem item in toFilter.Items)
            {
                FilterListItem _item = new FilterListItem();
                _item.Name = item.Value;
                _item.Type = item.Type;
                lstToSelected.Items.Add(new ListItem(_item.ToString(), _item.ToValue()));
            }
            ViewState["ToFilterDefaultAction"] = toFilter.DefaultAction.ToString();
        }

        lstFromSelected.Items.Clear();

        if (fromFilter != null)
        {
            foreach (FilterItem item in fromFilter.Items)
            {
                FilterListItem _item = new FilterListItem();
                _item.Name = item.Value;
                _item.Type = item.Type;
                lstFromSelected.Items.Add(new ListItem(_item.ToString(), _item.ToValue()));
            }
            ViewState["FromFilterDefaultAction"] = fromFilter.DefaultAction.ToString();
        }

        // The dropdown shows the To action only when the To radio is checked. Otherwise, including
        // the no-filter case, it shows the From action.
        string selectedDefaultAction = (string)ViewState["FromFilterDefaultAction"];
        if (rbToFilter.Checked)
        {
            selectedDefaultAction = (string)ViewState["ToFilterDefaultAction"];
        }

        lstDefaultAction.SelectedValue = selectedDefaultAction;
        // Index 0 of the default-action dropdown is treated as the deny choice, so the list holds
        // denied items. Any other index means the list holds allowed items.
        if (lstDefaultAction.SelectedIndex == 0)
        {
            lblSelected.Text = Resources.MultiLang.DeniedFilterItems;
        }
        else
        {
            lblSelected.Text = Resources.MultiLang.AllowedFilterItems;
        }
    }

    /// <summary>
    /// Enables the available and From lists that SetNoFilterState may have disabled. ShowFilter
    /// then clears the search results and switches the visible controls.
    /// </summary>
    protected void rbFromFilter_CheckedChanged(object sender, EventArgs e)
    {
        if (rbFromFilter.Checked)
        {
            rbNoFilter.Checked = false;
        }
        lstAvailableItems.Enabled = lstFromSelected.Enabled = true;
        ShowFilter();
    }

    protected void rbToFilter_CheckedChanged(object sender, EventArgs e)
    {
        if (rbToFilter.Checked)
        {
            rbNoFilter.Checked = false;
        }
        lstAvailableItems.Enabled = lstToSelected.Enabled = true;
        ShowFilter();
    }

    protected void rbNoFilter_CheckedChanged(object sender, EventArgs e)
    {
        SetNoFilterState();
    }

    /// <summary>
    /// Checking no-filter clears both filter radios and disables and hides the editing area. The
    /// selected lists are kept, but GetFromFilter and GetToFilter ignore them while no-filter is
    /// checked.
    /// </summary>
    private void SetNoFilterState()
    {
        if (rbNoFilter.Checked)
        {
            rbFromFilter.Checked = rbToFilter.Checked = false;
            lstAvailableItems.Enabled = lstFromSelected.Enabled = lstToSelected.Enabled = false;
            SetHoldersVisibility(false);
        }
        else
        {
            lstAvailableItems.Enabled = lstFromSelected.Enabled = lstToSelected.Enabled = true;
            SetHoldersVisibility(true);
        }
    }

    /// <summary>
    /// Queries two providers in order: the directory with the configured domain account, then the
    /// CSV file that btnUploadEmail_Click appends to. Results from both are appended to the
    /// available list. A provider that throws is logged and skipped, and the other still runs.
    /// </summary>
    protected void btnSearchFilter_Click(object sender, EventArgs e)
    {
        lstAvailableItems.Items.Clear();

        var cfg = AdminOperations.Configuration;
        string domain = cfg.Domain;
        string domainUserName = cfg.DomainUserName;
        string domainUserPassword = cfg.DomainPassword;

        List<IDirectoryServices> directoryServicesProviders = new List<IDirectoryServices>(2);
        directoryServicesProviders.Add(new ActiveDirectoryServices(domain, domainUserName, domainUserPassword));

        directoryServicesProviders.Add(new CustomProviderDirectoryServices(MapPath("./App_Data/GlobalFilterItems.csv")));

        try
        {
            foreach (IDirectoryServices directoryServices in directoryServicesProviders)
            {
                try
                {
                    var items = directoryServices.Search(txtSearchFilter.Text.Trim());

                    foreach (var item in items)
                    {
                        FilterListItem _item = new FilterListItem();
                        _item.Name = item.Value;
                        _item.Type = item.Type;
                        lstAvailableItems.Items.Add(new ListItem(_item.ToString(), _item.ToValue()));
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("Search in filter cause throw the follow exception.", ex);
                }
            }
        }
        catch { }
    }


    /// <summary>
    /// Copies highlighted available items into the From list when the From radio is checked,
    /// otherwise into the To list. An item whose value is already present is skipped; for example,
    /// selecting "x.org" twice leaves one entry. Each source item is unhighlighted either way.
    /// </summary>
    protected void btnSelect_Click(object sender, EventArgs e)
    {
        ListBox toList = rbFromFilter.Checked ? lstFromSelected : lstToSelected;
        foreach (ListItem item in lstAvailableItems.Items)
        {
            if (item.Selected)
            {
                if (toList.Items.FindByValue(item.Value) == null)
                {
                    toList.Items.Add(new ListItem(item.Text, item.Value));
                }
                item.Selected = false;
            }
        }
    }

    /// <summary>
    /// Gathers the highlighted items first and removes them in a second pass. Removing items while
    /// enumerating the same ListItemCollection would break the enumeration.
    /// </summary>
    protected void btnUnselect_Click(object sender, EventArgs e)
    {
        ListBox toList = rbFromFilter.Checked ? lstFromSelected : lstToSelected;
        List<ListItem> list = new List<ListItem>(toList.GetSelectedIndices().Length);
        foreach (ListItem item in toList.Items)
        {
            if (item.Selected)
            {
                list.Add(item);
            }
        }
        foreach (ListItem item in list)
        {
            toList.Items.Remove(item);
        }
    }

    protected void btnBack_Click(object sender, EventArgs e)
    {
        if (!IsGlobalEditMode)
        {
            Response.Redirect("CampaignAdsets.aspx");
        }
        else
        {
            Response.Redirect("Admin.aspx");
        }
    }

    protected void btnSave_Click(object sender, EventArgs e)
    {
        SaveFilters();
    }

    /// <summary>
    /// Response.Redirect without the endResponse argument ends the request at once, so it must come
    /// after SaveFilters.
    /// </summary>
    protected void btnCont_Click(object sender, EventArgs e)
    {
        SaveFilters();
        if (!IsGlobalEditMode)
        {
            Response.Redirect("TestEMail.aspx");
        }
        else
        {
            Response.Redirect("Admin.aspx");
        }
    }

    protected void lstDefaultAction_SelectedIndexChanged(object sender, EventArgs e)
    {
        SetDefaultAction();
    }

    /// <summary>
    /// Resets the search results and text box, then loads the default action of the selected filter
    /// into the dropdown. That way PreRender writes back that filter's own action rather than the
    /// one from the previously shown filter.
    /// </summary>
    private void ShowFilter()
    {
        lstAvailableItems.Items.Clear();
        txtSearchFilter.Text = "";

        string selectedDefaultAction = (string)ViewState["FromFilterDefaultAction"];
        if (rbToFilter.Checked)
        {
            selectedDefaultAction = (string)ViewState["ToFilterDefaultAction"];
        }
        SetHoldersVisibility(true);
        lstDefaultAction.SelectedValue = selectedDefaultAction;
        if (rbFromFilter.Checked)
        {
            ShowFromFilter();
        }
        else
        {
            ShowToFilter();
        }
    }

    private void SetHoldersVisibility(bool isVisible)
    {
        idSearchHolder.Visible = isVisible;
        idListHolder.Visible = isVisible;
        idCotrolsHolder.Visible = isVisible;
    }

    /// <summary>
    /// The key is chosen by the From radio alone, so with no-filter or To checked the value goes to
    /// the To key.
    /// </summary>
    private void SetDefaultAction()
    {
        string viewStateKey = rbFromFilter.Checked ? "FromFilterDefaultAction" : "ToFilterDefaultAction";
        ViewState[viewStateKey] = lstDefaultAction.SelectedValue;
        if (lstDefaultAction.SelectedIndex == 0)
        {
            lblSelected.Text = "Denied Items:";
        }
        else
        {
            lblSelected.Text = "Allowed Items:";
        }
    }

    /// <summary>
    /// From mode offers directory search and adding an entry to the CSV store. ShowToFilter swaps
    /// these for file upload and shows the To list instead.
    /// </summary>
    private void ShowFromFilter()
    {
        idCotrolsHolder.Visible = true;
        idListHolder.Visible = true;
        idSearchHolder.Visible = true;
        lblSearchFilter.Visible = txtSearchFilter.Visible = btnSearchFilter.Visible = true;
        tofilterUpload.Visible = btnUpload.Visible = false;
        lstFromSelected.Visible = true;
        lstToSelected.Visible = false;
        btnUploadEmail.Visible = true;
    }

    private void ShowToFilter()
    {
        idCotrolsHolder.Visible = true;
        idListHolder.Visible = true;
        idSearchHolder.Visible = true;
        lblSearchFilter.Visible = txtSearchFilter.Visible = btnSearchFilter.Visible = false;
        tofilterUpload.Visible = btnUpload.Visible = true;
        lstFromSelected.Visible = false;
        lstToSelected.Visible = true;
        btnUploadEmail.Visible = false;
    }

    /// <summary>
    /// In campaign mode with no session campaign, nothing is saved.
    /// </summary>
    private void SaveFilters()
    {
        if (IsGlobalEditMode)
        {
            SaveGlobalFilters();
        }
        else
        {
            if (Campaign != null)
            {
                SaveCampaignFilters();
            }
        }
    }

    /// <summary>
    /// Either argument may be null when its list is empty or no-filter is checked. Each call passes
    /// the current state of both filters.
    /// </summary>
    private void SaveGlobalFilters()
    {
        FilterInfo fromFilter = GetFromFilter();
        FilterInfo toFilter = GetToFilter();
        IMDBFactory.CampaignServices.SetGlobalFilters(fromFilter, toFilter);
    }

    /// <summary>
    /// Replaces the campaign's filter list instead of merging into it, with From before To. When
    /// both are null the list ends up empty, which Page_Load later reads as "no filter".
    /// </summary>
    private void SaveCampaignFilters()
    {
        FilterInfo fromFilter = GetFromFilter();
        FilterInfo toFilter = GetToFilter();
        Campaign.Filters = new List<FilterInfo>();
        if (fromFilter != null)
        {
            Campaign.Filters.Add(fromFilter);
        }
        if (toFilter != null)
        {
            Campaign.Filters.Add(toFilter);
        }
    }

    /// <summary>
    /// Returns null when nothing is selected or "no filter" is checked, which means "no From filter".
    /// The default action must be stored as a DefaultActions name, or Enum.Parse throws.
    /// </summary>
    private FilterInfo GetFromFilter()
    {
        if (rbNoFilter.Checked || lstFromSelected.Items.Count == 0)
        {
            return null;
        }
        FilterInfo fromFilter = new FilterInfo();
        fromFilter.Type = FilterTypes.FromFilter;
        fromFilter.DefaultAction = (DefaultActions)Enum.Parse(typeof(DefaultActions), ViewState["FromFilterDefaultAction"].ToString());
        foreach (ListItem item in lstFromSelected.Items)
        {
            FilterItem fi = new FilterItem();
            FilterListItem _item = FilterListItem.FromValue(item.Value);

            fi.Value = _item.Name;
            fi.Type = _item.Type;
            fromFilter.Items.Add(fi);
        }
        return fromFilter;
    }

    /// <summary>
    /// Builds the To filter from the To list and the "ToFilterDefaultAction" ViewState key, in the
    /// same way GetFromFilter builds the From filter.
    /// </summary>
    private FilterInfo GetToFilter()
    {
        if (rbNoFilter.Checked || lstToSelected.Items.Count == 0)
        {
            return null;
        }
        FilterInfo toFilter = new FilterInfo();
        toFilter.Type = FilterTypes.ToFilter;
        toFilter.DefaultAction = (DefaultActions)Enum.Parse(typeof(DefaultActions), ViewState["ToFilterDefaultAction"].ToString());
        foreach (ListItem item in lstToSelected.Items)
        {
            FilterItem fi = new FilterItem();
            FilterListItem _item = FilterListItem.FromValue(item.Value);

            fi.Value = _item.Name;
            fi.Type = _item.Type;
            toFilter.Items.Add(fi);
        }
        return toFilter;
    }


    /// <summary>
    /// Accepts only .csv or .dat files, and ToLower makes the check case-insensitive.
    /// </summary>
    protected void btnUpload_Click(object sender, EventArgs e)
    {
        bool success = false;

        if (tofilterUpload.HasFile)
        {
            string fileExtension = System.IO.Path.GetExtension(tofilterUpload.FileName).ToLower();
            foreach (string extension in new string[] { ".csv", ".dat" })
            {
                if (fileExtension == extension)
                {
                    success = true;
                }
            }
        }

        if (success)
        {
            // read file
            try
            {
                System.IO.Stream strm = tofilterUpload.PostedFile.InputStream;
                string content;
                using (System.IO.StreamReader rdr = new System.IO.StreamReader(strm))
                {
                    content = rdr.ReadToEnd();
                }
                string[] emails = content.Split(",\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                lstAvailableItems.Items.Clear();

                foreach(string email in emails) 
                {
                    string _email = email.Trim();
                    FilterListItem _item = new FilterListItem();
                    _item.Name = _email;
                    _item.Type = _email.Contains("@") ? FilterItemTypes.ExternalUser : FilterItemTypes.ExternalDomain;
                    lstAvailableItems.Items.Add(new ListItem(_item.ToString(), _item.ToValue()));
                }
            }
            catch (Exception ex)
            {
                logger.Error("Filter Upload cause to follow exception: ", ex);
            }
        }
    }
    /// <summary>
    /// Image-button variant of the continue handler. It saves and redirects in the same way.
    /// </summary>
    protected void btnCont_Click(object sender, ImageClickEventArgs e)
    {
        SaveFilters();
        if (!IsGlobalEditMode)
        {
            Response.Redirect("TestEMail.aspx");
        }
        else
        {
            Response.Redirect("Admin.aspx");
        }
    }

    /// <summary>
    /// Saves the filters into the session campaign, then creates it when its ID is below 1, or
    /// updates it otherwise. The session campaign is cleared only after a successful store call. On
    /// failure it is kept so that nothing entered is lost, and the page stays open with the failure
    /// shown.
    /// </summary>
    protected void btnOK_Click(object sender, ImageClickEventArgs e)
    {
        SaveFilters();
        
        // check if global-mode
        if (!IsGlobalEditMode)
        {
            if (Campaign != null)
            {
                try
                {
                    if (Campaign.ID < 1)
                    {
                        // New campaign
                        IMDBFactory.CampaignServices.CreateCampaign(Campaign);
                    }
                    else
                    {
                        // Update exists campaign
                        IMDBFactory.CampaignServices.UpdateCampaign(Campaign);
                    }

                    Campaign = null;
                    // Passing false keeps Redirect from ending the request inside the try, so no
                    // abort reaches the catch. The return then stops the unconditional redirect
                    // below from running.
                    Response.Redirect("CampStatus.aspx", false);
                    return;
                }
                catch (Exception ex)
                {
                    logger.Error("Campaign save failed: ", ex);
                    lblError.Text = "Campaign save failed.";
                    return;
                }
            }

            Response.Redirect("CampStatus.aspx");
        }
        else
        {
            Response.Redirect("Admin.aspx");
        }

    }
    /// <summary>
    /// Adds the typed entry to the CSV file that the search provider reads. It then forces that
    /// store to reload, so later searches find the entry. The entry also goes straight into the
    /// available list. An empty entry or a failed write is logged, and nothing is added.
    /// </summary>
    protected void btnUploadEmail_Click(object sender, EventArgs e)
    {
        string email = txtSearchFilter.Text.Trim();

        if (email == string.Empty) 
        {
            logger.Warn("Empty email address");
            return;
        }

        string path = MapPath("./App_Data/GlobalFilterItems.csv");
        try
        {
            System.IO.File.AppendAllText(path, string.Format("\r\n{0}", email));
        }
        catch (Exception ex) 
        {
            logger.Warn("Failed to append email address to CSV file", ex);
            return;
        }

        CSVFilterStore.ForceReloadOfFileStore();

        FilterListItem _item = new FilterListItem();
        _item.Name = email;
        _item.Type = email.Contains("@") ? FilterItemTypes.ExternalUser : FilterItemTypes.ExternalDomain;
        lstAvailableItems.Items.Add(new ListItem(_item.ToString(), _item.ToValue()));
    }

    /// <summary>
    /// Sorts a ListBox control by Text property
    /// </summary>
    private void SortListByText(ListBox listBox)
    {
        try
        {
            // Use a SortedList to sort the 
            // ListBox items by text.

            SortedList sortedItems = new SortedList();

            foreach (ListItem item in listBox.Items)
            {
                // SortedList rejects duplicate keys, so two items with the same text throw here.
                // The list has not been cleared yet at that point, so it stays in its original
                // order and only a warning is logged.
                sortedItems.Add(item.Text, item);
            }

            // Clear the unsorted items and
            // display the sorted items.

            listBox.Items.Clear();

            for (int i = 0; i < sortedItems.Count; ++i)
            {
                listBox.Items.Add(sortedItems.GetByIndex(i) as ListItem);
            }
        }
        catch (Exception ex) 
        {
            logger.Warn("Failed sort 'Avaible' ListBox", ex);
        }
    }
}
