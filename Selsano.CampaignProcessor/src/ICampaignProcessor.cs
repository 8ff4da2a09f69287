/*
 * Declares the contract that mail-handling code uses. A processor picks an adset for a message's
 * sender and recipients, rewrites an HTML body with its ads, resolves file paths and modifies a
 * whole message. The file also defines the body-type, manipulation-flag and attachment types that
 * MailMessage uses.
 */
using System;
using Selsano.IMDB.Client;

namespace Selsano.CampaignProcessor
{
    /// <summary>
    /// In Selsano4CampaignProcessor, GetActiveAdset must precede ProcessMessage on the same
    /// instance.
    /// </summary>
    public interface ICampaignProcessor
    {
        AdsetInfo GetActiveAdset(CampaignTargets target, string fromField, string toField, string ccField, string bccField);
        string GetNewBody(AdsetInfo adset, EmailBodyType bodyType, string originalHtmlBody);
        string GetFilePath(string fileName);
        bool ProcessMessage(MailMessage msg);
    }

    public enum EmailBodyTypes
    {
        HTML,
        PlainText,
        MSTNEF
    }

    /// <summary>
    /// Each value is a distinct bit so the two can be combined, for example 0x3 for both Campaign
    /// and Signature.
    /// </summary>
    [Flags]
    public enum EmailManipulationTypes
    {
        Campaign = 0x00000001,
        Signature = 0x00000002
    }

    public enum EmailBodyType
    {
        Html = 0,
        PlainText = 1,
    }

    public struct MailAttachment
    {
        public string FileName;
        public string CIDName;
    }
}
