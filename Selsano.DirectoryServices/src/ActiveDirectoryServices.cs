using System;
using System.Collections.Generic;
using System.Text;
using System.DirectoryServices;
using Selsano.IMDB.Client;
using log4net;

namespace Selsano.DirectoryServices
{
    /// <summary>
    /// Active Directory directory services provider
    /// </summary>
    public class ActiveDirectoryServices : IDirectoryServices
    {
        private static ILog logger = log4net.LogManager.GetLogger("soltalor.IMDB.BusinessLogic.ActiveDirectoryServices");

        private string domain;
        private string domainUserName;
        private string domainUserPassword;

        /// <summary>
        /// constructor that loads the Active Directory properties
        /// </summary>
        /// <param name="domain">path to domain server</param>
        /// <param name="domainUserName">domain user name</param>
        /// <param name="domainUserPassword">domain user password</param>
        public ActiveDirectoryServices(string domain, string domainUserName, string domainUserPassword)
        {
            this.domain = domain;
            this.domainUserName = domainUserName;
            this.domainUserPassword = domainUserPassword;
        }

        static private string[] extraQueryFields = new string[] { };

        /// <summary>
        /// extra fields that should be fetched from the DB
        /// </summary>
        public static string[] ExtraQueryFields
        {
            set
            {
                extraQueryFields = value;
            }
        }

        /// <summary>
        /// Get user groups by email address
        /// </summary>
        /// <param name="email">email address</param>
        /// <param name="propertiesToLoad">properties to load</param>
        /// <returns>if user is found, returns user info, else, returns empty UserInfo</returns>
        public UserInfo GetUserInfoByEmail(string email, string[] propertiesToLoad)
        {
            logger.DebugFormat("GetUserInfoByEmail({0}) was invoked", email);

            UserInfo ui = new UserInfo();
            ui.email = email.Trim();
            ui.groups = new Dictionary<string, string>();


            using (DirectoryEntry entry = new DirectoryEntry("LDAP://" + domain, domainUserName, domainUserPassword))
            {
                DirectorySearcher search = new DirectorySearcher(entry);
                search.CacheResults = false;

                // The address is escaped so that characters such as "*" or "(" match literally
                // instead of changing the filter.
                search.Filter = String.Format("(&(objectCategory=person)(mail={0}))", EscapeLdapFilterValue(email));


                SearchResult result = search.FindOne();
                // if result == null (cannot get this entry) then return.
                if (result == null)
                {
                    logger.WarnFormat("GetUserInfoByEmail() could not find user for mail {0}", email);
                    ui.name = "";
                    return ui;
                }

                //return all the properties
                logger.Debug("start geting properties for AD entrys of user with email: " + email);

                ui.Properties = new Dictionary<string, string>();
                foreach (string strProp in result.Properties.PropertyNames)
                {
                    // Only the first value of each multi-valued attribute is kept.
                    if (result.Properties[strProp] != null && result.Properties[strProp][0] != null)
                    {
                        ui.Properties[strProp] = result.Properties[strProp][0].ToString();
                    }
                }

                logger.Debug("getting properties completed.");

                // get alll the groups 
                logger.Debug("GetUserInfoByEmail(): Found user - getting his related groups");
                
                string distinguishedName = string.Empty;
                using(DirectoryEntry de = result.GetDirectoryEntry())
                {
                    ui.name = de.Name;
                    //Save the distinguishedName - this contains the full LDAP path
                    distinguishedName = de.Properties["distinguishedName"].Value.ToString();
                }
                //get all the groups that contain this user - any distance
                if (distinguishedName != "") GetNestedGroups(search, distinguishedName, ui);
                search.Dispose();             
            }

            logger.DebugFormat("GetUserInfoByEmail(): Found {0} groups for user {1}", ui.groups.Count, ui.name);
            return ui;
        }


        #region IDirectoryServices Members
        /// <summary>
        /// Get user groups by email address
        /// </summary>
        /// <param name="email">email address</param>
        /// <returns>struct of UserInfo</returns>
        public UserInfo GetUserInfoByEmail(string email)
        {
            // The properties to load are not applied by the overload, which returns every property
            // of the found entry.
            return GetUserInfoByEmail(email, new string[] { "distinguishedname" });
        }

