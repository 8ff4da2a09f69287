/*
 * Carries per-campaign send and click counters, a last-update time and a start date.
 */
using System;

namespace Selsano.IMDB.Client
{
    /// <summary>
    /// As a struct it is copied on assignment and when read from a list, so setting a property on
    /// such a copy leaves the stored value unchanged; a default instance has zero counts and
    /// DateTime.MinValue dates.
    /// </summary>
    public struct CampaignStatisticsInfo
    {
        private int campaignId;

        public int CampaignId
        {
            get { return campaignId; }
            set { campaignId = value; }
        }

        private DateTime lastUpdate;

        public DateTime LastUpdate
        {
            get { return lastUpdate; }
            set { lastUpdate = value; }
        }

        private DateTime campaignStartdate;

        public DateTime CampaignStartdate
        {
            get { return campaignStartdate; }
            set { campaignStartdate = value; }
        }

        private int sends;

        public int Sends
        {
            get { return sends; }
            set { sends = value; }
        }
        
        private int clicked;

        public int Clicked
        {
            get { return clicked; }
            set { clicked = value; }
        }
    }
}
