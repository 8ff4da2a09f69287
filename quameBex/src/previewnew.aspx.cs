/*
 * Builds an email preview from the campaign and adset held in session, falling back to the
 * campaign's first ad when none is selected. It reads the test mail template, passes it to the
 * campaign processor for the new body and, for embedded banners, swaps the cid image placeholders
 * for relative banner paths before writing the body to the response. It runs on every request,
 * postbacks included. Any exception is logged and replaced by a generic error message.
 */
using System;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using quameBex.UI;

using Selsano.IMDB.Client;

using Selsano.CampaignProcessor;

using System.IO;
using System.Text;

public partial class previewnew : BaseWebPage, IRequiresSessionState
{
    /// <summary>
    /// One logger, named "TestEMail", shared by every instance of the page.
    /// </summary>
    static log4net.ILog logger = log4net.LogManager.GetLogger("TestEMail");

    protected CampaignInfo Campaign
    { 
        get { 
            return Session["ActiveCampaign"] as CampaignInfo;
        }
        set { 
            Session["ActiveCampaign"] = value;
        }
    }
    protected AdsetInfo CampaignAd
    { get {
            return Session["CurrentCampaignAd"] as AdsetInfo;
        } 
        set {
            Session["CurrentCampaignAd"] = value;
        } 
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        logger.Debug("Page Load >>");
        try
        {
            // The default is stored back into session, so later requests see the first ad as the
            // current adset.
            if (Campaign != null && CampaignAd == null && 
                Campaign.Ads != null && Campaign.Ads.Count > 0)
            { 
                logger.Debug("Has Camping and Campaign have Ads");
                CampaignAd = Campaign.Ads[0];
            }

            if (Campaign != null && CampaignAd != null)
            {
                logger.Debug(String.Format("Process AdSetInfo id[{0}]", CampaignAd.Id));
                logger.Debug("Read Test Mail Template");
                String templatePath =
                    Server.MapPath("./mails/TestMail2.htm");

                // The template is decoded with code page 1255; a missing file throws and ends in
                // the catch block below.
                string template = System.IO.File.ReadAllText(
                    templatePath, Encoding.GetEncoding(1255));
                logger.Debug(String.Format("Template Size [{0}]", 
                    string.IsNullOrEmpty(template) ? "No Template" : template.Length.ToString())
                    );

                logger.Debug("Get campaign processor");
                Selsano.CampaignProcessor.ICampaignProcessor processor =
                    Selsano.CampaignProcessor.CampainProcessorFactory.GetCampainProcessor();

                // Without a processor, only the error message is written and the template is not
                // rendered.
                if (processor == null)
                {
                    Response.Write(
                        HtmlMessageTemplates.GetCriticalErrorMessage(
                        "No Preview Avaible",
                        "Campaign Processor not accessable. Try again, if a problem return  call to technical support.")
                        );
                    return;
                }

                String body = template;
                logger.Debug("Get new body");
                // The processor receives the adset, the HTML body type and the raw template, and
                // its result replaces the body.
                body = processor.GetNewBody(
                    CampaignAd, EmailBodyType.Html, body);
                
                logger.Debug("Add Banners");
                if (CampaignAd.BannerType == BannerTypes.EmbededBanner)
                {
                    logger.Debug("Banner Type is: BannerTypes.EmbededBanner");
                    // doing replace for [cid:SelsanoImg1cat1] to path
                    if (CampaignAd.Ad1Id.HasValue)
                    {
                        if (CampaignAd.Ad1Id.Value > 0)
                        {
                            logger.Debug("Add First Banner");
                            String banner = "Banners/" + CampaignAd.Ad1Name;
                            logger.Debug(String.Format("banner[{0}]", banner));
                            // Each replacement takes the first remaining "cid:SelsanoImg" text up
                            // to the next single quote, so placeholders are used in document
                            // order; for example, src='cid:SelsanoImg1cat1' becomes
                            // src='Banners/x.gif'. If Ad1 is skipped, Ad2 takes the first
                            // placeholder. A missing placeholder or closing quote makes Remove
                            // throw, which the outer catch turns into the error message.
                            int st = body.IndexOf("cid:SelsanoImg");
                            int en = body.IndexOf("'", st + 1);
                            body = body.Remove(st, en-st);
                            body = body.Insert(st, HttpUtility.HtmlAttributeEncode(banner));
                        }
                    }
                    // Same replacement, applied to whichever placeholder is now first.
                    if (CampaignAd.Ad2Id.HasValue)
                    {
                        if (CampaignAd.Ad2Id.Value > 0)
                        {
                            logger.Debug("Add Second banner");
                            String banner = "Banners/" + CampaignAd.Ad2Name;
                            logger.Debug(String.Format("banner[{0}]", banner));
                            int st = body.IndexOf("cid:SelsanoImg");
                            int en = body.IndexOf("'", st + 1);
                            body = body.Remove(st, en - st);
                            body = body.Insert(st, HttpUtility.HtmlAttributeEncode(banner));
                        }
                    }
                    // Same replacement again for the third ad.
                    if (CampaignAd.Ad3Id.HasValue)
                    {
                        if (CampaignAd.Ad3Id.Value > 0)
                        {
                            logger.Debug("Add Third banner");
                            String banner = "Banners/" + CampaignAd.Ad3Name;
                            logger.Debug(String.Format("banner[{0}]", banner));
                            int st = body.IndexOf("cid:SelsanoImg");
                            int en = body.IndexOf("'", st + 1);
                            body = body.Remove(st, en - st);
                            body = body.Insert(st, HttpUtility.HtmlAttributeEncode(banner));
                        }
                    }
                }
                logger.Debug("Render Body");
                // For other banner types the body is written as the processor returned it,
                // placeholders included.
                Response.Write(body);
            }
            else
            {
                // With no campaign or adset, the failure is only logged and nothing is written to
                // the response.
                logger.Error("No Campaign or adSetInfo");
            }
        }
        catch (Exception ex)
        {
            logger.Error("Was not able to display popup: ", ex);
            Response.Write(HtmlMessageTemplates.GetCriticalErrorMessage("No Preview Avaible",
                "The preview could not be built. Try again; if the problem returns, call technical support."));
        }
    }


}
