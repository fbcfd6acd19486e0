/*
 * Set-ASProperty sets one named property on a catalog package. BeginProcessing imports two
 * AdminStudio assemblies from the product install folder, EnsureMinimumParametersPassed rejects a
 * non-positive id or a blank name or value, and ProcessRecord calls
 * ApplicationInterface.SetProperty and writes its boolean result.
 */
using System.IO;
using System.Management.Automation;

using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Platform.Core;
using AdminStudio.Platform.Helpers;
using AdminStudio.Utilities;

namespace AdminStudio.PowerShellExtensions
{

    /// <summary>
    /// Sets a property of a package in the Application Catalog.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "ASProperty")]
    public class ASSetPropertyCommand : BaseCmdLet
    {
        #region Properties

        /// <summary>
        /// Gets or sets the Package Id.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true)]
        public int PackageId { get; set; }

        /// <summary>
        /// Gets or sets the PropertyName.
        /// </summary>
        [Parameter(Position = 1, Mandatory = true)]
        public string PropertyName { get; set; }

        /// <summary>
        /// Gets or sets the PropertyValue.
        /// </summary>
        [Parameter(Position = 2, Mandatory = true)]
        public string PropertyValue { get; set; }

        #endregion

        #region Cmdlet Overrides

        protected override void BeginProcessing()
        {
            // Load command per the module.
            base.BeginProcessing();

            // Importing the necessary modules.
            string productPath = RegistryHelper.GetProductLocation();

            // The path is wrapped in single quotes inside the script text, so a folder path
            // containing spaces stays one argument to Import-Module.
            this.InvokeCommand.InvokeScript("Import-Module -Name '" + Path.Combine(productPath, @"Common\AdminStudio.SCCM.Model.dll") + "'");

            this.InvokeCommand.InvokeScript("Import-Module -Name '" + Path.Combine(productPath, @"Common\AdminStudio.Utilities.dll") + "'");
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            // Zero and negative ids fail; PackageId is an int and defaults to 0 when unset.
            if (this.PackageId <= 0)
            {
                RaiseErrorAndStop("Source PackageId is needed to set properties.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }

            if (string.IsNullOrWhiteSpace(this.PropertyName))
            {
                RaiseErrorAndStop("PropertyName is needed to set properties.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }

            // A blank value is refused, so this command cannot set a property to an empty or
            // whitespace-only string.
            if (string.IsNullOrWhiteSpace(this.PropertyValue))
            {
                RaiseErrorAndStop("PropertyValue is needed to set properties.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        protected override string GetScriptDisplayName()
        {
            return "ASSetProperty";
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            bool isPropertyUpdated = false;
            // The interface is built from Settings.ConnectionString with as many leading
            // characters removed as STR_PROVIDER holds; only the length is used, so the string
            // must begin with that prefix for the rest to be a usable connection string.
            ApplicationInterface apfxInterface = new ApplicationInterface(this.Settings.ConnectionString.Substring(STR_PROVIDER.Length));
            isPropertyUpdated = apfxInterface.SetProperty(this.PackageId, this.PropertyName, this.PropertyValue);

            // A false result is written as a plain value; no error record goes with it.
            WriteObject(isPropertyUpdated);
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }

        #endregion
    }
}
