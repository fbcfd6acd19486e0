using System;
using System.Management.Automation;
using System.IO;
using AdminStudio.Utilities;
using AdminStudio.Platform.Core;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Sets the PKG Installer Choices Using XmlPath.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "ASPkgInstallerChoices")]
    public class ASSetPkgInstallerSettings : BaseCmdLet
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
        /// Gets or sets the XML path.
        /// </summary>
        /// <value>
        /// The XML path.
        /// </value>
        [Parameter(Position = 1, Mandatory = true)]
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
            // PackageId must be positive, because an unbound int stays at zero.
            if (PackageId <= 0)
            {
                RaiseErrorAndStop("Source PackageId is required to set Pkg Installer Choices.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }

            // Only emptiness is checked. Unlike the AppModelData command, the file's existence is
            // not tested before the path is passed on.
            if (string.IsNullOrWhiteSpace(XmlPath))
            {
                RaiseErrorAndStop("Parameter 'XmlPath' is required to set Pkg Installer Choices.", "Source_XmlPath_Missing", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        /// <summary>
        /// Gets the name of the script display.
        /// </summary>
        /// <returns></returns>
        protected override string GetScriptDisplayName()
        {
            return "ASSetPkgInstallerSettings";
        }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // The STR_PROVIDER prefix is removed from the settings connection string.
            string connectionString = this.Settings.ConnectionString.Substring(STR_PROVIDER.Length);

            string receipt = new ApplicationInterface(connectionString).SetPkgInstallerSettings(this.PackageId, this.XmlPath);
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
