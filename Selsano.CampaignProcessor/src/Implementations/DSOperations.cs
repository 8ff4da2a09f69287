/*
 * Holds the web root path that other code builds banner, template and stylesheet paths from. The
 * static constructor reads it once from a fixed text file, the first time the class is used, and
 * logs the outcome. If the read fails, the error is logged and Root stays null.
 */
using System;
using System.IO;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Diagnostics;

using Selsano.IMDB.Client;
using Microsoft.Win32;

namespace Selsano.CampaignProcessor.Implementations
{
    public class DSOperations
    {
        private const string AdsXPath = "parts/part";
        private const string Image1AttributeName = "image1";
        private const string Image2AttributeName = "image2";
        private const string Image3AttributeName = "image3";
        private const string IdAttributeName = "id";

        private static string root ;

        public static string Root
        {
            get
            {
                return DSOperations.root;
            }
        }

        static DSOperations()
        {
            InitLog();
            EventLog.WriteEntry("Selsano4 Campaign Processor", "DSOperations: Reading root path from config", EventLogEntryType.Information);
            try
            {   
                // The file's whole text becomes the root with no trimming. Whitespace or a
                // trailing line break in the file therefore ends up inside every path built from
                // Root.
                DSOperations.root = File.ReadAllText(@"c:\scripts4\config.txt");
                EventLog.WriteEntry("soltalor Campaign Processor", "DSOperations: Setting WebRoot to: " + DSOperations.root, EventLogEntryType.Information);
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("soltalor Campaign Processor", string.Format("DSOperations: No SoltalorWeb path defined in 'c:\\scripts4\\config.txt'. Reason: {0}", ex.Message), EventLogEntryType.Error);
            }
             
        }

        /// <summary>
        /// Registers this source under the Application log only when it is not registered yet.
        /// </summary>
        private static void InitLog()
        {
            string logSrc = "soltalor Campaign Processor";
            string log = "Application";
            if (!EventLog.SourceExists(logSrc))
            {
                EventLog.CreateEventSource(logSrc, log);
            }
        }
    }
}
