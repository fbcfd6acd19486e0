/*
 * Runs the tests for one package as a task. ExecuteTasks builds a testable parent package,
 * checking it out first when the options mark an automatic test. It then runs a desktop assessment
 * and saves those results, and runs the test harness over the parent and any extracted suite child
 * packages before saving the harness results through the test engine data layer. Child packages
 * are extracted into a temporary directory that a finally block disposes. The same finally block
 * reverts the auto-test checkout. Per-run-type counts become progress messages and one package
 * history entry, and FailureMessage carries initialization failure text to GetTaskFailedMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections;

using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;

using PluginInfo;

using AdminStudio.TestCenter;
using AdminStudio.Utilities;
using AdminStudio.Utilities.TestCenter;
using AdminStudio.Utilities.PluginHelpers;
using AdminStudio.Logger;

using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.ApplicationFramework.SharedObjects.Interfaces;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;
using AdminStudio.ApplicationFramework.TestEngine;
using AdminStudio.ApplicationFramework.TestEngine.Engine;
using AdminStudio.ApplicationFramework.TestEngine.Interfaces;
using AdminStudio.ApplicationFramework.Controller.Tasks;
using AdminStudio.SCCM.Model.Disconnected;


namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
	/// <summary>
	/// Task that tests the package named by PackageId; the Receipt handed to the base supplies the
	/// receipt id and cancel token source, and RecordHistory files entries under the receipt's own
	/// package id.
	/// </summary>
	public sealed class TestTask : NonPluginReadyTask
    {
        /// <summary>
        /// Package that is checked out, tested, reverted and has its test and VDA results saved.
        /// </summary>
        public int PackageId { get; set; }

        public TestTask(IClientAFInterface client, Receipt receipt, int packageId) : base(client, receipt)
        {
            PackageId = packageId;
        }

        public override string TaskName
        {
            get { return "Run Tests"; }
        }

        /// <summary>
        /// Set only when the package fails to initialize in ExecuteTasks, so GetTaskFailedMessage
        /// can return the specific reason.
        /// </summary>
        public string FailureMessage { get; set; }

        public override void RecordHistory(string message)
        {
            // History is written against Receipt.PackageID rather than the PackageId property,
            // with the Testing action.
            EventNexus.Raise(this, new PackageHistoryEventArgs(Client.Connection, Shared.Enumerations.PackageHistoryAction.Testing, message, Receipt.PackageID));
        }

        public override AFActionType GetTaskType()
        {
            return AFActionType.ExecuteTest;
        }

        public override Type GetActionSupportedInterface()
        {
            return typeof(ISupportFix);
        }

        /// <summary>
        /// Returns true only when the test sequence produced non-null results; every failure path
        /// before that leaves success false.
        /// </summary>
        protected override bool ExecuteTasks(bool threadSafe = false, BasePlugin pluginInstance = null)
        {
            var success = false;
            string failureMessage = string.Empty;

            Logging.logger.Debug("Assembling ITestable");

            // Reporting feedback of the package to the log
            ReportMessage("Preparing the Deployment Type for testing...");

            // A hard cast, so task data of any other type throws InvalidCastException before any
            // checkout happens.
            var options = (UserOptionsBase)Client.TaskData;
            // Returns null when building the package throws ArgumentException, in which case the
            // receipt has already been marked failed.
            var testablePackage = GetTestableObject(Client.Connection, options.IsAutoTest);
            // The && short-circuit means IsInitialized is only called on a non-null package;
            // otherwise failureMessage stays empty.
            if(testablePackage != null && testablePackage.IsInitialized(out failureMessage))
            {
                ReportMessage("Deployment Type ready for testing.");

                // VDA errors are logged and swallowed so the regular test harness still runs.
                try
                {
                    RunVDA(testablePackage);
                }
                catch (System.Exception ex)
                {
                    Logging.logger.Error("Exception running VDA analysis " + ex.StackTrace);
                }

                Logging.logger.Debug("Have a valid ITestable, assembling test tasks");

                var harness = new TestHarness(testablePackage, Receipt.ReceiptID, Receipt.CancelTokenSource, options);

                // The harness gets its own list of package objects, the parent plus any suite
                // children. tempPath is null unless children were extracted. This call sits
                // outside the try, so if it throws, the finally block below does not run.
                var testablePackages = GetTestableObjects(Client.Connection, out ASTempDirectory tempPath);
                try
                {
                    // Define the sequence of Task actions:
                    Func<TestCenterResults, TestCenterResults>[] tasksToRun = new Func<TestCenterResults, TestCenterResults>[] { x => harness.RunTests(testablePackages), x => SaveTestResults(testablePackage, x, options) };

                    // Run the sequence of Task actions:
                    Logging.logger.Debug("Starting Test Harness");
                    var results = ExecuteSequence(tasksToRun);

                    // Report Process feedback
                    ReportMessage("Tests Executed =================================================");

                    // A null result from the sequence skips the summary, and the task reports
                    // failure.
                    if (results != null)
                    {
                        var totalTestsRan = 0;
                        var totalErrors = 0;
                        var totalWarnings = 0;

                        // Totals are summed across run types. For example, two run types with 3
                        // and 5 tests executed and 1 and 0 errors give "Run:8 Erorrs:1".
                        foreach (var runType in results.DictTotalRans)
                        {
                            var stats = runType.Value;

                            totalTestsRan += stats.TestsExecuted.Count;
                            totalErrors += stats.TotalErrors;
                            totalWarnings += stats.TotalWarnings;

                            // Reporting feedback of the package to the log
                            ReportMessage(String.Format("Run: {0}", stats.TestsExecuted.Count));
                            ReportMessage(String.Format("Erorrs: {0}", stats.TotalErrors));
                            ReportMessage(String.Format("Warnings: {0}", stats.TotalWarnings));
                        }

                        RecordHistory(
                            string.Format("Tests Executed => Run:{0} Erorrs:{1} Warnings:{2}", totalTestsRan, totalErrors, totalWarnings));
                        success = true;
                    }
                }
                finally
                {
                    // Runs even if the harness or saving throws, releasing the checkout taken in
                    // GetTestableObject and deleting the extracted child files.
                    if (options.IsAutoTest)
                    {
                        ITestEngineDataLayer dataLayer = new TestEngineDataLayer(Client.Connection, true);
                        dataLayer.RevertCheckout(PackageId);
                    }

                    if (tempPath != null)
                    {
                        tempPath.Dispose();
                    }
                }
            }
            else
            {
                FailureMessage = failureMessage;
                ReportMessageWithType(string.Format("Unable to initialize package. {0}", FailureMessage), TransactionMessageType.Failure);

                // Only reverted when a package object exists, which means the checkout that
                // precedes its construction succeeded.
                if (options.IsAutoTest && testablePackage != null)
                {
                    ITestEngineDataLayer dataLayer = new TestEngineDataLayer(Client.Connection, true);
                    dataLayer.RevertCheckout(PackageId);
                }
            }

            return success;
        }

        /// <summary>
        /// Prefers the initialization failure text over the base class's generic message.
        /// </summary>
        protected override string GetTaskFailedMessage()
        {
            if (!string.IsNullOrEmpty(FailureMessage))
                return FailureMessage;

            return base.GetTaskFailedMessage();
        }

        /// <summary>
        /// Runs the stored test procedures linked to the package's tests. Each procedure runs
        /// inside a unit of work, and its first result cell is read as an integer.
        /// </summary>
        TestCenterResults ExecuteASTestProcedures(ITestable testablePackage)
        {
            TestCenterResults result = null;

            ITestEngineDataLayer dataLayer = new TestEngineDataLayer(Client.Connection, true);
            var testProcs = dataLayer.GetTestProcedures();
            if (testProcs.Count > 0)
            {
                foreach (var testGroup in testablePackage.TestsToRun)
                {
                    if (testGroup.Value.Count > 0)
                    {
                        // Join pairs every test with every procedure whose TestID equals its Oid.
                        // A test with two procedures runs both, and a test with none is skipped.
                        foreach (var item in testGroup.Value.Join(testProcs, test => test.Oid, proc => proc.TestID, (test, proc) => new { Test = test, TestProcedure = proc }))
                        {
                            string procName = item.TestProcedure.ProcedureName;

                            dataLayer.Execute(uow =>
                            {
                                int testResult = -1;

                                try
                                {
                                    SelectedData rowSet = uow.ExecuteSproc(procName, new OperandValue[] { });

                                    if (rowSet.ResultSet.Count() > 0)
                                    {
                                        // A non-numeric first cell or an empty row set throws here
                                        // and is handled by the catch, leaving the result at -1.
                                        testResult = Convert.ToInt32(rowSet.ResultSet[0].Rows[0].Values[0].ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ReportMessage(ex.Message, Receipt.ReceiptID);
                                    Logging.logger.Error(ex);
                                    // One failing procedure marks the whole receipt failed, but
                                    // the loops continue with the remaining procedures.
                                    UpdateReceiptWithStatus(TransactionState.Failed);
                                    return testResult;
                                }

                                ReportMessage("Test procedure {0} executed successfully and return a value of {1}", procName, testResult);

                                return testResult;
                            });
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the results unchanged so it can serve as the final step of a sequence.
        /// </summary>
        TestCenterResults SaveTestResults(ITestable Package, TestCenterResults results, UserOptionsBase options)
        {
            ITestEngineDataLayer dataLayer = new TestEngineDataLayer(Client.Connection, true);
            dataLayer.SaveTestResults(Package, PackageId, results, options);

            return results;
        }

        /// <summary>
        /// Assessment only runs when Initialize succeeds. Its results are fetched and saved as a
        /// two-step sequence whose return value is discarded.
        /// </summary>
        void RunVDA(ITestable testable)
        {
            DesktopAssessment vda = new DesktopAssessment();
            if (vda.Initialize(testable, new Reporter(Receipt.ReceiptID)))
            {
                vda.Run();

                Func<TestCenterResults, TestCenterResults>[] tasksToRun = new Func<TestCenterResults, TestCenterResults>[]
                { 
                    x => { return vda.GetTestResults(); },
                    x => { return SaveVDAResults(x); }
                };

                Logging.logger.Debug("Saving VDA results.");
                ExecuteSequence(tasksToRun);
            }
        }

        TestCenterResults SaveVDAResults(TestCenterResults results)
        {
            ITestEngineDataLayer dataLayer = new TestEngineDataLayer(Client.Connection, true);
            dataLayer.SaveVDAResults(PackageId, results);

            return results;
        }

        /// <summary>
        /// The parent is always added first. Children follow only when the parent can be suite
        /// tested and the data layer lists children for it. On ArgumentException the receipt is
        /// marked failed and the list built so far is returned.
        /// </summary>
        List<ITestable> GetTestableObjects(IFNConnectionInfo connection, out ASTempDirectory tempPath)
        {
            List<ITestable> packages = new List<ITestable>();

            tempPath = null;

            try
            {
                ITestEngineDataLayer dataLayer = new TestEngineDataLayer(connection, true);

                var parentPkg = new TestPackage(PackageId, dataLayer)
                {
                    ConnectionString = connection.ADOConnectionString
                };
                packages.Add(parentPkg);

                if (parentPkg.CanBeSuiteTested())
                {
                    var childPkgs = dataLayer.GetChildPackages(PackageId);
                    if (childPkgs.Count > 0)
                    {
                        tempPath = ExtractChildPackages(parentPkg, childPkgs);

                        // An out parameter cannot be captured inside a lambda, so the directory is
                        // copied to a local first.
                        var extractPath = tempPath;
                        childPkgs.ForEach(pkg =>
                        {
                            // Children are built with false, their parent id and the shared
                            // extraction directory, so they read files from the extracted set.
                            packages.Add(new TestPackage(int.Parse(pkg.PackageId.ToString()), dataLayer, false, pkg.ParentPackageId, extractPath)
                            {
                                ConnectionString = connection.ADOConnectionString
                            });
                        });
                    }
                }
            }
            catch (ArgumentException ex)
            {
                ReportMessage(ex.Message, Receipt.ReceiptID);
                Logging.logger.Error(ex);
                UpdateReceiptWithStatus(TransactionState.Failed);
            }

            return packages;
        }

        /// <summary>
        /// For an .exe parent, compared case-insensitively, the parent itself is extracted. For a
        /// .ps1 parent, compared case-sensitively, each child whose file name ends in .exe is
        /// extracted with its own id. Any other extension, such as "Setup.PS1", returns null and
        /// extracts nothing.
        /// </summary>
        ASTempDirectory ExtractChildPackages(ITestable Parent, List<SuitePackage> childPackages)
        {
            ReportMessage("Extracting the child packages.");

            var exeExt = ".exe";
            ASTempDirectory tempPath = null;
            if (String.Equals(Path.GetExtension(Parent.ObjectPathOrUrl), exeExt, StringComparison.OrdinalIgnoreCase))
            {
                var dataLayer = new TestEngineDataLayer(Client.Connection, true);

                tempPath = new ASTempDirectory();
                ExtractExePackage(tempPath, dataLayer, Parent.ObjectPathOrUrl);
            }
            else if (Path.GetExtension(Parent.ObjectPathOrUrl) == ".ps1")
            {
                var exeChildPackages = childPackages.Where(x => x.FileName.path_ext().EqualsIgnoreCase(exeExt));

                var dataLayer = new TestEngineDataLayer(Client.Connection, true);
                tempPath = new ASTempDirectory();
                foreach (var pkg in exeChildPackages)
                {
                    ExtractExePackage(tempPath, dataLayer, pkg.FileName, pkg.PackageId);
                }
            }

            return tempPath;
        }

        void ExtractExePackage(ASTempDirectory tempPath, ITestEngineDataLayer dataLayer, string path, int pkgId = 0)
        {
            // Matches the stored package type text against each enum value's description
            // attribute. The lookup runs inside the predicate, so it repeats per value until one
            // matches, and no match yields the enum's default value. A pkgId of 0 falls back to
            // PackageId.
            var type = Enum.GetValues(typeof(ExeHelper.ExeType))
                                  .Cast<ExeHelper.ExeType>()
                                  .FirstOrDefault(v => v.GetTestDescriptionAttributeValue() == dataLayer.GetASCMPackageData((pkgId == 0) ? PackageId : pkgId, "csExePackageType", "ExePackageType"));

            var isExtractable = true;
            // An unknown type is still extracted unless the file is a valid PE executable image
            // with a .WISE section. Section names are NUL-padded, hence the trim.
            if (type == ExeHelper.ExeType.Unknown)
            {
                var reader = new PeHeaderReader(path);
                if (reader.IsPEHeaderValid == true && reader.IsExecutableImage == true)
                {
                    isExtractable = reader.ImageSectionHeaders.Count(section => section.Section.Trim(char.MinValue).Equals(".WISE")) == 0;
                }
            }

            if (isExtractable)
            {
                // The temporary directory is converted to its path string by an explicit cast.
                ExeHelper.ExtractSuitPackageFiles(path, (string)tempPath, type);
            }
        }

        ITestable GetTestableObject(IFNConnectionInfo connection, bool isAutoTest)
        {
            TestPackage testablePackage = null;

            try
            {
                ITestEngineDataLayer dataLayer = new TestEngineDataLayer(connection, true);
                // This checkout is reverted in ExecuteTasks.
                if (isAutoTest)
                {
                    dataLayer.CheckoutPackage(PackageId);
                }

                testablePackage = new TestPackage(PackageId, dataLayer)
                {
                    ConnectionString = connection.ADOConnectionString
                };
            }
            catch (ArgumentException ex)
            {
                ReportMessage(ex.Message, Receipt.ReceiptID);
                Logging.logger.Error(ex);
                UpdateReceiptWithStatus(TransactionState.Failed);
            }

            return testablePackage;
        }

        /// <summary>
        /// Returns the app-compat test failures for PackageId that the data layer reports as
        /// fixable.
        /// </summary>
        IEnumerable<IASTest> GetFailedAppCompatTests()
        {
            var engine = new TestEngineDataLayer(Client.Connection, true);
            return engine.GetFixableAppCompatFailures(PackageId, true);
        }

        void ReportMessage(string message, Guid receiptID)
        {
            // Every call adds a "Tested;" history entry before raising the progress message, so
            // repeated error reports add repeated history rows.
            RecordHistory("Tested;");

            EventNexus.Raise(this, new ProviderMessageListEventArgs(
                new List<ITransactionMessage> { 
                    new TransactionMessage(message, receiptID, TransactionMessageType.Progress) }));
        }
    }
}
