/*
 * Lets a signed-in user edit an email signature as rows of form controls, store it as an XSLT file
 * and send a test mail. Save normalises the posted markup, wraps it in a template and checks that
 * it parses as XML before writing Signature1.xsl. LoadSig reads that same file back, parses each
 * detailLine div into a style dictionary and a content dictionary, and CreateField turns those
 * into a row of HTML by marking options selected through exact string replacement. The resource
 * markup and the strings matched here must therefore stay identical, character for character.
 */
using System;
using System.Collections.Generic;


using System.Web;
using System.Drawing;
using System.Web.Security;
using System.Web.UI;
using System.Text;
using System.Xml;
using System.IO;

using Selsano.IMDB.Client;
using Selsano.IMDB.Client.Signatures;
using log4net;
using quameBex.UI;
using quameBex.Users;
using System.Xml.XPath;
using System.Web.SessionState;
using System.Web.UI.WebControls;


public partial class SignatureBuilder : System.Web.UI.Page, IRequiresSessionState
{

    /// <summary>
    /// Both Save and the load path work on this file: Save writes it, and LoadSignature and
    /// LoadSignatureDivs parse it back.
    /// </summary>
    private readonly string SignatureXSLFile = "~/Banners/Signature1.xsl";
    /// <summary>
    /// The template's text must contain the marker &lt;!-- customContent --&gt;, because Save puts
    /// the user's markup there.
    /// </summary>
    private readonly string SignatureTemplateXSLFile = "~/Banners/SignatureTemplate.xsl";
    /// <summary>
    /// Used with the footer below only when the template file is missing; the user's markup sits
    /// between them inside a div.
    /// </summary>
    private readonly string SignatureTemplateFallbackHeader
        = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
        + " <xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" xmlns:msxsl=\"urn:schemas-microsoft-com:xslt\" exclude-result-prefixes=\"msxsl\">"
        + " <xsl:template match=\" / \"><div>";

    /// <summary>
    /// Closes the div and adds a template that renders each UserData/DynamicField as a span holding
    /// its value attribute.
    /// </summary>
    private readonly string SignatureTemplateFallbackFooter
        = "</div></xsl:template><xsl:template match=\"UserData/DynamicField\"><span><xsl:value-of select=\"@value\"/></span></xsl:template></xsl:stylesheet>";

    private static readonly ILog logger = LogManager.GetLogger("WebPage:SignatureBuilder");


    protected void Page_Load(object sender, EventArgs e)
    {
        UsersManager.IsAuthenticated();
        // This runs before LoadSig, and on a first request LoadSig then rebuilds the panel text
        // from scratch.
        BuildDynamicFieldsToOptionList();

        if (!IsPostBack)
        {
            LoadSig();
        }
    }

    protected void btnSaveChanges_Click(object sender, EventArgs e)
    {
        Save();
        // Reloads from the file whether or not Save succeeded, so after a failure the editor shows
        // the last stored signature again.
        LoadSig();
    }

    protected void btnSaveAndClose_Click(object sender, EventArgs e)
    {
        if (Save())
            this.RegisterStartupScript("WinCloseScript", "<script type='text/javascript'>window.close();</script>");
    }
    protected void btnLoad_Click(object sender, EventArgs e)
    {
        LoadSig();
    }

    protected void btnSendTestEmail_Click(object sender, EventArgs e)
    {
        try
        {
            // Any failure inside SendSampleEmail, SMTP errors included, reaches the catch below
            // and is shown to the user.
            SendSampleEmail(txtSendTestEmailTo.Text.Trim());
            lblErrorReport.ForeColor = Color.Green;
            lblErrorReport.Text = "The email was sent.";
        }
        catch (Exception ex)
        {
            lblErrorReport.Text = "Error sending email: " + ex.Message;
        }
    }

