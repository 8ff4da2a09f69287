/*
 * Holds one campaign's settings: its owner, name and description, status, target, send limit,
 * active date range, sent count, and the lists of ad sets and filters that belong to it.
 * Properties read and write fields directly, and no property checks a range or updates another
 * property.
 */
using System;
using System.Collections.Generic;

namespace Selsano.IMDB.Client
{
    using Signatures;
    [Serializable]
    public class CampaignInfo
    {
        #region Properties
        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        public int CustomerID
        {
            get { return customerId; }
            set { customerId = value; }
        }

        public int MaxSends
        {
            get { return maxSends; }
            set { maxSends = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public CampaignStatuses Status
        {
            get { return status; }
            set { status = value; }
        }

        public CampaignTargets Target
        {
            get { return target; }
            set { target = value; }
        }

        public DateTime? ActiveFrom
        {
            get { return activeFrom; }
            set { activeFrom = value; }
        }

        public DateTime? ActiveUntil
        {
            get { return activeUntil; }
            set { activeUntil = value; }
        }
        public List<FilterInfo> Filters
        {
            get { return filters; }
            set { filters = value; }
        }
        public int SentMails
        {
            get { return sent; }
            set { sent = value; }
        }
        public List<AdsetInfo> Ads
        {
            get { return ads; }
            set { ads = value; }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Both IDs start at -1 until a caller assigns them; nothing here checks that ActiveFrom
        /// precedes ActiveUntil or that SentMails stays within MaxSends.
        /// </summary>
        private int id = -1;
        private int customerId = -1;
        private string name = "";
        private string description = "";
        private CampaignStatuses status = CampaignStatuses.Open;
        private int maxSends = 0;
        private CampaignTargets target = CampaignTargets.External;
        private DateTime? activeFrom = null;
        private DateTime? activeUntil = null;
        /// <summary>
        /// Both lists start empty rather than null, so callers can add to them at once; the setters
        /// accept null, after which reads return null.
        /// </summary>
        private List<AdsetInfo> ads = new List<AdsetInfo>();
        private List<FilterInfo> filters = new List<FilterInfo>();
        private int sent = 0;
        #endregion
    }
}
