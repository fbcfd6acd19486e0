/*
 * Searches the package feed catalog by product name, vendor, or both. The two values become
 * FilterCriteria on the ProductName and Manufacturer fields and are checked together by
 * IsValidFilterCriteria. They are then queried through ApplicationInterface using the managed
 * connection string. Matches are written as one pipeline object, and an empty result writes a text
 * message instead.
 */
using System.Management.Automation;
using AdminStudio.PackageEditor;
using AdminStudio.PowerShellExtensions.ProxyLibrary;
using AdminStudio.Platform.Core;
using AdminStudio.Services.Client;
using AdminStudio.SCCM.Model;
using System.Linq;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Search Package Feed Catalog based on the search criteria.
    /// </summary>
    [Cmdlet(VerbsLifecycle.Invoke, "ASPackageFeedSearch")]
    public class ASPackageFeedSearch : PackageFeedBaseCmdLet
    {
        /// <summary>
        /// Gets or sets the product name.
        /// </summary>
        /// <value>The product name.</value>
        [Parameter(Position = 0, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Specifies the product name to be searched in package feed catalog.")]
        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets the vendor name.
        /// </summary>
        /// <value>The vendor name.</value>
        [Parameter(Position = 1, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Specifies the vendor name to be searched in package feed catalog.")]
        public string Vendor { get; set; }

        protected override string GetScriptDisplayName()
        {
            return "ASPackageFeedSearch";
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            // Only input with both values null or empty is rejected; either one alone is enough.
            if (string.IsNullOrEmpty(ProductName) && string.IsNullOrEmpty(Vendor))
            {
                RaiseErrorAndStop("Specify either product or vendor name", "SearchCriteria_Missing", ErrorCategory.InvalidArgument);
            }
            return true;
        }

        protected override void ProcessRecord()
        {
            // Both criteria are built even when one value is null, and both go to the validity
            // check and the query.
            var productNameCriteria = new FilterCriteria("ProductName", ProductName);
            var vendorCriteria = new FilterCriteria("Manufacturer", Vendor);

            if (FilterCriteria.IsValidFilterCriteria(productNameCriteria, vendorCriteria))
            {
                var packageFeedData = new ApplicationInterface(ManagedConnectionString).GetPackageFeedData(productNameCriteria, vendorCriteria);
                // An empty result writes a string instead of an empty collection, so callers can
                // receive either type.
                if (packageFeedData.Any())
                {
                    // WriteObject without the enumerate flag sends the whole collection as a
                    // single pipeline object.
                    WriteObject(packageFeedData);
                }
                else
                {
                    WriteObject("No matching records found.");
                }
            }
            else
            {
                // Reached when IsValidFilterCriteria rejects the pair, even if
                // EnsureMinimumParametersPassed accepted it.
                RaiseErrorAndStop("Search criteria should be minimum 3 chars.", "SearchCriteria_Missing", ErrorCategory.InvalidArgument);
            }
        }
    }
}