    private bool Save()
    {
        var pathToTemplate = MapPath(SignatureTemplateXSLFile);
        var template = "";

        var xsl = txtSignatureXsl.Text;

        // The rewrites below turn HTML-style breaks into XML-valid ones; &nbsp; must go because
        // XML predefines only five entities, so LoadXml would reject it.
        xsl = xsl.Replace("<BR hideFocus>", "<br />");
        xsl = xsl.Replace("<BR>", "<br />");
        xsl = xsl.Replace("<br>", "<br />");
        xsl = xsl.Replace("&nbsp;", " ");
        xsl = xsl.Replace("\n", "<br />");
        xsl = xsl.Replace("[Personal Detail Data]", string.Empty);

        

        // If the template exists but cannot be read, nothing is written, and there is no fallback
        // to the built-in header and footer.
        if (File.Exists(pathToTemplate))
        {
            try
            {
                template = File.ReadAllText(pathToTemplate);
                template = template.Replace("<!-- customContent -->", xsl);
            }
            catch (Exception ex)
            {
                logger.Error("Cannot read default xsl template.", ex);
                lblErrorReport.Text = "Error saving data. Cannot load template. Data not saved.";
                return false;
            }
        }
        else
        {
            template = String.Format("{0}{1}{2}", SignatureTemplateFallbackHeader, xsl, SignatureTemplateFallbackFooter);
        }

        // This parse only checks that the markup is well-formed XML, so malformed markup is
        // rejected before anything is written. It does not compile the stylesheet as XSLT.
        try
        {
            var xd = new XmlDocument();
            xd.LoadXml(template);
        }
        catch (Exception ex)
        {
            logger.Error("---------------- generated XSLT parse error ------------------");
            logger.Debug(template);
            logger.Error("Cannot parse the generated xsl document.", ex);
            lblErrorReport.Text = "Error saving data. You have some invalid chars in signature string. Please corect this and try to save again.";
            return false;
        }

        try
        {
            var pathToXsl = MapPath(SignatureXSLFile);

            var fi = new FileInfo(pathToXsl);
            // The read-only flag is cleared so that WriteAllText does not throw on a protected
            // file.
            if (fi.Exists && fi.IsReadOnly)
                fi.IsReadOnly = false;

            File.WriteAllText(pathToXsl, template);
        }
        catch (Exception ex)
        {
            logger.Error("Can\'t write the signature to file.", ex);
            lblErrorReport.Text = "Error saving data. Cannot save template. Changes not saved.";
            return false;
        }
        return true;
    }

    private void LoadSig()
    {
        // The panel text is rebuilt from scratch: each row is appended in order, then the
        // long-description section is added.
        pnlFields.Text = "";
        XmlNodeList detailLines = null;

        try
        {
            detailLines = LoadSignature();
        }
        catch (Exception ex)
        {
            lblErrorReport.Text = "cannot load";
            logger.Debug(ex);
            return;
        }

        // With no stored lines the editor still shows one blank row, numbered field_1.
        if (detailLines == null || detailLines.Count == 0)
        {
            pnlFields.Text += Resources.EditorLineDefinition.field_1.Replace("field_**", "field_1") + Environment.NewLine;
            AppendSignatureDivs();
            return;
        }

        for (int i = 0; i < detailLines.Count; i++)
        {
            Dictionary<string, string> lineSettings = null;
            Dictionary<string, string> lineContent = null;

            // A parse failure leaves the dictionary null. CreateField then shows a blank row for
            // that line instead of aborting the whole load.
            try { lineSettings = ParseDetailLineSettings(detailLines[i].FirstChild.Attributes["style"].Value); }
            catch (Exception ex) { logger.Debug(ex); }

            try { lineContent = ParseDetailLineContent(detailLines[i].FirstChild.InnerXml); }
            catch (Exception ex) { logger.Debug(ex); }

            var newLine = CreateField(lineSettings, lineContent);
            // The field_** placeholder becomes a 1-based index, so the third detail line gets
            // field_3.
            newLine = newLine.Replace("field_**", string.Format("field_{0}", i + 1));

            pnlFields.Text += newLine;
        }
        AppendSignatureDivs();
    }
    private void AppendSignatureDivs()
    {
        pnlFields.Text += Resources.EditorLineDefinition.field_longDesc;

        // The bottom resource must contain this placeholder; it is replaced with the preview divs
        // for the long description.
        var pattr = "lfdDivs***";
        var divStr = LoadSignatureDivs();
        var bottom = Resources.EditorLineDefinition.bottom;

        bottom = bottom.Replace(pattr, divStr);

        pnlFields.Text += bottom;
    }


