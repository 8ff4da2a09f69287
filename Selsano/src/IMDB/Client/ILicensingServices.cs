/*
 * License queries and installation, where IsInDemoMode reports the remaining days through an out
 * parameter and FeatureIsAllowed takes a plain int.
 */
using Selsano.LicensingClient;

namespace Selsano.IMDB.Client
{
    public interface ILicensingServices
    {
        bool HasValidLicense();

        bool IsInDemoMode(out int daysLeft);

        bool FeatureIsAllowed(int features);

        bool InstallLicence(int cid, byte[] licence);

        int SlotsInUse();

        LicenseInfo GetLicense();
    }
}
