/*
 * Handles synchronous Exchange store events for items that are being saved or deleted. On the
 * begin phase of a save, it rewrites qualifying HTML email messages. Connector receives each event
 * and dispatches it by phase flag to static CampaignManager methods; a false result from a
 * begin-phase handler aborts the store operation. For a save, ProcessBeginSave opens the event's
 * ADO Record as a CDO Message. ProcessCampaign filters the message, applies a signature rewrite,
 * inserts adset content with related images, and the caller then writes the message back through
 * its data source.
 */
using System;
using System.Reflection;
using System.Diagnostics;

using ADODB;

using CDO;

using log4net;
using log4net.Config;
using System.Collections;
using System.IO;
using Selsano.IMDB.Client;
using Selsano.CampaignProcessor;

namespace Selsano.ExchangeStore 
{
	/// <summary>
	/// COM+ serviced component registered as the store event sink; it holds no instance state and
	/// only routes events.
	/// </summary>
	public class Connector  : System.EnterpriseServices.ServicedComponent, IExStoreSyncEvents
	{
        private static readonly ILog logger;

        /// <summary>
        /// Builds the log4net config path from the assembly's own directory by cutting after the
        /// last slash or backslash, e.g. C:\bin\X.dll gives C:\bin\log4net.config. Running in the
        /// static constructor guarantees logging is configured before any event handler runs.
        /// </summary>
        static Connector()
        {
            string LogFilePath = Assembly.GetExecutingAssembly().Location;
            int i = LogFilePath.LastIndexOfAny(new char[] { '\\', '/' });
            LogFilePath = LogFilePath.Substring(0, i) + @"\log4net.config";

            FileInfo confFile = new FileInfo(LogFilePath);
            XmlConfigurator.Configure(confFile);
            logger = LogManager.GetLogger("soltalor.ExchangeStore.Connector");
            logger.Info("Loging configured.");
        }

		/// <summary>
		/// The flags are tested in the order begin, commit, abort, and only the first matching
		/// branch runs. A false begin result calls Abort with the default code, which cancels the
		/// delete; commit and abort results are ignored.
		/// </summary>
		public void OnSyncDelete(IExStoreEventInfo pEventInfo,	string bstrURLItem,	int lFlags)
		{
            logger.Debug("OnSyncDelete()");

			if ((lFlags & (int) Flagenum.csfBegin) > 0)
			{
                // Begin Phase
                if (CampaignManager.ProcessBeginDelete(pEventInfo, bstrURLItem, lFlags))
                {
                }
                else
                {
                    pEventInfo.Abort((int)Flagenum.cAbortDefault);
                }
			}
			else if ((lFlags & (int) Flagenum.csfCommit) > 0)
			{
                CampaignManager.ProcessCommitDelete(pEventInfo, bstrURLItem, lFlags);
            }
			else if ((lFlags & (int) Flagenum.csfAbort) > 0)
			{
                CampaignManager.ProcessAbortDelete(pEventInfo, bstrURLItem, lFlags);
			}
		}


		/// <summary>
		/// Same dispatch as OnSyncDelete. Because ProcessBeginSave returns true on every path, the
		/// Abort call here is never reached and saves are not cancelled by this code.
		/// </summary>
		public void OnSyncSave(IExStoreEventInfo pEventInfo,  string bstrURLItem, int lFlags)
		{
            logger.Debug("OnSyncSave()");

			if ((lFlags & (int)Flagenum.csfBegin) > 0)
			{
                if (CampaignManager.ProcessBeginSave(pEventInfo, bstrURLItem, lFlags))
                {
                }
                else
                {
                    pEventInfo.Abort((int)Flagenum.cAbortDefault);
                }
			}
			else if ((lFlags & (int)Flagenum.csfCommit) > 0)
			{
                CampaignManager.ProcessCommitSave(pEventInfo, bstrURLItem, lFlags);
			}
			else if ((lFlags & (int)Flagenum.csfAbort) > 0)
			{
                CampaignManager.ProcessAbortSave(pEventInfo, bstrURLItem, lFlags);
			}

		}

    }