    private string CreateField(Dictionary<string, string> lineSettings, Dictionary<string, string> lineContent)
    {
        // A blank row preselects Logo in the dynamic-field dropdown.
        if (lineSettings == null || lineContent == null)
        {
            var emptyResult = Resources.EditorLineDefinition.field_1;
            var str = LoadDynamicFieldsToOptionList();
            str = str.Replace("value=\"Logo\"", "value=\"Logo\" selected=\"selected\"");
            emptyResult = Replace(emptyResult, str, "<!-- DF -->", "<!-- EDF -->");
            return emptyResult;
        }

        string result;
        // A label that starts with * marks a long-description line: "*Text" fills the textarea
        // with "Text" in place of the single-line row.
        if (lineContent.ContainsKey("label") && lineContent["label"].Trim().StartsWith("*"))
        {
            result = Resources.EditorLineDefinition.field_longDesc;
            result = result.Replace("<textarea rows=\"3\" style=\"width: 100%; overflow: auto;\" name=\"longDetails\" cols=\"20\"></textarea>", string.Format("<textarea rows=\"3\" style=\"width: 100%; overflow: auto;\" name=\"longDetails\" cols=\"20\">{0}</textarea>", lineContent["label"].Trim().Substring(1)));
        }
        else
        {
            result = Resources.EditorLineDefinition.field_1;
            var toInsert = LoadDynamicFieldsToOptionList();
            result = Replace(result, toInsert, "<!-- DF -->", "<!-- EDF -->");
        }

        // An empty content dictionary occurs only when the content starts with <xsl and has no
        // [@name=' selector; such a line renders as nothing.
        if (lineContent.Count == 0)
            return "";

        if (lineContent.ContainsKey("label") && lineContent["label"].Trim() != "")
        {
            result = result.Replace("<input type=\"text\" name=\"label\" />", string.Format("<input type=\"text\" name=\"label\" value=\"{0}\" />", lineContent["label"].Trim()));
        }

        if (lineContent.ContainsKey("DynamicField") && lineContent["DynamicField"].Trim() != "")
        {
            // The whole row is searched for value="Name", so the first matching option value gets
            // the selected attribute.
            var old = string.Format("value=\"{0}\"", lineContent["DynamicField"].Trim());
            var newStr = string.Format("value=\"{0}\" selected=\"selected\"", lineContent["DynamicField"].Trim());
            result = result.Replace(old, newStr);
        }

        if (lineSettings.ContainsKey("font-family") && lineSettings["font-family"].Trim() != "")
        {
            // Only Arial and Verdana can be shown as selected; any other family leaves the
            // dropdown unselected.
            switch (lineSettings["font-family"].Trim())
            {
                case "Arial":
                    result = result.Replace("<option value=\"Arial\">Arial</option>", "<option value=\"Arial\" selected=\"selected\">Arial</option>");
                    break;
                case "Verdana":
                    result = result.Replace("<option value=\"Verdana\">Verdana</option>", "<option value=\"Verdana\" selected=\"selected\">Verdana</option>");
                    break;
            }
        }

        if (lineSettings.ContainsKey("font-size") && lineSettings["font-size"].Trim() != "")
        {
            var fsize = lineSettings["font-size"].Trim();
            // Preset sizes select an option, and any other size fills the custom box without its
            // px: "20px" shows 20.
            switch (fsize)
            {
                case "12px":
                    result = result.Replace("<option>12</option>", "<option  selected=\"selected\">12</option>");
                    break;
                case "14px":
                    result = result.Replace("<option>14</option>", "<option  selected=\"selected\">14</option>");
                    break;
                case "16px":
                    result = result.Replace("<option>16</option>", "<option  selected=\"selected\">16</option>");
                    break;
                case "18px":
                    result = result.Replace("<option>18</option>", "<option  selected=\"selected\">18</option>");
                    break;
                default:
                    result = result.Replace("<input type=\"text\" name=\"CustomFontSize\" maxlength=\"2\" style=\"width: 20px\" />", string.Format("<input type=\"text\" name=\"CustomFontSize\" maxlength=\"2\" style=\"width: 20px\" value=\"{0}\" />", fsize.Replace("px", string.Empty)));
                    break;
            }
        }

        // Any non-empty value turns the bold toggle on: the image gets a black border and the
        // hidden checkbox is checked. Italic and underline below work the same way.
        if (lineSettings.ContainsKey("font-weight") && lineSettings["font-weight"].Trim() != "")
        {
            result = result.Replace("<img src=\"core/images/BOLD.GIF\" alt=\"Bold\" style=\"border: solid 1px #FFFFFF;\" onclick=\"GetNextElem(this);\" />", "<img src=\"core/images/BOLD.GIF\" alt=\"Bold\" style=\"border: solid 1px #000000;\" onclick=\"GetNextElem(this);\" />");
            result = result.Replace("<input type=\"checkbox\" name=\"bold\" class=\"hiddenChk\" />", "<input type=\"checkbox\" name=\"bold\" class=\"hiddenChk\" checked=\"checked\" />");
        }

        if (lineSettings.ContainsKey("font-style") && lineSettings["font-style"].Trim() != "")
        {
            result = result.Replace("<img src=\"core/images/ITALIC.GIF\" alt=\"italic\" style=\"border: solid 1px #FFFFFF;\" onclick=\"GetNextElem(this);\" />", "<img src=\"core/images/ITALIC.GIF\" alt=\"italic\" style=\"border: solid 1px #000000;\" onclick=\"GetNextElem(this);\" />");
            result = result.Replace("<input type=\"checkbox\" name=\"italic\" class=\"hiddenChk\" />", "<input type=\"checkbox\" name=\"italic\" class=\"hiddenChk\" checked=\"checked\" />");
        }

        if (lineSettings.ContainsKey("text-decoration") && lineSettings["text-decoration"].Trim() != "")
        {
            result = result.Replace("<img src=\"core/images/UNDER.GIF\" alt=\"underline\" name=\"btnUnderline\" style=\"border: solid 1px #FFFFFF;\" onclick=\"GetNextElem(this);\" />", "<img src=\"core/images/UNDER.GIF\" alt=\"underline\" name=\"btnUnderline\" style=\"border: solid 1px #000000;\" onclick=\"GetNextElem(this);\" />");
            result = result.Replace("<input type=\"checkbox\" name=\"underline\" class=\"hiddenChk\" />", "<input type=\"checkbox\" name=\"underline\" class=\"hiddenChk\" checked=\"checked\" />");
        }

        if (lineSettings.ContainsKey("color") && lineSettings["color"].Trim() != "")
        {
            // Two markup variants, with and without class and id, are matched because only one of
            // them will occur in a given template. The colour fills the code box and tints the
            // sample box.
            result = result.Replace("<input class='cphvf' type=\"text\" name=\"ColorCode\" id=\"txtColorCode\" value=\"\" style=\"width: 60px\" readonly=\"readOnly\" />", string.Format("<input class='cphvf' type=\"text\" name=\"ColorCode\" id=\"txtColorCode\" value=\"{0}\" style=\"width: 60px\" readonly=\"readOnly\" />", lineSettings["color"].Trim()));
            result = result.Replace("<input type=\"text\" name=\"ColorSample\" id=\"txtSamplecolor\" value=\"\" style=\"width: 19px\" readonly=\"readOnly\" />", string.Format("<input type=\"text\" name=\"ColorSample\" id=\"txtSamplecolor\" value=\"\" style=\"width: 19px; background-color:{0};\" readonly=\"readOnly\" />", lineSettings["color"].Trim()));

            result = result.Replace("<input type=\"text\" name=\"ColorCode\" value=\"\" style=\"width: 60px\" readonly=\"readOnly\" />", string.Format("<input type=\"text\" name=\"ColorCode\" value=\"{0}\" style=\"width: 60px\" readonly=\"readOnly\" />", lineSettings["color"].Trim()));
            result = result.Replace("<input type=\"text\" name=\"ColorSample\" value=\"\" style=\"width: 19px\" readonly=\"readOnly\" />", string.Format("<input type=\"text\" name=\"ColorSample\" value=\"\" style=\"width: 19px; background-color:{0};\" readonly=\"readOnly\" />", lineSettings["color"].Trim()));
        }

        return result;
    }

