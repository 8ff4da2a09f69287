/*
 * Page_Load shows the session's campaign, or a new CampaignInfo's defaults, in the form.
 * btnNext_Click checks the date and number boxes, copies every box onto the campaign, puts it in
 * the session and moves on to CampaignAdsets.aspx. Only the session holds the edits at this point.
 */
using System;
using System.Globalization;
using System.Web.SessionState;
using Selsano.IMDB.Client;
using quameBex.UI;

/// <summary>
/// The wizard's first step: the campaign's name, description, target, status, active period and send cap. The
/// campaign lives in Session["ActiveCampaign"]; a new one takes its customer id from the stored configuration.
/// </summary>
public partial class DefCamp : BaseWebPage, IRequiresSessionState
{
    /// <summary>
    /// Display and parsing both use this exact invariant-culture pattern, so a date shown on load
    /// parses back unchanged on the next post.
    /// </summary>
    private const string DateFormat = "yyyy-MM-dd";

    protected CampaignInfo Campaign
    {
        // The as cast gives null when the session holds nothing or another type, and both handlers
        // treat that as a new campaign.
        get { return Session[Constants.ActiveCampaignTopicId] as CampaignInfo; }
        set { Session[Constants.ActiveCampaignTopicId] = value; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            // For a new campaign the form shows CampaignInfo's defaults. Selecting works only if
            // the drop-downs' item values match the enum member names.
            CampaignInfo campaign = Campaign ?? new CampaignInfo();
            txtName.Text = campaign.Name;
            txtDescription.Text = campaign.Description;
            ddlTarget.SelectedValue = campaign.Target.ToString();
            ddlStatus.SelectedValue = campaign.Status.ToString();
            txtActiveFrom.Text = campaign.ActiveFrom.HasValue ? campaign.ActiveFrom.Value.ToString(DateFormat) : "";
            txtActiveUntil.Text = campaign.ActiveUntil.HasValue ? campaign.ActiveUntil.Value.ToString(DateFormat) : "";
            txtMaxSends.Text = campaign.MaxSends.ToString();
        }
    }

    protected void btnNext_Click(object sender, EventArgs e)
    {
        // Only a new campaign calls GetGlobalConfiguration, to take the stored customer id; an
        // existing campaign keeps its own.
        CampaignInfo campaign = Campaign ?? new CampaignInfo { CustomerID = IMDBFactory.CampaignServices.GetGlobalConfiguration().CustomerId };
        int maxSends = 0;
        DateTime? from, until;
        // Any bad box returns before the campaign is changed, so a failed post leaves the session
        // object as it was. An empty max-sends box skips TryParse and keeps 0; "12" gives 12,
        // while "ten" fails.
        if (!ParseDate(txtActiveFrom.Text, out from) || !ParseDate(txtActiveUntil.Text, out until)
            || (txtMaxSends.Text.Trim() != "" && !int.TryParse(txtMaxSends.Text.Trim(), out maxSends)))
        {
            lblError.Text = "Enter dates as " + DateFormat + " and the max sends as a number.";
            return;
        }
        campaign.Name = txtName.Text.Trim();
        campaign.Description = txtDescription.Text.Trim();
        // Enum.Parse reads the item value as an enum member name; a value that names no member
        // throws.
        campaign.Target = (CampaignTargets)Enum.Parse(typeof(CampaignTargets), ddlTarget.SelectedValue);
        campaign.Status = (CampaignStatuses)Enum.Parse(typeof(CampaignStatuses), ddlStatus.SelectedValue);
        campaign.ActiveFrom = from;
        campaign.ActiveUntil = until;
        campaign.MaxSends = maxSends;
        // This stores a new campaign; an existing one is already the object the session holds.
        Campaign = campaign;
        Response.Redirect("CampaignAdsets.aspx");
    }

    /// <summary>
    /// An empty box means no date.
    /// </summary>
    private static bool ParseDate(string text, out DateTime? date)
    {
        DateTime value;
        date = null;
        // Only non-empty text that is not exactly yyyy-MM-dd after trimming returns false. The
        // date stays null both for an empty box and for a failure.
        if (text.Trim() == "")
        {
            return true;
        }
        if (!DateTime.TryParseExact(text.Trim(), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
        {
            return false;
        }
        date = value;
        return true;
    }
}
