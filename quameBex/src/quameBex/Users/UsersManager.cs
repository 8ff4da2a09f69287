namespace quameBex.Users
{
    using System;
    using System.Linq;
    using System.Web;
    using System.Xml;
    using System.IO;
    using System.Text;
    using System.Security.Cryptography;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Web.Configuration;
    using System.DirectoryServices;
    using Selsano.IMDB.Client;

    public enum UserType
    {
        User,
        Admin,
        DirectoryUser
    }

    public class UsersManager
    {
        #region member variables

        /// <summary>
        /// Resolved when the class is first used, which must be during a request: with no
        /// HttpContext this throws and the type cannot initialize.
        /// </summary>
        private static string xmlPath = HttpContext.Current.Server.MapPath("~/App_Data/login.xml");

        // error messages
        private static readonly string err_empty_pass = @"The new password cannot be empty. Please write a valid password.";
        private static readonly string err_no_xml_file = "Error. I cannot find the users file!";
        private static readonly string err_xml_load = @"Error. I cannot load the users file! The document was found, but is not in a valid format";
        private static readonly string err_pass_validation_weak = "The password is too weak. Be more inventive. Try something new!";
        private static readonly string err_xml_parse_user_not_found = "I cannot find any regular user";
        private static readonly string err_xml_parse_admin_not_found = "I cannot find any admin user";
        #endregion

        #region private members
        /// <summary>
        /// At least one password must be non-blank; a blank one is left unchanged. Errors from each
        /// part are collected and returned, and an empty string means every requested change was
        /// saved.
        /// </summary>
        private string Save(string xmlPath, string adminPass, string userPass)
        {

            // test that the given passwords are properly set
            if (adminPass.Trim() == string.Empty && userPass.Trim() == string.Empty)
            {
                throw new Exception(err_empty_pass);
            }

            // find the xml file path
            string path = xmlPath;
            if (!File.Exists(path))
            {
                throw new Exception(err_no_xml_file);
            }

            // open the xml file
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(path);
            }
            catch (Exception)
            {
                throw new Exception(err_xml_load);
            }

            // Change the admin password in the document.
            string err = "";
            if (adminPass.Trim() != "")
            {
                try
                {
                    SetAdminPass(adminPass.Trim(), doc);
                    // Saved at once, so a valid admin password stays changed even if the user
                    // password below is rejected.
                    doc.Save(path);
                }
                catch (Exception ex)
                {
                    err += ex.Message + Environment.NewLine;
                }
            }

            // Change the user password in the document.
            if (userPass.Trim() != "")
            {
                try
                {
                    SetUserPass(userPass.Trim(), doc);
                    doc.Save(path);
                }
                catch (Exception ex)
                {
                    err += ex.Message + Environment.NewLine;
                }
            }

            // return the error found (if any)
            if (err.Trim() == "")
            {
                return "";
            }
            else
            {
                return err;
            }
        }

        private void SetUserPass(string pass, XmlDocument doc)
        {
            //Validate password
            if (!ValidatePassword(pass))
            {
                throw new Exception(err_pass_validation_weak);
            }

            //Validate xml:
            string xp = string.Format("//login[@role='user']");
            // Only the first login with role user is changed when the file holds several.
            XmlNode xmlNode = doc.SelectSingleNode(xp);

            if (xmlNode == null)
            {
                throw new Exception(err_xml_parse_user_not_found);
            }

            //Code new password and save it in xml
            xmlNode.Attributes["pass"].Value = EncryptSHA(pass);
        }

        private void SetAdminPass(string pass, XmlDocument doc)
        {
            //Validate password
            if (!ValidatePassword(pass))
            {
                throw new Exception(err_pass_validation_weak);
            }

            //Validate xml:
            string xp = string.Format("//login[@role='admin']");
            if (doc.SelectSingleNode(xp) == null)
            {
                throw new Exception(err_xml_parse_admin_not_found);
            }

            //Code new password and save it in xml
            XmlNode xmlNode = doc.SelectSingleNode(xp);
            xmlNode.Attributes["pass"].Value = EncryptSHA(pass);
        }

        /// <summary>
        /// Hashes with SHA-384 and maps each of the 48 bytes to a character from 'A' (65) to '|'
        /// (124), e.g. byte 200 gives 200 % 60 + 65 = 85, 'U'. Stored passwords are in this form,
        /// so changing the mapping or the encoding makes every existing password fail.
        /// </summary>
        private static string EncryptSHA(string str)
        {
            byte[] bin = new byte[str.Length];
            // ASCII turns each non-ASCII character into '?', so passwords differing only in such
            // characters hash alike.
            bin = System.Text.Encoding.ASCII.GetBytes(str);

            System.Security.Cryptography.SHA384 sha384 = System.Security.Cryptography.SHA384.Create();

            byte[] sha384Bytes = sha384.ComputeHash(bin, 0, bin.Length);
            for (int i = 0; i < sha384Bytes.Length; i++)
            {
                int j = sha384Bytes[i];
                j = j % 60;               //so value will be between 0-59
                j += 65;                  //so the value will be between 65-124
                sha384Bytes[i] = (byte)j;
            }

            return System.Text.Encoding.ASCII.GetString(sha384Bytes);
        }

        //Finds the login entry of the given user name in the XML document
        private static XmlNode FindLogin(XmlDocument doc, string userName)
        {
            // Names are compared exactly and the first match wins; callers pass a lower-cased
            // name, so user attributes in the file must be lower case.
            foreach (XmlNode login in doc.SelectNodes("//login"))
            {
                XmlAttribute userAttribute = login.Attributes["user"];
                if (userAttribute != null && userAttribute.Value == userName)
                {
                    return login;
                }
            }

            return null;
        }

        //Check if the username and password are a match in the XML file

        private static bool IsLegalUser(string userName, string pass)
        {
            // The name is trimmed and lower-cased, but the password is hashed as typed, while Save
            // stores the hash of the trimmed password.
            userName = userName.Trim().ToLower();
            if (userName.Trim() == "" || !File.Exists(xmlPath))
            {
                return false;
            }

            XmlDocument doc = new XmlDocument();

            try
            {
                doc.Load(xmlPath);
            }
            catch (Exception)
            {
                return false;
            }

            XmlNode node = FindLogin(doc, userName.Trim());

            if (node == null)
            {
                return false;
            }

            try
            {
                // A login without a pass attribute throws here and counts as a failed check.
                if (node.Attributes["pass"].Value == EncryptSHA(pass))
                {
                    // Set to User even for an entry with role admin; IsAdmin reads the role from
                    // the file instead.
                    ActiveUserType = UserType.User;
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public static bool IsADUser(string domain, string user, string pass)
        {
            // An empty password is refused before any directory bind is tried.
            if (string.IsNullOrEmpty(pass))
            {
                return false;
            }

            try
            {
                DirectoryEntry entry = new DirectoryEntry("LDAP://" + domain, user, pass);
                DirectorySearcher searcher = new DirectorySearcher(entry);

                searcher.Filter = "cn=testuser";
                // The search only forces the bind with these credentials; its results are not
                // read. Any failure, such as wrong credentials or an unreachable domain, returns
                // false.
                searcher.FindAll();

                ActiveUserType = UserType.DirectoryUser;

                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// Resets the user password. If the given password is not valid, an Exception will be thrown.
        /// </summary>
        /// <param name="userType"></param>
        /// <param name="user"></param>
        /// <param name="password"></param>
        public void Reset(UserType userType, string user, string password)
        {
            // Only Admin and User change the file; DirectoryUser falls through to the exception
            // below.
            switch (userType)
            {
                case UserType.Admin:
                    string err = Save(UsersManager.xmlPath, password, "");
                    if (err.Trim() == "")
                    {
                        return;
                    }
                    else
                    {
                        throw new Exception(err);
                    }

                case UserType.User:
                    err = Save(UsersManager.xmlPath, "", password);
                    if (err.Trim() == "")
                    {
                        return;
                    }
                    else
                    {
                        throw new Exception(err);
                    }
            }

            throw new Exception("Critical error: Invalid user type. Contact the administrator.");
        }
        #endregion

        #region public methods

        public static bool SetActive(string username, string password)
        {
            if (Authenticate(username, password))
            {
                // Stores the name as typed; IsAdmin trims and lower-cases it before the lookup.
                HttpContext.Current.Session["User"] = username;
                return true;
            }
            return false;
        }

        public static bool Authenticate(string username, string password)
        {
            SelsanoConfigurationInfo configuration = IMDBFactory.CampaignServices.GetGlobalConfiguration();
            // The local file is checked first and the directory only when that fails, though the
            // configuration is fetched on every call.
            return UsersManager.IsLegalUser(username, password) || UsersManager.IsADUser(configuration.Domain, username, password);
        }

        /// <summary>
        /// Returns the name of the logged in user, or an empty string if no user is logged in.
        /// </summary>
        /// <returns></returns>
        public static string GetActiveUserName()
        {
            if (HttpContext.Current.Session["User"] == null)
            {
                return "";
            }

            return HttpContext.Current.Session["User"].ToString();
        }

        /// <summary>
        /// True for at least 6 characters, spaces counted, that are not all the same, e.g. "aaaaaa"
        /// fails and "aaaaab" passes.
        /// </summary>
        public static bool ValidatePassword(string password)
        {
            //Validate length and unequal chars
            bool hasDifferentChars = false;  //Used to check if the pass isn't the same all the way
            if (password == null || password.Trim() == "")
            {
                return false;
            }

            //Test for length
            if (password.Length < 6)
            {
                return false;
            }

            //now we take the first char of the string 
            char firstChar = password[0];

            //Then starting from index 1st we start to check if all the chars are equal
            for (int i = 1; i < password.Length; i++)
            {
                if (password[i] != firstChar)
                {
                    hasDifferentChars = true;
                }
            }

            //Return for all test
            return hasDifferentChars;
        }

        /// <summary>
        /// Checks if the current user is logged in before checking its admin roles.
        /// </summary>
        /// <returns></returns>
        public static bool IsAdmin()
        {
            if (HttpContext.Current.Session["User"] == null)
            {
                return false;
            }

            // The file is reloaded on every call; a user with no entry, such as a directory user,
            // is never an admin.
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(UsersManager.xmlPath);
            }
            catch (Exception)
            {
                return false;
            }

            XmlNode node = FindLogin(doc, HttpContext.Current.Session["User"].ToString().ToLower().Trim());
            if (node == null)
            {
                return false;
            }

            try
            {
                if (node.Attributes["role"].Value == "admin")
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Returns true if the user is logged in. Otherwise returns false.
        /// </summary>
        /// <returns></returns>
        public static bool IsAuthenticated()
        {
            return HttpContext.Current.Session["User"] != null;
        }

        #endregion

        public static UserType ActiveUserType
        {
            // Unboxing throws if no login has set the value in this session.
            get { return (UserType)(HttpContext.Current.Session["UserType"]); }
            set { HttpContext.Current.Session["UserType"] = value; }
        }
    }
}
