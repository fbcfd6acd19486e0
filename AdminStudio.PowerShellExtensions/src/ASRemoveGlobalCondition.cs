/*
 * Removes one global condition by id. BeginProcessing imports two assemblies from the product
 * install location as modules before any record is processed. ProcessRecord opens
 * ApplicationInterface with the connection string minus its provider prefix, calls
 * RemoveGlobalCondition, and writes the result with the text "Null" mapped to an empty string.
 */
using System.IO;
using System.Management.Automation;
using AdminStudio.Logger;
using AdminStudio.Platform.Core;
using AdminStudio.Platform.Properties;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider;
using DevExpress.Xpo;
using DevExpress.Xpo.DB.Exceptions;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// This command will be used to remove a global condition.
    /// </summary>
    [Cmdlet(VerbsCommon.Remove, "ASGlobalCondition")]
    public class ASRemoveGlobalCondition : BaseCmdLet
    {
        /// <summary>
        /// Gets or sets the global condition Id of the global condition to be removed.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true)]
        public int GlobalConditionId { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();

            // The product location read from the registry is the base folder for both module
            // paths, for example <location>\Common\AdminStudio.SCCM.Model.dll.
            string productLocation = RegistryHelper.GetProductLocation();

            InvokeCommand.InvokeScript("Import-Module -Name '" + Path.Combine(productLocation, "Common\\AdminStudio.SCCM.Model.dll") + "'");
            InvokeCommand.InvokeScript("Import-Module -Name '" + Path.Combine(productLocation, "Common\\AdminStudio.Utilities.dll") + "'");
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            // Ids of zero or below are rejected; zero is also the value when no id is bound.
            if (GlobalConditionId <= 0)
            {
                RaiseErrorAndStop("Invalid GlobalConditionId.", "Invalid_GlobalConditionId", ErrorCategory.InvalidArgument);
            }
            return true;
        }

        protected override string GetScriptDisplayName()
        {
            return "ASRemoveGlobalCondition";
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // Substring drops the first STR_PROVIDER.Length characters, so the connection string
            // must be at least that long, or Substring throws ArgumentOutOfRangeException.
            ApplicationInterface framework = new ApplicationInterface(Settings.ConnectionString.Substring(STR_PROVIDER.Length));
            var result = framework.RemoveGlobalCondition(GlobalConditionId);
            // "Null", "NULL" and "null" all become an empty string, and any other result text is
            // written unchanged.
            WriteObject(result.Equals("Null", System.StringComparison.OrdinalIgnoreCase) ? string.Empty : result);
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }
    }
}