    private string LoadSignatureDivs()
    {
        var pathToXsl = MapPath(SignatureXSLFile);

        var xsl = new XmlDocument();

        xsl.Load(pathToXsl);

        // This reads the saved file directly and does not use LoadSignature's cleaned copy. Every
        // longDiv found must carry an id attribute, or setting it throws and nothing here catches
        // it.
        var nl = xsl.SelectNodes("//div[@name ='longDiv']");

        for (var i = 0; i < nl.Count; i++)
        {
            // The divs are renumbered in document order, longDescLine1 upward, whatever ids they
            // had when saved.
            nl[i].Attributes["id"].Value = "longDescLine" + (i + 1);
        }
        var sb = new StringBuilder();

        for (var i = 0; i < nl.Count; i++)
        {
            var div = TrimLines(nl[i].OuterXml.Trim());
            sb.AppendLine(div);
        }

        // The section is padded with empty divs up to five: with two stored divs, longDescLine3 to
        // longDescLine5 are added. With five or more, none are added.
        if (nl.Count < 5)
        {
            for (var i = nl.Count + 1; i < 6; i++)
            {
                sb.AppendLine(string.Format("<div class=\"previewDivs\" id=\"longDescLine{0}\" name=\"longDiv\"></div>", i));
            }
        }

        return sb.ToString();
    }

