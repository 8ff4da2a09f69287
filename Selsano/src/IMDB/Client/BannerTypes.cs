/*
 * Three banner kinds with fixed numeric values 0, 1 and 2.
 */
using System;

namespace Selsano.IMDB.Client
{
    [Serializable]
    public enum BannerTypes
    {
        AdText = 0,
        LinkedBanner = 1,
        EmbededBanner = 2
    }
}
