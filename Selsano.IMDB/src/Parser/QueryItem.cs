using System;
using System.Collections.Generic;

using System.Xml;
using System.Data;
using System.Data.SqlClient;

using Selsano.DirectoryServices;
using Selsano.IMDB.Client.Signatures;
using System.Net.Mail;

namespace Selsano.IMDB.Parser
{
	/// <summary>
	/// Summary description for QueryItem.
	/// </summary>
	public class QueryItem
	{
		// Using C# 2.0 Rule: all not created references have a default value of null.
		protected DynamicField[] m_df;
		/// <summary>
		/// The one-argument CreateSignatureDocument stores its directory connection here and
		/// Transform reads it.
		/// </summary>
		protected ActiveDirectoryServices m_ads;

		protected string userEmail;

		public QueryItem(DynamicField [] df, string userEmail)
		{
			this.m_df = df;
			try
			{
				MailAddress ma = new MailAddress(userEmail);
				this.userEmail = ma.Address;
			}
			catch (Exception)
			{
				this.userEmail = userEmail;
			}
            // df.Length throws here if df is null, even though the field assignment above
            // succeeded.
            logger.InfoFormat("QueryItem initialized with this parameters: DynamicField of lenght {0}and email {1}", df.Length, userEmail);
		}

		protected QueryItem()
		{
		}

		/// <summary>
		/// Returns each distinct non-literal token once, so the directory is asked for every
		/// property a single time per document.
		/// </summary>
		public static string [] GetQueryFields(DynamicField [] fields)
		{
			/*
			This method checks the xml template and extracts property names in order to 
			minimize the ActiveDirectory queries
			*/

            // Pick each DynamicField
            // create dictionary of fields
            Dictionary<string, string> dic = new Dictionary<string, string>();

            foreach (DynamicField df in fields)
            {
                // A blank field has no property to query; ParseDynamicField would throw on it.
                if (df.Value == null || df.Value.Trim() == "") continue;
                string[] messy = ParseDynamicField(df);

                foreach (string f in messy)
                {
                    // Tokens opening with a quote are literal text, not property names, and are
                    // left out of the query.
                    if (!f.StartsWith("\""))
                        dic[f] = f;
                }
            }
            string[] clean = new string[dic.Count];
            dic.Keys.CopyTo(clean, 0);
            return clean;
		}

		public DynamicField [] dynamicField
		{
			set
			{
				this.m_df = value;
			}
		}

		public XmlDocument CreateSignatureDocument(ActiveDirectoryServices ads, bool fast)
		{
			XmlDocument xDoc = CreateXmlDocument();

			string [] props = GetQueryFields(m_df);
			// One directory query fetches every needed property; values are then read from
			// ui.Properties by lowercase key.
			UserInfo ui = ads.GetUserInfoByEmail(this.userEmail, props);

			foreach(DynamicField df in this.m_df)
			{
				try
				{
					XmlNode xNode = xDoc.CreateNode(XmlNodeType.Element, "DynamicField", "");

					XmlAttribute attrLabel	= xDoc.CreateAttribute("name");
					attrLabel.Value			= df.Label;
					XmlAttribute attrValue	= xDoc.CreateAttribute("value");
					attrValue.Value			= string.Empty;

					string [] items = ParseDynamicField(df);

					// A field parsing to no tokens adds no element to the document.
					if (items.Length == 0) continue;

					for(int nItem = 0; nItem < items.Length; nItem ++)
					{
						string prop = items[nItem].Trim();
						if (prop.StartsWith("\""))
						{
							// this a static string that we need to grab and append to attrValue
							attrValue.Value += prop.Replace("\"", string.Empty);
						}
						else
						{
							// Keys are looked up lowercased, so "wWWHomePage" and "wwwhomepage"
							// find the same value.
							string propKey		= prop.ToLower();
							string propValue	= ui.Properties.ContainsKey(propKey) ? ui.Properties[propKey] : string.Empty;
							propValue = !string.IsNullOrEmpty(propValue) ? propValue : string.Empty;

							// each module that needs post-processing of raw values will be added below
							switch (propKey)
							{
								case "wwwhomepage":
									propValue		= (propValue == string.Empty || propValue.ToLower().StartsWith("http://") || propValue.ToLower().StartsWith("https://")) ? 
														propValue : "http://" + propValue;
									break;
								default:
									break;
							}

							attrValue.Value += propValue;
						}
					}

					xNode.Attributes.Append(attrLabel);
					xNode.Attributes.Append(attrValue);

					xDoc.DocumentElement.AppendChild(xNode);
				}
				catch(Exception ex)
				{
					// A failing field is logged and skipped; the remaining fields are still
					// written.
					logger.Error(string.Empty, ex);
				}
			}

			return xDoc;
		}

