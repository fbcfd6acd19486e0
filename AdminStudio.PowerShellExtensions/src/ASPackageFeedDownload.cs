/*
 * Starts a package feed catalog download for one feed id and file name, then writes the path where
 * that file is expected locally. ProcessRecord first builds the request data and stores it in a
 * field. It then runs GetPackageFeedDetails on a worker thread, and that method reads the same
 * field. After waiting, ProcessRecord checks LastReceipt and LastMessage: a failed receipt becomes
 * an error record, and any other outcome writes the combined path.
 */
using System;
using System.Management.Automation;
using System.ComponentModel;
using System.IO;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Services.Client;
using AdminStudio.Platform.Core;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// This command will be used to download catalog meta data files to given target folder.
    /// </summary>
    [Cmdlet(VerbsLifecycle.Invoke, "ASPackageFeedDownload")]
    public class ASPackageFeedDownload : PackageFeedBaseCmdLet
    {
        /// <summary>
        /// Gets or sets the package feed id to download.
        /// </summary>
        /// <value>The package feed id.</value>
        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Specifies the package feed id to download.")]
        public long PackageFeedId { get; set; } = -1;

        /// <summary>
        /// Gets or sets the name of specific file to download.
        /// </summary>
        /// <value>The name of specific file to be downloaded.</value>
        [Parameter(Position = 2, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Specifies the file name of package to be downloaded.")]
        public string FileName { get; set; }

        /// <summary>
        /// Shared between ProcessRecord and the worker thread, so it has to be assigned before
        /// LaunchWorkerThread runs.
        /// </summary>
        private PackageFeedRequestData _packageFeedRequestData;

        protected override string GetScriptDisplayName()
        {
            return "ASPackageFeedDownload";
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            // Zero and negative ids are rejected, and that range includes the -1 initializer.
            if (PackageFeedId <= 0)
            {
                RaiseErrorAndStop("Specify a valid package feed id.", "PackageFeedId_Missing", ErrorCategory.InvalidArgument);
            }
            // A whitespace-only name such as "  " trims to empty and is rejected.
            if (string.IsNullOrEmpty(FileName.Trim())) 
            {
                RaiseErrorAndStop("Specify a valid file name.", "FileName_Missing", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        protected override void ProcessRecord()
        {
            try
            {
                // This has to come before LaunchWorkerThread, because GetPackageFeedDetails sends
                // this field as its request.
                _packageFeedRequestData = GetPackageFeedRequestData();
                // When no target folder is resolved, the cmdlet reports an error and returns
                // without sending any request.
                if (string.IsNullOrEmpty(_packageFeedRequestData.TargetPackageFolder))
                {
                    WriteError(new ErrorRecord(new Exception("Not a valid path. Please check log for more information."), "-1", ErrorCategory.InvalidResult, null));
                    return;
                }

                LaunchWorkerThread(GetPackageFeedDetails);
                PumpMessagesAndWait(150);

                // Only the Failed state is reported as an error; a null receipt or any other state
                // falls through to writing the path.
                if (LastReceipt != null && LastReceipt.State == TransactionState.Failed)
                {
                    WriteError(new ErrorRecord(new Exception(LastMessage), "-1", ErrorCategory.InvalidResult, null));
                }
                else
                {
                    // Gives, for example, C:\Feeds\12\catalog.xml for folder C:\Feeds\12 and file
                    // catalog.xml. The code does not check that the file exists.
                    WriteObject(Path.Combine(_packageFeedRequestData.TargetPackageFolder, FileName));
                }
            }
            catch (Exception ex)
            {
                WriteError(new ErrorRecord(ex, "-1", ErrorCategory.InvalidOperation, null));
                // Rethrows after writing the error record, so the exception still reaches the
                // caller.
                throw;
            }
        }

        private PackageFeedRequestData GetPackageFeedRequestData()
        {
            // The target folder comes from ApplicationInterface, keyed by the managed connection
            // string and the feed id, and the request type is DownloadCatalog.
            return new PackageFeedRequestData
            {
                PackageFeedId = PackageFeedId,
                RequestType = AdminStudio.ApplicationFramework.Shared.Enumerations.PackageFeedRequestType.DownloadCatalog,
                TargetPackageFolder = ApplicationInterface.GetPackageFeedDownloadPath(ManagedConnectionString, PackageFeedId),
                FileName = FileName
            };
        }

        private void GetPackageFeedDetails(object sender, DoWorkEventArgs e)
        {
            ApplicationFrameworkInterface  applicationFrameworkInterface = new ApplicationFrameworkInterface(ManagedConnectionString);
            // Runs on the worker thread. The returned messages go to RequestStatusUpdates, and the
            // worker then blocks in WaitForRequestToComplete before it returns.
            var messages = applicationFrameworkInterface.ProcessPackageFeedRequests(ManagedConnectionString, _packageFeedRequestData); 

            // Updated the messages and request status.
            RequestStatusUpdates(messages);
            WaitForRequestToComplete();
        }
    }
}
