/*
 * A serializable settings object for the global configuration that ICampaignServices exchanges
 * through GetGlobalConfiguration and SetGlobalConfiguration. Every field starts from an inline
 * default, so a new instance is complete without any setter being called. Most properties store
 * the value as given, null included, while the three domain credential properties normalise their
 * input before storing it.
 */
using System;

namespace Selsano.IMDB.Client
{
    [Serializable]
    public class SelsanoConfigurationInfo
    {
        private string localeId = "en-US";
        /// <summary>
        /// The default direction is kept as text, and although "Left" spells the name of
        /// AdPositions.Left, nothing here converts between the two.
        /// </summary>
        private string defaultDirection = "Left";
        private string defaultBanner = string.Empty;
        private string smtpServer = "localhost";
        private string mailFromAddress = string.Empty;
        private bool sendReports = false;
        /// <summary>
        /// Defaults to 120, and the setter applies no range check, so zero or negative values are
        /// stored as given.
        /// </summary>
        private int bannerSizeLimit = 120;
        private int customerId = 0;
        private string bannerUrl = "./banners/";
        private string bannerPath = string.Empty; 
        private string statisticsWebSite = "http://www.stats-portal.example/Statistics/";
        private bool enableRedirectEncoding = true;
        /// <summary>
        /// The three domain fields start as empty strings, and their setters never store null.
        /// </summary>
        private string domain = string.Empty;
        private string domainPassword = string.Empty;
        private string domainUserName = string.Empty;


        public SelsanoConfigurationInfo()
        {
        }

        /// <summary>
        /// Declared after the constructor but still a plain field, so it starts false like any
        /// unset bool.
        /// </summary>
        private bool automaticSignatureEnabled;

        public bool AutomaticSignatureEnabled
        {
            get { return automaticSignatureEnabled; }
            set { automaticSignatureEnabled = value; }
        }

        public string StatisticsWebSite
        {
            get { return statisticsWebSite; }
            set { statisticsWebSite = value; }
        }

        public bool EnableRedirectEncoding
        {
            get { return enableRedirectEncoding; }
            set { enableRedirectEncoding = value; }
        }

        public string Domain
        {
            get { return domain; }
            set
            {
                // Trim would throw on null, so null and empty input first becomes an empty string,
                // while whitespace-only input such as "   " passes this check and is then trimmed
                // to empty.
                if (string.IsNullOrEmpty(value))
                {
                    value = string.Empty;
                }
                // Trimming stores "  corp  " as "corp", so leading and trailing spaces never reach
                // the field.
                domain = value.Trim();
            }
        }

        public string DomainUserName
        {
            get { return domainUserName; }
            set
            {
                // Same rule as Domain: null becomes empty, and " user " is stored as "user".
                if (string.IsNullOrEmpty(value))
                {
                    value = string.Empty;
                }
                domainUserName = value.Trim();
            }
        }

        public string DomainPassword
        {
            get { return domainPassword; }
            // Stores the domain password with the same null-to-empty and trim rule.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    value = string.Empty;
                }
                domainPassword = value.Trim();
            }
        }

        public string LocaleId
        {
            get { return localeId; }
            // Unlike the domain properties, this setter and the plain setters that follow accept
            // null and store it unchanged.
            set { localeId = value; }
        }
        public string DefaultDirection
        {
            get { return defaultDirection; }
            set { defaultDirection = value; }
        }
        public string DefaultBanner
        {
            get { return defaultBanner; }
            set { defaultBanner = value; }
        }
        public string SmtpServer
        {
            get { return smtpServer; }
            set { smtpServer = value; }
        }

        public bool SendReports
        {
            get { return sendReports; }
            set { sendReports = value; }
        }
        public int BannerSizeLimit
        {
            get { return bannerSizeLimit; }
            set { bannerSizeLimit = value; }
        }
        public int CustomerId
        {
            get { return customerId; }
            set { customerId = value; }
        }

        public string MailFromAddress
        {
            get { return mailFromAddress; }
            set { mailFromAddress = value; }
        }

        public string BannerUrl
        {
            get { return bannerUrl; }
            set { bannerUrl = value; }
        }

        public string BannerPath
        {
            get { return bannerPath; }
            set { bannerPath = value; }
        }

    }
}
