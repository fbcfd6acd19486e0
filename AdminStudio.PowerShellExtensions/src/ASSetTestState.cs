using AdminStudio.Services.Client;
using System.Management.Automation;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// <para type="synopsis">Sets the test state for a given test in Application Catalog</para>
    /// <para type="description">Setting a state of one or multiple tests, also called Conflict Rules by ID in the catalog</para>
    /// </summary>
    /// <example>
    ///   <code> ASSetTestState -TestId "64264b8f-bff1-4c87-89c5-031368e47243" -TestState 0 </code>
    ///   <para> Disabling the Test ID that corresponds to Test for missing operating systems in Application Catalog</para>
    /// </example>
    /// <example>
    ///   <code> ASSetTestState -TestId "64264b8f-bff1-4c87-89c5-031368e47243" -TestState 1 </code>
    ///   <para> Enabling the Test ID that corresponds to Test for missing operating systems in Application Catalog</para>
    /// </example>
    [Cmdlet(VerbsCommon.Set, "ASTestState")]
    public class ASSetTestState : BaseCmdLet
    {
        #region Parameters
        private string _TestId;
        private int _testState;

        [Parameter(Position = 1, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "ID of the Test to set test state on", Mandatory = true)]
        public string TestId
        {
            get { return _TestId; }
            set { this._TestId = value; }
        }

        /// <summary>
        /// Only the value 1 turns the test on. Any other value, such as 2 or -1, turns it off.
        /// </summary>
        [Parameter(Position = 2, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Test State to set. 1 is Test is On, 0 is Test is Off", Mandatory = true)]
        public int TestState
        {
            get { return _testState; }
            set { this._testState = value; }
        }

        #endregion

        protected override string GetScriptDisplayName()
        {
            return "ASSetTestState";
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            if (string.IsNullOrWhiteSpace(TestId))
            {
                RaiseErrorAndStop("Test ID is needed to set the TestState", "Source_TestId_Missing", ErrorCategory.InvalidArgument);
            }

            if (string.IsNullOrWhiteSpace(ManagedConnectionString))
            {
                RaiseErrorAndStop("A valid connection string not found!", "Connection_String_Missing", ErrorCategory.InvalidArgument);
            }
            return true;
        }

        protected override void ProcessRecord()
        {
            // invoke the -Verbose & -Debug flags and set values accordingly
            base.ProcessRecord();
            ApplicationFrameworkInterface af = new ApplicationFrameworkInterface(ManagedConnectionString);
            this.WriteProgress(new ProgressRecord(0, this.GetType().ToString(), "Getting the Test State."));

            // The second argument is false, which selects the set path of GetSetTestState. The
            // returned flag is written to the pipeline as is.
            bool status = af.GetSetTestState(TestId, false, _testState == 1 ? true : false);

            WriteObject(status);
        }
    }
}
