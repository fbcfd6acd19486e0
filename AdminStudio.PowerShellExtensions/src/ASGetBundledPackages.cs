/*
 * Writes the bundled-package data of one package as the string returned by ApplicationInterface.
 * BeginProcessing imports the SCCM model and utilities assemblies from the product's Common
 * folder. The parameter check requires a positive id. Each record strips the provider prefix from
 * the stored connection string before querying, and a literal "Null" reply is turned into an empty
 * string.
 */
using System;
using System.Management.Automation;
using System.IO;

using AdminStudio.Platform.Core;
using AdminStudio.Utilities;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Get, "ASBundledPackages")]
    public class ASGetBundledPackages : BaseCmdLet
    {
        [Parameter(Position = 0, Mandatory = true)]
        public int PackageId { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();

            // Load required DLL
            string productLocation = RegistryHelper.GetProductLocation();
            // Both imports run once before the first record, so every pipeline input uses
            // assemblies that are already loaded.
            InvokeCommand.InvokeScript(@"Import-Module -Name '" + Path.Combine(productLocation, @"Common\AdminStudio.SCCM.Model.dll") + "'");
            InvokeCommand.InvokeScript(@"Import-Module -Name '" + Path.Combine(productLocation, @"Common\AdminStudio.Utilities.dll") + "'");
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            if (PackageId <= 0)
            {
                RaiseErrorAndStop("Source PackageId is required to get bundled packages details.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        protected override string GetScriptDisplayName()
        {
            return "ASGetBundledPackages";
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // This drops as many leading characters as STR_PROVIDER has, leaving the rest of the
            // stored connection string for ApplicationInterface.
            string connectionString = Settings.ConnectionString.Substring(STR_PROVIDER.Length);

            ApplicationInterface aplicationInterface = new ApplicationInterface(connectionString);

            string bundledPackages = aplicationInterface.GetBundledPackages(PackageId);

            // A "Null" reply, compared without regard to case, becomes an empty string on the
            // pipeline.
            WriteObject(bundledPackages.Equals("Null", StringComparison.OrdinalIgnoreCase) ? String.Empty : bundledPackages);
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }
    }
}
