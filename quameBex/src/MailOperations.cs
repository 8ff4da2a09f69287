using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Net.Mail;
using Selsano.IMDB.Client;
using Selsano.CampaignProcessor;
using MailMessage = System.Net.Mail.MailMessage;

/// <summary>
/// Summary description for MailOperations
/// </summary>
public class MailOperations
{
	public MailOperations()
	{
		
	}

  public static MailMessage GetMailMessage(string text,string address)
  {
      SelsanoConfigurationInfo configuration = AdminOperations.Configuration;
      MailMessage msg = new MailMessage();
      string from = configuration.MailFromAddress;
      if(string.IsNullOrEmpty(from))
      {
          from = "Support Team<support@vendor.example>";
      }
      MailAddress fromAdd = new MailAddress(from); 

    // set the message attributes
    msg.From = fromAdd;
    msg.To.Add(address);
    msg.Subject = "demonstration email";
    msg.IsBodyHtml = true;
    msg.Body = text;
            
    return msg;
  }

  public static void SendMail(MailMessage msg)
  {
    SelsanoConfigurationInfo configuration = AdminOperations.Configuration;
    using (SmtpClient mailer = new SmtpClient())
    {
      mailer.Host = configuration.SmtpServer;
      mailer.Send(msg);
    }
  }

  public static void AddAttachments(AdsetInfo ad,MailMessage mail)
  {
      //Create a new instance of camapign processor instead of using the static method of camapign operations to achieve complete separation between dynamic (quameBex) and static (campaign processor) classes
      ICampaignProcessor campaignProcessor = CampainProcessorFactory.GetCampainProcessor();
        
      //Create a linked resorces
      AlternateView htmlView = AlternateView.CreateAlternateViewFromString(mail.Body, null, "text/html");
  
        if (ad.Ad1Id != null && ad.Ad1Id > 0)
        {
            string ad1Path = campaignProcessor.GetFilePath(ad.Ad1Name);
            LinkedResource Ad1Res = new LinkedResource(ad1Path);
            Ad1Res.ContentId = ad.Ad1UID;
            Ad1Res.ContentType = new System.Net.Mime.ContentType("image/jpeg");


            //Add the image as an embedded visual 
            htmlView.LinkedResources.Add(Ad1Res);
        }
      if (ad.Ad2Id != null && ad.Ad2Id > 0)
      {
          string ad2Path = campaignProcessor.GetFilePath(ad.Ad2Name);

          LinkedResource Ad2Res = new LinkedResource(ad2Path);
          Ad2Res.ContentId = ad.Ad2UID;
          Ad2Res.ContentType = new System.Net.Mime.ContentType("image/jpeg");


          //Add the image as an embedded visual 
          htmlView.LinkedResources.Add(Ad2Res);
      }
      if (ad.Ad3Id != null)
      {
          if (ad.Ad3Id.Value > 0)
          {
              string ad3Path = campaignProcessor.GetFilePath(ad.Ad3Name);
              LinkedResource Ad3Res = new LinkedResource(ad3Path);
              Ad3Res.ContentId = ad.Ad3UID;
              Ad3Res.ContentType = new System.Net.Mime.ContentType("image/jpeg");


              //Add the image as an embedded visual 
              htmlView.LinkedResources.Add(Ad3Res);
          }
      }

      //add the view:
      mail.AlternateViews.Add(htmlView);
  }
}
