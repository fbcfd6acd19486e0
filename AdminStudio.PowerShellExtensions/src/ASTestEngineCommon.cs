/*
 * Provides a shared base for cmdlets that run the test engine against a catalog package, either
 * testing it or generating fixes, as the derived class selects through Operation. ProcessRecord
 * starts DoWork on a BackgroundWorker and then loops on two wait handles. Each progress signal
 * writes the latest ProgressRecord on the pipeline thread, and the finish signal ends the loop.
 * DoWork submits the request, follows status events for its receipt, waits for completion,
 * optionally adds the fix transform to a wrapper script, and fetches the results. Back on the
 * pipeline thread, those results are written either per test or as per-test-type statistics.
 */
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Services.Client;
using AdminStudio.SCCM.Model;
using AdminStudio.SCCM.Model.Disconnected;
using AdminStudio.Utilities;
using AdminStudio.Utilities.PluginHelpers;
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management.Automation;
using System.Threading;

namespace AdminStudio.PowerShellExtensions
{
    public abstract class ASTestEngineCommon : BaseCmdLet
    {
        #region Internal member variables

        /// <summary>
        /// Compared for equality against the tested package's whole Flags value; only on a match is
        /// the fix transform added to its wrapper script.
        /// </summary>
        private const int GeneratedFixPackageFlag = 0x2000000;

        /// <summary>
        /// Auto-reset, so each Set wakes the pipeline loop once and then clears itself; several
        /// Sets before a wake-up yield one WriteProgress of the newest record.
        /// </summary>
        private readonly AutoResetEvent _progressEvent = new AutoResetEvent(false);

        /// <summary>
        /// Manual-reset, so once DoWork's finally sets it the loop exits and stays exited;
        /// ProcessRecord resets it at the start of each record.
        /// </summary>
        private readonly ManualResetEvent _finishEvent = new ManualResetEvent(false);

        /// <summary>
        /// Guards _currentProgressRecord between the worker, which replaces it, and the pipeline
        /// thread, which writes it.
        /// </summary>
        private object _lockObject = new object();

        /// <summary>
        /// One worker is reused for every record; its DoWork handler is detached and reattached
        /// each time so that it is attached only once.
        /// </summary>
        private readonly BackgroundWorker _workerThread = new BackgroundWorker();

        private ProgressRecord _currentProgressRecord;

        private WaitHandle[] _waitEvents;

        /// <summary>
        /// Filled by DoWork at the end of a run; WriteDetailedResults sets it back to null after
        /// writing.
        /// </summary>
        private List<ASTestCenterResultDisconnected> _testCenterResults;

        private string _fixTransformPath = string.Empty;

        /// <summary>
        /// Exception caught in DoWork, read by ProcessRecord after the finish event, and cleared at
        /// the start of each record.
        /// </summary>
        private Exception _workerError;

        #endregion Internal member variables

        protected enum TestOperation
        {
            Unknown = 0,

            Test = 1,

            Fix = 2
        }

        /// <summary>
        /// Chosen by the derived cmdlet; it decides whether DoWork calls DoTest or DoFixes, which
        /// verb prefixes progress messages, and which output object is written.
        /// </summary>
        protected abstract TestOperation Operation { get; }

        protected abstract override string GetScriptDisplayName();

        #region Parameters

        [Parameter(Position = 1, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "ID of the Package in Application Catalog")]
        public int PackageId { get; set; }

        [Parameter(Position = 2, ValueFromPipeline = true, HelpMessage = "Pass this parameter if detailed results are needed. Otherwise only overall statistics from the test run are reported.")]
        public SwitchParameter DetailedResults { get; set; }

        #endregion Parameters

