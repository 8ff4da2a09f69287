/*
 * Places a title and a message, inserted as given, inside a fixed bordered HTML box centered at
 * 320px wide.
 */
using System.Web;

/// <summary>
/// Summary description for HtmlMessageTemplates
/// </summary>
public class HtmlMessageTemplates
{
	public HtmlMessageTemplates()
	{
		
	}

    public static string GetCriticalErrorMessage(string title, string message)
    {
        string template = @"<div style='border:1px solid gray; width:320px;margin:0 auto;color:black'><h3>{0}</h3>
                 <p>{1}</p></div>";
        return string.Format(template,title, message);
    }

}
