using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace soltalor.Framework.Helpers {
	/// <summary>
	/// Contains miscellaneous functions to process strings
	/// </summary>
	public class StringHelper {

		/// <summary>
		/// Converts string into a base64-encoded string.
		/// </summary>
		/// <param name="data">Data to convert.</param>
		/// <returns>Base64 text.</returns>
		public static string ToBase64String(string data) {
			// UTF-16 little-endian, two bytes per char: "A" becomes bytes 41 00 and then "QQA=".
			byte[] bytes = Encoding.Unicode.GetBytes(data.ToCharArray());
			return Convert.ToBase64String(bytes);
		}

		/// <summary>
		/// Converts text from Base64.
		/// </summary>
		/// <param name="data">Base64-string.</param>
		/// <returns>Source text.</returns>
		public static string FromBase64String(string data) {
			byte[] bytes = Convert.FromBase64String(data);
			return Encoding.Unicode.GetString(bytes);
		}

		/// <summary>
		/// Loads properties from string on the 'Name1=Value1;Name2=Value2' format
		/// </summary>
		/// <param name="propString">Properties string</param>
		/// <returns>Set of properties</returns>
		public static Dictionary<string, string> ToProperties(string propString) {
			if (String.IsNullOrEmpty(propString)) {
				return new Dictionary<string, string>();
			}
			// Empty parts are kept, so "a=1;" adds the key "" with an empty value.
			return ToProperties(propString.Split(";".ToCharArray()));
		}

		/// <summary>
		/// Loads properties from string array on the 'Name=Value' format
		/// </summary>
		/// <param name="propertyVector">Properties array</param>
		/// <returns>Set of properties</returns>
		public static Dictionary<string, string> ToProperties(string[] propertyVector) {
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			foreach (string propertyDecl in propertyVector) {
				// Split at the first '=' only, so "k=a=b" gives the key "k" and the value "a=b".
				string[] tokens = propertyDecl.Split("=".ToCharArray(), 2);
				switch (tokens.Length) {
					// Split never returns an empty array, so this case is never reached.
					case 0:
						break;
					case 1:
						// A name with no '=' maps to an empty value.
						dictionary.Add(tokens[0], String.Empty);
						break;
					case 2:
						// A repeated name throws ArgumentException, because Add does not
						// overwrite.
						dictionary.Add(tokens[0], tokens[1]);
						break;
					default:
						break;
				}
			}
			return dictionary;
		}

	}
}
