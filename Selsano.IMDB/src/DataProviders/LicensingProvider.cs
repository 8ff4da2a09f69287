using System;
using System.IO;

using log4net;

using Selsano.IMDB.DataProviders;
using Selsano.LicensingClient;
using LicenseUtils;
using Activator = LicenseUtils.Activator;
using System.Collections;

namespace Selsano.IMDB.DataProviders 
{
    internal class LicensingProvider 
    {
#if DEBUG 
        public static readonly string KeyFileName = "Selsano400.pab";
#else        
        public static readonly string KeyFileName = "Selsano400.pab";
#endif
        public static readonly string LicenseFileName = "license_{0}.xml";
        
        private static log4net.ILog logger = log4net.LogManager.GetLogger("soltalor.IMDB.DataProviders.LicensingProvider");
        
        private static byte[] keyData = new Byte[0];

        public static LicenseInfo License 
        {
            get { return license; }
        }

        static LicenseInfo license = null; 
        public static void LoadLicense(int customerId)
        {            
            string rootPath = AppDomain.CurrentDomain.BaseDirectory;
            string pubKeyPath = Path.Combine(rootPath, KeyFileName);

            if (!File.Exists(pubKeyPath))
            {
                logger.Fatal("soltalor public key is not found - working in DEMO mode");
                license = GetDemoLicense(customerId);
                return; 
            }
            else
            {
                 logger.DebugFormat("LoadLicence() Found Key file: {0}", pubKeyPath);
                 try
                 {
                     keyData = File.ReadAllBytes(pubKeyPath);
                     logger.DebugFormat("LoadLicence() Loaded Key file: {0}", pubKeyPath);
                 }
                 catch (Exception e)
                 {
                     logger.Fatal("Failed to read soltalor public key - reverting to DEMO mode", e);
                     license = GetDemoLicense(customerId);
                     return;
                 } 
            }

            string localLicencePath = Path.Combine(rootPath,
                String.Format(LicensingProvider.LicenseFileName, customerId));
            
            if (!File.Exists(localLicencePath))
            {
                logger.FatalFormat("License cannot be generated - working in DEMO mode");
                license = GetDemoLicense(customerId);
            }
            else
            { 
                logger.InfoFormat("Reading license info from file {0}", localLicencePath);
                string licenseText = File.ReadAllText(localLicencePath);
                if (!Selsano.LicensingClient.LicenseValidator.LicenseIsValid(licenseText, keyData))
                {
                    logger.Error("Invalid license info - running in DEMO mode");
                    license = GetDemoLicense(customerId);
                }
                else
                {
                    license = LicenseValidator.GetLicenseFromXml(licenseText);
                    if (license.CustomerId != customerId)
                    {
                        license = GetDemoLicense(customerId);
                    }
                } 
            }
        }

        private static bool GetKeyFromWeb(int customerId)
        {
            return false;
        }



        public static bool InstallLicence(int cid, byte[] licenseBytes)
        {
            try
            {
                string rootPath = AppDomain.CurrentDomain.BaseDirectory;
                string localLicencePath = Path.Combine(rootPath, string.Format(LicensingProvider.LicenseFileName, cid));

                
                    //First backup existing license (return false if it failed)
                    string backupName = string.Empty;
                    if (!BackUpLicence(cid, out backupName))
                    {
                        logger.Warn("Action: Cancel Licence Intallation. Reason: Empty Licence Backup name.");
                        return false;
                    }

                    //overwrite license
                    StoreLicense(localLicencePath, licenseBytes);

                    //load license (makes sure that we wrote the file correctly)
                    string licenseText = File.ReadAllText(localLicencePath);


                    //validate admin layer only (this check is not going to fail if we switch servers and we checking if it is a valid license)
                    if (!Selsano.LicensingClient.LicenseValidator.LicenseIsValid(licenseText, new byte[0]))
                    {
                        logger.Warn("Action: Cancel Licence Intallation. Reason: Not valid License.");
                        RollbackLicense(backupName, localLicencePath);
                        return false;
                    }
  
            }
            catch (Exception ex)
            {
                logger.Error(String.Format("InstallLicence fail with exception:{0}", ex.ToString()));
                return false;
            }

            //Force re-load of license
            license = null;
            return true;
        }
        
        private static bool BackUpLicence(int customerId, out string backupname)
        {
            //Backup existing license to new name {c:\..\license_66.xml}={c:\..\license_66.xml.<current date>}.xml
            string rootPath = AppDomain.CurrentDomain.BaseDirectory;
            string localOldLicencePath = Path.Combine(rootPath, String.Format(LicensingProvider.LicenseFileName, customerId));
            backupname = string.Empty;
            if (File.Exists(localOldLicencePath))
            {
                backupname = localOldLicencePath + "." + DateTime.Now.ToString("yyyyMMMddHHmmss");
                File.Move(localOldLicencePath, backupname);
            }
            
            return true;
        }

        private static void RollbackLicense(string backupname, string originalName)
        {
            try
            {
                if (!File.Exists(backupname))
                {
                    return;
                }

                if (File.Exists(originalName))
                {
                    File.Delete(originalName);
                }

                File.Move(backupname, originalName);
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("Rollback licence fail with exception:{0}", ex.ToString()));
                throw ex;
            }
        }

        private static bool StoreLicense(string licenseName, byte[] license)
        {
            try
            {
                File.WriteAllBytes(licenseName, license);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("Store licence fail with exception:{0}", ex.ToString()));
                return false;
            }
        }

        internal static LicenseInfo GetDemoLicense(int customerId)
        {            
            double dif = Activator.LeftDemoSecondsValue();
            bool isDemoDisable = ((long)dif == 62397216000L);
            LicenseInfo license = new LicenseInfo(!isDemoDisable);
            license.CustomerId = customerId;
            license.MachineId = Activator.GetActivationKey();
            license.BannerTypes = 15;
            license.Features = 7;
            license.ExpirationDate = System.DateTime.Today.AddDays(1);
            license.MaxUsers = isDemoDisable ? 0 : 100;
            license.Signature = String.Empty;
            license.Version = new System.Version(4, 0, 0, 0);
            return license; 
        }

        public static bool ValidateMachineCode()
        {
            logger.Debug("ValidateMachineCode() was invoked");

            if (license == null)
            {
                logger.Error("ValidateMachineCode() - license not loaded");
                return false;
            }

            string myActivationkey = LicenseUtils.Activator.GetActivationKey(); 

            CaseInsensitiveComparer comp = new CaseInsensitiveComparer();

            if (comp.Compare(myActivationkey.Trim(), license.MachineId.Trim()) != 0)
            {
                logger.Error("ValidateMachineCode() Machine code differs from license");
                return false;

            }

            logger.Info("ValidateMachineCode() Machine code matches license");
            return true;

        }

    }
}
