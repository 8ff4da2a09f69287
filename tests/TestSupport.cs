using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The product keeps static state (the store, the licence, the CSV filter store), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selsano.Tests
{
    /// <summary>
    /// Runs one of the product's console programs under Mono, the way a user starts it.
    /// </summary>
    internal static class Tool
    {
        public static string Run(string exe, string args, string workingDirectory = null, string input = "", string eventLogDir = null)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = workingDirectory ?? AppDomain.CurrentDomain.BaseDirectory
            };
            if (eventLogDir != null)
            {
                info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + eventLogDir;
            }
            using (Process p = Process.Start(info))
            {
                p.StandardInput.Write(input);
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000), exe + " did not end");
                return output;
            }
        }

        /// <summary>
        /// Removes the activation key from the test run's registry, as LicenseGenerator's delete action does.
        /// </summary>
        public static void ClearActivationKey()
        {
            try
            {
                LicenseUtils.Activator.Clean();
            }
            catch (ArgumentException)
            {
            }
        }

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "selsano-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
