using System.Collections.Generic;

namespace RenneBex
{
    /// <summary>
    /// The filter settings of SearchOptions. A struct, so SearchOptions sets its fields without
    /// creating it first.
    /// </summary>
    internal struct FilterImpl
    {
        public bool RecursiveSearch;
        public List<string> List;
        public DateTimeInterval CreationInterval;
        public WIN32_FIND_DATA? CurrentItem;
    }
}
