/*
 * Picks an adset for an outgoing mail and rewrites ad links so they go through a statistics
 * redirect page. GetActiveCampaignAdset keeps campaigns that are open, within their dates, under
 * their send limit and sharing a bit with the requested target. It then draws candidates at
 * random, drops each one that has no ads or fails a global or campaign FROM/TO filter, and passes
 * the first survivor, with the same Random, to GetRandomCampaignAdset. ReplaceAdsetLinks reads the
 * customer id, statistics site and encoding flag from the configuration and sends each of the
 * three ad links through GetRedirectionLink. No mutable state is shared; only the logger and the
 * key constants are.
 */
using System;
using System.Collections.Generic;

using log4net;

using Selsano.IMDB.Client;
using Selsano.IMDB.DataProviders;
using Selsano.IMDB.Parser;
using Selsano.IMDB.Helpers;
using System.Web; 


namespace Selsano.IMDB.BusinessLogic 
{    
    internal static class CampaignLogic 
    {
        public static readonly ILog logger = LogManager.GetLogger("Selsano.IMDB.BusinessLogic.CampaignLogic");

        /// <summary>
        /// Keys shared by both redirect formats: they are the plain query parameter names and also
        /// the labels inside the encoded hash payload.
        /// </summary>
        private const string CustomerId     = "cid";
        private const string CampaignId     = "camp";
        private const string TargetUrl      = "til"; 

        
        //Please note that AdsetsEnabled setting governs which campaigns
        //will be served by this method
        public static AdsetInfo GetActiveCampaignAdset(
            CampaignInfo[] campaigns,
            CampaignTargets target,            
            string[] to, string[] from,
            SelsanoConfigurationInfo config,
            FilterInfo[] globalFilters)
        {
            // Returns null when from is empty, when no campaign passes, or when anything inside
            // the try throws. Only from[0] is checked against the FROM filters, while the whole to
            // array goes to the TO filters.
            logger.Debug("GetActiveCampaignAdset was called");
            if (from.Length == 0)
            {
                logger.Error("GetActiveCampaignAdset: Got an empty FROM list");
                return null;
            }
            try
            {
                List<CampaignInfo> activeCampaigns = new List<CampaignInfo>();
                foreach (CampaignInfo ci in campaigns)
                {
                    // Target is a flag set, and a campaign qualifies if it shares any bit with the
                    // request; for example, campaign bits 0b011 and target 0b010 give a nonzero
                    // AND.
                    if (((ci.Target & target) != 0) && (ci.Status == CampaignStatuses.Open))
                    {
                        // Both date bounds are inclusive against today's date: a campaign whose
                        // ActiveFrom is today passes, since only dates after today are skipped.
                        if (ci.ActiveFrom != null)
                        {
                            if (ci.ActiveFrom.Value > DateTime.Today) continue;
                        }
                        if (ci.ActiveUntil != null)
                        {
                            if (ci.ActiveUntil.Value < DateTime.Today) continue;
                        }
                        // MaxSends 0 means no limit; otherwise MaxSends 100 with SentMails 100 is
                        // excluded and SentMails 99 is kept.
                        if (ci.MaxSends == 0 || (ci.MaxSends > ci.SentMails))
                        {
                            activeCampaigns.Add(ci);
                        }
                    }
                }
                 
                logger.DebugFormat("GetActiveCampaignAdset() found {0} active campaigns for target={1}", activeCampaigns.Count, target);

                // randomize computation 
                Random r = new Random();

                // support randomly finding an active campaigns etc.
                while (activeCampaigns.Count > 0)
                {
                    // Each pass either returns or removes the chosen entry, so the loop ends after
                    // at most Count passes, and each pick is uniform over the candidates still
                    // left.
                    int index = r.Next(activeCampaigns.Count);
                    CampaignInfo ci = activeCampaigns[index];

                    if (logger.IsDebugEnabled)
                    {
                        logger.DebugFormat("GetActiveCampaignAdset(): Trying campaign id. {0}", ci.ID);
                    }

                    // Checks run in order: ads present, global FROM, campaign FROM, global TO,
                    // campaign TO, and the first failure drops the campaign. The global checks
                    // don't use ci, so when one fails, every remaining campaign fails it too and
                    // the list drains.
                    if (ci.Ads == null ||  ci.Ads.Count == 0)
                    {
                        logger.DebugFormat("GetActiveCampaignAdset(): Campaign {0} has no adset - trying nect active campaign", ci.ID);
                        activeCampaigns.RemoveAt(index);
                    }

                    //Global filters are passed in once per request.
                    //filter must be check in GLOBAL then in CAMPAIGN to guarantee highest speed.
                    else if (!FilterProcessor.AllowGlobalFromUser(from[0], globalFilters, config))
                    {
                        if (logger.IsDebugEnabled)
                        {
                            logger.DebugFormat("GetActiveCampaign: campaign id. {0} Global FROM filter failed. switching to next campaign", ci.ID);
                        }
                        activeCampaigns.RemoveAt(index);
                    }
                    else if (!FilterProcessor.AllowFromUser(from[0], ci, config))
                    {
                        if (logger.IsDebugEnabled)
                        {
                            logger.DebugFormat("GetActiveCampaign: campaign id. {0} from filter failed. switching to next campaign", ci.ID);
                        }
                        activeCampaigns.RemoveAt(index);
                    }                    
                    else if (!FilterProcessor.AllowGlobalToUser(to, globalFilters))
                    {
                        if (logger.IsDebugEnabled)
                        {
                            logger.DebugFormat("GetActiveCampaign: campaign id. {0} Global TO filter failed. switching to next campaign", ci.ID);
                        }
                        activeCampaigns.RemoveAt(index);
                    }
                    else if (!FilterProcessor.AllowToUser(to, ci))
                    {
                        if (logger.IsDebugEnabled)
                        {
                            logger.DebugFormat("GetActiveCampaign: campaign id. {0} TO filter failed. switching to next campaign", ci.ID);
                        }
                        activeCampaigns.RemoveAt(index);
                    }
                    else
                    {
                        if (logger.IsDebugEnabled)
                        {
                            logger.DebugFormat("GetActiveCampaign: Found matching campaign id: {0}", ci.ID);
                        }

                        // Passes the same Random on, so the adset pick continues the sequence used
                        // for the campaign pick.
                        return GetRandomCampaignAdset(ci, r);
                    }
                }
                if (logger.IsInfoEnabled)
                {
                    logger.Info("GetActiveCampaign: Could not find an open campaign that matches filters");
                }

            }
            catch (Exception ex)
            {
                // Exceptions from the filters or lookups are logged and end up only as a null
                // result.
                logger.Error("Failed to get active campaign ", ex);
            }

            return null;

        }

