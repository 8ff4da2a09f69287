/*
 * Builds folder paths for a campaign's ad templates from the ad set stored in the current session,
 * and empties that campaign's temp folder. CurrentCampaignAd must be set first, because both path
 * methods throw when it is null and DeleteTempDir relies on them. DeleteTempDir maps the virtual
 * path to a disk path before it deletes anything.
 */
using System;
using System.Web;
using System.IO;
using System.Web.SessionState;
using Selsano.IMDB.Client;

public static class AdUtils
{

    // constants 
    private const string AdsBaseDir = "./res/";
    private const string TempDir = "temp";

    public static AdsetInfo CurrentCampaignAd
    {
        get { return Session["CurrentCampaignAd"] as AdsetInfo; }
        set { Session["CurrentCampaignAd"] = value; }
    }

    public static string GetCurrentCampaignTempAdTemplateUrl()
    {
        if (CurrentCampaignAd == null) throw new  ArgumentNullException("CurrentCampaignAd");
        // With CampaignId 7, the result is "./res/7/temp".
        return string.Format("{0}{1}/{2}", AdsBaseDir, CurrentCampaignAd.CampaignId, TempDir);
        
    }

    public static string GetCurrentCampaignAdTemplateUrl()
    {
        if (CurrentCampaignAd == null) throw new ArgumentNullException("CurrentCampaignAd");
        // With CampaignId 7 and Id 12, the result is "./res/7/12".
        return string.Format("{0}{1}/{2}", AdsBaseDir, CurrentCampaignAd.CampaignId, CurrentCampaignAd.Id);

    }

    public static void DeleteTempDir()
    {
        string dir = GetCurrentCampaignTempAdTemplateUrl();
        string path = HttpContext.Current.Server.MapPath(dir);

        //A.Get the all files in the given DIR
        string[] allFiles = Directory.GetFiles(path);
        
        //B.Delete them
        foreach (string strItem in allFiles)
        {
            // Only files directly inside the folder are deleted; subfolders and the folder itself
            // remain.
            File.Delete(strItem);
        }

    }


    // private members
    private static HttpSessionState Session
    {
        get
        {
            return HttpContext.Current.Session;
        }
    }
}
