/*
 * Kinds of filter entry, three directory-based and two external, numbered 0 to 4.
 */
using System;

namespace Selsano.IMDB.Client
{
    [Serializable]
    public enum FilterItemTypes
    {
        DirectoryUser = 0,
        DirectoryGroup = 1,
        DirectoryOrganizationUnit = 2,
        ExternalUser = 3,
        ExternalDomain = 4
    }
}
