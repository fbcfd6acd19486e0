/*
 * Returns one kind of application model data for a package as the string produced by
 * ApplicationInterface. Before any record is processed, the two helper assemblies are imported
 * from the product's Common folder. Each record then strips the provider prefix from the stored
 * connection string, queries the data for the chosen Type and package, and writes the result. A
 * literal "Null" reply is written as an empty string.
 */
using System;
using System.IO;
using System.Management.Automation;

using AdminStudio.Platform.Core;
using AdminStudio.Utilities;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Get, "ASAppModelData")]
    public class ASGetAppModelData : BaseCmdLet
    {
        [Parameter(Position = 0, Mandatory = true)]
        public int PackageId { get; set; }

        [Parameter(Position = 1, Mandatory = true)]
        [ValidateSet("DetectionMethod", "Supercedence", "Dependency", "ReturnCode", "Requirement")]
        public string Type { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();

            // Load required DLL
            string productLocation = RegistryHelper.GetProductLocation();
            // This runs once per invocation, before any ProcessRecord call. The relative Common
            // path is appended to the product location read through RegistryHelper, so a location
            // of C:\AS gives C:\AS\Common\AdminStudio.SCCM.Model.dll.
            InvokeCommand.InvokeScript(@"Import-Module -Name '" + Path.Combine(productLocation, @"Common\AdminStudio.SCCM.Model.dll") + "'");
            InvokeCommand.InvokeScript(@"Import-Module -Name '" + Path.Combine(productLocation, @"Common\AdminStudio.Utilities.dll") + "'");
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            if (PackageId <= 0)
            {
                RaiseErrorAndStop("Source PackageId is needed to get properties.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }

            if (String.IsNullOrWhiteSpace(Type))
            {
                RaiseErrorAndStop("Type is needed to get properties.", "Source_Type_Missing", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        protected override string GetScriptDisplayName()
        {
            return "ASGetAppModelDataData";
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // This drops as many leading characters as STR_PROVIDER has. Substring throws if the
            // stored connection string is shorter than that prefix.
            string connectionString = Settings.ConnectionString.Substring(STR_PROVIDER.Length);

            ApplicationInterface aplicationInterface = new ApplicationInterface(connectionString);

            string appModelData = aplicationInterface.GetAppModelData(Type, PackageId);

            // A reply of "Null" in any letter case is written as an empty string; any other reply
            // is written unchanged.
            WriteObject(appModelData.Equals("Null", StringComparison.OrdinalIgnoreCase) ? String.Empty : appModelData);
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }
    }
}