        public XmlDocument CreateSignatureDocument(ActiveDirectoryServices ads)
		{
            // Perform a simple value pass first, then put the output of the initial pass in a second pass
			XmlDocument xDoc = CreateXmlDocument();

			// Transform relies on this being set before any GetValue call.
			m_ads = ads;
            
            XmlNode xNode;
            XmlAttribute attrLabel;
            XmlAttribute attrValue;  

            String value;

			foreach(DynamicField df in m_df)
			{
				try
				{
                    String[] items = QueryItem.ParseDynamicField(df);

                    // A single token keeps its own text as the name attribute; several tokens are
                    // joined into one element with an empty name. This overload writes "Value",
                    // capitalised, unlike the other overload's "value".
                    if ( (items == null) || items.Length == 0 ) continue;

                    // Do 2 passes to parse the Dynamic fields
                    //  First pass: parse the  items into individual
                    if (items.Length == 1)
                    {
                        xNode = xDoc.CreateNode(XmlNodeType.Element, "DynamicField", "");

                        attrLabel = xDoc.CreateAttribute("name");
                        attrLabel.Value = items[0];
                        attrValue = xDoc.CreateAttribute("Value");
                        attrValue.Value = GetValue(items[0]);

                        xNode.Attributes.Append(attrLabel);
                        xNode.Attributes.Append(attrValue);

                        xDoc.DocumentElement.AppendChild(xNode);
                    }

                    if ( items.Length > 1 )
                    {
                        // items.Length > 1 --> the first pass returns a string desgined for the second pass to handle
                        value = "";

                        foreach ( String item in items ) 
                            value += GetValue(item); 

                        xNode = xDoc.CreateNode(XmlNodeType.Element, "DynamicField", "");

                        attrLabel = xDoc.CreateAttribute("name");
                        attrLabel.Value = "";
                        attrValue = xDoc.CreateAttribute("Value");
						attrValue.Value = value;

                        xNode.Attributes.Append(attrLabel);
                        xNode.Attributes.Append(attrValue);

                        xDoc.DocumentElement.AppendChild(xNode);

						// items.Length == 0 --> the first pass returns a blank, so we silently ignore it
                    }
				}
				catch(Exception ex)
				{
					logger.Error("CreateSignatureDocument error: ", ex);
				}
			}

            logger.Info("CreateSignatureDocument done (succesfuly)!");

			return xDoc;
		}

        /// <summary>
        /// Splits on '+' outside quotes; quoted text stays one token with its quotes, so '"Tel: " +
        /// telephoneNumber' gives ["\"Tel: \"", "telephoneNumber"]. Throws on null or blank input.
        /// </summary>
        public static String[] ParseDynamicField(DynamicField df)
        {
            if ( (df.Value == null) ||
                 ( df.Value.Trim() == "") ) 
                throw (new Exception("Null DynamicField or no value. Nothing to parse"));

			String dynamicFieldValue = df.Value.Trim();
            List<string> parsedValuesList = new List<string>();
            bool parsingLiteral = false;
            string buffer = "";

            for ( int i = 0 ; i < dynamicFieldValue.Length ; i++ )
            {
                // A quote both ends the pending unquoted token and toggles literal mode; a '+'
                // inside quotes is kept as text.
                if (dynamicFieldValue[i] == '\"')
                {
                    if (parsingLiteral)
                    {
                        buffer += "\"";

                        if (buffer.Trim() != "")
                            parsedValuesList.Add(buffer.Trim());

                        buffer = "";
                    }
                    else
                    {
                        if (buffer.Trim() != "")
                            parsedValuesList.Add(buffer.Trim());

                        buffer = "\"";
                    }

                    parsingLiteral = !parsingLiteral;
                    continue;
                }

                if (parsingLiteral)
                {
                    buffer += dynamicFieldValue[i].ToString();
                    continue;
                }

                if ( dynamicFieldValue[i] == '+' )
                {
                    if (buffer.Trim() != "")
                        parsedValuesList.Add(buffer.Trim());

                    buffer = "";

                    continue;
                }

                buffer += dynamicFieldValue[i].ToString() ;

                // The final unquoted token is flushed only on the last character; an unclosed
                // quote at the end is dropped.
                if (i == dynamicFieldValue.Length - 1 && buffer.Trim() != "")
                    parsedValuesList.Add(buffer.Trim());
            }

            return parsedValuesList.ToArray();
        }

		private string GetValue(string property)
		{
			/*
			This method takes a single property name (string) as an input. It checks the string,
			queries the LDAP if the property is not a "direct output" Property, and returns a real value.
			*/

			// check for litered values
			property = property.Trim();

			// Strips only the outer quotes, assuming the token ends with one as ParseDynamicField
			// produces.
			if ( (property.StartsWith("\"") ) )
				return property.Substring(1, property.Length -2);

			// At this point, we're dealing with either property names or calculated fields
			string[] items;
			string transformResults;

			// if string contains "|" - we have several properties delimited by pipe
            if (property.IndexOf('|') > 0)
            {
                items = property.Split('|');

                foreach ( string item in items )
				{
					transformResults = Transform(item).Trim();
					if (transformResults != "")
						return transformResults;
				}

                return ""; // If we're here, we failed to find a non-blank result
			}

			return Transform(property);
		}

        private string Transform(string property)
        {
            property = property.Trim();

            if (property == "") return property;  // need to special case return a blank
			
            if (property.StartsWith("SMTP")) throw new Exception("I need to return mail");

			if (m_ads == null) throw(new Exception("Null ActiveDirectoryServices object. Cannot query Active Directory."));

			// Each call is its own directory query for one property; its value is read by
			// lowercase key, as the other overload reads ui.Properties.
			return m_ads.GetUserInfoByEmail(this.userEmail, new string[] {property}).Properties[property.ToLower()].Trim();
        }
        
        private XmlDocument CreateXmlDocument()
        {
            logger.Info("Start creating xml template");

            // Create an xml document
            XmlDocument xmlDoc = new XmlDocument();
            // Create the xml declaration section
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "");
            // Add the new node to the document.
            xmlDoc.AppendChild(xmldecl);

            // Create the root element
            XmlElement root = xmlDoc.CreateElement("UserData");
            xmlDoc.AppendChild(root);

            return xmlDoc;
        }

		static log4net.ILog logger = log4net.LogManager.GetLogger("Selsano.IMDB.Parser");
	}
}