        protected override bool EnsureMinimumParametersPassed()
        {
            // Ids piped in are bound only per record, so they are not checked here.
            if (PackageId <= 0 && !MyInvocation.ExpectingInput)
            {
                RaiseErrorAndStop("Source PackageId is needed to run Tests.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }

            // Both checks stop the cmdlet through RaiseErrorAndStop rather than by returning
            // false.
            if (String.IsNullOrWhiteSpace(ManagedConnectionString))
            {
                RaiseErrorAndStop("A valid connection string not found!", "Connection_String_Missing", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // The order matters: WaitAny returns the lowest signaled index, so with the finish
            // event first, a finished worker ends the loop even if a progress signal is also
            // pending.
            _waitEvents = new WaitHandle[] { _finishEvent, _progressEvent };
            // Clears the signal left by a previous record or by EndProcessing, so the loop waits
            // for this record's worker.
            _finishEvent.Reset();
            _workerError = null;
            LastTransactionState = TransactionState.New;

            _workerThread.WorkerReportsProgress = true;
            _workerThread.DoWork -= DoWork;
            _workerThread.DoWork += DoWork;
            // Passes this cmdlet as the worker argument; DoWork casts it back to read
            // ManagedConnectionString.
            _workerThread.RunWorkerAsync(this);

            // The PowerShell Write methods are called only here, on the pipeline thread; the
            // worker only stores a record and signals.
            while (WaitHandle.WaitAny(_waitEvents) != 0)
            {
                lock (_lockObject)
                {
                    WriteProgress(_currentProgressRecord);
                }
            }

            // A worker failure is reported as a non-terminating error that targets the PackageId,
            // and no statistics are written.
            if (_workerError != null)
            {
                WriteError(new ErrorRecord(_workerError, "Test_Engine_Failed", ErrorCategory.OperationStopped, PackageId));
                return;
            }

            // Prepare Output Records
            if (DetailedResults)
            {
                WriteDetailedResults();
                return;
            }

            // Groups results by TestType. For example, two Error results without fixes and one
            // Warning with a fix, all of one type, give Errors 2, Warnings 1, Fixable 1.
            Dictionary<TestType, StatsObject> stats = new Dictionary<TestType, StatsObject>();
            // _testCenterResults stays null if DoWork ended before fetching results; failures are
            // reported above.
            foreach (var result in _testCenterResults)
            {
                if (!stats.ContainsKey(result.TestType))
                {
                    stats.Add(result.TestType, new StatsObject());
                }

                StatsObject stat = stats[result.TestType];
                if (result.Severity == Severity.Error)
                {
                    stat.Errors++;
                }
                else if (result.Severity == Severity.Warning)
                {
                    stat.Warnings++;
                }

                if (result.AvailableFixes > 0)
                {
                    stat.Fixable++;
                }

                // Category is overwritten by each result of the type, so the last one seen wins;
                // every entry gets the same transform path.
                stat.Category = result.Category;
                stat.FixTransformPath = _fixTransformPath;
            }

            List<StatsObject> statsList = new List<StatsObject>(stats.Count);
            statsList.AddRange(stats.Values);

            // Status is the description of the last progress record, or null if none was stored;
            // for Unknown nothing is written.
            if (Operation == TestOperation.Fix)
            {
                WriteObject(new OverallFixSummaryObject
                {
                    Stats = statsList,
                    FixTransformPath = _fixTransformPath,
                    Status = _currentProgressRecord?.StatusDescription
                }, true);
            }
            else if (Operation == TestOperation.Test)
            {
                WriteObject(new OverallSummaryObject
                {
                    Stats = statsList,
                    Status = _currentProgressRecord?.StatusDescription
                }, true);
            }
        }

        private void DoWork(object sender, DoWorkEventArgs e)
        {
            // Cast from the argument given to RunWorkerAsync, which is this same instance.
            ASTestEngineCommon baseCmdLet = (ASTestEngineCommon)e.Argument;
            try
            {
                ApplicationFrameworkInterface applicationFrameworkInterface = new ApplicationFrameworkInterface(baseCmdLet.ManagedConnectionString);
                List<ClientRequest> requests = new List<ClientRequest>();
                if (Operation == TestOperation.Test)
                {
                    requests = applicationFrameworkInterface.DoTest(PackageId, false);
                }
                else if (Operation == TestOperation.Fix)
                {
                    requests = applicationFrameworkInterface.DoFixes(PackageId, true);
                }

                // First throws on an empty list, and that exception is recorded by the catch
                // below.
                ClientRequest request = requests.First();
                if (request == null)
                {
                    return;
                }

                Receipt receipt = request.Receipt;
                Guid receiptId = receipt.ReceiptID;

                // Requests status updates for this receipt through EventNexus.
                EventNexus.Raise<RequestStatusUpdatesEventArgs>(this, new RequestStatusUpdatesEventArgs(receipt));

                // The handler ignores events for other receipts; for its own, it forwards messages
                // as progress and keeps the state and receipt for the checks after the wait.
                EventNexus.Subscribe<StatusUpdatedEventArgs>((object eventSender, StatusUpdatedEventArgs statusEvent) =>
                {
                    if (statusEvent.Receipt.ReceiptID != receiptId)
                    {
                        return;
                    }

                    ReportReceiptMessages(statusEvent.Receipt);

                    LastTransactionState = statusEvent.Receipt.State;
                    LastReceipt = statusEvent.Receipt;

                    if (Operation == TestOperation.Fix)
                    {
                        // Overwritten by each status event, so the path from the latest update is
                        // the one used below and in the output.
                        _fixTransformPath = statusEvent.Receipt.FixTransformPath;
                    }
                });

                WaitForRequestToComplete();

                // Only a completed fix run that produced a transform path opens a database
                // session.
                if (Operation == TestOperation.Fix && LastTransactionState == TransactionState.Completed && !String.IsNullOrEmpty(_fixTransformPath))
                {
                    Session session = DatabaseAccess.CreateSession(ManagedConnectionString);
                    ASCMPackage testedPackage = session.GetObjectByKey<ASCMPackage>(PackageId);
                    if ((int)testedPackage.Flags == GeneratedFixPackageFlag)
                    {
                        ASCMPackage fixableSourcePackage = session.GetObjectByKey<ASCMPackage>(testedPackage.GetFixablePackageID());
                        // Passes the generated package's file, the source package's file and the
                        // transform path; a non-empty return is shown as a Fixing progress
                        // message.
                        string fixTransform = PSWrapperHelper.AddTransformToPs1Script(testedPackage.FileName, fixableSourcePackage.FileName, _fixTransformPath);
                        if (!String.IsNullOrEmpty(fixTransform))
                        {
                            WriteMessage("Fixing ", fixTransform, 1);
                        }
                    }
                }

                // Read only after WaitForRequestToComplete returns.
                _testCenterResults = applicationFrameworkInterface.GetTestResults(PackageId);
            }
            catch (Exception ex)
            {
                _workerError = ex;
            }
            finally
            {
                // Set in finally so that the pipeline loop ends on success, on the early return
                // above and on an exception.
                _finishEvent.Set();
            }
        }

        /// <summary>
        /// Recurses into child receipts before this receipt's own messages, so nested messages are
        /// reported ahead of their parent's.
        /// </summary>
        private void ReportReceiptMessages(IReceipt receipt)
        {
            foreach (IReceipt childReceipt in receipt.ChildReceipts)
            {
                ReportReceiptMessages(childReceipt);
            }

            receipt.Messages.ForEach(message =>
            {
                if (Operation == TestOperation.Test)
                {
                    WriteMessage("Testing ", message.Text, 1);
                }
                else if (Operation == TestOperation.Fix)
                {
                    WriteMessage("Fixing ", message.Text, 1);
                }
            });
        }

        /// <summary>
        /// Only stores the newest record and signals, so messages arriving faster than the pipeline
        /// thread wakes are overwritten, not queued; any exception is swallowed, so a bad message
        /// never stops the worker.
        /// </summary>
        private void WriteMessage(string activity, string message, int activityId)
        {
            try
            {
                ProgressRecord record = new ProgressRecord(activityId, activity, message);
                lock (_lockObject)
                {
                    _currentProgressRecord = record;
                    _progressEvent.Set();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Leaves the finish event signaled after base processing; ProcessRecord resets it before
        /// each use.
        /// </summary>
        protected override void EndProcessing()
        {
            base.EndProcessing();
            _finishEvent.Set();
        }

        /// <summary>
        /// TestId is padded to at least four digits, so 12 becomes 0012; Severity stays null for
        /// results that are neither Error nor Warning.
        /// </summary>
        protected void WriteDetailedResults()
        {
            List<TestResults> results = new List<TestResults>();
            foreach (var testResult in _testCenterResults)
            {
                TestResults result = new TestResults
                {
                    IsFixable = testResult.AvailableFixes > 0,
                    Category = testResult.TestType.ToString(),
                    TestId = $"{testResult.TestIdExternal:0000}",
                    Message = testResult.Issue
                };


                if (testResult.Severity == Severity.Error)
                {
                    result.Severity = "Error";
                }
                else if (testResult.Severity == Severity.Warning)
                {
                    result.Severity = "Warning";
                }

                results.Add(result);
            }

            if (Operation == TestOperation.Test)
            {
                WriteObject(new DetailedResultsObject {TestResults = results}, true);
            }
            else if (Operation == TestOperation.Fix)
            {
                WriteObject(new DetailedFixResultsObject {TestResults = results, FixTransformPath = _fixTransformPath}, true);
            }

            _testCenterResults = null;
        }
    }

    /// <summary>
    /// Fix-mode summary; it adds the transform path to the statistics and the status.
    /// </summary>
    internal class OverallFixSummaryObject : OverallSummaryObject
    {
        public string FixTransformPath;
    }

    /// <summary>
    /// Summary written when DetailedResults is not set: one StatsObject per test type plus the last
    /// progress description.
    /// </summary>
    internal class OverallSummaryObject
    {
        public List<StatsObject> Stats;

        public string Status;
    }

    internal class DetailedFixResultsObject : DetailedResultsObject
    {
        public string FixTransformPath;
    }

    internal class DetailedResultsObject
    {
        public List<TestResults> TestResults;
    }

    /// <summary>
    /// Per-test-type counters filled in ProcessRecord; Fixable counts results with at least one
    /// available fix, independently of severity.
    /// </summary>
    internal class StatsObject
    {
        public int Errors = 0;

        public int Warnings = 0;

        public int Fixable = 0;

        public string Category = string.Empty;

        public string FixTransformPath = string.Empty;
    }

    /// <summary>
    /// One row of detailed output per test result, built in WriteDetailedResults.
    /// </summary>
    internal class TestResults
    {
        public string TestId;

        public string Severity;

        public string Message;

        public bool IsFixable;

        public string Category = string.Empty;
    }
}
