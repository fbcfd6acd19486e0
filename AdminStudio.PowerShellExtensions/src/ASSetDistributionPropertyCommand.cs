using System.IO;
using System.Management.Automation;
using AdminStudio.Services.Client;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Sets Distribution Property Command.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "ASDistributionProperty")]
    public class ASSetDistributionPropertyCommand : BaseCmdLet
    {
        #region Parameters

        /// <summary>
        /// Gets or sets the name of the system connection.
        /// </summary>
        /// <value>
        /// The name of the system connection.
        /// </value>
        [Parameter(Position = 0, Mandatory = true)]
        public string SystemConnectionName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the package identifier.
        /// </summary>
        /// <value>
        /// The package identifier.
        /// </value>
        [Parameter(Position = 1, Mandatory = true)]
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
        [Parameter(Position = 2, Mandatory = true)]
        public string PropertyName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        /// <value>
        /// The property value.
        /// </value>
        [Parameter(Position = 3, Mandatory = true)]
        public string PropertyValue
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
            // PackageId must be positive. Zero is what an unbound int leaves behind.
            if (this.PackageId <= 0)
            {
                RaiseErrorAndStop("Source PackageId is needed to Set properties.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }
            // Only the name is checked for content, so PropertyValue may be empty or whitespace
            // and is passed through as it is.
            if (string.IsNullOrWhiteSpace(this.PropertyName))
            {
                RaiseErrorAndStop("PropertyName is needed to Set properties.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }
            // SystemConnectionName is checked last, so when several parameters are missing only
            // the first failing check is reported.
            if (string.IsNullOrWhiteSpace(this.SystemConnectionName))
            {
                RaiseErrorAndStop("Plugin ID is needed to Set properties.", "Source_PluginId_Missing", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        /// <summary>
        /// Gets the name of the script display.
        /// </summary>
        /// <returns></returns>
        protected override string GetScriptDisplayName()
        {
            return "ASDistributionProperty";
        }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // This takes the raw settings connection string minus its provider prefix, unlike the
            // commands that use ManagedConnectionString.
            string connectionString = this.Settings.ConnectionString.Substring(STR_PROVIDER.Length);

            WriteProgress(new ProgressRecord(0, GetScriptDisplayName(), "Setting the property details"));

            // The boolean returned by SetDistributionProperty is written to the pipeline as it
            // comes back.
            bool result = new ApplicationFrameworkInterface(connectionString).SetDistributionProperty(this.SystemConnectionName, this.PackageId, this.PropertyName, this.PropertyValue);
            WriteObject(result);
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
