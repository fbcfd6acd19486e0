/*
 * Writes the global condition data returned by ApplicationInterface. Before processing, the two
 * helper assemblies are imported from the product's Common folder. There are no parameters, so the
 * check always returns true. Each record strips the provider prefix from the stored connection
 * string, runs the query and writes a literal "Null" reply as an empty string.
 */
using System;
using System.Management.Automation;
using System.IO;

using AdminStudio.Platform.Core;
using AdminStudio.Utilities;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Get, "ASGlobalCondition")]
    public class ASGetGlobalCondition : BaseCmdLet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();

            // Load required DLL
            string productLocation = RegistryHelper.GetProductLocation();
            // These imports run once per invocation, before ProcessRecord queries the data.
            InvokeCommand.InvokeScript(@"Import-Module -Name '" + Path.Combine(productLocation, @"Common\AdminStudio.SCCM.Model.dll") + "'");
            InvokeCommand.InvokeScript(@"Import-Module -Name '" + Path.Combine(productLocation, @"Common\AdminStudio.Utilities.dll") + "'");
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            return true;
        }

        protected override string GetScriptDisplayName()
        {
            return "ASGetGlobalCondition";
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // This removes as many leading characters as STR_PROVIDER has before the connection
            // string is handed on.
            string connectionString = Settings.ConnectionString.Substring(STR_PROVIDER.Length);

            ApplicationInterface aplicationInterface = new ApplicationInterface(connectionString);

            string globalCondition = aplicationInterface.GetGlobalCondition();

            // A reply of "Null" in any case is written as an empty string.
            WriteObject(globalCondition.Equals("Null", StringComparison.OrdinalIgnoreCase) ? String.Empty : globalCondition);
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }
    }
}
