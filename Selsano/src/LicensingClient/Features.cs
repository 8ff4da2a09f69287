/*
 * Licensable features as bit flags, so Internal|WebSite equals 6.
 */
using System;

namespace Selsano.LicensingClient
{
    [Serializable]
    [Flags]
    public enum Features
    {
        Externall = 0x0001,
        Internal = 0x0002,
        WebSite = 0x0004,
        StatiscsSite = 0x0008
    }
}
