using System;
using System.IO;
using System.Management.Automation;
using AdminStudio.Platform.Core;
using AdminStudio.Utilities;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Sets Plugin Options.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "ASPluginOptions")]
    public class ASSetPluginOptions : BaseCmdLet
    {
        #region Parameters

        /// <summary>
        /// Gets or sets the plugin identifier.
        /// </summary>
        /// <value>
        /// The plugin identifier.
        /// </value>
        [Parameter(Position = 0, Mandatory = true)]
        public string PluginId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the plugin property.
        /// </summary>
        /// <value>
        /// The property.
        /// </value>
        [Parameter(Position = 1, Mandatory = true)]
        public string Property
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [Parameter(Position = 2, Mandatory = true)]
        public string Value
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
            // PluginId is a string here, so it is checked for content rather than for a positive
            // value.
            if (string.IsNullOrWhiteSpace(this.PluginId))
            {
                RaiseErrorAndStop("Parameter 'PluginId' is required to set Plugin Options.", "Source_PluginId_Missing", ErrorCategory.InvalidArgument);
            }
            if (string.IsNullOrWhiteSpace(this.Property))
            {
                RaiseErrorAndStop("Parameter 'Property' is required to set Plugin Options.", "Source_Property_Missing", ErrorCategory.InvalidArgument);
            }
            // An empty or whitespace Value is rejected, so a plugin option cannot be set to blank
            // through this command.
            if (string.IsNullOrWhiteSpace(this.Value))
            {
                RaiseErrorAndStop("Parameter 'Value' is required to set Plugin Options.", "Source_Value_Missing", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        /// <summary>
        /// Gets the name of the script display.
        /// </summary>
        /// <returns></returns>
        protected override string GetScriptDisplayName()
        {
            return "ASSetPluginOptions";
        }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // The STR_PROVIDER prefix is removed from the settings connection string.
            string connectionString = this.Settings.ConnectionString.Substring(STR_PROVIDER.Length);

            string receipt = new ApplicationInterface(connectionString).ASSetPluginOptions(PluginId, Property, Value);
            // A "Null" receipt in any casing is written as an empty string.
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
