/*
 * Writes the dependency or supersedence references of one package as the string returned by
 * ApplicationInterface.GetReferences. BeginProcessing imports the two helper assemblies from the
 * product's Common folder. The check requires a positive id and a relation type. Each record
 * strips the provider prefix from the stored connection string, runs the query and writes a
 * literal "Null" reply as an empty string.
 */
using System;
using System.Management.Automation;
using System.IO;

using AdminStudio.Platform.Core;
using AdminStudio.Utilities;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Get, "ASReferences")]
    public class ASGetReferences : BaseCmdLet
    {
        [Parameter(Position = 0, Mandatory = true)]
        public Int32 PackageId { get; set; }

        [Parameter(Position = 1, Mandatory = true)]
        [ValidateSet("Dependency", "Supercedence")]
        public string RelationType { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();

            // Load required DLL
            string productLocation = RegistryHelper.GetProductLocation();
            InvokeCommand.InvokeScript(@"Import-Module -Name '" + Path.Combine(productLocation, @"Common\AdminStudio.SCCM.Model.dll") + "'");
            InvokeCommand.InvokeScript(@"Import-Module -Name '" + Path.Combine(productLocation, @"Common\AdminStudio.Utilities.dll") + "'");
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            // The id check runs first, and the relation type is checked only after it.
            if (PackageId <= 0)
            {
                RaiseErrorAndStop("Source PackageId is required to get reference details.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }

            if (String.IsNullOrWhiteSpace(RelationType))
            {
                RaiseErrorAndStop("Source RelationType is required to get reference details.", "Source_RelationType_Missing", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        protected override string GetScriptDisplayName()
        {
            return "ASGetReferences";
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // This drops as many leading characters as STR_PROVIDER has from the stored connection
            // string.
            string connectionString = Settings.ConnectionString.Substring(STR_PROVIDER.Length);

            ApplicationInterface aplicationInterface = new ApplicationInterface(connectionString);

            string referenceSettings = aplicationInterface.GetReferences(PackageId, RelationType);

            // A "Null" reply in any case is written as an empty string.
            WriteObject(referenceSettings.Equals("Null", StringComparison.OrdinalIgnoreCase) ? String.Empty : referenceSettings);
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }
    }
}
