/*
 * Allow is 0, so it is the enum's default value, and Deny is implicitly 1.
 */
using System;

namespace Selsano.IMDB.Client
{
    [Serializable]
    public enum DefaultActions
    {
        Allow = 0,
        Deny
    }
}