    private XmlNodeList LoadSignature()
    {
        string pathToXsl = MapPath(SignatureXSLFile);

        var xsl = new XmlDocument();

        xsl.Load(pathToXsl);

        // The space call-templates are removed from the serialised text and the result reparsed,
        // so they never show up in a line's inner XML.
        var s = xsl.OuterXml.Replace("<xsl:call-template name=\"space\" />", string.Empty);
        xsl.LoadXml(s);

        // Each match is read through its FirstChild. If that child is a text node, its Attributes
        // are null and LoadSig catches the resulting error.
        return xsl.SelectNodes("//div[@name='detailLine']");
    }

    private Dictionary<string, string> ParseDetailLineContent(string content)
    {
        content = content.Trim();
        var dict = new Dictionary<string, string>();

        if (content == string.Empty)
        {
            dict.Add("label", string.Empty);
            return dict;
        }

        // The label is whatever text comes before the first <xsl, untrimmed. From "Tel:
        // <xsl:value-of ...>" the label is "Tel: ".
        if (!content.StartsWith("<xsl"))
        {
            var indexOf = content.IndexOf("<xsl");
            if (indexOf < 0)
            {
                dict.Add("label", content);
            }
            else
            {
                dict.Add("label", content.Substring(0, indexOf));
            }
        }

        // The dynamic field name is taken from the first [@name='X' selector, up to the next
        // quote. If there is no closing quote, Substring throws, and LoadSig catches it.
        if (content.IndexOf("[@name='") > -1)
        {
            var posStart = content.IndexOf("[@name='");
            if (posStart > -1) posStart = posStart + 8;
            var posEnd = content.IndexOf('\'', posStart + 1);

            var dynamicField = content.Substring(posStart, posEnd - posStart);

            dict.Add("DynamicField", dynamicField);
        }

        return dict;
    }
    private Dictionary<string, string> ParseDetailLineSettings(string detailLineSettings)
    {
        var settings = new Dictionary<string, string>();

        // A style string such as "font-family:Arial;color:red" gives two entries. Pairs that do
        // not split into exactly two non-empty parts are skipped, and a repeated key makes Add
        // throw.
        foreach (var pair in detailLineSettings.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var kvp = pair.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (kvp.Length != 2 || kvp[0].Trim() == "" || kvp[1].Trim() == "")
                continue;
            settings.Add(kvp[0].Trim(), kvp[1].Trim());
        }

        return settings;
    }

    private void BuildDynamicFieldsToOptionList(string selectedOption)
    {
        // A null argument throws here. A blank or whitespace value falls back to the overload that
        // selects nothing.
        selectedOption = selectedOption.Trim();
        if (selectedOption == "")
        {
            BuildDynamicFieldsToOptionList();
            return;
        }

        string origin = LoadDynamicFieldsToOptionList();

        string pattern = string.Format("value=\"{0}\"", selectedOption);
        string selected = pattern + " selected=\"selected\"";
        origin = origin.Replace(pattern, selected);

        string startStr = "<!-- DF -->";
        string endStr = "<!-- EDF -->";

        // Only the first DF/EDF marker pair in the panel text is refreshed.
        pnlFields.Text = Replace(pnlFields.Text, origin, startStr, endStr);

    }

