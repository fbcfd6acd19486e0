/*
 * Cmdlet that upgrades the legacy App-V packages of one catalog group to App-V 5 and re-imports
 * them through AppVHelper. ProcessRecord first checks that PowerShell 3 and then App-V 5 are
 * installed, stopping at the first missing prerequisite, and only then runs the bulk upgrade. In
 * every outcome the text gathered in AppVHelper.ErrorString is returned inside one result string.
 * Success and failed prerequisites therefore both arrive as pipeline output rather than error
 * records; only a thrown exception goes through RaiseErrorAndStop.
 */
using AdminStudio.DeploymentTypeHelpers;
using AdminStudio.PowerShellExtensions.Core;
using System;
using System.Management.Automation;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsLifecycle.Invoke, "ASAppVBulkUpgrade")]
    public class ASAppVBulkUpgrade : BaseCmdLet
    {
        /// <summary>
        /// Arguments required for the script.
        /// </summary>
        #region Script Arguments


        /// <summary>
        /// The group ID of the application group containing packages which should be
        /// upgraded using powershell. 
        /// </summary>
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true,
            ValueFromPipelineByPropertyName = true, HelpMessage = "Specifies the GroupId of the group containing legacy App-V packages in the catalog.")]
        public Int32 GroupID { get; set; }

        /// <summary>
        /// The comments which should be included with the upgraded package.
        /// </summary>
        [Parameter(Position = 1, Mandatory = false, ValueFromPipeline = true,
            ValueFromPipelineByPropertyName = true, HelpMessage = "Specifies the comments to go with the upgraded package.")]
        public string UpgradeComments { get; set; }

        #endregion

        #region Base Command Overrides
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        /// <summary>
        /// No extra checks. GroupID is mandatory and typed Int32, so PowerShell parameter binding
        /// already rejects a missing or non-numeric value.
        /// </summary>
        protected override bool EnsureMinimumParametersPassed()
        {
            return true;
        }

        protected override string GetScriptDisplayName()
        {
            return "ASAppVBulkUpgrade";
        }

        protected override void ProcessRecord()
        {
            string p_returnString = string.Empty;
            AppVHelper app = new AppVHelper();

            try {
                // The prerequisites are tested in order. The first one missing fills
                // p_returnString with the helper's ErrorString, and the upgrade is skipped.
                if (app.IsPowerShell3Installed() == false)
                        p_returnString = "Failed! Detailed error message:" + System.Environment.NewLine + app.ErrorString;
                else if (app.IsAppV5Installed() == false)
                    p_returnString = "Failed! Detailed error message:" + System.Environment.NewLine + app.ErrorString;
                else
                {
                    // Passes ConnectionString, not ManagedConnectionString, to the helper. The
                    // per-package status report comes back through app.ErrorString rather than a
                    // return value.
                    app.BulkUpgradeAppV4xTo5AndReimport(GroupID, UpgradeComments, this.ConnectionString);
                    p_returnString = "Upgrade performed, detailed status report:" + System.Environment.NewLine + app.ErrorString;
                }
            }
            catch (Exception exc)
            {
                // Any exception, whether from the checks or from the upgrade itself, is reported
                // with error id Invalid_pkg_id and category InvalidArgument.
                this.RaiseErrorAndStop(exc.Message, "Invalid_pkg_id", System.Management.Automation.ErrorCategory.InvalidArgument);
            }

            WriteObject(p_returnString);
        }

        #endregion

    }
}