        /// <summary>
        /// Plugs the UID, ALT, LINK into the URLs
        /// </summary>
        /// <param name="adset">Adset Info to work on</param>
        /// <param name="admailconfig">Instance of the Global Config</param>
        public static void ReplaceAdsetLinks(AdsetInfo adset, SelsanoConfigurationInfo admailconfig)
        {
            int campaignId = adset.CampaignId;
            int customerId = admailconfig.CustomerId;
            string statisticsWebsiteUrl = admailconfig.StatisticsWebSite;
            bool enableRedirectEncoding = admailconfig.EnableRedirectEncoding;

            // Each of the three links is rewritten on its own and written back into the adset, so
            // empty or non-http links keep their old value.
            adset.Ad1LinkUrl = CampaignLogic.GetRedirectionLink(adset.Ad1LinkUrl, customerId, campaignId, statisticsWebsiteUrl, enableRedirectEncoding);
            adset.Ad2LinkUrl = CampaignLogic.GetRedirectionLink(adset.Ad2LinkUrl, customerId, campaignId, statisticsWebsiteUrl, enableRedirectEncoding);
            adset.Ad3LinkUrl = CampaignLogic.GetRedirectionLink(adset.Ad3LinkUrl, customerId, campaignId, statisticsWebsiteUrl, enableRedirectEncoding);
        }

