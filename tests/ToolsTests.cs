/*
 * Runs the product's console tools as Mono processes through Tool.Run and checks what each one
 * leaves behind. LicenseGenerator writes registry keys, PrepareLogger writes event-log sources,
 * and evdano rewrites the password in login.xml. Tests that touch the activation key clear it
 * first and end with a fresh trial.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace Selsano.Tests
{
    /// <summary>
    /// The three console tools, each run as a process. The registry they write is the test run's own
    /// (MONO_REGISTRY_PATH, set by the test command).
    /// </summary>
    public class ToolsTests
    {
        [Fact]
        public void LicenseGenerator_RefusesAWrongCodeAndStopsAtItsUsageWhenAParameterIsMissing()
        {
            // Starts with no activation key, so any ActCode key found afterwards would have come
            // from these runs.
            Tool.ClearActivationKey();

            string wrongCode = Tool.Run("LicenseGenerator.exe", "/action:create /custId:7 /code:not-the-code /demodays:30");
            Assert.Contains("Incorrect code", wrongCode);

            // Without /code the tool prints its usage and stops before it ever reaches the
            // activation code step.
            string missingCode = Tool.Run("LicenseGenerator.exe", "/action:create /custId:7");
            Assert.Contains("Usage: LicenseGenerator.exe", missingCode);
            Assert.DoesNotContain("activation code", missingCode);
            // Neither run wrote an ActCode key: not the refused one, and not the one that stopped
            // at its usage.
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\dalmeTec\ActCode"));
            Tool.FreshMachineTrial();
        }

        [Fact]
        public void LicenseGenerator_PowerLinkIsWrittenWhereTheCampaignProcessorReadsIt()
        {
            Tool.Run("LicenseGenerator.exe", "/powerLink:http://powered.example/");

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\dalmeTec"))
            {
                string value = (string)key.GetValue("PowerLink");
                // The registry value is the Base64 form of the link's UTF-8 bytes, so decoding it
                // gives back the text that was passed in.
                Assert.Equal("http://powered.example/", Encoding.UTF8.GetString(Convert.FromBase64String(value)));
            }
        }

        [Fact]
        public void PrepareLogger_CreatesItsThreeSourcesAndWritesAnEntryForEach()
        {
            // A new temporary folder, passed as MONO_EVENTLOG_TYPE local:<folder>, so Mono writes
            // the event log as files there.
            string logs = Tool.NewFolder();
            Tool.Run("PrepareLogger.exe", "", eventLogDir: logs);

            string entries = "";
            // The entries of the Application log are gathered from every .log file under it.
            foreach (string file in Directory.GetFiles(Path.Combine(logs, "Application"), "*.log"))
            {
                entries += File.ReadAllText(file);
            }
            foreach (string source in new[] { "soltalor SMTP Connector", "soltalor Campaign Processor", "soltalor Audit" })
            {
                // Each of the three sources needs both its own folder and at least one entry that
                // names it.
                Assert.True(Directory.Exists(Path.Combine(logs, "Application", source)), source);
                Assert.Contains("Source: " + source, entries);
            }
        }

        [Fact]
        public void Evdano_ResetsTheAdminPasswordInLoginXml()
        {
            string dir = Tool.NewFolder();
            string login = Path.Combine(dir, "login.xml");
            File.WriteAllText(login, "<logins><login user=\"admin\" role=\"admin\" pass=\"old\" /><login user=\"user\" role=\"user\" pass=\"old\" /></logins>");

            // The newline is sent on standard input for the tool to read; stdin is then closed.
            string tooShort = Tool.Run("evdano.exe", "abc", dir, "\n");
            Assert.Contains("too short", tooShort);

            string output = Tool.Run("evdano.exe", "Secret77", dir, "\n");
            Assert.Contains("Password changed succesfuly.", output);
            XmlDocument doc = new XmlDocument();
            doc.Load(login);
            string adminPass = doc.SelectSingleNode("//login[@role='admin']/@pass").Value;
            Assert.NotEqual("old", adminPass);
            // The admin's old value is replaced by a 48-character string.
            Assert.Equal(48, adminPass.Length);
            // Only the row with the admin role is rewritten.
            Assert.Equal("old", doc.SelectSingleNode("//login[@role='user']/@pass").Value);

            Tool.Run("evdano.exe", "Secret78", dir, "\n");
            doc.Load(login);
            // A different password run through the tool gives a different stored value.
            Assert.NotEqual(adminPass, doc.SelectSingleNode("//login[@role='admin']/@pass").Value);
        }
    }
}
