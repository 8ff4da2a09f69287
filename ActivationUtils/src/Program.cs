/*
 * Runs a console tool that manages a licence activation key through the Activator class in
 * LicenseUtils. Main scans the arguments in order. /powerLink and /notademo act at once and end
 * the run, and any argument with a bad value also ends it. Otherwise the action, customer ID and
 * code it gathers are checked together, and then one create, read or delete call is made.
 */
using System;
using System.Text;
using LicenseUtils;
using Activator = LicenseUtils.Activator;
using System.Collections;
using Microsoft.Win32;
using System.Diagnostics;

namespace ActivationUtils
{
    class Program
    {
        private const string securityCode = "SECURITY_CODE_PLACEHOLDER";
        static void Main(string[] args)
        {
            string action = "";
            string customerID = "";
            string code = "";
            int customerIdAsInt = 0;
            // Used when no /demodays argument is given.
            int demoDays = 14;
            // Arguments are handled left to right, so a repeated switch overwrites the earlier
            // value. Arguments that match no prefix are ignored.
            foreach (string arg in args)
            {
                if (arg.StartsWith("/powerLink:", StringComparison.InvariantCultureIgnoreCase))
                {
                    action = GetValueFromParam(arg);

                    // CreateSubKey opens the key or creates it if it is missing. Writing under
                    // LocalMachine needs write access to that hive.
                    RegistryKey regkey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\dalmeTec");
                    UTF8Encoding encoding = new UTF8Encoding();
                    byte[] arr = encoding.GetBytes(action);
                    // The value is stored as Base64 of its UTF-8 bytes, so "abc" is written as
                    // "YWJj".
                    string plString = System.Convert.ToBase64String(arr);
                    regkey.SetValue("PowerLink", plString);
                    return;
                }

                // This prefix has no colon, so any argument that starts with "/notademo" matches
                // it, and the rest of the argument is ignored.
                if (arg.StartsWith("/notademo", StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        if (Activator.SetNoDemoMode())
                        {
                            Console.WriteLine("Demonstration period limitation removed ");
                        }
                        else
                        {
                            Console.WriteLine("Fail to set Not Demo");
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Setting 'Not a Demo' cause to following Exception");
                        Console.WriteLine(ex.Message);
                        Console.WriteLine(ex.StackTrace);
                    }
                    return;
                }
                if (arg.StartsWith("/action:", StringComparison.InvariantCultureIgnoreCase))
                {
                    action = GetValueFromParam(arg);

                    CaseInsensitiveComparer comparer = new CaseInsensitiveComparer();
                    // An empty value, as with "/action:", also fails this check and ends the run.
                    if (comparer.Compare(action, "create") != 0 && comparer.Compare(action, "delete") != 0 && comparer.Compare(action, "read") != 0)
                    {
                        Console.WriteLine("Illegal action. Only create,delete and read are permitted");
                        return;
                    }
                }
                if (arg.StartsWith("/custId:", StringComparison.InvariantCultureIgnoreCase))
                {
                    customerID = GetValueFromParam(arg);
                    // The ID is kept both as text and as a number. The text form drives the
                    // completeness check further down, and the number is passed to
                    // CreateActivationKey.
                    if (!Int32.TryParse(customerID, out customerIdAsInt))
                    {
                        Console.WriteLine("Illegal customer ID " + customerID);
                        return;
                    }
                }
                if (arg.StartsWith("/code:", StringComparison.InvariantCultureIgnoreCase))
                {
                    code = GetValueFromParam(arg);
                    // This is an exact, case-sensitive string comparison, so surrounding spaces
                    // are allowed only because GetValueFromParam trims them.
                    if (code != securityCode)
                    {
                        Console.WriteLine("Incorrect code - please try again");
                        return;
                    }
                }
                if (arg.StartsWith("/demodays:", StringComparison.InvariantCultureIgnoreCase))
                {
                    string demoDaysAsString = GetValueFromParam(arg);
                    // Any value that int.TryParse accepts is taken, including zero and negative
                    // numbers.
                    if (!Int32.TryParse(demoDaysAsString, out demoDays))
                    {
                        Console.WriteLine("Incorrect number of demo days - please try again");
                        return;
                    }
                }
            }
            // All three of action, customer ID and code must be given. /demodays is optional.
            if (action == "" || customerID == "" || code == "")
            {
                Console.WriteLine();
                Console.WriteLine("Usage: LicenseGenerator.exe /action:[create/delete/read] /custId:[customerId] /code:[securityCode] /demodays:[NoOfDemoDays]");
                return;
            }
            // Only these three values can get this far, because of the check at the /action
            // switch.
            if (action.ToLower() == "create")
            {
                string actStr = Activator.CreateActivationKey(customerIdAsInt, demoDays);
                // Both a null and an empty result count as failure.
                if (actStr == null || actStr == "")
                {
                    Console.WriteLine("Failed to create activation key - make sure you log-in with local administrator rights");
                    return;
                }
                Console.WriteLine("New activation code: " + actStr);
            }
            else if (action.ToLower() == "read")
            {
                string actStr = Activator.GetActivationKey();
                if (actStr == null || actStr == "")
                {
                    Console.WriteLine("Failed to read activation key - make sure you log-in with local administrator rights");
                    return;
                }
                Console.WriteLine("Activation code: " + actStr);
            }
            else if (action.ToLower() == "delete")
            {
                try
                {
                    // Every exception from Clean is reported as a rights problem, whatever its
                    // cause.
                    Activator.Clean();
                    Console.WriteLine("Succesfully cleared activation code");
                }
                catch
                {
                    Console.WriteLine("failed to clear activation code = make sure you are logged-in with local asministrator rights");
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the trimmed text after the first colon, so "/custId: 42 " yields "42" and
        /// "/powerLink:a:b" yields "a:b". It returns an empty string when the colon is the last
        /// character.
        /// </summary>
        private static string GetValueFromParam(string arg)
        {
            string stringValue = "";
            int sepPos = arg.IndexOf(":");
            if (sepPos < arg.Length - 1)
            {
                stringValue = arg.Substring(sepPos + 1).Trim();
            }
            return stringValue;
        }
    }
}
