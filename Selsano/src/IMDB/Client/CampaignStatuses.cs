/*
 * Campaign states, where Open is implicitly 0 and Closed is 1.
 */
using System;

namespace Selsano.IMDB.Client
{
    [Serializable]
    public enum CampaignStatuses
    {
        Open,
        Closed
    }
}
