using System;
using System.IO;
using System.Management.Automation;
using AdminStudio.Utilities;
using AdminStudio.Platform.Core;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Sets AppModelData Commands.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "ASAppModelData")]
    public class ASSetAppModelData : BaseCmdLet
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
        /// Gets or sets the type of the AppModelData.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [Parameter(Position = 1, Mandatory = true)]
        [ValidateSet("DetectionMethod", "Supercedence", "Dependency", "ReturnCode", "Requirement")]
        public string Type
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
        [Parameter(Position = 2, Mandatory = true)]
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

            // The model and utility assemblies are imported into the session before any record is
            // processed, so later pipeline stages can use their types.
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
            // An int parameter defaults to zero when unbound, so zero and negative ids are both
            // rejected here.
            if (this.PackageId <= 0)
            {
                RaiseErrorAndStop("Source PackageId is needed to set AppModelData.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }
            if (string.IsNullOrWhiteSpace(this.Type))
            {
                RaiseErrorAndStop("Type is needed to to set AppModelData.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }
            // The file must exist locally before the call, because only the path is handed on to
            // SetAppModelData.
            if (string.IsNullOrWhiteSpace(this.XmlPath) || !File.Exists(this.XmlPath))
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
            return "ASSetAppModelData";
        }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // The settings connection string starts with the STR_PROVIDER prefix; stripping its
            // length leaves the bare string. For example, a 10-character prefix on a 60-character
            // value leaves 50 characters.
            string connectionString = this.Settings.ConnectionString.Substring(STR_PROVIDER.Length);

            string receipt = new ApplicationInterface(connectionString).SetAppModelData(this.PackageId, this.Type, this.XmlPath);
            // A receipt of "Null" in any casing is written as an empty string, so callers test for
            // empty rather than for that literal text.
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
