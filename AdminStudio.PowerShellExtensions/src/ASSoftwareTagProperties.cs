using System;
using System.Management.Automation;
using AdminStudio.Services.Client;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// This command will be used to update all the tag specific properties and software entitlement at once for a package in appcat. 
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "ASSoftwareTagProperties")]
    public class ASSoftwareTagProperties : BaseCmdLet
    {
        /// <summary>
        /// ID of the Package in AppCat.
        /// </summary>
        [Parameter(Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "ID of the Package in Application Catalog", Mandatory = true)]
        public int PackageId { get; set; }
        /// <summary>
        /// property to control Software Entitlement for a Package
        /// </summary>
        [Parameter(Position = 1, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Require Software Entitlement", Mandatory = false)]
        public bool? RequireSoftwareEntitlement { get; set; }
        /// <summary>
        /// Property to give details about Creator of Tag
        /// </summary>
        [Parameter(Position = 2, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Tag Creator Name", Mandatory = false)]
        public string TagCreatorName { get; set; }

        /// <summary>
        /// Propery to give details about Registration ID of the Company, which has created Tag.
        /// </summary>
        [Parameter(Position = 3, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Tag Creator Registration Id", Mandatory = false)]
        public string TagCreatorRegId { get; set; }

        /// <summary>
        /// Property to give details about full name of the Creator of the Product, which has been Tagged
        /// </summary>
        [Parameter(Position = 4, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Software Creator Name", Mandatory = false)]
        public string SoftwareCreatorName { get; set; }

        /// <summary>
        /// Property to give details about Creator Registration ID of the Product.
        /// </summary>
        [Parameter(Position = 5, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Software Creator Registration Id", Mandatory = false)]
        public string SoftwareCreatorRegId { get; set; }

        /// <summary>
        /// Property to give details about full name of Licensor to the Tagged Product
        /// </summary>
        [Parameter(Position = 6, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Software Licensor Name", Mandatory = false)]
        public string SoftwareLicensorName { get; set; }

        /// <summary>
        /// Property to give details about Registration ID of Licensor.
        /// </summary>
        [Parameter(Position = 7, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Software Licensor Registration Id", Mandatory = false)]
        public string SoftwareLicensorRegId { get; set; }

        protected override bool EnsureMinimumParametersPassed()
        {
            if (PackageId <= 0)
            {
                RaiseErrorAndStop("Package id is not specified.", "-1", ErrorCategory.InvalidArgument);
            }
            // A null Entitlement switch and empty strings both count as unset, so at least one
            // value must actually be provided.
            if (RequireSoftwareEntitlement == null && !(TagCreatorName?.Length > 0)
                && !(TagCreatorRegId?.Length > 0) && !(SoftwareCreatorName?.Length > 0)
                && !(SoftwareCreatorRegId?.Length > 0) && !(SoftwareLicensorName?.Length > 0)
                && !(SoftwareLicensorRegId?.Length > 0))
            {
                RaiseErrorAndStop("Atleast one property should be set.", "-1", ErrorCategory.InvalidArgument);
            }
            return true;
        }

        protected override string GetScriptDisplayName()
        {
            return "ASSoftwareTagProperties";
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            #region Validation for RegIDs
            // This runs before anything is written. RaiseErrorAndStop on a bad RegId stops the
            // update for every property, not only the invalid one.
            ValidateRegIdsAndReport();
            #endregion Validation for RegIDs
            var framework = new ApplicationFrameworkInterface(ManagedConnectionString);
            WriteProgress(new ProgressRecord(0, this.GetType().ToString(), "Setting the software tag value."));
            var property = new Dictionary<string, object>
            {
                {"RequireSoftwareEntitlement", RequireSoftwareEntitlement == null ? -1 : Convert.ToInt32(RequireSoftwareEntitlement)},
                {"TagCreatorName", TagCreatorName},
                {"TagCreatorRegId", TagCreatorRegId},
                {"SoftwareCreatorName", SoftwareCreatorName},
                {"SoftwareCreatorRegId", SoftwareCreatorRegId},
                {"SoftwareLicensorName", SoftwareLicensorName},
                {"SoftwareLicensorRegId", SoftwareLicensorRegId}
            };
            // Unset string properties are still sent, as null; how the framework treats them is up
            // to SetSoftwareTagProperties.
            bool isSuccess = framework.SetSoftwareTagProperties(PackageId, property);
            WriteObject(isSuccess);
        }

        /// <summary>
        /// Validates the regid for valid values and report against it if not valid.
        /// </summary>
        private void ValidateRegIdsAndReport()
        {
            bool isRegIdValid = true;
            StringBuilder validationErrors = new StringBuilder();
            if (TagCreatorRegId?.Length > 0 && !ValidateRegex(TagCreatorRegId))
            {
                // Each invalid field name is followed by a comma. The trailing comma is trimmed
                // when the message is built, giving, for example,
                // "TagCreatorRegId,SoftwareCreatorRegId".
                validationErrors.Append(string.Format("{0},", "TagCreatorRegId"));
                isRegIdValid = false;
            }
            if (SoftwareCreatorRegId?.Length > 0 && !ValidateRegex(SoftwareCreatorRegId))
            {
                validationErrors.Append(string.Format("{0},", "SoftwareCreatorRegId"));
                isRegIdValid = false;
            }
            if (SoftwareLicensorRegId?.Length > 0 && !ValidateRegex(SoftwareLicensorRegId))
            {
                validationErrors.Append(string.Format("{0},", "SoftwareLicensorRegId"));
                isRegIdValid = false;
            }
            if (!isRegIdValid)
                RaiseErrorAndStop(string.Format("{0} RegId(s) are not in valid format. The convention is as follows: regid.YYYY-MM.ReversedDomainName,division.", validationErrors.ToString().Trim(',')), "-1", ErrorCategory.InvalidArgument);
        }

        /// <summary>
        /// Validates the specified value agains a regex.
        /// </summary>
        /// <param name="value">The string to be validated.</param>
        /// <returns>bool if the value matched regex.</returns>
        private bool ValidateRegex(string value)
        {
            // Path-illegal characters are rejected first. Otherwise the value must be
            // regid.YYYY-MM with a month from 01 to 12, then a letters-only domain part of 2 to 63
            // characters and one or more further labels, for example "regid.2010-04.com.example".
            // The literal "unknown", in any case, is also accepted.
            return value.IndexOfAny(new[] { '\\', '/', ':', '*', '?', '<', '>', '"', '|' }) == -1 && (Regex.IsMatch(value, "^regid\\.[0-9]{4}-((0[1-9])|(1[0-2]))\\.[a-zA-Z]{2,63}(\\.[a-zA-Z0-9]([a-zA-Z0-9\\-]{0,61}[a-zA-Z0-9])?)+(,?)\\w*[^,]$") || value.Equals("unknown", StringComparison.OrdinalIgnoreCase));
        }
    }
}
