/*
 * Computes and checks HMAC-SHA1 signatures over Base64-encoded data, using a Base64 key held by
 * the instance. GetSignature and Validate both decode the data and hash it with a new HMAC built
 * from the key. Validate then compares that hash byte by byte with the decoded signature.
 */
using System;
using System.Security.Cryptography;

namespace soltalor.Framework.Helpers {
	public class DigitalSignatureHelper {
		private string integrityKey = String.Empty;

		public string IntegrityKey {
			get { return integrityKey; }
			set {
				// Decoding here only checks the format: a key that is not Base64 throws
				// FormatException and the previous key is kept.
				Convert.FromBase64String(value);
				integrityKey = value;
			}
		}

		public DigitalSignatureHelper(string integrityKey) {
			IntegrityKey = integrityKey;
		}

		public string GetSignature(string dataString) {
			byte[] base64Data = Convert.FromBase64String(dataString);
			byte[] hashCode = GetKeyHash().ComputeHash(base64Data);
			return Convert.ToBase64String(hashCode);
		}

		public bool Validate(string dataString, string signature) {
			byte[] signatureHash = Convert.FromBase64String(signature);
			byte[] base64Data = Convert.FromBase64String(dataString);
			byte[] hashCode = GetKeyHash().ComputeHash(base64Data);
			return IsEqual(signatureHash, hashCode);
		}

		private HMACSHA1 GetKeyHash() {
			byte[] keyCode = Convert.FromBase64String(IntegrityKey);
			return new HMACSHA1(keyCode);
		}

		private bool IsEqual(byte[] a,byte[]b ) {
            if (a.Length != b.Length) return false;

            int diff = 0;
            // Differences are ORed across every byte, so the loop runs the full length wherever
            // the first mismatch lies.
            for (int i = 0; i < a.Length; i++)
                diff |= a[i] ^ b[i];

            return diff == 0;

        }
	}

}
