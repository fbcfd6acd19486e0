/*
 * Fetches the details of one package feed and writes the first application it contains.
 * ProcessRecord starts GetPackageFeedDetails on a worker through LaunchWorkerThread, then pumps
 * messages and waits. The worker sends a GetDetails request through the framework client, asks for
 * status updates on the returned requests and waits for them to finish. Back on the cmdlet thread,
 * the first collected data message is deserialized from JSON and its first application is written;
 * if there is no data message, the last message is written instead.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Management.Automation;
using System.Collections.Generic;

using AdminStudio.ApplicationFramework.Shared.Enumerations;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.SCCM.Model;
using AdminStudio.Services.Client;
using AdminStudio.Utilities;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Get, "ASPackageFeedDetails")]
    public class ASPackageFeedDetails : PackageFeedBaseCmdLet
    {
        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Specifies the package feed id for which details to be fetched.")]
        public long PackageFeedId { get; set; } = -1;

        protected override string GetScriptDisplayName()
        {
            return "ASPackageFeedDetails";
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            if (PackageFeedId <= 0)
            {
                RaiseErrorAndStop("Specify a valid package feed id.", "PackageFeedId_Missing", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        protected override void ProcessRecord()
        {
            try
            {
                // The handler has the DoWorkEventArgs signature, so the feed request runs off the
                // pipeline thread.
                LaunchWorkerThread(GetPackageFeedDetails);

                PumpMessagesAndWait(150);

                // Results are written here, after the wait, because PowerShell accepts WriteObject
                // calls only from the thread running ProcessRecord.
                if (DataMessages.Any())
                {
                    WriteResult(DataMessages.First());
                }
                else
                {
                    WriteObject(LastMessage);
                }
            }
            catch (Exception exception)
            {
                WriteError(new ErrorRecord(exception, "-1", ErrorCategory.InvalidOperation, null));
                // The error is written and then rethrown, so the caller gets both an error record
                // and a terminating exception.
                throw;
            }
        }

        private void WriteResult(string result)
        {
            // The data message is JSON text that is turned into a PackageFeedResponse.
            PackageFeedResponse packageFeedResponse = JsonConverter.Deserialize<PackageFeedResponse>(result);

            // Only the first application is written, even when the response holds several.
            if (packageFeedResponse.Applications.Any())
            {
                WriteObject(packageFeedResponse.Applications.First());
            }
            else
            {
                WriteObject("No records found.");
            }
        }

        /// <summary>
        /// This runs on the worker: it builds a GetDetails request for the chosen feed id and
        /// blocks until that request completes.
        /// </summary>
        private void GetPackageFeedDetails(object sender, DoWorkEventArgs e)
        {
            ApplicationFrameworkInterface applicationFramework = new ApplicationFrameworkInterface(ManagedConnectionString);

            PackageFeedRequestData packageFeedRequestData = new PackageFeedRequestData
            {
                PackageFeedId = PackageFeedId,
                RequestType = PackageFeedRequestType.GetDetails
            };

            List<IClientRequest> requests = applicationFramework.ProcessPackageFeedRequests(this.ManagedConnectionString, packageFeedRequestData);

            // Status updates are requested for every request the client returned, and only then
            // does the worker wait for completion.
            RequestStatusUpdates(requests);

            WaitForRequestToComplete();
        }
    }
}
