/*
 * Reads a single distribution property of a package through a named system connection and writes
 * the value as returned. BeginProcessing imports the two helper assemblies from the product's
 * Common folder. The parameter check requires a positive package id and non-blank property and
 * connection names. ProcessRecord strips the provider prefix from the stored connection string,
 * shows a progress record and asks the framework client for the value. Unlike the string getters
 * that use ApplicationInterface, this cmdlet does not turn a "Null" reply into an empty string.
 */
using System;
using System.IO;
using System.Management.Automation;

using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Services.Client;
using AdminStudio.Utilities;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Get, "ASDistributionProperty")]
    public class ASGetDistributionPropertyCommand : BaseCmdLet
    {
        [Parameter(Position = 0, Mandatory = true)]
        public int PackageId { set; get; }

        [Parameter(Position = 1, Mandatory = true)]
        public string SystemConnectionName { set; get; }

        [Parameter(Position = 2, Mandatory = true)]
        public string PropertyName { set; get; }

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
            // The three checks run in order: package id, then property name, then connection name.
            if (PackageId <= 0)
            {
                RaiseErrorAndStop("Source PackageId is needed to get properties.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }

            // IsNullOrWhiteSpace rejects a property name made only of spaces, such as "  ", as
            // well as null and "".
            if (String.IsNullOrWhiteSpace(PropertyName))
            {
                RaiseErrorAndStop("PropertyName is needed to get properties.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }

            if (String.IsNullOrWhiteSpace(SystemConnectionName))
            {
                RaiseErrorAndStop("Plugin ID is needed to get properties.", "Source_PluginId_Missing", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        protected override string GetScriptDisplayName()
        {
            return "ASDistributionProperty";
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // This strips the STR_PROVIDER prefix by length before the framework client is built
            // from the remainder.
            string connectionString = Settings.ConnectionString.Substring(STR_PROVIDER.Length);

            WriteProgress(new ProgressRecord(0, GetScriptDisplayName(), "Getting the property details"));

            ApplicationFrameworkInterface applicationFramework = new ApplicationFrameworkInterface(connectionString);

            // The connection is passed by name, not by id, and the returned string goes to the
            // pipeline unchanged.
            string data = applicationFramework.GetDistributionProperty(SystemConnectionName, PackageId, PropertyName);

            WriteObject(data);
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }
    }
}
