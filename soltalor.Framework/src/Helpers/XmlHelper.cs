/*
 * Returns a node's inner text, or an empty string for a null node.
 */
using System.Xml;

namespace soltalor.Framework.Helpers {
	public class XmlHelper {
		public static string GetTextOrEmpty(XmlNode node) {
		    return node != null ? node.InnerText : string.Empty;
		}		
	}
}
