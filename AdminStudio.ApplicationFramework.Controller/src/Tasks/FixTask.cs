/*
 * Applies automated fixes to a package and records what was fixed. ExecuteTasks loads the package,
 * resolves the ID that fixes apply to and wraps it as a testable object. If a repository is in
 * use, the package must be checked out first. A test harness then runs either every fix or only
 * those for the listed tests. SaveFixResults stores the results and history and puts the fix
 * transform name on the receipt, which a later reimport appends to the package's transforms.
 */
#region Using Directives
using PluginInfo;
using System;
using System.Collections.Generic;
using System.Linq;

using AdminStudio.Logger;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.ApplicationFramework.SharedObjects.Interfaces;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.TestEngine;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;
using AdminStudio.Utilities;
using AdminStudio.Utilities.TestCenter;
using AdminStudio.SCCM.Model;
#endregion

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    public class FixTask : NonPluginReadyTask
    {

        /// <summary>
        /// Set as FailureMessage when the checkout check fails, so GetTaskFailedMessage reports
        /// this text instead of the base message.
        /// </summary>
        const string FILENOTCHECKEDOUT = "The package was not checked out from the repository";

        #region FIELDS
        /// <summary>
        /// True only when the second constructor gets a non-empty test ID list. It selects a
        /// selective harness run, ad hoc statistics and history, and removal of the earlier fix
        /// transform.
        /// </summary>
        bool _IsSelectiveFix;
        /// <summary>
        /// Semicolon-separated test IDs as the caller gives them; they are converted to internal
        /// IDs before a selective run.
        /// </summary>
        string _TestIDs = string.Empty;
        int _PackageId;
        Guid _TransactionId;
        #endregion

        #region PROPERTIES

        public string TestIDs
        {
            get { return _TestIDs; }
            set { _TestIDs = value; }
        }

        /// <summary>
        /// Stays null unless the checkout check fails; GetTaskFailedMessage falls back to the base
        /// message when it is null or empty.
        /// </summary>
        public string FailureMessage
        {
            get;
            set;
        }
       
        public int PackageId
        {
            get { return _PackageId; }
            set { _PackageId = value; }
        }
        #endregion

        #region CTOR
        /// <summary>
        /// Leaves PackageId at 0 unless it is set through the property, and never makes the fix
        /// selective.
        /// </summary>
        public FixTask(ClientAFInterface client, Receipt receipt) : base(client, receipt) 
        { 
            _TransactionId = receipt.ReceiptID;
        }

        public FixTask(IClientAFInterface client, Receipt receipt, int PackageId, string TestIDs = null) : base(client, receipt)
        {
            _PackageId = PackageId;
            _TransactionId = receipt.ReceiptID;

            if (!string.IsNullOrEmpty(TestIDs))
            {
                _IsSelectiveFix = true;
                _TestIDs = TestIDs;
            }
        }
        #endregion

        #region OVERRIDES
        protected override bool ExecuteTasks(bool threadSafe = false, BasePlugin pluginInstance = null)
        {
            ITestEngineDataLayer testdatalayer = new TestEngineDataLayer(Client.Connection, true);
            
            ASCMPackage package = testdatalayer.GetPackage(PackageId);
            // The fixable ID may differ from PackageId. The testable object, checkout check and
            // saved results use it, and PackageId is still passed alongside.
            int packageId = package.GetFixablePackageID();

            ITestable TestablePackage = GetTestableObject(Client.Connection, packageId);
            if (TestablePackage != null)
            {
                string activityId;
                // The checkout check applies only when a repository is in use; without one, fixes
                // proceed.
                if (testdatalayer.UsingRepository() && !testdatalayer.IsCheckedOut(TestablePackage.UniqueId, out activityId))
                {
                    FailureMessage = FILENOTCHECKEDOUT;
                    return false;
                }

                TestCenterResults Results = null;
                UserOptions Options = Client.TaskData as UserOptions;
                TestHarness harness = new TestHarness(TestablePackage, _TransactionId, Receipt.CancelTokenSource, Options);
                if (!_IsSelectiveFix)
                {
                    // Two steps: run every fix, then save the results that the second step
                    // receives as x.
                    Func<TestCenterResults, TestCenterResults>[] sequences = 
                    {
                        x => harness.RunFixes(),
                        x => SaveFixResults(x, packageId)
                    };
                    Results = ExecuteSequence(sequences);
                }
                else
                {
                    // Splits the IDs on ';', so "T1;T2" becomes two entries, maps them to internal
                    // IDs and rejoins those with ';' for the harness.
                    List<string> LstTestIdsToFix = GetListOfTestIdInternalsToFix(Client.Connection, new List<string>(_TestIDs.Split(new char[] { ';' })));
                    Func<TestCenterResults, TestCenterResults>[] sequences = 
                    {
                        x=> harness.RunSelectiveFixes(string.Join(";",LstTestIdsToFix)),
                        x=> SaveFixResults(x, packageId)
                    };
                    Results = ExecuteSequence(sequences);
                }

                // When Results is null, history and reimport are skipped, but the task still
                // returns true.
                if (Results != null)
                {                    
                    int TotalErrors = 0;
                    int TotalWarnings = 0;
                    // Sums fixed counts over every run entry; two entries with 3 and 2 errors
                    // fixed record Erorrs:5.
                    foreach (var dictResult in Results.DictTotalRans)
                    {
                        RunStats r = dictResult.Value;
                        TotalErrors += r.TotalErrorsFixed;
                        TotalWarnings += r.TotalWarningsFixed;
                    }
                    RecordHistory(string.Format("Applied Fixes => Erorrs:{0} Warnings:{1}", TotalErrors, TotalWarnings));
                    
                    //last check if we need to reimport package because of the subtask is successful 
                    //and user checked  "Reimport the package into the DB when complete."
                    if (Options.IsReimportRequired && !string.IsNullOrEmpty(Receipt.FixTransformPath)) 
                    {
                        // Receipt.FixTransformPath was set by SaveFixResults during this run, so
                        // the reimport carries the newest fix transform.
                        ReimportPackage(package, TestablePackage);
                    }
                }
                return true;
            }
            // Reached only when GetTestableObject returned null after it reported the error and
            // marked the receipt as Error.
            return false;
        }

        /// <summary>
        /// Builds one import item that keeps the existing path and package ID. Its Transforms
        /// metadata lists the package's current transforms followed by the latest fix transform.
        /// For example, a package with transforms A and B gets "A;B;F", where F is the fix
        /// transform path.
        /// </summary>
        private void ReimportPackage(ASCMPackage package, ITestable TestablePackage)
        {
            List<IImportItem> LstFilepathAndExistingPackIds = new List<IImportItem>();

            List<string> Transforms = new System.Collections.Generic.List<string>();
            ImportItem ImportItem = new ImportItem()
            {
                Path = TestablePackage.ObjectPathOrUrl,
                ExistingPackageId = TestablePackage.UniqueId,
                GroupPath = "",
                Metadata = new System.Collections.Hashtable()
            };
            Transforms.AddRange(package.Transforms);
            Transforms.Add(Receipt.FixTransformPath);
            ImportItem.Metadata["Transforms"] = string.Join(";", Transforms);
            LstFilepathAndExistingPackIds.Add(ImportItem);

            //fire the import event to import files one at a time.
            InvokeSubTaskAndWait(new ImportEventArgs(Client.Connection, LstFilepathAndExistingPackIds), 150, true);
        }

        protected List<string> GetListOfTestIdInternalsToFix(IFNConnectionInfo ConnectionInfo, List<string> LstTestOIDs)
        {
            List<string> LstTestIDInternal = new List<string>();
            var datalayer = new TestEngineDataLayer(ConnectionInfo, true);
            return datalayer.GetTestIDInternalsByOID(LstTestOIDs);

        }

        /// <summary>
        /// Returns null when building the TestPackage throws ArgumentException, after it reports
        /// the message, logs the stack trace and sets the receipt to Error. Other exceptions are
        /// not caught here.
        /// </summary>
        protected ITestable GetTestableObject(IFNConnectionInfo ConnectionInfo, int PackageId)
        {
            ITestable ReturnValue = null;
            ITestEngineDataLayer Dal = new TestEngineDataLayer(ConnectionInfo, true);
            try
            {
                ReturnValue = new TestPackage(PackageId, Dal, true, this.PackageId);
            }
            catch (ArgumentException ex)
            {
                ReportMessage(ex.Message, _TransactionId);
                Logging.logger.Error(ex.StackTrace);
                UpdateReceiptWithStatus(TransactionState.Error);
            }
            return ReturnValue;
        }

        protected TestCenterResults SaveFixResults(TestCenterResults Results, int packageId)
        {
            TestEngineDataLayer datalayer = new TestEngineDataLayer(Client.Connection, true);

            // Keeps each fix list that has at least one fix with an empty message. Only the first
            // such list goes to GetFixResults, and when there are none the call is skipped.
            var lstFixeData = Results.DictFixes.Values.Where(x => x.FindAll(GetEmptyResults).Count > 0);
            if (lstFixeData.Count() > 0)
            {
                datalayer.GetFixResults(packageId, lstFixeData.First());
            }

            //This will remove the previous fix transforms 
            if (_IsSelectiveFix)
            {
                datalayer.RemoveFixTransform(packageId, Results.FixTransformName);
            }
            

            // Full runs save FullFixRun statistics and lfsFull history; selective runs save
            // AdhocFixRun statistics and lfsAdhoc history.
            datalayer.SaveFixResults(packageId, this.PackageId, Results, _IsSelectiveFix ? StatType.AdhocFixRun : StatType.FullFixRun);

            LastFixState FixesType = LastFixState.lfsFull;
            if (_IsSelectiveFix)
            {
                FixesType = LastFixState.lfsAdhoc;
            }
            datalayer.SaveFixesHistory(packageId, Results.FixTransformName , FixesType);
            Receipt.FixTransformPath = Results.FixTransformName; //last fix transform that was created or updated.
            return Results;
        }

        private bool GetEmptyResults(FixResultObject fix)
        {
            return string.IsNullOrEmpty(fix.Message);
        }

        protected void ReportMessage(string MessageToPost, Guid TransactionGuid)
        {
            // Wraps the text in a one-element list of error messages keyed by the given
            // transaction ID.
            ProviderMessageListEventArgs e = new ProviderMessageListEventArgs(new List<ITransactionMessage>() { new TransactionMessage(MessageToPost, TransactionGuid, TransactionMessageType.Error) });
            EventNexus.Raise<ProviderMessageListEventArgs>(this, e);
        }

        public override void RecordHistory(string message)
        {
            EventNexus.Raise<PackageHistoryEventArgs>(this, new PackageHistoryEventArgs(Client.Connection, Shared.Enumerations.PackageHistoryAction.Fix, message, Receipt.PackageID));
        }

        public override AFActionType GetTaskType()
        {
            return AFActionType.Fix;
        }

        public override Type GetActionSupportedInterface()
        {
            return typeof(ISupportFix);
        }

        public override string TaskName
        {
            get
            {
                return "Run Fixes";
            }
        }

        protected override string GetTaskFailedMessage()
        {
            if (!string.IsNullOrEmpty(this.FailureMessage))
                return FailureMessage;

            return base.GetTaskFailedMessage();
        }
        #endregion
    }
}
