/*
 * Finds where the remote IMDB service lives and hands out proxies to it. InitializeRemoting loads
 * remoting settings from a fixed config file path. It then scans the registered well-known client
 * types for one whose type is IRemoteIMDB and copies that entry's URL into serviceUri. If nothing
 * matches, the built-in ipc default stays. IMDBClient builds a fresh proxy from serviceUri on each
 * read, so the order of these two calls decides which endpoint is used. Log entries go to a
 * dedicated source in the Application log, which is created when missing.
 */
using System;
using System.Diagnostics;
using System.Runtime.Remoting;

namespace Selsano.CampaignProcessor
{
    internal static class Configuration
    {
        private static readonly string eventLog = "Application";
        private static readonly string eventLogSrc_Configuration = "soltalor Campaign Processor Configuration";
        /// <summary>
        /// InitializeRemoting overwrites this when the config file registers an IRemoteIMDB client
        /// type. Otherwise this default is used.
        /// </summary>
        private static string serviceUri = "ipc://Selsano/IMDB.rem";
        private static string configFilePath = @"c:\scripts4\CampaignProcessor.config";

        private static void InitLog()
        {
            if (!EventLog.SourceExists(eventLogSrc_Configuration))
            {
                EventLog.CreateEventSource(eventLogSrc_Configuration, eventLog);
                WriteLogEntry("EvetLogSource Created" + eventLogSrc_Configuration, EventLogEntryType.Information);
            }
        }

        private static void WriteLogEntry(string message, EventLogEntryType entryType)
        {
            EventLog.WriteEntry(eventLogSrc_Configuration, message, entryType);
        }

        /// <summary>
        /// Must run before IMDBClient is read, otherwise the default uri is used. Errors here
        /// propagate; the Selsano4CampaignProcessor static constructor logs them.
        /// </summary>
        public static void InitializeRemoting()
        {
            InitLog();
            RemotingConfiguration.Configure(configFilePath, false);
            WellKnownClientTypeEntry[] wellKnownClientTypeEntries =
                RemotingConfiguration.GetRegisteredWellKnownClientTypes();
            if (wellKnownClientTypeEntries.Length == 0)
            {
                WriteLogEntry(string.Format("CampaignProcessor:Configuration:Initialization > No WellknownEntries Defined use the defaut({0}) config.", serviceUri), EventLogEntryType.Information);
                return;
            }
            foreach (WellKnownClientTypeEntry entry in wellKnownClientTypeEntries)
            {
                // Only the first entry for IRemoteIMDB is used. Any later entry for the same type
                // is ignored.
                if (entry.ObjectType == typeof(Selsano.IMDB.Client.IRemoteIMDB))
                {
                    serviceUri = entry.ObjectUrl;
                    return;
                }
            }
            // Reached when entries exist but none is for IRemoteIMDB. serviceUri keeps its
            // default, and unlike the empty case nothing is logged.
            return;
        }

        public static Selsano.IMDB.Client.IRemoteIMDB IMDBClient
        {
            // Activator.GetObject creates a proxy without contacting the server. A wrong or
            // unreachable URI therefore only shows up when a method is called on the result.
            get { return (Selsano.IMDB.Client.IRemoteIMDB)Activator.GetObject(typeof(Selsano.IMDB.Client.IRemoteIMDB), serviceUri); }
        }
    }
}
