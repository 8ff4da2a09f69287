/*
 * Finds which navigation button should be shown as active for a page by reading App_Data/PAB.xml
 * on every call. If the file fails to load, or the page entry or its attribute is missing, an
 * empty string is returned.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Xml;

/// <summary>
/// Summary description for ButtonsManager
/// </summary>
public class ButtonsManager
{
	public ButtonsManager()
	{
		
	}

    /// <summary>
    /// The path is resolved once, at type initialization, so the first use needs a live
    /// HttpContext.
    /// </summary>
    private static string xmlPath = HttpContext.Current.Server.MapPath("~/App_Data/PAB.xml");

    public static string GetActiveButtonName(string pageName)
    {
        pageName = pageName.Trim().ToLower();

        XmlDocument doc = new XmlDocument();
        try
        {
            doc.Load(xmlPath);
        }
        catch (Exception)
        {
            return "";
        }

        // "Home.aspx " becomes "home.aspx", so stored url values must be lowercase to match.
        XmlNode node = doc.SelectSingleNode(string.Format("//page[@url='{0}']", pageName.Trim()));

        if (node == null)
            return "";
        if (node.Attributes["activeButtonName"] != null)
            return node.Attributes["activeButtonName"].Value.Trim().ToLower();
        else
            return "";
    }
}
