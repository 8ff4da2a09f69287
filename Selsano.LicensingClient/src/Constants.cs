/*
 * Holds the XML tag names used to read a license; the validator looks each one up anywhere in the
 * document and takes only its first match, so repeated tags after the first are ignored.
 */
namespace Selsano.LicensingClient
{
    public class Constants
    {
        public static readonly string LicenseXMLRootElement     = "license";
        public static readonly string LicenseXMLCustomerElement = "customerId";
        /// <summary>
        /// This tag's text must parse as a System.Version, or reading the whole license fails and
        /// yields null.
        /// </summary>
        public static readonly string LicenseXMLVersionElement  = "version";
        public static readonly string LicenseXMLFeaturesElement = "features";
        public static readonly string LicenseXMLBannerTypesElement = "bannerTypes";
        public static readonly string LicenseXMLExpirationDateElement = "expirationDate";
        public static readonly string LicenseXMLMaxUsersElement = "maxUsers";
        public static readonly string LicenseXMLSignatureElement = "signature";
        public static readonly string LicenseXMLMachineIdElement = "machineId";
    }
}
