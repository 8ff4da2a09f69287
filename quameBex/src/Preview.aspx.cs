/*
 * Builds a preview of the active campaign's ads by filling up to three hyperlinks. The campaign's
 * first ad sets how many links show and whether each link shows a banner image or the HTML of a
 * numbered template file (1.htm, 2.htm or 3.htm). Banner images are taken from session paths and
 * served from the campaign's template URL.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using quameBex.UI;
using Selsano.IMDB.Client;

public partial class Preview : BaseWebPage
{
    protected void Page_Load(object sender, EventArgs e)
    {
         string pathToAdTemplate = Server.MapPath(AdUtils.GetCurrentCampaignAdTemplateUrl());//relative url

        // Only the first ad is read, so its banner type and count apply to every link.
        bool IsBannerCamp = Campaign.Ads[0].BannerType == BannerTypes.EmbededBanner;

        int adNum = Campaign.Ads[0].AdsPerMail;
        // Any value other than 1 or 2 leaves all three links visible, but only 3 fills link2 and
        // link3 below.
        if (adNum == 1)//hide 2nd and 3rd banner
        {
           link2.Visible = false;
           link3.Visible = false;
        }
        else if (adNum == 2)
        {
            //only Hide 3rd banner
            link3.Visible = false;
        }

        //set URLS and Images
        link1.NavigateUrl = Session["URL1"].ToString();
        
        if (IsBannerCamp)
        {
            string imageLocation = Session["Image1"].ToString();
            link1.ImageUrl = GetImageUrl(imageLocation);
        }
        else
        {
            link1.Text = File.ReadAllText(pathToAdTemplate + "/1.htm");
        }
        
        if (adNum == 2 || adNum == 3)//show link2
        {
            link2.NavigateUrl = Session["URL2"].ToString();
            if (IsBannerCamp)
            {
                string imageLocation = Session["Image2"].ToString();
                link2.ImageUrl = GetImageUrl(imageLocation);
            }
            else
            {
                link2.Text = File.ReadAllText(pathToAdTemplate + "/2.htm");
            }
        }

        if (adNum == 3)//show link3
        {
            link3.NavigateUrl = Session["URL3"].ToString();
            if (IsBannerCamp)
            {
                string imageLocation = Session["Image3"].ToString();
                link3.ImageUrl = GetImageUrl(imageLocation);
            }
            else
            {
                link3.Text = File.ReadAllText(pathToAdTemplate + "/3.htm");
            }
        }



    }
    /// <summary>
    /// Returns null when the session key is missing or holds another type, because of the "as"
    /// cast.
    /// </summary>
    protected CampaignInfo Campaign
    {
        get
        {
            return Session["ActiveCampaign"] as CampaignInfo;
        }
        set
        {
            Session["ActiveCampaign"] = value;
        }
    }

    private string GetImageUrl(string localPath)
    {
        string dir = AdUtils.GetCurrentCampaignAdTemplateUrl();
        // For "C:\ads\top.gif" this keeps "top.gif", giving "dir/top.gif"; with no backslash,
        // LastIndexOf gives -1 and the whole path is kept.
        int posOfFileName = localPath.LastIndexOf("\\");
        string fileName = localPath.Substring(posOfFileName + 1);
        return String.Format("{0}/{1}", dir, fileName);
    }
}
