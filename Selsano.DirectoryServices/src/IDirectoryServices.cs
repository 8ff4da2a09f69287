using System.Collections.Generic;
using Selsano.IMDB.Client;

namespace Selsano.DirectoryServices
{
    /// <summary>
    /// Struct that contains user info
    /// </summary>
    public struct UserInfo
    {
        public string email;
        public string name;
        /// <summary>
        /// Keyed by group identifier: the distinguished name for directory lookups, the domain for
        /// file lookups.
        /// </summary>
        public Dictionary<string, string> groups;

        private Dictionary<string, string> properties;

        /// <summary>
        /// Left null by the file provider and when no directory entry is found.
        /// </summary>
        public Dictionary<string, string> Properties
        {
            get { return this.properties; }
            set { this.properties = value; }
        }
    }

    /// <summary>
    /// Interface that recognizes the directory service
    /// </summary>
    public interface IDirectoryServices
    {
        /// <summary>
        /// An unknown or invalid address returns an empty name rather than throwing.
        /// </summary>
        UserInfo GetUserInfoByEmail(string email);
        List<FilterItem> Search(string filter);
    }
}
