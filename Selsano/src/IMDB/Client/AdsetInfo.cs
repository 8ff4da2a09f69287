/*
 * Describes a set of up to three ads tied to a campaign, along with an ads-per-mail count, a
 * banner type and a position. Each ad slot has its own nullable ID, a UID, a name and a link URL.
 * Only the UID properties do more than pass values through: they prefix reads and turn null writes
 * into empty strings. Each new instance starts with three distinct random GUID strings as UIDs,
 * empty names and URLs, and null IDs.
 */
using System;

namespace Selsano.IMDB.Client
{
    [Serializable]
    public class AdsetInfo
    {
        #region Properties
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public int CampaignId
        {
            get { return campaignId; }
            set { campaignId = value; }
        }

        /// <summary>
        /// No check ties AdsPerMail to how many of the three slots are filled.
        /// </summary>
        public int AdsPerMail
        {
            get { return adsPerMail; }
            set { adsPerMail = value; }
        }

        public BannerTypes BannerType
        {
            get { return bannerType; }
            set { bannerType = value; }
        }

        public AdPositions AdPosition
        {
            get { return adPosition; }
            set { adPosition = value; }
        }
        public int? Ad1Id
        {
            get { return ad1Id; }
            set { ad1Id = value; }
        }
        /// <summary>
        /// Every UID getter prepends this prefix, so a read never returns the stored value. Setting
        /// "abc" reads back "SelsanoImgabc". Writing a read value back stores the prefix twice.
        /// </summary>
        private readonly string adLinkPrefix = "SelsanoImg";

        public string Ad1UID
        {
            get { return adLinkPrefix + ad1UID; }
            set
            {
                // A null write is stored as an empty string, so the getter then returns just the
                // prefix, never null.
                value = value == null ? string.Empty : value;
                ad1UID = value; 
            }
        }

        public string Ad1Name
        {
            get { return ad1Name; }
            set { ad1Name = value; }
        }

        public string Ad1LinkUrl
        {
            get { return ad1LinkUrl; }
            set { ad1LinkUrl = value; }
        }

        public int? Ad2Id
        {
            get { return ad2Id; }
            set { ad2Id = value; }
        }

        public string Ad2UID
        {
            get { return adLinkPrefix + ad2UID; }
            set {
                value = value == null ? string.Empty : value;
                ad2UID = value; }
        }

        public string Ad2Name
        {
            get { return ad2Name; }
            set { ad2Name = value; }
        }

        public string Ad2LinkUrl
        {
            get { return ad2LinkUrl; }
            set { ad2LinkUrl = value; }
        }

        public int? Ad3Id
        {
            get { return ad3Id; }
            set { ad3Id = value; }
        }

        public string Ad3UID
        {
            get { return adLinkPrefix + ad3UID; }
            set {
                value = value == null ? string.Empty : value;
                ad3UID = value; }
        }

        public string Ad3Name
        {
            get { return ad3Name; }
            set { ad3Name = value; }
        }

        public string Ad3LinkUrl
        {
            get { return ad3LinkUrl; }
            set { ad3LinkUrl = value; }
        }
        #endregion
        #region Fields
        private int id;
        private int campaignId;
        private int adsPerMail;
        private BannerTypes bannerType;
        private AdPositions adPosition;
        /// <summary>
        /// The slot IDs start as null, so an unset slot can be told apart from an ad whose ID is 0.
        /// </summary>
        private int? ad1Id = null;
        /// <summary>
        /// Each slot's UID is a fresh GUID string made per instance, so slots and instances differ
        /// until a UID is set; a read of a new slot gives "SelsanoImg" followed by the 36-character
        /// GUID text.
        /// </summary>
        private string ad1UID = Guid.NewGuid().ToString();
        private string ad1Name = String.Empty;
        private string ad1LinkUrl = String.Empty;
        private int? ad2Id = null;
        private string ad2UID = Guid.NewGuid().ToString();
        private string ad2Name = String.Empty;
        private string ad2LinkUrl = String.Empty;
        private int? ad3Id = null;
        private string ad3UID = Guid.NewGuid().ToString();
        private string ad3Name = String.Empty;
        private string ad3LinkUrl = String.Empty;

        #endregion
    }
}
