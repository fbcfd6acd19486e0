/*
 * Writes the package installer settings of one package as the string returned by
 * ApplicationInterface.GetPkgInstallerSettings. BeginProcessing imports the two helper assemblies
 * from the product's Common folder, and the parameter check requires a positive id. Each record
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
    [Cmdlet(VerbsCommon.Get, "ASPkgInstallerChoices")]
    public class ASGetPkgInstallerChoices : BaseCmdLet
    {
        [Parameter(Position = 0, Mandatory = true)]
        public Int32 PackageId { get; set; }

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
            // Zero and negative ids are rejected before any query is made.
            if (PackageId <= 0)
            {
                RaiseErrorAndStop("Source PackageId is required to get Pkg Installer Choices.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        protected override string GetScriptDisplayName()
        {
            return "ASPkgInstallerChoices";
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // This drops as many leading characters as STR_PROVIDER has, and ApplicationInterface
            // is built from the remainder.
            string connectionString = Settings.ConnectionString.Substring(STR_PROVIDER.Length);

            ApplicationInterface aplicationInterface = new ApplicationInterface(connectionString);

            string pkgInstallerChoices = aplicationInterface.GetPkgInstallerSettings(PackageId);

            // A "Null" reply, compared without regard to case, becomes an empty string.
            WriteObject(pkgInstallerChoices.Equals("Null", StringComparison.OrdinalIgnoreCase) ? String.Empty : pkgInstallerChoices);
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }
    }
}
