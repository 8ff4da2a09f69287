/*
 * Builds the campaign ads and signature for one outgoing mail by talking to the remote IMDB
 * service. GetActiveAdset sends an XML request naming the target, sender and all recipients. It
 * keeps the XML reply in responseXML and maps its CampaignInfo into an AdsetInfo. GetNewBody fills
 * an HTML template, chosen by ad position and count, with the original content, a link and up to
 * three ad snippets, then reports the send. ProcessMessage uses the stored reply's SignatureInfo
 * to run an XSL stylesheet and inserts the result before the closing body tag.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Selsano.IMDB.Client;
using System.Collections;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace Selsano.CampaignProcessor.Implementations
{
    internal class Selsano4CampaignProcessor : ICampaignProcessor
    {
        #region constants

        /// <summary>
        /// If this text appears anywhere in a body, GetNewBody returns the body unchanged, so a
        /// mail is not given ads twice.
        /// </summary>
        private const string SelsanoKey = "28FCE90E-9FBC-44da-BBF7-D3997DC20E83";

        /// <summary>
        /// {0} is the ad's click-through link and {1} the content ID of an image that the mail is
        /// expected to carry as an attachment under that name.
        /// </summary>
        private const string EmbededBannerTemplate = "<a href='{0}' target='_blank' title='Click to navigate'><img src='cid:{1}' border='0'></a>";
        private const string EmbededBannerTemplateNoLink = "<span><img src='cid:{0}' border='0'></span>";

        /// <summary>
        /// {0} is the click-through link and {1} the image url built from LinkedBannersUrl.
        /// </summary>
        private const string LinkedBannerTemplate = "<a href='{0}' target='_blank'><img src='{1}' border='0'></a>";
        private const string LinkedBannerTemplateNoLink = "<span><img src='{0}' border='0'></span>";

        private const string AdTextTemplate = "{0}";

        /// <summary>
        /// Element names of the request XML built in GetActiveAdset: a CampaignRequest root holding
        /// Target, Sender and a Recipiants list of Recipiant elements.
        /// </summary>
        private const string XmlRequestRootNodeName = "CampaignRequest";
        private const string XmlRequestTargetNodeName = "Target";
        private const string XmlRequestSenderNodeName = "Sender";
        private const string XmlRequestRecipiantsNodeName = "Recipiants";
        private const string XmlRequestRecipiantNodeName = "Recipiant";

        /// <summary>
        /// Paths into the service reply. The CampaignInfo path is absolute, and the field names
        /// below it are relative to that node.
        /// </summary>
        private const string XmlResponseCampaignInfoXpath = "/Response/CampaignInfo";
        private const string XmlResponseAdsetIDXpath = "AdsetID";
        private const string XmlResponseCampaignIDXpath = "CampaignID";
        private const string XmlResponseAdsPerMailXpath = "AdsPerMail";
        private const string XmlResponseBannerTypeXpath = "BannerType";
        private const string XmlResponseBannerPositionXpath = "BannerPosition";
        private const string XmlResponseAdsInfoXpath = "Ads/AdInfo";
        private const string XmlResponseAdIDXpath = "ID";
        private const string XmlResponseAdNameXpath = "Name";
        private const string XmlResponseAdLinkURLXpath = "LinkURL";

        /// <summary>
        /// ProcessSignature reads this node. Its SignatureStyleSheet child names the XSL file, and
        /// its UserInfo child holds the data fed to that stylesheet.
        /// </summary>
        private const string XmlResponseSignatureInfoXPath = "/Response/SignatureInfo";
        private const string XmlResponseXSLFileNameXPath = "SignatureStyleSheet";
        private const string XmlResponseUserDataXPath = "UserInfo";


        #endregion

        IDictionary<string, XmlDocument> xslDocuments = new Dictionary<string, XmlDocument>();
        /// <summary>
        /// GetNewBody uses this to wrap a body that has no body tag, so that GetChangedBody finds
        /// both the opening and the closing tag.
        /// </summary>
        private static readonly string htmlWrapper = "<html><head></head><body>{0}</body></html>";
        /// <summary>
        /// The data service's Banner URL setting, the address at which recipients reach the web
        /// site's banners.
        /// </summary>
        private string LinkedBannersUrl
        {
            get
            {
                // Fetched from the service's global configuration on every read, so each linked
                // banner built in GetAdHtml costs one remote call.
                return ((ICampaignServices)Configuration.IMDBClient).GetGlobalConfiguration().BannerUrl;
            }
        }

        private string AdsFolderPath
        {
            get
            {
                // If DSOperations.Root is null, string concatenation treats it as empty and this
                // yields just \Banners\.
                return DSOperations.Root + @"\Banners\";
            }
        }

        /// <summary>
        /// Holds the reply from the last GetActiveAdset call on this instance, and ProcessSignature
        /// reads its SignatureInfo. An empty reply returns early and leaves the previous value in
        /// place. A parse failure later in GetActiveAdset still leaves the newly loaded reply
        /// stored.
        /// </summary>
        private XmlDocument responseXML;

        /// <summary>
        /// Runs once per AppDomain, before the first instance is created, so remoting is configured
        /// before any IMDBClient access. A failure is logged as a warning and swallowed, leaving
        /// Configuration on its default URI.
        /// </summary>
        static Selsano4CampaignProcessor()
        {

            InitLog();
            EventLog.WriteEntry("soltalor Campaign Processor", "Initializing IMDB IPC Channel", EventLogEntryType.Information);
            try
            {
                Configuration.InitializeRemoting();
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("soltalor Campaign Processor", "Failed to initialize IMDB: " + ex.Message, EventLogEntryType.Warning);
            }
        }

        private static void InitLog()
        {
            string logSrc = "soltalor Campaign Processor";
            string log = "Application";
            if (!EventLog.SourceExists(logSrc))
            {
                EventLog.CreateEventSource(logSrc, log);
            }
        }

        #region ICampaignProcessor Members

        /// <summary>
        /// Returns null when the service sends an empty reply, when the reply has no CampaignInfo,
        /// or when anything throws. In the last case the full exception is logged.
        /// </summary>
        public AdsetInfo GetActiveAdset(Selsano.IMDB.Client.CampaignTargets target, string fromField, string toField, string ccField, string bccField)
        {
            InitLog();
            try
            {
                //Prepare the recipiants list
                string[] recipiants = GetMailRecipiants(toField, ccField, bccField);

                //Prepare XML request
                StringBuilder campaignRequest = new StringBuilder();
                // create settings
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.CheckCharacters = true; // not really required
                settings.Encoding = System.Text.Encoding.UTF8;
                settings.Indent = false; // this is like html indents
                settings.NewLineHandling = NewLineHandling.None;
                // write writer
                XmlWriter campaignRequestWriter = XmlWriter.Create(campaignRequest, settings);
                // For target T, sender a@x and recipients b and c, the request is a declaration
                // followed by
                // <CampaignRequest><Target>T</Target><Sender>a@x</Sender><Recipiants><Recipiant>b</Recipiant><Recipiant>c</Recipiant></Recipiants></CampaignRequest>.
                // Because the writer targets a StringBuilder, the declaration names utf-16 despite
                // the UTF8 setting.
                campaignRequestWriter.WriteStartDocument();
                campaignRequestWriter.WriteStartElement(XmlRequestRootNodeName);
                campaignRequestWriter.WriteElementString(XmlRequestTargetNodeName, target.ToString());
                campaignRequestWriter.WriteElementString(XmlRequestSenderNodeName, fromField);

                campaignRequestWriter.WriteStartElement(XmlRequestRecipiantsNodeName);
                foreach (string recipiant in recipiants)
                {
                    campaignRequestWriter.WriteElementString(XmlRequestRecipiantNodeName, recipiant);

                }
                campaignRequestWriter.WriteEndElement();
                // The two closing calls end Recipiants first and then the CampaignRequest root.
                campaignRequestWriter.WriteEndElement();

                campaignRequestWriter.WriteEndDocument();
                campaignRequestWriter.Flush();

                campaignRequestWriter.Close();
                string request = campaignRequest.ToString();



                string response = Configuration.IMDBClient.GetActiveCampaignAdsetEx(request);

                if (string.IsNullOrEmpty(response))
                {
                    return null;
                }
                else
                {
                    responseXML = new XmlDocument();
                    // With no resolver, external resources that the reply refers to, such as a
                    // DTD, are not fetched while loading.
                    responseXML.XmlResolver = null;
                    responseXML.LoadXml(response);
                }

                AdsetInfo adsetInfo = null;

                XmlNode campaignInfo = responseXML.SelectSingleNode(XmlResponseCampaignInfoXpath);
                if (campaignInfo != null)
                {
                    adsetInfo = new AdsetInfo();
                    // All five of these children are required. A missing node makes
                    // SelectSingleNode return null, so the InnerText access throws. Non-numeric
                    // text or an unknown enum name also throws. The catch below then logs the
                    // error and the method returns null.
                    adsetInfo.Id = int.Parse(campaignInfo.SelectSingleNode(XmlResponseAdsetIDXpath).InnerText);
                    adsetInfo.CampaignId = int.Parse(campaignInfo.SelectSingleNode(XmlResponseCampaignIDXpath).InnerText);
                    adsetInfo.BannerType = (BannerTypes)Enum.Parse(typeof(BannerTypes), campaignInfo.SelectSingleNode(XmlResponseBannerTypeXpath).InnerText);
                    adsetInfo.AdsPerMail = int.Parse(campaignInfo.SelectSingleNode(XmlResponseAdsPerMailXpath).InnerText);
                    adsetInfo.AdPosition = (AdPositions)Enum.Parse(typeof(AdPositions), campaignInfo.SelectSingleNode(XmlResponseBannerPositionXpath).InnerText);

                    // This searches the whole document rather than under campaignInfo, and only
                    // the first three AdInfo nodes are used. A missing Name or LinkURL becomes an
                    // empty string through XMLHelper. A missing ID passes an empty string to
                    // int.Parse, which throws.
                    XmlNodeList ads = responseXML.SelectNodes("//Ads/AdInfo");
                    if (ads.Count > 0)
                    {
                        XmlNode node = ads[0];
                        adsetInfo.Ad1Name = XMLHelper.GetNodeText(node, XmlResponseAdNameXpath);
                        adsetInfo.Ad1Id = int.Parse(XMLHelper.GetNodeText(node, XmlResponseAdIDXpath));
                        adsetInfo.Ad1LinkUrl = XMLHelper.GetNodeText(node, XmlResponseAdLinkURLXpath);
                    }
                    if (ads.Count > 1)
                    {
                        XmlNode node = ads[1];
                        adsetInfo.Ad2Name = XMLHelper.GetNodeText(node, XmlResponseAdNameXpath);
                        adsetInfo.Ad2Id = int.Parse(XMLHelper.GetNodeText(node, XmlResponseAdIDXpath));
                        adsetInfo.Ad2LinkUrl = XMLHelper.GetNodeText(node, XmlResponseAdLinkURLXpath);
                    }
                    if (ads.Count > 2)
                    {
                        XmlNode node = ads[2];
                        adsetInfo.Ad3Name = XMLHelper.GetNodeText(node, XmlResponseAdNameXpath);
                        adsetInfo.Ad3Id = int.Parse(XMLHelper.GetNodeText(node, XmlResponseAdIDXpath));
                        adsetInfo.Ad3LinkUrl = XMLHelper.GetNodeText(node, XmlResponseAdLinkURLXpath);
                    }
                }

                return adsetInfo;
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("soltalor Campaign Processor", "Failed to find active campaign: " + ex.ToString(), EventLogEntryType.Error);
            }

            return null;
        }



        /// <summary>
        /// Returns the body unchanged when there is no adset, when the body already contains
        /// SelsanoKey, or when the body is plain text. Otherwise it passes the HTML to
        /// GetChangedBody. A null body with a non-null adset throws on IndexOf.
        /// </summary>
        public string GetNewBody(AdsetInfo adset, EmailBodyType bodyType, string originalHtmlBody)
        {
            InitLog();
            if (adset == null)
            {
                return originalHtmlBody;
            }
            if (originalHtmlBody.IndexOf(SelsanoKey) != -1)
            {
                //Already processed this mail by selsano
                return originalHtmlBody;
            }
            if (bodyType == EmailBodyType.PlainText)
            {
                EventLog.WriteEntry("soltalor Campaign Processor", "Email is plainText - Abort processing", EventLogEntryType.Warning);
                return originalHtmlBody; // We cant track it - abort
            }

            // Only the opening tag is checked here, ignoring case. For example, "Hi" becomes
            // "<html><head></head><body>Hi</body></html>". A body with an opening tag but no
            // closing tag goes through as is, and GetChangedBody returns it untouched.
            int bodyIndex = originalHtmlBody.IndexOf("<BODY", 0, StringComparison.InvariantCultureIgnoreCase);
            if (bodyIndex == -1)
            {
                EventLog.WriteEntry("soltalor Campaign Processor", "GetNewBody: Failed to find body start tag : [Action]: Wrap by html/body tags ", EventLogEntryType.Warning);
                originalHtmlBody = string.Format(htmlWrapper, originalHtmlBody);
            }
            return GetChangedBody(originalHtmlBody, adset);
        }
        public bool ProcessMessage(MailMessage msg)
        {
            // RequestedManipulations is not consulted, so only the signature is attempted. True
            // means msg.Body was changed.
            return ProcessSignature(msg);
        }
        /// <summary>
        /// Splits the body into three parts: the headers up to and including the opening body tag's
        /// "&gt;", the content, and the footer from the closing tag on. The content is replaced
        /// with the filled template and the three parts are joined again. The send is reported only
        /// after the template has been read.
        /// </summary>
        private string GetChangedBody(string body, AdsetInfo ad)
        {
            InitLog();
            if (ad == null)
            {
                EventLog.WriteEntry("soltalor Campaign Processor", "GetChangedBody: Error in CampaignData - aborting", EventLogEntryType.Error);
                return body;
            }
            int bodyStart = body.IndexOf("<BODY", 0, StringComparison.InvariantCultureIgnoreCase);
            if (bodyStart == -1)
            {
                EventLog.WriteEntry("soltalor Campaign Processor", "GetChangedBody: Failed to find body start tag - aborting", EventLogEntryType.Warning);
                return body;
            }
            // Tries upper-case first, then any case.
            int bodyEnd = body.LastIndexOf("</BODY");
            if (bodyEnd == -1)
            {
                bodyEnd = body.LastIndexOf("</body", StringComparison.InvariantCultureIgnoreCase);
            }
            if (bodyEnd == -1)
            {
                EventLog.WriteEntry("soltalor Campaign Processor", "GetChangedBody: Failed to find body end tag - aborting", EventLogEntryType.Warning);
                return body;
            }
            // Example: for "<html><body class=x>Hi</body></html>", bodyStart is 6, the ">" is at
            // 19 so bodyTagEnd is 20, and bodyEnd is 22. That makes bodyContent "Hi" and footer
            // "</body></html>".
            int bodyTagEnd = body.IndexOf(">", bodyStart) + 1;

            string headers = body.Substring(0, bodyTagEnd);
            string bodyContent = body.Substring(bodyTagEnd, bodyEnd - bodyTagEnd);
            string footer = body.Substring(bodyEnd);

            string originalSource = bodyContent;
            string source = bodyContent;

            string replParamFormat = "ADWORD";

            // For an AdPosition named X and AdsPerMail 2, this reads Adword_X_2.htm from the mails
            // folder under DSOperations.Root.
            string fileName = string.Format("Adword_{0}_{1}.htm", ad.AdPosition.ToString(), ad.AdsPerMail);
            fileName = DSOperations.Root + @"\mails\" + fileName;

            try
            {
                // A missing or unreadable template returns the body untouched. This happens before
                // any ad markup is built or any send is reported.
                source = File.ReadAllText(fileName);
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("soltalor Campaign Processor", "GetChangedBody: Error reading template file: " + ex.Message, EventLogEntryType.Error);
                return body;
            }

            // The template wraps the original content: {%SOURCE%} receives the text found between
            // the body tags.
            source = source.Replace("{%SOURCE%}", originalSource);

            RegistryKey rkSoltalorKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\dalmeTec");
            string defaultPowerLink = "aHR0cDovL3d3dy5nbG9vcS5jb20=";
            // Uses the registry value when the key exists and the built-in default otherwise.
            // Either way the text is treated as base64, and its UTF-8 decoding becomes the URL put
            // into {%PowerLink%}.
            string PowerLink = rkSoltalorKey != null ? rkSoltalorKey.GetValue("PowerLink", defaultPowerLink) as string : defaultPowerLink;
            if (rkSoltalorKey != null)
            {
                rkSoltalorKey.Close();
            }
            byte[] decoded = Convert.FromBase64String(PowerLink);
            Encoding utf = Encoding.UTF8;
            string PowerLinkUrl = utf.GetString(decoded);
            // The fixed fallback URL is used only when the decoded text is empty.
            PowerLinkUrl = string.IsNullOrEmpty(PowerLinkUrl) ? "http://www.poweredby.example" : PowerLinkUrl;
            source = source.Replace("{%PowerLink%}", PowerLinkUrl);

            // Ad 1 is always inserted. Ads 2 and 3 are inserted only when AdsPerMail exceeds 1 and
            // 2, so with AdsPerMail 1 any {%ADWORD2%} or {%ADWORD3%} in the template stays in the
            // mail as literal text.
            string ad1 = GetAdHtml(ad.BannerType, ad.Ad1Name, ad.Ad1LinkUrl, ad.Ad1UID);
            source = source.Replace("{%" + replParamFormat + "1%}", ad1);

            if (ad.AdsPerMail > 1)
            {
                string ad2 = GetAdHtml(ad.BannerType, ad.Ad2Name, ad.Ad2LinkUrl, ad.Ad2UID);
                source = source.Replace("{%" + replParamFormat + "2%}", ad2);
            }
            if (ad.AdsPerMail > 2)
            {
                string ad3 = GetAdHtml(ad.BannerType, ad.Ad3Name, ad.Ad3LinkUrl, ad.Ad3UID);
                source = source.Replace("{%" + replParamFormat + "3%}", ad3);
            }

            // Always reported against External, whatever target GetActiveAdset was given. A
            // failure is logged and the changed body is still returned.
            try
            {
                Configuration.IMDBClient.CampaignMailSent(Selsano.IMDB.Client.CampaignTargets.External, ad.CampaignId);
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("soltalor Campaign Processor", "GetChangedBody: Failed to increment sent property: " + ex.Message, EventLogEntryType.Error);

            }


            return headers + source + footer;
        }

        /// <summary>
        /// Resolves a banner or stylesheet file name against AdsFolderPath, appending the name
        /// exactly as given.
        /// </summary>
        public string GetFilePath(string fileName)
        {
            InitLog();
            return AdsFolderPath + fileName;
        }
        #endregion

      
        /// <summary>
        /// Trims each field, splits it on commas and joins the To, Cc and Bcc entries in that
        /// order. Single entries are neither trimmed nor de-duplicated, so "a@x, b@x" yields "a@x"
        /// and " b@x". An empty field adds nothing, and a null field throws on Trim.
        /// </summary>
        private string[] GetMailRecipiants(string toField, string ccField, string bccField)
        {
            InitLog();
            toField = toField.Trim();
            ccField = ccField.Trim();
            bccField = bccField.Trim();
            char recipiantsSeperator = ',';
            string[] to = new string[] { };
            string[] cc = new string[] { };
            string[] bcc = new string[] { };
            if (toField.Length > 0)
            {
                to = toField.Split(recipiantsSeperator);
            }
            if (ccField.Length > 0)
            {
                cc = ccField.Split(recipiantsSeperator);
            }
            if (bccField.Length > 0)
            {
                bcc = bccField.Split(recipiantsSeperator);
            }
            string[] mailTo = new string[to.Length + cc.Length + bcc.Length];
            for (int i = 0; i < to.Length; i++)
            {
                mailTo[i] = to[i];
            }
            for (int i = 0; i < cc.Length; i++)
            {
                mailTo[i + to.Length] = cc[i];
            }
            for (int i = 0; i < bcc.Length; i++)
            {
                mailTo[i + to.Length + cc.Length] = bcc[i];
            }
            return mailTo;
        }

        /// <summary>
        /// Chooses markup by banner type. Embedded banners point at the attachment content ID
        /// instanceId. Linked banners point at LinkedBannersUrl followed by adName. Any other type
        /// is treated as a text banner read from the ads folder. For the first two types, a link
        /// that is empty after Trim drops the anchor.
        /// </summary>
        private string GetAdHtml(Selsano.IMDB.Client.BannerTypes bannerType, string adName, string link, string instanceId)
        {
            string html = "";
            if (bannerType == BannerTypes.EmbededBanner)
            {
                if (link.Trim() == "")
                {
                    html = string.Format(EmbededBannerTemplateNoLink, instanceId);
                }
                else
                {
                    html = string.Format(EmbededBannerTemplate, link, instanceId);
                }
            }
            else if (bannerType == BannerTypes.LinkedBanner)
            {
                string bannerUrl = LinkedBannersUrl + adName;
                if (link.Trim() == "")
                {
                    html = string.Format(LinkedBannerTemplateNoLink, bannerUrl);
                }
                else
                {
                    html = string.Format(LinkedBannerTemplate, link, bannerUrl);
                }
            }
            else // text banner
            {
                string bannerPath = AdsFolderPath + adName;
                try
                {
                    // A read failure is logged and leaves html empty, so the placeholder is
                    // replaced with nothing.
                    html = File.ReadAllText(bannerPath);
                    if (string.IsNullOrEmpty(link))
                    {
                        // Only this exact opening anchor text is removed. Every </A> in the file
                        // is stripped as well.
                        html = html.Replace("<A href=\"{%REAL_LINK%}\" target=\"_blank\">", "");
                        html = html.Replace("</A>", "");
                    }
                    else
                    {
                        html = html.Replace("{%REAL_LINK%}", link);
                    }
                }
                catch (Exception ex)
                {
                    EventLog.WriteEntry("soltalor Campaign Processor", "GetAdHtml: Error reading text banner file: " + ex.Message, EventLogEntryType.Error);
                }
            }
            return html;
        }

        private bool ProcessSignature(MailMessage msg)
        {
            // Returns false and leaves msg unchanged for a reply (a references or in-reply-to
            // header, or an RE: subject) or a forward (an FW: subject). It also returns false when
            // no reply from GetActiveAdset is stored, or when the signature info, user data,
            // stylesheet name or closing body tag is missing.
            bool referencesExist =
                msg.Headers.ContainsKey("references") || msg.Headers.ContainsKey("in-reply-to") ||
                msg.Subject.StartsWith("RE:", StringComparison.CurrentCultureIgnoreCase);
            bool isForwardEmail = msg.Subject.StartsWith("FW:", StringComparison.InvariantCultureIgnoreCase);

            if (referencesExist || isForwardEmail)
            {
                return false;
            }

            if (responseXML == null)
            {
                return false;
            }

            XmlDocument responseDataXML = new XmlDocument();
            responseDataXML.CreateXmlDeclaration("1.0", "UTF-8", null);

            XmlNode signatureInfo = responseXML.SelectSingleNode(XmlResponseSignatureInfoXPath);
            if (signatureInfo == null)
            {
                return false;
            }

            XmlNode userInfo = signatureInfo.SelectSingleNode(XmlResponseUserDataXPath);
            if (userInfo == null)
            {
                EventLog.WriteEntry("soltalor Campaign Processor", "ProcessSignature: User signature data is null", EventLogEntryType.Warning);
                return false; // no info to embed
            }
            // The UserInfo children are copied under a new UserData root, and that document is
            // what the stylesheet transforms.
            XmlNode userData = responseDataXML.CreateNode(XmlNodeType.Element, "UserData", null);
            userData.InnerXml = userInfo.InnerXml;
            responseDataXML.AppendChild(userData);

            XmlNode xslNode = signatureInfo.SelectSingleNode(XmlResponseXSLFileNameXPath);
            if (xslNode == null)
            {
                EventLog.WriteEntry("soltalor Campaign Processor", "ProcessSignature: XSL ID is null", EventLogEntryType.Warning);
                return false; // xslID is required to perform the transformation
            }

            string xslID = xslNode.InnerText;
            // The stylesheet is loaded and compiled again from the ads folder on every call. A
            // load or transform error is not caught here and reaches the caller of ProcessMessage.
            XslCompiledTransform xslt = GetXSLTransformer(xslID);

            XPathDocument xpath = new XPathDocument(new StringReader(responseDataXML.OuterXml));
            StringBuilder transformedSignatureOutput = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(transformedSignatureOutput);
            xslt.Transform(xpath, writer);
            writer.Close();

            string body = msg.Body;
            // Matched case-insensitively via ToLower. A body with no closing body tag gets no
            // signature.
            int bodyEndIndex = body.ToLower().IndexOf("</body>");
            if (bodyEndIndex == -1)
            {
                EventLog.WriteEntry("soltalor Campaign Processor", "ProcessSignature: Failed to find body end tag", EventLogEntryType.Warning);
                return false;
            }


            string sig = transformedSignatureOutput.ToString();
            // An XmlWriter over a StringBuilder writes a utf-16 declaration, which is removed here
            // so it does not end up inside the HTML body.
            sig = sig.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", string.Empty);



            // Example: "<body>Hi</body>" has bodyEndIndex 8 and becomes "<body>Hi<div
            // >&nbsp;</div>SIG</body>", where SIG is the transformed signature.
            body = body.Insert(bodyEndIndex, @"<div >&nbsp;</div>" + sig);
            msg.Body = body;

            return true;
        }

        private XslCompiledTransform GetXSLTransformer(string xslID)
        {
            XslCompiledTransform xslt = new XslCompiledTransform();

            xslt.Load(GetFilePath(xslID));

            return xslt;
        }
    }

    internal class XMLHelper
    {
        /// <summary>
        /// Returns the text of the first node under node that matches xPath, or an empty string
        /// when nothing matches.
        /// </summary>
        public static string GetNodeText(XmlNode node, string xPath)
        {
            XmlNode result = node.SelectSingleNode(xPath);
            if (result != null)
            {
                return result.InnerText;
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
