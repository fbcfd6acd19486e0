/*
 * Maps the package feed JSON envelope: a success flag, an error code, a "since" sync value and the
 * application list. It exposes a single application only when the response is used as vendor
 * details.
 */
using System.Linq;

using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdminStudio.SCCM.Model
{
    public class PackageFeedResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("error_code")]
        public int ErrorCode { get; set; }

        [JsonProperty("since")]
        public string SyncDate { get; set; }

        [JsonProperty("data")]
        public List<PackageFeedApplicationData> Applications { get; set; }

        private bool ContainsApplications
        {
            get { return Success && Applications.Any(); }
        }

        public bool IsVendorDetails
        {
            get;set;
        }

        /// <summary>
        /// Returns the first application only when Success is true, the list is not empty and
        /// IsVendorDetails has been set. Otherwise it returns null.
        /// </summary>
        public PackageFeedApplicationData Application
        {
            get { return ContainsApplications && IsVendorDetails ? Applications.First() : null; }
        }
    }
}
