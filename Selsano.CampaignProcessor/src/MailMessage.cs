/*
 * Carries one mail between the host and a processor. ProcessSignature reads Headers and Subject
 * and rewrites Body in place.
 */
using System.Collections.Generic;

namespace Selsano.CampaignProcessor
{
    public class MailMessage
    {
        public string From;
        public string To;
        public string Cc;
        public string Bcc;
        public string Subject;
        public string Body;
        public EmailBodyTypes BodyType;
        public Dictionary<string, string> Headers;
        public EmailManipulationTypes RequestedManipulations;
        public List<MailAttachment> Attachments;
    }
}
