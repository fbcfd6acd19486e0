using System.Management.Automation;

using AdminStudio.Services.Client;
using AdminStudio.Platform.Exceptions;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Gets the state of a test from the Application Catalog.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "ASTestState")]
    public class ASGetTestState : BaseCmdLet
    {
        #region Properties

        /// <summary>
        /// Get or set the Test ID
        /// </summary>
        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true,
           HelpMessage = "ID of the Test to get test state from.")]
        public string TestId { get; set; }

        #endregion

        #region Overrides

        protected override string GetScriptDisplayName()
        {
            return "ASGetTestState";
        }

        /// <summary>
        /// Rejects a blank connection string before any catalog call is made.
        /// </summary>
        protected override bool EnsureMinimumParametersPassed()
        {
            if (string.IsNullOrWhiteSpace(this.ManagedConnectionString))
            {
                RaiseErrorAndStop("A valid connection string not found", "Connection_String_Missing", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        #endregion

        #region CmdLet Methods

        protected override void ProcessRecord()
        {
            // Remember to call the base Process Record to make the input log.
            base.ProcessRecord();

            ApplicationFrameworkInterface apfxInterface = new ApplicationFrameworkInterface(this.ManagedConnectionString);

            WriteProgress(new ProgressRecord(0, this.GetType().ToString(), "Getting the Test State."));

            // The true and false flags select the state read through the combined get/set call,
            // and the bool answer is written straight to the pipeline.
            bool results = apfxInterface.GetSetTestState(TestId, true, false);

            // This block or stream can be over-ridden to export data to the desired format.
            WriteObject(results);
        }

        #endregion Cmdlet Methods
    }
}
