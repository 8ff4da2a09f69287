/*
 * Signs license XML and checks those signatures with an HMAC keyed by a fixed class-level key.
 * Sign hashes the whole document and appends the result as a Signature child of the root. Validate
 * takes that child out and hashes the rest, so it matches only if the document is otherwise
 * unchanged.
 */
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Schema;
using soltalor.Framework.Helpers;

namespace soltalor.Framework {
	public class LicenseTrustCenter {

		//NOTE: This value should remain unchanged to conduct a valid signature.
		private static readonly string IntegrityKey = StringHelper.ToBase64String("{INTEGRITY-KEY-PLACEHOLDER}");

		//NOTE: This value should remain unchanged to conduct a valid signature.
		private static readonly string SignatureNodeName = "Signature";

        public static string Sign(string license) {
            XmlDocument doc = new XmlDocument();
            // External resources are not resolved during the load. Whitespace is kept so that
            // OuterXml reproduces the text that is hashed.
            doc.XmlResolver = null;
            doc.PreserveWhitespace = true;
            doc.LoadXml(license);
            return Sign(doc).OuterXml;            
        }

		public static XmlDocument Sign(XmlDocument license) {
			license.PreserveWhitespace = true;
			string licenseString = license.OuterXml;
			// GetSignature decodes this Base64 again, so the HMAC covers the UTF-16 bytes of the
			// OuterXml.
			licenseString = StringHelper.ToBase64String(licenseString);
			DigitalSignatureHelper helper = new DigitalSignatureHelper(IntegrityKey);
			string signature = helper.GetSignature(licenseString);
			XmlElement signatureElement = license.CreateElement(SignatureNodeName);
			signatureElement.InnerXml = signature;
			license.DocumentElement.AppendChild(signatureElement);
			return license;
		}

        public static bool Validate(string license) {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.PreserveWhitespace = true;
            doc.LoadXml(license);
            return Validate(doc);            
        }

		public static bool Validate(XmlDocument license) {
			DigitalSignatureHelper helper = new DigitalSignatureHelper(IntegrityKey);
			license.PreserveWhitespace = true;
			// Finds a Signature child of the root element. If there is none, sigNode is null and
			// the next line throws.
			XmlElement sigNode = license.DocumentElement.SelectSingleNode(SignatureNodeName) as XmlElement;
			string signature = sigNode.InnerXml;
			// The element is removed from the caller's document before hashing, which leaves the
			// document as it was when signed.
			license.DocumentElement.RemoveChild(sigNode);
			string validatedData = license.OuterXml;
			validatedData = StringHelper.ToBase64String(validatedData);
			return helper.Validate(validatedData, signature);
		}
	}
}
