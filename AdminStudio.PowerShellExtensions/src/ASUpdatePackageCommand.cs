/*
 * Implements Invoke-ASUpdatePackage, which asks the application framework to run a plugin upgrade
 * on one catalog package. ProcessRecord starts UpdatePackage through LaunchWorkerThread and blocks
 * in PumpMessagesAndWait. Meanwhile the worker submits the upgrade, requests status updates for
 * the returned requests, and waits for them. The outcome is then read from LastReceipt and
 * LastMessage. A failed receipt becomes an error record, a non-empty message becomes a success
 * line, and anything else becomes a note that the request was invalid.
 */
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Services.Client;
using AdminStudio.Utilities.PluginHelpers;
using System;
using System.ComponentModel;
using System.Management.Automation;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsLifecycle.Invoke, "ASUpdatePackage", SupportsShouldProcess = true)]
    public class ASUpdatePackageCommand : BaseCmdLet
    {
        #region Parameters
        [Parameter(Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Package that needs to be updated as part of the Plugin Upgrade", Mandatory = true)]
        public int PackageId { get; set; }

        [Parameter(Position = 1, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "This parameter mentions the type of the update", Mandatory = false)]
        [ValidateSet("FeatureUpdate", "CommandlineUpdate")]
        public string UpdateType { get; set; }
        #endregion

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            try
            {
                WriteProgress(new ProgressRecord(0, "Begin package update to ", GetScriptDisplayName()));

                LaunchWorkerThread(UpdatePackage);

                PumpMessagesAndWait(150);

                // State is "Failed"
                if (LastReceipt != null && LastReceipt.State == TransactionState.Failed)
                {
                    // The last message becomes the text of the exception inside a non-terminating
                    // error.
                    WriteError(new ErrorRecord(new Exception(LastMessage), "-1", ErrorCategory.InvalidResult, null));
                }
                //State is "completed".
                else
                {
                    // A null or empty LastMessage is reported as an invalid request rather than as
                    // success, even when the receipt did not fail.
                    if (LastMessage?.Length > 0)
                    {
                        WriteObject($"Command for package \"{LastReceipt?.FileName}\" executed successfully. For more information see the logs.");
                    }
                    else
                    {
                        WriteObject("Request invalid. This could indicate that either the package is updated earlier or it is not a valid package.");
                    }
                }
            }
            catch (Exception exc)
            {
                // Reported and then rethrown, so the exception also terminates the cmdlet.
                WriteError(new ErrorRecord(exc, "-1", ErrorCategory.InvalidOperation, null));
                throw;
            }
        }

        private void UpdatePackage(object sender, DoWorkEventArgs e)
        {
            ASUpdatePackageCommand baseCmdLet = (ASUpdatePackageCommand)e.Argument;

            try
            {
                ApplicationFrameworkInterface applicationFramework = new ApplicationFrameworkInterface(ManagedConnectionString);

                // UpdateType defaults to FeatureUpdate when not passed; ValidateSet limits
                // supplied values to the two listed names.
                IUpgradeData upgradeData = new UpgradeData
                {
                    PackageId = PackageId,
                    UpgradeType = UpdateType == null ? "FeatureUpdate" : UpdateType
                };

                var updatedRequests = applicationFramework.InvokePluginUpgrade(ManagedConnectionString, upgradeData);
                // An empty request list returns at once, without requesting status updates or
                // waiting.
                if (updatedRequests?.Count == 0)
                { 
                    return;
                }

                RequestStatusUpdates(updatedRequests);

                WaitForRequestToComplete();
            }
            catch (Exception exc)
            {
                // The error is queued as a progress item before being rethrown on the worker.
                baseCmdLet._progressItems.Enqueue(new ProgressItem("Error executing package update", exc));
                throw;
            }
        }

        /// <summary>
        /// All checks are left to parameter binding: PackageId is mandatory and UpdateType is
        /// limited by its ValidateSet.
        /// </summary>
        protected override bool EnsureMinimumParametersPassed()
        {
            return true;
        }

        protected override string GetScriptDisplayName()
        {
            return "ASUpdatePackage";
        }
    }
}
