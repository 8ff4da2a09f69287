/*
 * Holds an address list in memory, loaded from a file with one address per line and without blank
 * or repeated lines. Add and Remove change only the memory copy; AcceptChanges overwrites the file
 * with the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using soltalor.Framework.Helpers;

/// <summary>
/// Summary description for CSVAddressBookProvider
/// </summary>
public class CSVAddressBookProvider : IAddressBookProvider
    {
        private string storeName = String.Empty;
        private System.Collections.ArrayList list = new System.Collections.ArrayList();

        public CSVAddressBookProvider(string name)
        {
            storeName = name;

            // File.ReadAllLines throws when the file is missing, so construction fails. Loaded
            // lines are kept exactly as read and are not trimmed.
            string[] lines = File.ReadAllLines(storeName);
            foreach (string s in lines)
            {
                if (!String.IsNullOrEmpty(s) && !list.Contains(s))
                {
                    list.Add(s);
                }
            }
        }

        public void Add(string address)
        {
            address = address.Trim();
            // Duplicates are found by exact, case-sensitive comparison, so "a@x" and "A@x" are
            // both kept. Addresses beginning with "CN=" are rejected.
            if (!String.IsNullOrEmpty(address) && !list.Contains(address) && (!address.StartsWith("CN=")))
            {
                list.Add(address);
            }
        }

        public void Remove(string address)
        {
            address = address.Trim();
            list.Remove(address);
        }

        public string[] Find(string filter)
        {
            filter = filter.Trim();
            // Only an empty filter or "*" returns the full list; any other filter returns an empty
            // array.
            if (filter == string.Empty || filter == "*")
            {
                return CollectionHelpers.ArrayListToStringArray(list);
            }
            else
            { 
                return new string[]{};
            }
        }

        public string FindOne(string filter)
        {
            filter.Trim();
            string []found = Find(filter);
            // Returns the first entry of Find's result, or null when it is empty.
            if (found.Length > 0)
            {
                return found[0];
            }
            else
            {
                return null;
            }
        }

        public void AcceptChanges()
        {
            // The file is rewritten in the list's current order, including the lines that were
            // loaded.
            File.WriteAllLines(storeName, CollectionHelpers.ArrayListToStringArray(list));
        }
    }