    internal static class CampaignManager
    {
        /// <summary>
        /// Uses the same logger name as Connector, so both classes write to one log category.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("soltalor.ExchangeStore.Connector");
        /// <summary>
        /// Marker text searched case-insensitively in the HTML body; a body containing it counts as
        /// already processed and is skipped.
        /// </summary>
        private const string MSGMARK = "28FCE90E-9FBC-44da-BBF7-D3997DC20E83";


 
        /// <summary>
        /// Only logs the event; the try/catch keeps a logging failure from propagating into the
        /// store event.
        /// </summary>
        public static void ProcessAbortDelete(IExStoreEventInfo pEventInfo, string bstrURLItem, int lFlags)
        {
            try
            {
                logger.DebugFormat("ProcessAbortDelete(): ItemUrl={0}, flags={1} Abort Phase",
                                    bstrURLItem, lFlags);

            }
            catch (Exception e)
            {
                logger.Error("ProcessAbortDelete() failed:", e);
            }
        }

        public static void ProcessCommitDelete(IExStoreEventInfo pEventInfo, string bstrURLItem, int lFlags)
        {
        }

        /// <summary>
        /// Returns true unconditionally, so the delete is never vetoed.
        /// </summary>
        public static bool ProcessBeginDelete(IExStoreEventInfo pEventInfo, string bstrURLItem, int lFlags)
        {
            return true;
        }





        public static void ProcessAbortSave(IExStoreEventInfo pEventInfo, string bstrURLItem, int lFlags)
        {
        }

        public static void ProcessCommitSave(IExStoreEventInfo pEventInfo, string bstrURLItem, int lFlags)
        {
        }

