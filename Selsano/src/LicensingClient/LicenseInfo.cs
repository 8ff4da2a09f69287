/*
 * A serializable license record with the customer, version, feature and banner values as ints, a
 * user limit, an optional expiry, a signature and a machine id.
 */
using System;

namespace Selsano.LicensingClient
{
    [Serializable]
    public class LicenseInfo
    {
        /// <summary>
        /// Demo mode can be chosen only through the constructor, and DemoMode has no setter, so it
        /// stays fixed for the life of the instance.
        /// </summary>
        private bool demoMode = false;
        private int customerId;
        private Version version;
        private int features;
        private int bannerTypes;
        /// <summary>
        /// The expiry is nullable, so null means no date was set.
        /// </summary>
        private DateTime? expirationDate;
        private int maxUsers;

        private string signature;
        private string machineId;


        public LicenseInfo(bool demoMode)
        {
            this.demoMode = demoMode;
        }

        /// <summary>
        /// Leaves demo mode off and every other field at its default: zero counts, and null
        /// strings, version and expiry.
        /// </summary>
        public LicenseInfo()
        {
            demoMode = false;
        }

        public int CustomerId
        {
            get { return customerId; }
            set { customerId = value; }
        }

        public Version Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// Bit mask, presumably of Selsano.LicensingClient.Features, stored as int.
        /// </summary>
        public int Features
        {
            get { return features; }
            set { features = value; }
        }

        public DateTime? ExpirationDate
        {
            get { return expirationDate; }
            set { expirationDate = value; }
        }

        public int MaxUsers
        {
            get { return maxUsers; }
            set { maxUsers = value; }
        }

        /// <summary>
        /// Kept as a plain int like Features, so its type ties it to neither BannerTypes enum.
        /// </summary>
        public int BannerTypes
        {
            get { return bannerTypes; }
            set { bannerTypes = value; }
        }

        public string Signature
        {
            get { return signature; }
            set { signature = value; }
        }

        public string MachineId
        {
            get
            {
                return machineId;
            }
            set
            {
                machineId = value;
            }
        }

        public bool DemoMode
        {
            get { return demoMode; }
        }
    }
}
