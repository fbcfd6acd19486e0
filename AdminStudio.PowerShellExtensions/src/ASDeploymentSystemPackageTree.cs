using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management.Automation;

using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Services.Client;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Queries the specified DTE for the distribution point groups and their contents (packages and programs).
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "ASDeploymentSystemPackageTree")]
    public class ASDeploymentSystemPackageTree : BaseCmdLet
    {
        #region Properties

        /// <summary>
        /// Gets or sets the deployment system connection name.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true,
            HelpMessage = "Specifies the deployment system connection name")]
        public string SystemConnectionName { get; set; }

        #endregion

        #region BaseCmdLet Implementations

        /// <summary>
        /// SystemConnectionName is mandatory, so PowerShell has already enforced it before this
        /// check runs.
        /// </summary>
        protected override bool EnsureMinimumParametersPassed()
        {
            return true;
        }

        protected override string GetScriptDisplayName()
        {
            return "ASDeploymentSystemPackageTree";
        }

        #endregion

        #region CmdLet Methods

        protected override void ProcessRecord()
        {
            try
            {
                // The worker posts results into DataMessages or LastMessage, and these are read
                // only after PumpMessagesAndWait returns.
                LaunchWorkerThread(GetTree);

                // Wait for the thread to finish.
                PumpMessagesAndWait(150);

                // Required for CSV or other exports.
                if (this.DataMessages.Any())
                {
                    this.WriteObject(this.DataMessages.First());
                }
                else
                {
                    WriteObject(this.LastMessage);
                }
            }
            catch (Exception ex)
            {
                // *MAY* be called multiple times in a single cmdlet. Use this if you are concerned with data being overwritten downstream.
                WriteError(new ErrorRecord(ex, "-1", ErrorCategory.InvalidOperation, null));

                throw;
            }
        }

        /// <summary>
        /// Runs on the worker thread and takes the connection name from the cmdlet passed in
        /// e.Argument.
        /// </summary>
        private void GetTree(object sender, DoWorkEventArgs e)
        {
            try
            {
                ASDeploymentSystemPackageTree workerCmdlet = (ASDeploymentSystemPackageTree)e.Argument;

                ApplicationFrameworkInterface apfxInterface = new ApplicationFrameworkInterface(workerCmdlet.ManagedConnectionString);

                // Returns the queued client requests. The tree itself comes back through the
                // status updates, not as a return value.
                List<IClientRequest> requests = apfxInterface.GetDeploymentTree(workerCmdlet.SystemConnectionName);

                // Ensure it completed without error or exit
                RequestStatusUpdates(requests);
                // Blocks this worker until the requests finish, so the wait in ProcessRecord also
                // covers the server-side work.
                WaitForRequestToComplete();
            }
            catch (Exception ex)
            {
                // Queued so the pumping thread writes the error; the worker may not write it.
                this._progressItems.Enqueue(new ProgressItem("Error getting the deployment tree", ex));
                throw;
            }
        }

        #endregion
    }
}
