/*
 * Writes the FSG connection string held by the product, after importing the two helper assemblies
 * from the product's Common folder. The cmdlet takes no parameters, so its check always passes.
 * Each record strips the provider prefix from the stored connection string, queries
 * ApplicationInterface, and writes a literal "Null" reply as an empty string.
 */
using System;
using System.Management.Automation;
using System.IO;

using AdminStudio.Platform.Core;
using AdminStudio.Utilities;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Get, "ASFSGConnection")]
    public class ASGetFSGConnection : BaseCmdLet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();

            // Load required DLL
            string productLocation = RegistryHelper.GetProductLocation();
            // The assemblies load once in BeginProcessing, before the query in ProcessRecord.
            InvokeCommand.InvokeScript(@"Import-Module -Name '" + Path.Combine(productLocation, @"Common\AdminStudio.SCCM.Model.dll") + "'");
            InvokeCommand.InvokeScript(@"Import-Module -Name '" + Path.Combine(productLocation, @"Common\AdminStudio.Utilities.dll") + "'");
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            return true;
        }

        protected override string GetScriptDisplayName()
        {
            return "ASGetFSGConnection";
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // This drops as many leading characters as STR_PROVIDER has from the stored connection
            // string.
            string connectionString = Settings.ConnectionString.Substring(STR_PROVIDER.Length);

            ApplicationInterface aplicationInterface = new ApplicationInterface(connectionString);

            string fsgConnection = aplicationInterface.GetFSGConnection();

            // A "Null" reply, compared without regard to case, becomes an empty string.
            WriteObject(fsgConnection.Equals("Null", StringComparison.OrdinalIgnoreCase) ? String.Empty : fsgConnection);
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }
    }
}
