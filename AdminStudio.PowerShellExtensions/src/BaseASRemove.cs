using System;
using System.ComponentModel;
using System.Management.Automation;

using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Services.Client;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Shared base for the Remove-AS* cmdlets. A subclass only names its DeleteType and display
    /// name, and the delete runs on a worker thread while the pipeline thread pumps messages.
    /// </summary>
    public abstract class BaseASRemove : BaseCmdLet
    {
        #region Data Members

        protected const string DELETE_FAILED = "Delete failed.";
        protected const int ONE_SECOND_PUMP = 1000;

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Returns the <see cref="DeleteType"/> to remove.
        /// </summary>
        /// <returns></returns>
        public abstract DeleteType GetDeleteType();

        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets the ID of the item to be deleted.
        /// </summary>
        [Parameter(Position = 1, HelpMessage = "The ID of the item to be deleted.", Mandatory = true)]
        public int ID { get; set; }

        #endregion

        #region BaseCmdLet Implementation

        /// <summary>
        /// ID is mandatory, so PowerShell has already rejected a missing value before this check
        /// runs.
        /// </summary>
        protected override bool EnsureMinimumParametersPassed()
        {
            return true;
        }

        #endregion

        #region Cmdlet Methods

        protected override void ProcessRecord()
        {
            // Remember to call the base Process Record to make the input log.
            base.ProcessRecord();

            try
            {
                // The worker is started before the progress record is written, so the delete may
                // already be running when "Begin" appears.
                LaunchWorkerThread(DeleteItem);

                this.WriteProgress(new ProgressRecord(0, string.Format("Begin {0}", this.GetType()), GetScriptDisplayName()));

                PumpMessagesAndWait(ONE_SECOND_PUMP);

                // An empty string is written rather than null when the worker set no message, for
                // example after an error, so callers always get one output object.
                WriteObject(LastMessage ?? string.Empty);
            }
            catch (Exception ex)
            {
                // *MAY* be called multiple times in a single cmdlet. Use this if you are concerned with data being overwritten downstream.
                WriteError(new ErrorRecord(ex, "-1", ErrorCategory.InvalidOperation, null));

                throw;
            }
        }

        /// <summary>
        /// Receives the cmdlet itself in e.Argument and reads the connection string from it on the
        /// worker thread.
        /// </summary>
        protected virtual void DeleteItem(object sender, DoWorkEventArgs e)
        {
            try
            {
                BaseASRemove workerCmdlet = (BaseASRemove)e.Argument;
                ApplicationFrameworkInterface apfxInterface = new ApplicationFrameworkInterface(workerCmdlet.ManagedConnectionString);

                DeleteResults results = apfxInterface.DeleteItem(GetDeleteType(), ID, null);

                LastMessage = string.Format("{0}", results.GetEnumDescription());
            }
            catch (Exception ex)
            {
                // When any errors occur the progressitemStorage will have relevant data for the UI to consume and do its management. This is just a string that get logged at the end.
                _progressItems.Enqueue(new ProgressItem(string.Format("Error executing {0}", GetScriptDisplayName()), ex));

                throw;
            }
        }

        #endregion
    }
}
