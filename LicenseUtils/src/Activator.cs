/*
 * Keeps a machine activation key and a remaining demo time under one HKEY_LOCAL_MACHINE subkey.
 * The key comes from the processor's WMI ProcessorId, or from a random GUID when WMI fails. The
 * demo time is stored in seconds as a Base64-wrapped string through the private DemoSeconds
 * property. CreateActivationKey must create the subkey before DemoSeconds is assigned, because the
 * setter only opens an existing subkey. An unset or unreadable time reads back as NaN.
 */
using System;
using System.Text;
using System.Management;
using Microsoft.Win32;

namespace LicenseUtils
{
    public static class Activator
    {
        private const string RegKeyName = @"SOFTWARE\dalmeTec\ActCode";
        private const string RegKeyValName = @"ADCODE";
        private const string DemTmRegKeyValName = @"ADDemTLft";

        private const int DefaultDemoDays = 14;

        public const Double NoDemoValue = 6.2397216e+10;

        public static string GetActivationKey()
        {
            RegistryKey root = Registry.LocalMachine.OpenSubKey(RegKeyName);
            // On first use the subkey is missing, so this writes a new key and the default demo
            // time, then returns that key.
            if (root == null) return CreateActivationKey(-1);

            try
            {
                string key;
                try
                {
                    key = GetProcessorId();
                }
                catch
                {
                    // Used only when GetProcessorId throws; it reads the stored key, or an empty
                    // string if the value is missing.
                    key = (string)(root.GetValue(RegKeyValName, ""));
                }

                root.Close();
                
                return key;
            }
            catch (Exception)
            {
                root.Close();
                return string.Empty;
            }
        }

        public static string GetProcessorId()
        {
            byte[] id;
            try
            {
                string id_str = string.Empty;
                ManagementClass mc = new ManagementClass("Win32_Processor");
                ManagementObjectCollection moc = mc.GetInstances();
                // Keeps the first non-empty ProcessorId among all processor instances; later
                // processors are ignored.
                foreach (ManagementObject mo in moc)
                {
                    if (id_str == string.Empty)
                    {
                        id_str = mo.Properties["ProcessorId"].Value.ToString();
                    }
                }

                Encoding e = Encoding.UTF8;
                id = e.GetBytes(id_str);
            }
            catch (Exception)
            {
                // Any WMI failure yields random bytes, so each call on such a machine returns a
                // different key.
                Guid guid = Guid.NewGuid();
                id = guid.ToByteArray();
            }

            string key = Convert.ToBase64String(id);

            return key;
        }

        public static string CreateActivationKey(int customerId, int demoDays)
        {
            try
            {
                RegistryKey root = Registry.LocalMachine.CreateSubKey(RegKeyName);
                if (root == null)
                    return string.Empty;

                string key = Activator.GetProcessorId();
                // The subkey must exist before the DemoSeconds setter runs, because that setter
                // returns silently when the subkey is absent.
                root.SetValue(RegKeyValName, key);
                root.Close();

                // The period is demoDays days plus 23:59, so 14 days gives 1209600 + 86340 =
                // 1295940 seconds, and LeftDemoDays reports 14 until the time drops below 14 days.
                TimeSpan ts = new TimeSpan(demoDays, 23, 59, 00);
                DemoSeconds = ts.TotalSeconds;

                return key;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string CreateActivationKey(int customerId)
        {
            return CreateActivationKey(customerId, Activator.DefaultDemoDays);
        }

        /// <summary>
        /// Clean License Information from the System
        /// </summary>
        public static void Clean()
        {
            // Throws if the subkey does not exist.
            Registry.LocalMachine.DeleteSubKeyTree(RegKeyName);
        }
        
        private static Double DemoSeconds
        {
            get
            {
                Double val = Double.NaN;
                RegistryKey root = null;

                try
                {
                    root = Registry.LocalMachine.OpenSubKey(RegKeyName, false);
                    if (root == null)
                        return val;//right here the code is safe, because no data exists

                    string src = (string)(root.GetValue(DemTmRegKeyValName));

                    // A missing value reaches Double.Parse as null and throws, so the catch turns
                    // it into NaN. Parsing and the setter's ToString both use the current culture.
                    val = Double.Parse(StringHelper.FromBase64String(src));
                }
                catch (Exception)
                {
                    val = Double.NaN;
                }
                finally
                {
                    if (root != null)
                    {
                        root.Close();
                        root = null;
                    }
                }

                return val;
            }
            set
            {
                RegistryKey root = null;
                try
                {
                    root = Registry.LocalMachine.OpenSubKey(RegKeyName, true);
                    if (root == null)
                        return;

                    string src = value.ToString();

                    root.SetValue(DemTmRegKeyValName, StringHelper.ToBase64String(src));
                }
                catch (Exception exc)
                {
                    // Any registry or encoding failure is rethrown wrapped, unlike the getter,
                    // which swallows failures.
                    throw new Exception("Fail to set DemoSeconds value. Look Inner-Exception", exc);
                }
                finally
                {
                    if (root != null)
                    {
                        root.Close();
                        root = null;
                    }
                }
            }
        }

        public static bool SetNoDemoMode()
        {
            // Stores NoDemoValue like any other remaining time; nothing here checks for it later.
            DemoSeconds = NoDemoValue;
            return true;
        }
        
        public static int LeftDemoDays()
        {
            double tm = DemoSeconds;
            tm = Double.IsNaN(tm) ? 0 : tm;

            // Whole days truncated toward zero, so 86399 seconds gives 0 and an unset time also
            // gives 0.
            return (int)((tm / 60 / 60 / 24));
        }

        public static void DecreaseDemoTime(Double seconds)
        {
            // Negative amounts are ignored, so this cannot add demo time.
            if (seconds < 0)
                return;

            try
            {
                double left = DemoSeconds;

                // An unset time stays unset rather than becoming zero.
                if (Double.IsNaN(left))
                    return;
                left -= seconds;
                // Clamps at zero, so 100 seconds left minus 250 stores 0.
                left = (left < 0) ? 0 : left;

                DemoSeconds = left;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// only for service routines
        /// 
        /// return NaN if DemoSeconds is not set
        /// </summary>
        public static Double LeftDemoSecondsValue()
        {
            return DemoSeconds;
        }
    }
}
