using System;
using System.ComponentModel;
using System.Management.Automation;


namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Imports an Application into AdminStudio from Distribution System
    /// </summary>
    [Cmdlet(VerbsLifecycle.Invoke, "ASImportAppFromDeploymentSystem")]
    public class ASImportAppFromDeploymentSystem : BaseCmdLet
    {
        #region Parameters

        /// <summary>
        /// Gets or sets the name of the connection.
        /// </summary>
        /// <value>
        /// The name of the connection.
        /// </value>
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Name of stored connection to use")]
        public string ConnectionName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the system deployment identifier.
        /// </summary>
        /// <value>
        /// The system deployment identifier.
        /// </value>
        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "SCCMID of the Application")]
        public string SystemDeploymentID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the target asgroup path.
        /// </summary>
        /// <value>
        /// The target asgroup path.
        /// </value>
        [Parameter(Position = 2, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Group Path to which distribution system files should be imported within AdminStudio")]
        public string TargetASGroupPath
        {
            get;
            set;
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Ensures the minimum parameters passed.
        /// </summary>
        /// <returns></returns>
        protected override bool EnsureMinimumParametersPassed()
        {
            // Returns false without raising an error when SystemDeploymentID is empty.
            // ConnectionName is not checked.
            return !string.IsNullOrEmpty(SystemDeploymentID);
        }

        /// <summary>
        /// Gets the name of the script display.
        /// </summary>
        /// <returns></returns>
        protected override string GetScriptDisplayName()
        {
            return "ASImportAppFromDeploymentSystem";
        }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            WriteProgress(new ProgressRecord(0, "Begin " + GetScriptDisplayName(), this.ConnectionName));
            try
            {
                // The import runs on a worker thread while this thread pumps messages. The
                // argument 150 is passed to PumpMessagesAndWait.
                LaunchWorkerThread(ImportApplication);
                PumpMessagesAndWait(150);
                // A receipt with a positive PackageID means a package was created, so the full
                // package is fetched and written. Otherwise any last message is written.
                if (LastReceipt != null && LastReceipt.PackageID > 0)
                {
                    var package = Platform.Helpers.PackageHelper.GetPackage(LastReceipt.PackageID, ManagedConnectionString);
                    WriteObject(package);
                }
                else if (!string.IsNullOrEmpty(this.LastMessage))
                {
                    WriteObject(LastMessage);
                }
            }
            catch (Exception ex)
            {
                WriteError(new ErrorRecord(ex, "-1", ErrorCategory.InvalidOperation, null));
                // The error is written and then rethrown, so the pipeline stops after the record
                // is reported.
                throw;
            }
        }

        /// <summary>
        /// Imports the application.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        /// <exception cref="System.Exception">Error Executing Distribution Import</exception>
        private void ImportApplication(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The command comes from e.Argument only to read its connection string. The other
                // values are read from this instance.
                var command = (ASImportAppFromDeploymentSystem)e.Argument;
                AdminStudio.Services.Client.ApplicationFrameworkInterface afi = new Services.Client.ApplicationFrameworkInterface(command.ManagedConnectionString);

                var requests = afi.DoImportFromDistribution(this.SystemDeploymentID, this.TargetASGroupPath, this.ConnectionName);
                RequestStatusUpdates(requests);
                // The worker blocks until the requests finish, so LastReceipt is set before the
                // calling thread reads it.
                WaitForRequestToComplete();
            }
            catch (Exception ex)
            {
                // The failure is queued as a progress item for the calling thread before it is
                // rethrown.
                _progressItems.Enqueue(new ProgressItem("Error Executing Distribution Import ", ex));
                throw;
            }
        }
        #endregion
    }
}
