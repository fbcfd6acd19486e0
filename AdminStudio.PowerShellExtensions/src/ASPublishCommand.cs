namespace AdminStudio.PowerShellExtensions
{
    using AdminStudio.ApplicationFramework.SharedObjects;
    using AdminStudio.Services.Client;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Management.Automation;

    /// <summary>
    /// <para type="synopsis">Publishes an application to a target catalog.</para>
    /// <para type="description">Publishes an application to a target catalog based on command line options.</para>
    /// </summary>
    /// <example>
    ///   <code> ASPublish -ConnectionName "Publish 1" -ApplicationID 1009 -TargetGroup "Publish Test Group" </code>
    ///   <para>Publish application 1009 to target group </para>
    /// </example>
    [Cmdlet(VerbsLifecycle.Invoke, "ASPublish", SupportsShouldProcess = true)]
    [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
    public class ASPublishCommand : BaseCmdLet
    {
        #region Parameters

        [Parameter(Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Connection Name corresponding to the distribution connection stored in the database", Mandatory = true)]
        public string ConnectionName { set; get; }

        [Parameter(Position = 1, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Catalog Group ID for the Application to publish to System Server.", Mandatory = true)]
        public int ApplicationID { set; get; }

        [Parameter(Position = 3, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Target Group")]
        public string TargetGroup { set; get; }

        [Parameter(Position = 8, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Password to use to connect to System server.")]
        public string Password { set; get; }

        #endregion

        protected override string GetScriptDisplayName()
        {
            return "ASPublish";
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            return true;
        }

        /// <summary>
        /// Cmdlet Invoke-ASPublish. Publishes a catalog application group to a distribution
        /// connection through a worker thread.
        /// </summary>
        protected override void ProcessRecord()
        {
            // invoke the -Verbose & -Debug flags and set values accordingly
            base.ProcessRecord();

            // An ID below 5 writes a non-terminating error, but processing continues and the
            // publish is still attempted.
            if (ApplicationID < 5)
            {
                WriteError(new ErrorRecord(new ArgumentException("Value must be greater than or equal to 5 and correspond to a group ID in the catalog", "ApplicationGroupID"), "-1", ErrorCategory.InvalidArgument, null));
            }

            // A TargetGroup containing any of these characters is rejected before publishing. The
            // last entry is a literal double backslash, so a single backslash is allowed.
            string[] invalidCharacters = { "*", "|", ":", "/", "?", ">", "<", "\\\\" };

            if (TargetGroup == null || !invalidCharacters.Any(TargetGroup.Contains))
            {
                try
                {
                    this.WriteProgress(new ProgressRecord(0, "Begin Publish to " + ConnectionName, GetScriptDisplayName()));

                    this.LaunchWorkerThread(new DoWorkEventHandler(PublishPackage));

                    // It's easy to starve the main thread stuck in C#.
                    // Rather periodically allow some processes to be worked on.
                    PumpMessagesAndWait(150);

                    // A failed receipt is reported as an error carrying the last message.
                    // Otherwise any non-empty last message is written as output.
                    if (LastReceipt != null && LastReceipt.State == TransactionState.Failed)
                    {
                        WriteError(new ErrorRecord(new Exception(LastMessage), "-1", ErrorCategory.InvalidResult, null));
                    }
                    else if (!string.IsNullOrEmpty(LastMessage))
                    {
                        WriteObject(LastMessage);
                    }
                }
                catch (Exception e)
                {
                    WriteError(new ErrorRecord(e, "-1", ErrorCategory.InvalidOperation, null));
                    throw;
                }
            }
            else
            {
                WriteError(new ErrorRecord(new ArgumentException("Folder name cannot contain these special characters *|:/?><\\\\ ", "TargetGroup"), "-1", ErrorCategory.InvalidArgument, null));
            }
        }

        // Method to start the deployment process in a seperate thread. To avoid writing to host directly
        private void PublishPackage(object sender, DoWorkEventArgs e)
        {
            ASPublishCommand par = (ASPublishCommand)e.Argument;

            try
            {
                ApplicationFrameworkInterface afwService = new ApplicationFrameworkInterface(par.ManagedConnectionString);
                // Password is not passed here, so publishing uses only the stored connection named
                // by ConnectionName.
                List<ClientRequest> requests = afwService.DoPublish(par.ApplicationID, par.TargetGroup, ConnectionName);

                this.RequestStatusUpdates(requests);

                // blocks until request finishes and data has been loaded from transaction log.
                this.WaitForRequestToComplete();
            }
            catch (Exception ex)
            {
                // The error goes to the queue of the instance passed as the argument, so the
                // pipeline thread reports it before the rethrow.
                par._progressItems.Enqueue(new ProgressItem("Error executing publish", ex));
                throw;
            }
        }
    }
}
