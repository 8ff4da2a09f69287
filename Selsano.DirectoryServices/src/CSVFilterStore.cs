using System;
using System.Collections.Generic;
using Selsano.IMDB.Client;
using System.Text.RegularExpressions;
using System.IO;
using log4net;

namespace Selsano.DirectoryServices
{
    /// <summary>
    /// the store for the custom filter in the csv file
    /// </summary>
    public class CSVFilterStore
    {
        private static List<FilterItem> items = new List<FilterItem>();
        private static readonly object itemsLock = new object();
        private static ILog logger = log4net.LogManager.GetLogger("soltalor.IMDB.DataProviders.CSVFilterStore");
        private static bool isLoaded = false;

        /// <summary>
        /// load file to filter store
        /// </summary>
        /// <param name="csvFilePath">the file path of the filter</param>
        /// <param name="separator">the character separator in the file</param>
        public static void Load(string csvFilePath, char separator)
        {
            logger.DebugFormat("Load({0}, {1}) was called", csvFilePath, separator);
            string[] allLines;

            try
            {
                allLines = File.ReadAllLines(csvFilePath);
            }
            catch (Exception e)
            {
                logger.Warn("Load(): Failed to read from file. ", e);
                //do NOT throw an exception - Filter is simply empty if unable to read CSV
                return;
            }

            List<string> allValues = new List<string>();

            //connect all organization units to rows
            foreach (string line in allLines)
            {
                // Each line may hold several entries; empty fields between repeated separators are
                // dropped here, and blank or whitespace-only values are skipped later.
                string[] linevalues = line.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);
                allValues.AddRange(linevalues);
            }

            logger.Debug("Load(): Adding custom filter items to list");

            // The list is locked while being replaced, so a concurrent search sees either the old
            // contents or the fully rebuilt list.
            lock (itemsLock)
            {
                items = new List<FilterItem>(allValues.Count);
                //analize
                foreach (string value in allValues)
                {
                    string tmp = value.Trim();
                    if (tmp == "") //the value is empty
                    {
                        continue;
                    }

                    FilterItem fi = new FilterItem();
                    // Any value containing "@" is treated as an exact email address; all others,
                    // such as "example.com", are treated as exact domains.
                    fi.Type = tmp.Contains("@") ? FilterItemTypes.ExternalUser : FilterItemTypes.ExternalDomain;
                    fi.Value = tmp;
                    items.Add(fi);
                }
            }

            // Set only after a successful read, even when the file yields zero items.
            isLoaded = true;
            logger.DebugFormat("Load(): Finished loading {0} filter items to list", items.Count);
        }

        /// <summary>
        /// returns whether there are filter items loaded
        /// </summary>
        public static bool HasStore
        {
            get
            {
                return isLoaded;
            }
        }


        /// <summary>
        /// search the filter
        /// </summary>
        /// <param name="filter">regex to match</param>
        /// <returns>list of results</returns>
        internal static List<FilterItem> Search(string filter)
        {
            List<FilterItem> ret = new List<FilterItem>();

            lock (itemsLock)
            {
                if (items == null || items.Count == 0) //the filter is empty
                {
                    return ret;
                }

                foreach (FilterItem item in items)
                {
                    // The filter is parsed as a .NET regular expression and matches anywhere in
                    // the value unless anchored; an invalid pattern throws here.
                    Regex reg = new Regex(filter);
                    if (reg.Match(item.Value).Success)
                    {
                        ret.Add(item);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Clears only the flag; the next search through a provider reloads the file and the old
        /// items stay searchable until then.
        /// </summary>
        public static void ForceReloadOfFileStore()
        {
            isLoaded = false;
        }
    }
}
