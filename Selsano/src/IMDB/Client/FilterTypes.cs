/*
 * Tells the from filter (0) apart from the to filter (1), matching the two arguments of
 * SetGlobalFilters.
 */
using System;

namespace Selsano.IMDB.Client
{
    [Serializable]
    public enum FilterTypes
    {
        FromFilter,
        ToFilter
    }
}
