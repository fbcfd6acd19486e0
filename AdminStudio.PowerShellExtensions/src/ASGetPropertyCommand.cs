using System;
using System.IO;
using System.Management.Automation;
using AdminStudio.Platform.Core;
using AdminStudio.Utilities;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Gets data model properties of a package.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "ASProperty")]
    public class ASGetPropertyCommand : BaseCmdLet
    {
        #region Parameters

        /// <summary>
        /// Gets or sets the package identifier.
        /// </summary>
        /// <value>
        /// The package identifier.
        /// </value>
        [Parameter(Position = 0, Mandatory = true)]
        public int PackageId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the property.
        /// </summary>
        /// <value>
        /// The name of the property.
        /// </value>
        [Parameter(Position = 1, Mandatory = true)]
        public string PropertyName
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
            if (this.PackageId <= 0)
            {
                RaiseErrorAndStop("Source PackageId is needed to get properties.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }
            if (string.IsNullOrWhiteSpace(this.PropertyName))
            {
                RaiseErrorAndStop("PropertyName is needed to get properties.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        /// <summary>
        /// Gets the name of the script display.
        /// </summary>
        /// <returns></returns>
        protected override string GetScriptDisplayName()
        {
            return "ASGetProperty";
        }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            string connectionString = this.Settings.ConnectionString.Substring(STR_PROVIDER.Length);

            string receipt = new ApplicationInterface(connectionString).GetProperty(this.PackageId, this.PropertyName);
            WriteObject(receipt.Equals("Null", StringComparison.OrdinalIgnoreCase) ? string.Empty : receipt);
        }

        /// <summary>
        /// Ends the processing.
        /// </summary>
        protected override void EndProcessing()
        {
            base.EndProcessing();
        }

        #endregion
    }
}
