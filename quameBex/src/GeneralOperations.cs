using System;
using System.Web;
using System.Web.UI;


/// <summary>
/// Summary description for GeneralOperations
/// </summary>
public class GeneralOperations
{
	public GeneralOperations()
	{
	}

    public static string GetVirtualDirectory(string str)
    {
        int i;
        i = str.LastIndexOf("/");
        return str.Substring(0, i + 1);
    }

    public static string GetFileNameWithoutExtension(string str)
    {
        // return the name of a file without its extension from a full path
        // example: ..\images\image.jpeg
        // the function should return image
        int i = str.LastIndexOf('.');
        int j = str.LastIndexOf('\\');
        if (i <= j)
        {
            // no extension: the dot (if any) is in a directory part
            i = str.Length;
        }
        return str.Substring(j + 1, i - j - 1);

    }

    public static void ShowWarning(Page parentWebPage, string title, string message)
    {
        string functionScript = string.Format("window.alert(\"{0}\");", HttpUtility.JavaScriptStringEncode(message));
        parentWebPage.ClientScript.RegisterStartupScript(parentWebPage.GetType(), "ShowWarningWindow", functionScript, true);
    }
}