        /// <summary>
        /// Acts only when both the cdoWillSaveChanges and cdoSyncTypeItem bits are set in lFlags.
        /// Any exception is logged and swallowed, and the method still returns true, so the save
        /// proceeds with whatever changes were made before the failure.
        /// </summary>
        public static bool ProcessBeginSave(IExStoreEventInfo pEventInfo, string bstrURLItem, int lFlags)
        {
            try
            {
                logger.DebugFormat("ProcessBeginSave() was called with flags={0}", lFlags);
                if ((lFlags & (int)CdoEventStatus.cdoWillSaveChanges) > 0
                && (lFlags & (int)CdoEventStatus.cdoSyncTypeItem) > 0)
                {
                    logger.Debug("Attempting to get message");
                    // The dispatch event-info interface is what exposes EventRecord, the ADO
                    // Record of the item being saved.
                    IExStoreDispEventInfo EventInfo = (IExStoreDispEventInfo)pEventInfo;
                    Record Record = (Record)EventInfo.EventRecord;

                    Message message = new CDO.Message();
                    message.DataSource.OpenObject(Record, "_Record");
                    if (ProcessCampaign(message))
                    {
                        // message was processed and changed, save it
                        logger.Debug("Attempting to save modified message");
                        // The Record's Fields collection is refreshed before CDO writes the
                        // modified message back into that Record.
                        Record.Fields.Refresh();
                        message.DataSource.Save();
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("ProcessBeginSave() failed: ", e);
            }

            return true;
        }

        // return true if message was modified as a campaign
        private static bool ProcessCampaign(Message message)
        {
            logger.Debug("ProcessCampaign() was invoked");

            // An empty HTMLBody is taken to mean a plain-text message.
            string body = message.HTMLBody;
            // only campaign HTML bodies
            if (body.Length == 0)
            {
                logger.Info("ProcessCampaign(): Message is in PlainText - aborting");
                return false;
            }
            if (! IsMessageAnEmail(message))
            {
                logger.Info("ProcessCampaign(): Message is not an eMail - aborting");
                return false;
            }

            // only campaign from scratch emails
            if ((body.IndexOf(MSGMARK, StringComparison.InvariantCultureIgnoreCase) >= 0)
                || message.Subject.StartsWith("FW:", StringComparison.InvariantCultureIgnoreCase)
                || message.Subject.StartsWith("RE:", StringComparison.InvariantCultureIgnoreCase)
                || message.Subject.StartsWith("n/b:", StringComparison.InvariantCultureIgnoreCase))
            {
                logger.Info("ProcessCampaign(): Message was already part of an Selsano campaign - aborting");
                return false;
            }


            ICampaignProcessor processor = CampainProcessorFactory.GetCampainProcessor();
            AdsetInfo adset = GetActiveAdset(message, processor);

            // Signature failures are logged and swallowed so that campaign insertion can still
            // run.
            try
            {
                if (ProcessForSignature(message, processor))
                {
                    // send mail.
                    logger.Debug("Attempting to Save signature Mail");
                    message.DataSource.Save();
                }
            }
            catch (Exception e) 
            { 
                logger.Error("Fail to add Signature",e); 
            }
                


            // The lookup result is checked only after the signature step, so that step runs
            // regardless of whether an adset exists.
            if (adset == null)
            {
                logger.Info("ProcessCampaign(): Active campaign adset could not be found - aborting");
                return false;
            }

            logger.DebugFormat("ProcessCampaign() processing Adset {0} for Campaign ID {1}",
                                adset.Id, adset.CampaignId);
            AddCampaign(message, adset);


            logger.Debug("ProcessCampaign() finished");
            return true;
        }

        /// <summary>
        /// Replaces the HTML body with the processor's version plus a trailing newline, then
        /// attaches up to three images. Each image uses its adset UID as the content ID; slots with
        /// no ad yield an empty path and are skipped.
        /// </summary>
        private static void AddCampaign(Message message, AdsetInfo adset)
        {
            logger.DebugFormat("AddCampaign() was invoked for Adset ID {0}", adset.Id);
            ICampaignProcessor processor = CampainProcessorFactory.GetCampainProcessor();
            string strBody = processor.GetNewBody(adset, EmailBodyType.Html, message.HTMLBody);
            
            strBody += Environment.NewLine;  // for signature
            message.HTMLBody = strBody;

            logger.Debug("AddCampaign() got the modified body - now to add attachments");

            AddAttachmentToMailBody(GetFirstImage(adset, processor), message, adset.Ad1UID);
            AddAttachmentToMailBody(GetSecondImage(adset, processor), message, adset.Ad2UID);
            AddAttachmentToMailBody(GetThirdImage(adset, processor), message, adset.Ad3UID);
        }

        /// <summary>
        /// A null or empty path means there is nothing to attach. cdoRefTypeId makes the image part
        /// referenced by Content-ID, which is cidName. A null body part is logged as an error and
        /// not thrown.
        /// </summary>
        private static void AddAttachmentToMailBody(string imagePath, Message message, string cidName)
        {
            logger.DebugFormat("AddAttachmentToMailBody({0}, -- , {1}) ", imagePath, cidName);

            if (imagePath == null || imagePath.Length == 0)
            {
                logger.Debug("AddAttachmentToMailBody: No File to attach");
                return;
            }

            logger.Debug("AddAttachmentToMailBody: Adding image attachment: ");
            IBodyPart bodyPart = message.AddRelatedBodyPart(imagePath, cidName, CdoReferenceType.cdoRefTypeId);
            if (bodyPart != null) 
            {
                logger.Info("AddAttachmentToMailBody: Successfully added image attachment");
                return;
            }
            else
            {
                logger.Error("AddAttachmentToMailBody: Failed to add image attachment");
                return;
            }
        }

        /// <summary>
        /// Returns unique Content ID name for cid image inclusions w.r.t. adId
        /// </summary>
        /// <param name="adId">ad Id</param>
        /// <returns>Unique CIS string</returns>
        private static string GetCidName(int adId)
        {
            return string.Format("SelsanoImg{0}", adId);
        }

        /// <summary>
        /// An image slot counts only when its id has a value greater than zero; otherwise an empty
        /// string is returned, which AddAttachmentToMailBody treats as no attachment.
        /// </summary>
        private static string GetThirdImage(AdsetInfo adset, ICampaignProcessor processor)
        {
            return (adset.Ad3Id != null && adset.Ad3Id > 0) ? processor.GetFilePath(adset.Ad3Name) : "";
        }

        private static string GetSecondImage(AdsetInfo adset, ICampaignProcessor processor)
        {
            return (adset.Ad2Id != null && adset.Ad2Id > 0) ? processor.GetFilePath(adset.Ad2Name) : "";
        }

        private static string GetFirstImage(AdsetInfo adset, ICampaignProcessor processor)
        {
            return (adset.Ad1Id != null && adset.Ad1Id > 0) ? processor.GetFilePath(adset.Ad1Name) : "";
        }

        /// <summary>
        /// Passes the sender and all three recipient fields, with the Internal target, to the
        /// processor; a null result means no active adset.
        /// </summary>
        private static AdsetInfo GetActiveAdset(Message message, ICampaignProcessor processor)
        {
            logger.Debug("GetActiveAdset() was invoked");
            string sender = message.From;
            string to = message.To;
            string cc = message.CC;
            string bcc = message.BCC;


            return processor.GetActiveAdset(CampaignTargets.Internal, sender, to, cc, bcc);
        }




        /// <summary>
        /// Determines if the mail message is an Outlook email
        /// </summary>
        /// <param name="message">message to evaluate</param>
        /// <returns>true IFF the email is an outlook message</returns>
        private static bool IsMessageAnEmail(Message message)
        {
            string objectClass = message.Fields["http://schemas.microsoft.com/exchange/outlookmessageclass"].Value.ToString();
            CaseInsensitiveComparer comparer = new CaseInsensitiveComparer();
            return comparer.Compare(objectClass, "IPM.Note") == 0;
        }

        /// <summary>
        /// Copies From, To, Bcc and Subject into a processor message. It uses the HTML body and the
        /// HTML type when HTMLBody is non-empty, otherwise the text body and the PlainText type. It
        /// requests only the Signature manipulation. Returns the processor's modified flag.
        /// </summary>
        public static bool ProcessForSignature(CDO.Message exmessage, ICampaignProcessor processor)
        {
            //Call Add Signature Code


            MailMessage msg = new MailMessage();


            msg.From = exmessage.From;
            msg.To = exmessage.To;
            msg.Bcc = exmessage.BCC;
            msg.Subject = exmessage.Subject;
            msg.Body = (string.IsNullOrEmpty(exmessage.HTMLBody) ? exmessage.TextBody : exmessage.HTMLBody);
            msg.BodyType = (string.IsNullOrEmpty(exmessage.HTMLBody) ? EmailBodyTypes.PlainText : EmailBodyTypes.HTML);
            msg.RequestedManipulations = EmailManipulationTypes.Signature;
            msg.Headers = new System.Collections.Generic.Dictionary<string, string>();

            bool Modified = processor.ProcessMessage(msg);

            // When the processed body references this logo content ID, the logo image is attached
            // under the same ID so the reference resolves.
            if (msg.Body.Contains("Logo17DE6F62-AEED-4dfd-A43F-456C8B78CDF0"))
            {
                string bannerPath = System.IO.File.ReadAllText("c://scripts4//config.txt");
                bannerPath =  bannerPath + "//Banners//";
                var senderAddress = new System.Net.Mail.MailAddress(msg.From);
                var host = senderAddress.Host;                //Sender administrative identifier.

                string logoPath = bannerPath + @"\logo.gif";

                if (System.IO.File.Exists(string.Format("{0}{1}.gif", bannerPath,host)))
                    logoPath = string.Format("{0}{1}.gif", bannerPath,host);
                string cidName = "Logo17DE6F62-AEED-4dfd-A43F-456C8B78CDF0";
                AddAttachmentToMailBody(logoPath, exmessage, cidName);
            }

            // The body is written back only when the processor reports a change. A modified
            // plain-text result also lands in HTMLBody.
            if (Modified)
                exmessage.HTMLBody = msg.Body;

            return Modified;
        }
    }
}
