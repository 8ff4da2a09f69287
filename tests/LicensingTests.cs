/*
 * Tests the licensing client in two parts. One part reads a license document into LicenseInfo and
 * refuses any license that is unsigned, altered or not XML. The other part is the Activator's demo
 * countdown, which is kept in the test run's registry and restored at the end.
 */
using System;
using Selsano.LicensingClient;
using Xunit;
using Activator = LicenseUtils.Activator;

namespace Selsano.Tests
{
    public class LicensingTests
    {
        /// <summary>
        /// The expiration date is written as its DateTime.ToBinary number, and the signature
        /// argument is placed just before the closing tag.
        /// </summary>
        private static string LicenseXml(string signature)
        {
            return "<license><customerId>42</customerId><version>4.0.1.0</version><features>3</features>" +
                   "<bannerTypes>9</bannerTypes><expirationDate>" + new DateTime(2030, 1, 2).ToBinary() + "</expirationDate>" +
                   "<maxUsers>25</maxUsers><machineId>M-1</machineId>" + signature + "</license>";
        }

        [Fact]
        public void LicenseXml_IsReadFieldByField()
        {
            LicenseInfo license = LicenseValidator.GetLicenseFromXml(LicenseXml(""));

            Assert.Equal(42, license.CustomerId);
            Assert.Equal(new Version(4, 0, 1, 0), license.Version);
            Assert.Equal(3, license.Features);
            Assert.Equal(9, license.BannerTypes);
            Assert.Equal(new DateTime(2030, 1, 2), license.ExpirationDate);
            Assert.Equal(25, license.MaxUsers);
            Assert.Equal("M-1", license.MachineId);
            Assert.False(license.DemoMode);
        }

        [Fact]
        public void LicenseXml_WithoutAVersionIsNotALicense()
        {
            // A document with no version element gives null rather than a partly filled
            // LicenseInfo.
            Assert.Null(LicenseValidator.GetLicenseFromXml("<license><customerId>42</customerId></license>"));
        }

        [Fact]
        public void LicenseXml_UnsignedOrAlteredIsRefused()
        {
            // All three cases pass an empty key, and each must return false without throwing: no
            // signature, a signature that does not match, and text that is not XML.
            Assert.False(LicenseValidator.LicenseIsValid(LicenseXml(""), new byte[0]));
            Assert.False(LicenseValidator.LicenseIsValid(LicenseXml("<Signature>c2lnbmVkIGVsc2V3aGVyZQ==</Signature>"), new byte[0]));
            Assert.False(LicenseValidator.LicenseIsValid("not xml", new byte[0]));
        }

        [Fact]
        public void DemoDays_AFreshMachineGetsFourteenDaysThatCountDown()
        {
            // With the key removed, no demo time is left: the count is 0 days and the seconds are
            // NaN.
            Tool.ClearActivationKey();
            Assert.Equal(0, Activator.LeftDemoDays());
            Assert.True(double.IsNaN(Activator.LeftDemoSecondsValue()));

            // Asking for a key on a fresh registry creates one and starts the 14-day demo.
            Assert.False(string.IsNullOrEmpty(Activator.GetActivationKey()));
            Assert.Equal(14, Activator.LeftDemoDays());

            // 2 × 24 × 3600 = 172800 seconds, which is two days, so 14 drops to 12.
            Activator.DecreaseDemoTime(2 * 24 * 3600);
            Assert.Equal(12, Activator.LeftDemoDays());

            // A negative amount leaves the remaining time unchanged.
            Activator.DecreaseDemoTime(-1);
            Assert.Equal(12, Activator.LeftDemoDays());

            // Taking away more time than remains stops at zero instead of going negative.
            Activator.DecreaseDemoTime(100 * 24 * 3600);
            Assert.Equal(0, Activator.LeftDemoDays());
            Assert.Equal(0, Activator.LeftDemoSecondsValue());
            // Puts the registry back to a fresh trial, because other tests read the same key.
            Tool.FreshMachineTrial();
        }
    }
}
