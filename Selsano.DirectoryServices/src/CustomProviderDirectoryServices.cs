using System;
using System.Collections.Generic;
using System.IO;
using Selsano.IMDB.Client;
using System.DirectoryServices;

namespace Selsano.DirectoryServices
{
    /// <summary>
    /// Directory Services based on a csv file
    /// </summary>
    public class CustomProviderDirectoryServices : IDirectoryServices
    {

        private string csvFilePath;
        private char separator;

        /// <summary>
        /// constractor that initializes the filter
        /// </summary>
        /// <param name="csvFilePath">the file path of the filter</param>
        /// <param name="separator">the character separator in the file</param>
        public CustomProviderDirectoryServices(string csvFilePath, char separator)
        {
            this.csvFilePath = csvFilePath;
            this.separator = separator;
        }

        /// <summary>
        /// constractor that initializes the filter, separator is = ','
        /// </summary>
        /// <param name="csvFilePath">the file path of the filter</param>
        public CustomProviderDirectoryServices(string csvFilePath)
        {
            this.csvFilePath = csvFilePath;
            separator = ',';
        }

        #region IDirectoryServices Members

        /// <summary>
        /// get all informaion about the given email address. 
        /// </summary>
        /// <param name="email">email address of the user</param>
        /// <returns>struct of UserInfo</returns>
        public UserInfo GetUserInfoByEmail(string email)
        {
            UserInfo ui = new UserInfo();
            ui.email = email;
            ui.groups = new Dictionary<string, string>();

            //gets the domain of the email address
            int indexOfAt = email.IndexOf("@");
            // A missing "@" or one in the last position leaves no domain, so the user gets an
            // empty name and no groups; "a@" fails, "a@b" passes.
            if (indexOfAt < 0 || indexOfAt > email.Length - 2) //the email address not valid
            {
                ui.name = "";
                return ui;
            }

            ui.name = email.Substring(0, indexOfAt);
            //the group name is the domain
            string groupName = email.Substring(indexOfAt + 1);
            ui.groups.Add(groupName, groupName);
            return ui;
        }


        /// <summary>
        /// search the filter
        /// </summary>
        /// <param name="filter">regex to match</param>
        /// <returns>list of results</returns>
        public List<FilterItem> Search(string filter)
        {
            // The store is static and shared, so the first provider to search loads it and later
            // providers reuse it even if their file path or separator differs.
            if (!CSVFilterStore.HasStore)
            {
                // If the file cannot be read, the load returns without marking the store loaded,
                // so every search retries the read.
                CSVFilterStore.Load(this.csvFilePath, this.separator);
            }
            return CSVFilterStore.Search(filter);
        }

        #endregion

    }
}
