using System;
using System.IO;
using System.Management.Automation;
using AdminStudio.Platform.Core;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;
using DevExpress.Xpo;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// This command will be used to remove app model specific data from a msi or msix package in appcat.
    /// </summary>
    [Cmdlet(VerbsCommon.Remove, "ASAppModelData")]
    public class ASRemoveAppModelData : BaseCmdLet
    {
        /// <summary>
        /// Gets or sets the PackageId of the source package.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true)]
        public int PackageId { get; set; }

        /// <summary>
        /// Gets or sets the Type of app model data.
        /// </summary>
        [Parameter(Position = 1, Mandatory = true)]
        [ValidateSet("DetectionMethod", "Supercedence", "Dependency", "ReturnCode", "Requirement")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the Id of the Type of app model data.
        /// </summary>
        [Parameter(Position = 2, Mandatory = true)]
        public int Id { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();

            string productLocation = RegistryHelper.GetProductLocation();

            // The model and utility assemblies are loaded from the product folder into the session
            // before any record is processed.
            InvokeCommand.InvokeScript("Import-Module -Name '" + Path.Combine(productLocation, "Common\\AdminStudio.SCCM.Model.dll") + "'");
            InvokeCommand.InvokeScript("Import-Module -Name '" + Path.Combine(productLocation, "Common\\AdminStudio.Utilities.dll") + "'");
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            if (PackageId <= 0)
            {
                RaiseErrorAndStop("Source PackageId is needed to remove AppModel data.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }
            if (string.IsNullOrWhiteSpace(Type))
            {
                RaiseErrorAndStop("Type is needed to remove AppModel data.", "Source_Type_Missing", ErrorCategory.InvalidArgument);
            }
            if (Id <= 0)
            {
                RaiseErrorAndStop("Id is needed to remove AppModel data.", "Source_Id_Missing", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        protected override string GetScriptDisplayName()
        {
            return "ASRemoveAppModelData";
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // The provider prefix is stripped from the connection string before it is passed to
            // ApplicationInterface.
            ApplicationInterface framework = new ApplicationInterface(Settings.ConnectionString.Substring(STR_PROVIDER.Length));
            var result = framework.RemoveAppModelData(Type, PackageId, Id);
            // A result of "Null", in any case, is written as an empty string; any other text is
            // written unchanged.
            WriteObject(result.Equals("Null", StringComparison.OrdinalIgnoreCase) ? string.Empty : result);
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }
    }
}
