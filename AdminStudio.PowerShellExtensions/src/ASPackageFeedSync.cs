/*
 * Requests a full catalog sync with no parameters. A worker thread sends a request through
 * ApplicationFrameworkInterface, passes the returned messages to RequestStatusUpdates and waits
 * for completion. ProcessRecord then reports a failed LastReceipt as an error and otherwise writes
 * LastMessage.
 */
using System;
using System.Management.Automation;
using System.ComponentModel;
using AdminStudio.PackageEditor;
using AdminStudio.Platform.Core;
using AdminStudio.Services.Client;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.ApplicationFramework.Shared.Enumerations;


namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Synchronize AdminStudio configuration with Package Feed. Which will subscribe, download latest catalog metadata files and update package history and etc.
    /// </summary>
    [Cmdlet(VerbsLifecycle.Invoke, "ASPackageFeedSync")]
    public class ASPackageFeedSync : PackageFeedBaseCmdLet
    {
        protected override string GetScriptDisplayName()
        {
            return "ASPackageFeedSync";
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            // No parameters are needed for this cmdlet.
            return true;
        }

        protected override void ProcessRecord()
        {
            try
            {
                // The worker thread runs PerformPackageFeedSync.
                LaunchWorkerThread(PerformPackageFeedSync);
                PumpMessagesAndWait(150);

                // A null receipt is not treated as failure, so it falls through to writing
                // LastMessage.
                if (LastReceipt != null && LastReceipt.State == TransactionState.Failed) //Failed receipt should return an error.
                {
                    WriteError(new ErrorRecord(new Exception(LastMessage), "-1", ErrorCategory.InvalidResult, null));
                }
                else
                {
                    WriteObject(LastMessage);
                }
            }
            catch (Exception ex)
            {
                WriteError(new ErrorRecord(ex, "-1", ErrorCategory.InvalidOperation, null));
                // Rethrown after the error record is written, so the failure still propagates.
                throw;
            }
        }

        private void PerformPackageFeedSync(object sender, DoWorkEventArgs e)
        {
            ApplicationFrameworkInterface applicationFrameworkInterface = new ApplicationFrameworkInterface(ManagedConnectionString);
            // Only RequestType is set; the feed id, folder and file name keep their defaults
            // because a sync targets no single feed.
            var messages = applicationFrameworkInterface.ProcessPackageFeedRequests(ManagedConnectionString, new PackageFeedRequestData() { RequestType = PackageFeedRequestType.SyncCatalogDownload });

            // Updated the messages and request status.
            RequestStatusUpdates(messages);
            WaitForRequestToComplete();
        }
    }
}
