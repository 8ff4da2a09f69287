/*
 * Runs Windows Management Instrumentation methods against fixed object paths. It can delete a
 * Windows service by name, recycle one IIS application pool, and delete the application of one IIS
 * virtual directory in the IIS WMI namespace. Each call builds a ManagementObject from a namespace
 * and a path, then invokes a named method on it.
 */
using System;
using System.Management;

namespace soltalor.Framework.Helpers {
    public class WMIHelpers {

        public static readonly string iisRoot = @"root\MicrosoftIISv2";

        /// <summary>
        /// The service name goes inside single quotes in the Win32_Service key path. The Delete
        /// method's ReturnValue output is returned as a uint.
        /// </summary>
        public static uint DeleteService(string serviceName) {
            string queryString = "Win32_Service.Name='{0}'";
            ManagementObject service =
                new ManagementObject(@"root\CIMV2", string.Format(queryString, serviceName), null);

            if (service == null) return uint.MaxValue;

            ManagementBaseObject output =
                service.InvokeMethod("Delete", null, null);
            return (uint)output["ReturnValue"];
        }

        /// <summary>
        /// Recycles the application pool.
        /// </summary>
        public static void RecycleApplicationPool() {
            try {
                ManagementObject appPool = new ManagementObject(
                        iisRoot,
                        "IIsApplicationPool.Name='W3SVC/AppPools/soltalorPool'",
                        null);

                ManagementBaseObject outputParams = appPool.InvokeMethod("Recycle", null, null);
            }
            catch (ManagementException err) {
                // Wraps the WMI error in a general Exception whose message includes the original
                // text, and keeps the WMI error as InnerException.
                throw new Exception("An error occurred while trying to execute the WMI method: " + err.Message, err);
            }
        }

        public static void DeleteApplication() {
            try {
                ManagementObject webVirtualDir = new ManagementObject(
                                   iisRoot,
                                   "IIsWebVirtualDir.Name='W3SVC/1/ROOT/glooqweb'",
                                   null);

                ManagementBaseObject inputParams = webVirtualDir.GetMethodParameters("AppDelete");
                // Recursive is set so AppDelete also removes applications defined below this
                // virtual directory.
                inputParams["Recursive"] = true;

                ManagementBaseObject outputParams = webVirtualDir.InvokeMethod("AppDelete", inputParams, null);
            }
            catch (ManagementException err) {
                throw err;
            }
        }

    }
}