        /// <summary>
        /// Wraps an http: link in a Redirect.aspx URL on the statistics site, either as one base64
        /// hash parameter or as plain query parameters, and returns any other link without
        /// wrapping.
        /// </summary>
        public static string GetRedirectionLink(string originalLink, 
            int customerId, int campaignId, 
            string statisticsWebsiteUrl, bool enableRedirectEncoding 
            )
        {
            //if no stats website then just return the original web url
            if (statisticsWebsiteUrl == "" || originalLink == "")
            {
                // An empty site or link comes back untrimmed; every later path returns the trimmed
                // link.
                return originalLink;
            }
            else
            {
                originalLink = originalLink.Trim();
            }

            string redirLink = originalLink;
            
            // First of all, if the link is not a hhtp link, then leave it intact
            statisticsWebsiteUrl = statisticsWebsiteUrl.Trim();
            // Only links that start with http: in any case are wrapped, so https:, mailto: and
            // relative links come back trimmed but otherwise unchanged.
            if (!originalLink.ToLower().StartsWith("http:")) return redirLink;

            if (!statisticsWebsiteUrl.ToLower().StartsWith("http://") && !statisticsWebsiteUrl.ToLower().StartsWith("https://")) statisticsWebsiteUrl = "http://" + statisticsWebsiteUrl;
            if (!statisticsWebsiteUrl.EndsWith("/")) statisticsWebsiteUrl = statisticsWebsiteUrl + "/";

            if (enableRedirectEncoding)
            {
                // create hashed link to redirect.aspx            

                string s = String.Format("{0}<{1}>{2}<{3}>{4}<{5}",
                    CampaignLogic.CustomerId, customerId, CampaignId,
                    campaignId, CampaignLogic.TargetUrl, originalLink);

                // Example: customerId 5, campaignId 12 and link L give the payload
                // cid<5>camp<12>til<L, which becomes UTF-16 bytes in base64 and is used as the
                // hash value.
                string hash = StringHelper.ToBase64String(s);

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendFormat("{0}Redirect.aspx?hash={1}", statisticsWebsiteUrl, hash);

                redirLink = sb.ToString();

            }
            else
            {
                // create plain link to redirect.aspx            

                System.Text.StringBuilder sb = new System.Text.StringBuilder(); 
                // Plain form, for example base + Redirect.aspx?cid=5&camp=12&til= followed by the
                // URL-encoded link; only the link is escaped, because the ids are integers.
                sb.AppendFormat("{0}Redirect.aspx?", statisticsWebsiteUrl);
                sb.AppendFormat("{0}={1}&", CampaignLogic.CustomerId, customerId);
                sb.AppendFormat("{0}={1}&", CampaignLogic.CampaignId, campaignId);
                sb.AppendFormat("{0}={1}", CampaignLogic.TargetUrl, HttpUtility.UrlEncode(originalLink));

                redirLink = sb.ToString();
            }

            return redirLink;

        }

        /// <summary>
        /// Picks one adset uniformly, since Next(Count) returns 0 to Count-1, using the caller's
        /// Random, and returns null for an empty list.
        /// </summary>
        private static AdsetInfo GetRandomCampaignAdset(CampaignInfo ci, Random r)
        {
            logger.DebugFormat("GetRandomCampaignAdset() was called for active campaign {0}", ci.ID);
            if (ci.Ads.Count == 0)
            {
                logger.WarnFormat("GetRandomCampaignAdset() cmpaign has no Adsets");
                return null;
            }
            else
            {
                AdsetInfo ret = ci.Ads[r.Next(ci.Ads.Count)];
                logger.DebugFormat("GetRandomCampaignAdset(): returned adset id={0}", ret.Id);
                return ret;
            }
        }
    }
}
