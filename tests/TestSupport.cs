using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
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

        /// <summary>
        /// Leaves the test run's registry as a fresh machine's after its first activation key: a 14-day trial.
        /// </summary>
        public static void FreshMachineTrial()
        {
            ClearActivationKey();
            LicenseUtils.Activator.GetActivationKey();
        }

        /// <summary>
        /// The path of a file of the checkout, from the test assembly's folder (tests/bin/Debug/net48).
        /// </summary>
        public static string CheckoutPath(string relative)
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../..", relative));
        }

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "selsano-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}

namespace Selsano.Tests
{
    /// <summary>
    /// The directory stand-in (stubs/ldap/start.sh) that the test command starts on 127.0.0.1:3389.
    /// </summary>
    internal static class DirectoryStandIn
    {
        public static void Configure(Selsano.IMDB.Client.SelsanoConfigurationInfo config)
        {
            config.Domain = "127.0.0.1:3389/dc=selsano,dc=example";
            config.DomainUserName = "cn=admin,dc=selsano,dc=example";
            config.DomainPassword = "secret";
        }

        /// <summary>
        /// The name of the Staff group (Bob, and Sales with Ann in it) as a directory search gives it.
        /// </summary>
        public static string StaffGroupName()
        {
            var directory = new Selsano.DirectoryServices.ActiveDirectoryServices("127.0.0.1:3389/dc=selsano,dc=example", "cn=admin,dc=selsano,dc=example", "secret");
            return System.Linq.Enumerable.Single(directory.Search("Staff")).Value;
        }
    }
}

namespace Selsano.Tests
{
    /// <summary>
    /// The data service that the test command starts, reached over IPC as its clients reach it.
    /// </summary>
    internal static class DataService
    {
        public static T Remote<T>()
        {
            if (!Array.Exists(ChannelServices.RegisteredChannels, c => c is IpcClientChannel || c is IpcChannel))
            {
                ChannelServices.RegisterChannel(new IpcClientChannel(), false);
            }
            return (T)System.Activator.GetObject(typeof(T), "ipc://Selsano/IMDB.rem");
        }
    }
}
