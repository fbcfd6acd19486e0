using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management.Automation;

using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Services.Client;
using AdminStudio.Utilities;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Gets the test summary for a test ID produced by Test-ASPackage, running the request on a
    /// worker thread.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "ASTestDetails")]
    public class ASGetTestDetailsCommand : BaseCmdLet
    {
        #region Properties

        /// <summary>
        /// Get or set the Test ID.
        /// </summary>
        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true,
            HelpMessage = "ID of the Test, returned from the Test-ASPackage command")]
        public string TestId { get; set; }

        #endregion

        #region Implementations

        protected override string GetScriptDisplayName()
        {
            return "ASGetTestDetails";
        }

        /// <summary>
        /// Ensures the minimum parameters are passed through.
        /// </summary>
        /// <returns>Returns true if the command line parameters/options are set</returns>
        protected override bool EnsureMinimumParametersPassed()
        {
            return true;
        }

        #endregion

        #region CmdLet Methods

        /// <summary>
        /// Process the command line options
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            LaunchWorkerThread(GetASTestDetails);
            PumpMessagesAndWait(150);

            // The first data message is turned into a test summary item. When no data came back,
            // the raw LastMessage is written as it stands.
            if (DataMessages.Any())
            {
                this.WriteObject(Utilities.TestCenter.Helpers.GetTestSummaryItem(this.DataMessages.First()));
            }
            else
            {
                this.WriteObject(this.LastMessage);
            }
        }

        /// <summary>
        /// Unlike the other workers, this one reads this.ManagedConnectionString and TestId
        /// directly instead of using e.Argument.
        /// </summary>
        private void GetASTestDetails(object sender, DoWorkEventArgs e)
        {
            try
            {
                ApplicationFrameworkInterface apfxInterface = new ApplicationFrameworkInterface(this.ManagedConnectionString);

                List<IClientRequest> requests = apfxInterface.GetTestPluginInformation(TestId);

                // Ensure it completed without error or exit
                this.RequestStatusUpdates(requests);
                // Blocking here keeps DataMessages from being read before the plugin information
                // has arrived.
                this.WaitForRequestToComplete();
            }
            catch (Exception ex)
            {
                // Queued so the pumping thread writes the error; the worker may not write it.
                this._progressItems.Enqueue(new ProgressItem("Error getting the test details", ex));
                throw;
            }
        }

        #endregion
    }
}
