/*
 * Names the four ad placement sides with fixed values 0 through 3.
 */
using System;

namespace Selsano.IMDB.Client
{
    [Serializable]
    public enum AdPositions
    {
        Top = 0,
        Bottom = 1,
        Left = 2,
        Right = 3
    }
}
