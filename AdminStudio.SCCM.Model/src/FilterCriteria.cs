using System.Linq;

using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// One name/value search filter; values are trimmed and never null after construction.
    /// </summary>
    public class FilterCriteria
    {
        private const int MIN_SEARCH_TEXT = 3;

        public string Name { get; set; }

        public string Value { get; set; }

        public FilterCriteria(string name, string value)
        {
            Name = name;
            // Null becomes empty here so later Length checks never throw.
            Value = string.IsNullOrEmpty(value) ? string.Empty : value.Trim();
        }

        /// <summary>
        /// Rejects a search when every value is empty, or when any non-empty value is shorter than
        /// three characters; e.g. "ab" plus "adobe" fails.
        /// </summary>
        public static bool IsValidFilterCriteria(params  FilterCriteria[] searchCriteria)
        {
            // If not empty criteria found. ie: all search criteria contain empty value.
            if (searchCriteria.Count(x => x.Value.IsNullOrEmpty()) == searchCriteria.Length)
            {
                return false;
            }

            // If atleast 3 characters not found in all given search criteria values.
            if (searchCriteria.Count(x => !x.Value.IsNullOrEmpty() && x.Value.Length < MIN_SEARCH_TEXT) > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the static check, this also requires a name, because the name becomes the
        /// property operand of the filter.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Value) && Value.Length >= MIN_SEARCH_TEXT;
        }
    }
}
