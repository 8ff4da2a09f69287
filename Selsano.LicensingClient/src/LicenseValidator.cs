using System;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using soltalor.Framework;
using log4net;


namespace Selsano.LicensingClient
{
    /// <summary>
    /// This class contains a few methods that deals with license validation and getting information from a
    /// license XML string.
    /// </summary>
    public static class LicenseValidator
    {   
        private static ILog logger = LogManager.GetLogger(typeof(LicenseValidator).Namespace + ".LicenseValivator");

        /// <summary>
        /// This method returns true if the license string is valid.
        /// </summary>
        /// <param name="licenseInfo"></param>
        /// <returns></returns>
        public static bool LicenseIsValid(string licenseInfo, byte[] rsaPublicKey)
        {
            logger.Info("LicenseIsValid(): Attempting to validate license");

            try{
                XmlDocument doc = new XmlDocument();   
                // With no resolver, external entities and DTDs are not fetched while the license
                // text is loaded.
                doc.XmlResolver = null;
                doc.LoadXml(licenseInfo);
                bool success = VerifyXml(doc);
                logger.Info("license is " + (success ? "valid" : "not valid"));
                return success;
            }catch (Exception ex){
                logger.Warn("LicenseIsValid() - failed to verify license", ex);
                return false;
            }
        }

        /// <summary>
        /// Constructs a license object from xml string.
        /// The license object can the be used to fetch all kinds of license info.
        /// </summary>
        /// <param name="licenseString"></param>
        /// <returns></returns>
        public static LicenseInfo GetLicenseFromXml(string licenseString)
        {
            try
            {
                logger.Debug("GetLicenseFromXml(): constructing license info from XML");
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(licenseString);
                LicenseInfo license = new LicenseInfo();

                // Each field falls back to its own default when its element is missing. Only the
                // version can make the whole read fail.
                license.CustomerId = GetIntValue(xmlDocument, Constants.LicenseXMLCustomerElement);
                license.BannerTypes = GetIntValue(xmlDocument, Constants.LicenseXMLBannerTypesElement);
                license.ExpirationDate = GetDateTimeValue(xmlDocument, Constants.LicenseXMLExpirationDateElement);
                license.Features = GetIntValue(xmlDocument, Constants.LicenseXMLFeaturesElement);
                license.MachineId = GetStringValue(xmlDocument, Constants.LicenseXMLMachineIdElement);
                license.MaxUsers = GetIntValue(xmlDocument, Constants.LicenseXMLMaxUsersElement);
                license.Signature = GetStringValue(xmlDocument, Constants.LicenseXMLSignatureElement);
                // An empty or malformed version string makes the Version constructor throw, so the
                // whole call returns null rather than a license with defaults.
                license.Version = new Version(GetStringValue(xmlDocument, Constants.LicenseXMLVersionElement));

                return license;
            }catch (Exception ex){
                logger.Error("SetLicenseString: Failed to read license info", ex);
                return null;
            }   
        }

        /// <summary>
        /// This method fetches information from a license XML.
        /// </summary>
        /// <param name="xDoc"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private static string GetStringValue(XmlDocument xDoc, string nodeName)
        {
            // Tag names are matched case-sensitively, including the namespace prefix.
            XmlNodeList node = xDoc.GetElementsByTagName(nodeName);
            if (node == null || node.Count == 0){
                //If we didn't find the node we'll return an empty string
                logger.WarnFormat("GetStringValue(): Failed to find values for {0}", nodeName);
                return "";
            }
            
            // Only the first matching element counts, wherever it sits in the document. Any later
            // duplicates are ignored.
            return node[0].InnerText;
        }

        /// <summary>
        /// This method fetches an integer value from a license XML.
        /// </summary>
        /// <param name="xDoc"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private static int GetIntValue(XmlDocument xDoc, string nodeName)
        {
            string val = GetStringValue(xDoc, nodeName);

            try
            {
                // Empty, non-numeric or out-of-range text is logged and read as 0, so a missing
                // feature or user count enables nothing.
                return Int32.Parse(val);
            }
            catch (Exception ex)
            {
                logger.Error("Error getting integer value.", ex);
            }

            return 0;
        }

        /// <summary>
        /// This method fetches a datetime value from a license XML.
        /// </summary>
        /// <param name="xDoc"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private static DateTime GetDateTimeValue(XmlDocument xDoc, string nodeName)
        {
            // The default is yesterday, so a missing or unreadable expiry date gives a license
            // that has already expired.
            DateTime dt = DateTime.Today.AddDays(-1);
            string val = GetStringValue(xDoc, nodeName);
            if (String.IsNullOrEmpty(val))
            {
                logger.Error("No 'expirationDate' in license has a value.");
            }
            else
            {
                try {
                    long binaryDate = Int64.Parse(val);
                    // The value must be the Int64 form from DateTime.ToBinary, which also keeps
                    // the Kind. A plain date text such as "2030-01-01" fails to parse and keeps
                    // the default.
                    dt = DateTime.FromBinary(binaryDate);
                }
                catch (Exception ex) {
                    logger.Error("Error getting DateTime value.", ex);
                }
            }
            return dt;
        }

        /// <summary>
        /// This method uses the LicenseTrustCenter.Validate() method to check if a license XML is valid.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static bool VerifyXml(XmlDocument doc)
        {
            return LicenseTrustCenter.Validate(doc);
        }       
    }    
}
