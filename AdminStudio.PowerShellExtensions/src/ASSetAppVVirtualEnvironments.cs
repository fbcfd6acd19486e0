using System;
using System.IO;
using System.Management.Automation;
using AdminStudio.Utilities;
using AdminStudio.Platform.Core;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Sets App-V Server Environment Commands.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "ASAppVVirtualEnvironments")]
    public class ASSetAppVVirtualEnvironments : BaseCmdLet
    {
        #region Parameters

        /// <summary>
        /// Gets or sets the XML path.
        /// </summary>
        /// <value>
        /// The XML path.
        /// </value>
        [Parameter(Position = 0, Mandatory = true)]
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
            // The same model and utility assemblies are imported here as in the other Set
            // commands.
            InvokeCommand.InvokeScript("Import-Module -Name '" + System.IO.Path.Combine(prodLocation, @"Common\AdminStudio.SCCM.Model.dll") + "'");
            InvokeCommand.InvokeScript("Import-Module -Name '" + System.IO.Path.Combine(prodLocation, @"Common\AdminStudio.Utilities.dll") + "'");
        }

        /// <summary>
        /// Ensures the minimum parameters passed.
        /// </summary>
        /// <returns></returns>
        protected override bool EnsureMinimumParametersPassed()
        {
            // Only a path to an existing file is accepted, since SetAppVServerEnvironment is given
            // the path rather than the content.
            if (string.IsNullOrWhiteSpace(this.XmlPath) || !File.Exists(this.XmlPath))
            {
                RaiseErrorAndStop("Valid XmlPath is needed to to set AppVVirtualEnvironment.", "Xml Missing", ErrorCategory.InvalidArgument);
            }
            return true;
        }

        /// <summary>
        /// Gets the name of the script display.
        /// </summary>
        /// <returns></returns>
        protected override string GetScriptDisplayName()
        {
            return "ASSetAppVVirtualEnvironments";
        }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // The STR_PROVIDER prefix is removed from the settings connection string before it is
            // handed to ApplicationInterface.
            string connectionString = this.Settings.ConnectionString.Substring(STR_PROVIDER.Length);

            string receipt = new ApplicationInterface(connectionString).SetAppVServerEnvironment(this.XmlPath);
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
