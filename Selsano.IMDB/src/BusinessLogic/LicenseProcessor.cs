/*
 * Declares an empty class with no members in the business-logic namespace.
 */
using log4net;
using Selsano.IMDB.DataProviders;
using Selsano.LicensingClient;
using LicenseUtils;

namespace Selsano.IMDB.BusinessLogic
{
    class LicenseProcessor
    {
    }
}
