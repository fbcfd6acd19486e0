using System;
using System.IO;
using System.Management.Automation;
using AdminStudio.Utilities;
using AdminStudio.Platform.Core;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Adds a Global Condition to SCCM using XmlPath.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "ASGlobalCondition")]
    public class ASAddGlobalCondition : BaseCmdLet
    {
        #region Parameters

        /// <summary>
        /// Gets or sets the XML path.
        /// </summary>
        /// <value>
        /// The XML path.
        /// </value>
        [Parameter(Position = 1, Mandatory = true, HelpMessage = "XML path for adding a global condition")]
        public string XmlPath
        {
            get;
            set;
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Begins the processing.
        /// </summary>
        protected override void BeginProcessing()
        {
            base.BeginProcessing();

            string prodLocation = RegistryHelper.GetProductLocation();
            InvokeCommand.InvokeScript("Import-Module -Name '" + System.IO.Path.Combine(prodLocation, @"Common\AdminStudio.SCCM.Model.dll") + "'");
            InvokeCommand.InvokeScript("Import-Module -Name '" + System.IO.Path.Combine(prodLocation, @"Common\AdminStudio.Utilities.dll") + "'");
        }

        /// <summary>
        /// Ensures the minimum parameters passed.
        /// </summary>
        /// <returns></returns>
        protected override bool EnsureMinimumParametersPassed()
        {
            // The file must exist before its path is passed to SetGlobalCondition.
            if (string.IsNullOrWhiteSpace(XmlPath) || !File.Exists(XmlPath))
            {
                RaiseErrorAndStop("Valid XmlPath is needed to to set AppModelData.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }
            return true;
        }

        /// <summary>
        /// Gets the name of the script display.
        /// </summary>
        /// <returns></returns>
        protected override string GetScriptDisplayName()
        {
            return "ASGlobalCondition";
        }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // The STR_PROVIDER prefix is removed from the settings connection string.
            string connectionString = this.Settings.ConnectionString.Substring(STR_PROVIDER.Length);

            string receipt = new ApplicationInterface(connectionString).SetGlobalCondition(this.XmlPath);
            // A "Null" receipt in any casing is written as an empty string.
            WriteObject(receipt.Equals("Null", StringComparison.OrdinalIgnoreCase) ? string.Empty : receipt);
        }

        #endregion
    }
}
