/*
 * Detects whether a message body already carries a fixed marker string, and turns plain text into
 * minimal HTML inside a body element.
 */
using Selsano.CampaignProcessor;
using Selsano.IMDB.Client;
using System;
using System.Runtime.InteropServices;

internal class CCampaignManager: IDisposable
{
    private unsafe Logger* logger;
    private ICampaignProcessor m_campaignProcessor;
    private AdsetInfo m_AdsetInfo;

    [return: MarshalAs(UnmanagedType.U1)]
    public bool MessageIsAlreadyInCampaign(string body)
    {
        // Null or empty bodies count as already in a campaign, so the method returns true;
        // otherwise the marker is matched case-insensitively anywhere in the body.
        if (!string.IsNullOrEmpty(body))
        {
            return (body.IndexOf("28FCE90E-9FBC-44da-BBF7-D3997DC20E83", StringComparison.InvariantCultureIgnoreCase) >= 0);
        }
        return true;
    }

    public string ConvertPlainTextToHtml(string plainText)
    {
        string text = plainText;
        // Text already containing "</body", in any case, is returned unchanged, and a null
        // argument throws here. Example: "a b\n" becomes "<body>a&nbsp;b<br /></body>".
        if (plainText.ToLower().IndexOf("</body") == -1)
        {
            text = System.Net.WebUtility.HtmlEncode(plainText).Replace(" ", "&nbsp;");
            text = text.Replace("\t", "&nbsp;&nbsp;&nbsp;&nbsp;");
            // This must follow the space replacement, or the space inside "<br />" would become
            // "&nbsp;".
            text = text.Replace("\n", "<br />");
            text = string.Format("{0}{1}{2}", "<body>", text, "</body>");
        }
        return text;
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