    private void BuildDynamicFieldsToOptionList()
    {

        string origin = LoadDynamicFieldsToOptionList();

        string startStr = "<!-- DF -->";
        string endStr = "<!-- EDF -->";

        // The select is rebuilt from the schema and placed between the first marker pair. The
        // markers stay in the text, so later calls can repeat the step.
        pnlFields.Text = Replace(pnlFields.Text, origin, startStr, endStr);
    }

    private string LoadDynamicFieldsToOptionList()
    {
        var sb = new StringBuilder();

        sb.AppendLine("<select name=\"field\" style=\"width: 120px\">");
        // The Empty option always comes first and is the only one left if reading the schema
        // fails, because Logo is added inside the try.
        sb.AppendLine("<option value=\"Empty\"></option>");

        try
        {
            var xsl = new XmlDocument();
            string filePath = MapPath("~/App_Data/signatureschema.xml");
            xsl.Load(filePath);

            var schema = new SignatureSchema(xsl);

            DynamicField[] dynFields = schema.DynamicFields;
            if (dynFields != null && dynFields.Length != 0)
            {
                for (int i = 0; i < dynFields.Length; i++)
                {
                    // Each option uses the trimmed label as both its value and its visible text,
                    // which is what CreateField matches against.
                    sb.AppendLine(string.Format("<option value=\"{0}\">{0}</option>", dynFields[i].Label.Trim()));
                }
            }

            sb.AppendLine("<option value=\"Logo\">Logo</option>");
        }
        catch (Exception ex)
        {
            logger.Debug(ex);
        }

        sb.AppendLine("</select>");

        return sb.ToString();
    }

    #region UTILS - helper methods
    /// <summary>
    /// Replaces the text between the first start marker and the first end marker and keeps both
    /// markers. For example, "a&lt;!-- DF --&gt;x&lt;!-- EDF --&gt;b" with "Y" gives "a&lt;!-- DF
    /// --&gt;Y&lt;!-- EDF --&gt;b".
    /// </summary>
    private string Replace(string whereToReplace, string whatToPut, string startSymbol, string endSymbol)
    {
        if (startSymbol == "" || endSymbol == "")
            return whereToReplace;

        var from = whereToReplace.IndexOf(startSymbol) + startSymbol.Length;
        var to = whereToReplace.IndexOf(endSymbol);

        // The input comes back unchanged when the end marker is absent (to is -1) or is not after
        // the start marker.
        if (from < 0 || to <= from)
            return whereToReplace;

        whereToReplace = whereToReplace.Remove(from, to - from);
        whereToReplace = whereToReplace.Insert(from, whatToPut);

        return whereToReplace;
    }

    private string TrimLines(string str)
    {
        // Each line is trimmed, which also strips a trailing \r, and the lines are joined with
        // Environment.NewLine. The result always ends with a newline.
        var strings = str.Split(new[] { '\n' });
        var result = "";
        for (var i = 0; i < strings.Length; i++)
        {
            result = result + strings[i].Trim() + Environment.NewLine;
        }

        return result;
    }
    #endregion

    private void SendSampleEmail(string address)
    {
        var toAddress = address;
        // The sender address and the SMTP server both come from the global campaign configuration.
        var fromAddress = IMDBFactory.CampaignServices.GetGlobalConfiguration().MailFromAddress;
        var subject = "Signature Enriched  Mail";
        var smtpServer = IMDBFactory.CampaignServices.GetGlobalConfiguration().SmtpServer;
        var body = "This Mail enriched with signature feature.";

        var mail = new System.Web.Mail.MailMessage();

        mail.To = toAddress;
        mail.From = fromAddress;
        mail.Subject = subject;
        mail.BodyFormat = System.Web.Mail.MailFormat.Text;
        mail.Body = body;

        // SmtpMail.SmtpServer is a static setting, so it applies to every send in the process, not
        // just this message.
        System.Web.Mail.SmtpMail.SmtpServer = smtpServer;
        System.Web.Mail.SmtpMail.Send(mail);
    }
}