        /// <summary>
        /// search the fiter
        /// </summary>
        /// <param name="filter">regex to match</param>
        /// <returns>list of results</returns>
        public List<FilterItem> Search(string filter)
        {
            logger.DebugFormat("Search({0}) was invoked", filter);

            DirectoryEntry entry = new DirectoryEntry("LDAP://" + domain, domainUserName, domainUserPassword);
            DirectorySearcher search = new DirectorySearcher(entry);
            //the filter is empty
            if (filter == "")
            {
                search.Filter = "(|(objectCategory=person)(objectCategory=group))";
            }
            else //filter by regex
            {
                // Unlike the file provider, the filter here is an LDAP "cn" pattern in which only
                // "*" acts as a wildcard, not a regular expression.
                search.Filter = String.Format("(&(|(objectCategory=person)(objectCategory=group))(cn={0}))", EscapeLdapFilterPattern(filter));
            }


            SearchResultCollection results = search.FindAll();
            List<FilterItem> filterItems = new List<FilterItem>(results.Count);
            foreach (SearchResult res in results)
            {
                // Each call to GetDirectoryEntry binds a separate entry object for the same
                // result.
                string name = res.GetDirectoryEntry().Name;
                string type = res.GetDirectoryEntry().SchemaClassName;
                FilterItem fi = new FilterItem();

                switch (type)
                {
                    // The query only requests persons and groups, so organizational units only
                    // appear if the directory classifies them that way.
                    case "organizationalUnit":
                        fi.Type = FilterItemTypes.DirectoryOrganizationUnit;
                        break;
                    case "group":
                        fi.Type = FilterItemTypes.DirectoryGroup;
                        break;
                    default:
                        fi.Type = FilterItemTypes.DirectoryUser;
                        break;
                }
                fi.Value = name;
                filterItems.Add(fi);
            }
            return filterItems;
        }

        #endregion

        #region Service methods
        private string GetNameFromDistinguishedName(string distinguishedName)
        {
            // Returns everything before the first ",CN=", for "CN=A,CN=Users" that is "CN=A";
            // throws if the text is absent.
            int indexOfCN = distinguishedName.IndexOf(",CN=", StringComparison.InvariantCultureIgnoreCase);
            return distinguishedName.Substring(0, indexOfCN);
        }

        /// <summary>
        /// escapes the special characters of a value used inside an LDAP filter
        /// </summary>
        /// <param name="value">the value to escape</param>
        /// <returns>the escaped value</returns>
        private static string EscapeLdapFilterValue(string value)
        {
            if (value == null)
            {
                return value;
            }

            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                switch (ch)
                {
                    // Each special character becomes a backslash and its two-digit hex code, so
                    // "a*b" becomes "a\2ab".
                    case '\\':
                        sb.Append("\\5c");
                        break;
                    case '*':
                        sb.Append("\\2a");
                        break;
                    case '(':
                        sb.Append("\\28");
                        break;
                    case ')':
                        sb.Append("\\29");
                        break;
                    case '\0':
                        sb.Append("\\00");
                        break;
                    default:
                        sb.Append(ch);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// escapes the special characters of a value used inside an LDAP filter, keeping '*' as a wildcard
        /// </summary>
        /// <param name="value">the pattern to escape</param>
        /// <returns>the escaped pattern</returns>
        private static string EscapeLdapFilterPattern(string value)
        {
            if (value == null)
            {
                return value;
            }

            // Splitting on "*" and rejoining keeps the asterisks as wildcards while escaping
            // everything else; "a(*" becomes "a\28*".
            string[] parts = value.Split('*');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = EscapeLdapFilterValue(parts[i]);
            }
            return string.Join("*", parts);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// gets all the groups that contain this user or contain other groups that contain this user
        /// </summary>
        /// <param name="search">The directory searcher</param>
        /// <param name="childGroupDN">distinguished name of the user or group whose containing groups are searched</param>
        /// <param name="userInfo">User information</param>
        private void GetNestedGroups(DirectorySearcher search, string childGroupDN, UserInfo userInfo)
        {
            // Finds groups that list the given entry directly as a member, using the escaped
            // distinguished name.
            search.Filter = string.Format("(&(objectCategory=group)(member={0}))", EscapeLdapFilterValue(childGroupDN));
            SearchResultCollection res = search.FindAll();
            //if no match was found - exis the function
            if (res == null) return;

            foreach (SearchResult result in res)
            {
                string name = "";
                string groupDN = "";
                //Note - using directory entry will allow us to reference specific properties,
                using (DirectoryEntry de = result.GetDirectoryEntry())
                {
                    name = de.Name;
                    groupDN = de.Properties["distinguishedName"].Value.ToString();                    
                }

                // Skipping groups already recorded stops cyclic nesting from recursing forever,
                // and each group is searched once; recursion depth grows with the nesting depth.
                if (groupDN != "" && name != "" && !userInfo.groups.ContainsKey(groupDN))
                {
                    //Add the group to the list
                    userInfo.groups.Add(groupDN, name);
                    GetNestedGroups(search, groupDN, userInfo);
                }
            }
            // Disposed only after the loop, so the results stay open across the recursive calls.
            res.Dispose();
        }
        #endregion
    }
}
