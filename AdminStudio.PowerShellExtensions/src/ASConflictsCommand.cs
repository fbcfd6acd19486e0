/*
 * Runs conflict analysis for one catalog package against a set of target packages as the
 * Test-ASConflicts cmdlet. ProcessRecord hands RunConflictTests to a worker thread and pumps the
 * main thread while it runs. The worker looks up the source package and builds the target ID list
 * from groups, from explicit IDs, or else from the source package's own group, then calls
 * CatalogOperations. Progress and rule messages raised by CatalogOperations come back through the
 * event handlers, which strip tabs and pass everything through Send_Message into ReportProgress.
 * _currentPackageName is set before the rule messages arrive and goes out ahead of each one.
 */
namespace AdminStudio.PowerShellExtensions
{
    using AdminStudio.Platform.Core;
    using AdminStudio.Platform.Helpers;
    using AdminStudio.Platform.Notifications;
    using AdminStudio.Services.Client;
    using AdminStudio.Utilities;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;


    [Cmdlet(VerbsDiagnostic.Test, "ASConflicts")]
    [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
    public class ASConflictsCommand : TestBaseCmdLet
    {
        #region Parameters

        [Parameter(Position = 1, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "ID of the Package in Application Catalog", Mandatory = true)]
        public int PackageId { set; get; }

        [Parameter(HelpMessage = "Target Groups to run Conflict Analysis against.")]
        public string[] TargetGroups { set; get; }

        [Parameter(Mandatory = false, HelpMessage = "Target Package RowIDs to run Conflict Analysis against. NOTE: this parameter is obsolete and will be replaced with a mandatory parameter in the future.")]
        public string[] TargetPackageIDs { set; get; }

        [Parameter(Mandatory = false, HelpMessage = "Rules to run. Comma separated list.")]
        public string[] Rules { set; get; }

        #endregion

        /// <summary>
        /// Product name of the source package, set by RunConflictTests and re-sent as a progress
        /// item before every text message.
        /// </summary>
        private string _currentPackageName = string.Empty;
        /// <summary>
        /// Holds the result of CheckForConflictRulesWithMessages; only a true value leads to the
        /// final "Testing Ended" item.
        /// </summary>
        private bool bConflictSuccess;
        
        protected override bool EnsureMinimumParametersPassed()
        {
            // Only negative IDs are rejected here; 0 passes this check and is left to the package
            // lookup.
            if (this.PackageId < 0)
            {
                RaiseErrorAndStop("Source PackageId is needed to run Conflicts.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        protected override string GetScriptDisplayName()
        {
            return "ASConflicts";
        }

        protected override void ProcessRecord()
        {
            // invoke the -Verbose & -Debug flags and set values accordingly
            base.ProcessRecord();
            this.LaunchWorkerThread(new DoWorkEventHandler(RunConflictTests));

            // It's easy to starve the main thread stuck in C#.
            // Rather periodically allow some processes to be worked on.
            PumpMessagesAndWait(150);
        }

        // Runs the conflict tests in a separate thread. To avoid writing to host directly
        private void RunConflictTests(object sender, DoWorkEventArgs e)
        {
            // Both connection strings are read once up front: the plain one goes to
            // CheckForConflictRulesWithMessages, and the managed one goes to the catalog, package
            // and PlatformPackage helpers.
            string connectionString = this.ConnectionString;
            string managedConnectionString = this.ManagedConnectionString;

            CatalogHelper catalogInterface = new CatalogHelper(managedConnectionString);

            int sourcePackageID = this.PackageId;
            PackageHelper targetPackage = PackageHelper.GetPackage(PackageId, managedConnectionString);

            if (targetPackage == null)
            {
                RaiseErrorAndStop(string.Format("Package with RowID[{0}] not found.", PackageId), "Invalid_PkgRowId", ErrorCategory.InvalidData);
            }

            _currentPackageName = targetPackage.ProductName;
            // Opens the progress display with the package name before any rule messages arrive.
            this.Send_Message(new ProgressItem(_currentPackageName, 0));

            // Targets are kept as strings because they are finally joined into one pipe-separated
            // argument; group members and explicit IDs are appended without removing duplicates.
            List<string> targetPackages = new List<string>();

            // Use the targetGroups and or targetPackageIDs
            if (TargetGroups != null && TargetGroups.Length > 0)
            {
                foreach (string groupName in TargetGroups)
                {
                    IEnumerable<int> pgIDs = catalogInterface.GetPackageIDsInGroup(groupName);
                    foreach (int id in pgIDs)
                    {
                        targetPackages.Add(id.ToString());
                    }
                }
            }

            // Explicit IDs are added as typed, without parsing, after any group members.
            if (TargetPackageIDs != null && TargetPackageIDs.Length > 0)
            {
                targetPackages.AddRange(TargetPackageIDs);
            }

            // This fallback applies only when groups and IDs together yield nothing, e.g. no
            // parameters were given or the named groups are empty; the source package's own group
            // is then used.
            if (targetPackages.Count == 0) // none found; so compare all in the current group
            {
                int groupID = catalogInterface.GetGroupIDFromPacakgeID(sourcePackageID);
                IEnumerable<int> pgIDs = catalogInterface.GetPackageIDsInGroup(groupID);
                foreach (int id in pgIDs)
                {
                    targetPackages.Add(id.ToString());
                }
            }

            // Drops the source package so it isn't compared with itself, e.g. PackageId 12 with
            // targets "10","12","13" leaves "10","13". List.Remove drops only the first match, and
            // a typed ID such as "012" doesn't match.
            targetPackages.Remove(string.Empty + PackageId);

            // make a single string 
            string targetPackageIDs = string.Join("|", targetPackages.ToArray());
            // Without -Rules, GetSelectedTests supplies the list, and that list is always empty.
            List<string> selectedTests = Rules != null ? Rules.ToList() : this.GetSelectedTests();

            CatalogOperations catalogOperations = new CatalogOperations();
            // Handlers are attached before the check starts, so begin, done, per-rule and progress
            // messages raised during it all reach the progress stream; begin and done share one
            // handler because both carry only a string.
            catalogOperations.OnConflictBegin += new OnConflictBeginDelegate(this.catalogOperations_Message);
            catalogOperations.OnConflictDone += new OnConflictDoneDelegate(this.catalogOperations_Message);
            catalogOperations.OnConflictMsg += new OnConflictMsgDelegate(this.catalogOperations_OnConflictMsg);
            catalogOperations.OnConflictProgressMsg += new OnConflictProgressMsgDelegate(this.catalogOperations_OnConflictProgressMsg);
            // The pipe-joined targets, e.g. "10|13", and the rule list go in together; the
            // returned flag is kept in bConflictSuccess.
            bConflictSuccess = catalogOperations.CheckForConflictRulesWithMessages(connectionString, sourcePackageID, targetPackageIDs, selectedTests);
            if (bConflictSuccess == true)
            {
                // A fresh PlatformPackage for the source package is attached to the final progress
                // item.
                PlatformPackage targetPlatformPackage = new PlatformPackage(PackageId, this.ManagedConnectionString);
                this.Send_Message(new ProgressItem("Testing Ended", targetPlatformPackage));
            }
        }

        private List<string> GetSelectedTests()
        {
            // Returns an empty list, so without -Rules the rule selection passed on is empty.
            List<string> taskRuleGuids = new List<string>();

            return taskRuleGuids;
        }
        //******************************************
        // Handle events from CatalogOperations
        //******************************************
        void catalogOperations_Message(string message)
        {
            // Tabs are removed from every incoming message, e.g. "\tRule A" becomes "Rule A".
            message = message.Replace("\t", "");
            this.Send_Message(message);
        }
        /// <summary>
        /// Report messages at the end of each test
        /// </summary>
        void catalogOperations_OnConflictMsg(string message, long step, ref bool cancel)
        {
            // step and cancel are not used; cancel is left as received.
            message = message.Replace("\t", "");
            this.Send_Message(message);
        }
        /// <summary>
        /// Report progress of each test perfromed in the conflict rules test.
        /// </summary>
        /// <param name="message">Message to indicate the test being performed</param>
        /// <param name="range">Value to indicate total tests to be performed.</param>
        /// <param name="step">Incremental Value to indicate total tests performed.</param>
        void catalogOperations_OnConflictProgressMsg(string message, long range, long step, ref bool cancel)
        {
            // range and step are ignored; only the text is forwarded, not a percentage.
            message = message.Replace("\t", "");
            this.Send_Message(message);
        }

        //******************************************
        // send message to progress bar
        //******************************************
        private void Send_Message(ProgressItem record)
        {
            // Every item goes out with a percent value of 0; the ProgressItem travels as the
            // event's user state.
            ReportProgress(this, new ProgressChangedEventArgs(0, record));
        }
        private void Send_Message(string message)
        {
            // Each text message is preceded by a package-name item, so the display shows which
            // package it belongs to; the text item carries 4 where the name item carries 0.
            Send_Message(new ProgressItem(_currentPackageName, 0));
            ReportProgress(this, new ProgressChangedEventArgs(0, new ProgressItem(message, 4)));
        }
    }
}
