using System;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.ApplicationFramework.Shared.Enumerations;
using AdminStudio.ApplicationFramework.TestEngine;
using AdminStudio.ApplicationFramework.TestEngine.Interfaces;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    /// <summary>
    /// Fetches plugin information for a test through the test harness. If that fails, it reports
    /// the stored test details from the catalog instead.
    /// </summary>
    public class TestPluginInformationTask : NonPluginReadyTask
    {
        /// <summary>
        /// TestPluginInformationTask Constructor
        /// </summary>
        /// <param name="client">Client responsible for this task.</param>
        /// <param name="receipt">Created for this task.</param>
        public TestPluginInformationTask(IClientAFInterface client, Receipt receipt, string testID)
            : base(client, receipt)
        {
            _TransactionId = receipt.ReceiptID;
            _TestID = testID;
        }

        #region Members

        private Guid _TransactionId;

        private string _TestID = string.Empty;
        public string TestID
        {
            get { return _TestID; }
            set { _TestID = value; }
        }

        #endregion
        #region Properties

        public string FailureMessage { get; set; }

        public override string TaskName
        {
            get { return "Test Plugin Information"; }
        }

        #endregion

        #region Internal Processing

        protected override bool ExecuteTasks(bool threadSafe = false, BasePlugin pluginInstance = null)
        {
            var harness = new TestHarness(_TransactionId, Receipt.CancelTokenSource);

            // The engine knows the test by its external id when the catalog has one, otherwise by
            // the given id; the catalog details are looked up by the given (internal) id.
            string testIdExternal = GetTestIdExternal(TestID) ?? TestID;
            Func<bool, bool> getTestPluginInformation = x => harness.GetPluginInformation(testIdExternal);

            if (!ExecuteSequence(getTestPluginInformation))
                ReportDataMessage();

            RecordHistory("Return Test Plugin Information");

            // Always reports success. A failed lookup only changes which data message is sent.
            return true;
        }

        #endregion

        #region Protected Helpers

        protected string GetTestIdExternal(string TestsID)
        {
            ITestEngineDataLayer rdl = new TestEngineDataLayer(Client.Connection);

            // Reads the TestID property, not the parameter, so the value passed in is ignored.
            return rdl.GetTestIdExternal(TestID);
        }

        protected string GetTestDetailsFromCatalog()
        {
            ITestEngineDataLayer rdl = new TestEngineDataLayer(Client.Connection);

            return rdl.GetTestDetailsFromCatalog(TestID);
        }

        protected void ReportDataMessage()
        {
            IReporter reporter = new Reporter(_TransactionId);
            var message = GetTestDetailsFromCatalog();
            reporter.ReportMessage(message, TransactionMessageType.Data);
        }

        #endregion

        public override void RecordHistory(string message)
        {

            EventNexus.Raise(this, new PackageHistoryEventArgs(Client.Connection, PackageHistoryAction.Testing, message, Receipt.PackageID));
        }

        public override AFActionType GetTaskType()
        {
            return AFActionType.TestPackageTask;
        }

        public override Type GetActionSupportedInterface()
        {
            return typeof(ISupportTestPluginInformation);
        }

        /// <summary>
        /// The short message to be included in the History message upon Task failure.  The base message
        /// is for N-Tier failure.
        /// </summary>
        /// <returns>Given message or the message from the base.</returns>
        protected override string GetTaskFailedMessage()
        {
            // A failure message set by the caller takes the place of the base message.
            if (!string.IsNullOrEmpty(FailureMessage))
                return FailureMessage;

            return base.GetTaskFailedMessage();
        }
    }
}
