/*
 * Bit flags for a campaign's audience: Internal|External gives 3, and the value 0 has no name.
 */
using System;

namespace Selsano.IMDB.Client
{
    [Serializable]
    [Flags]
    public enum CampaignTargets
    {
        Internal = 1,
        External = 2
    }
}
