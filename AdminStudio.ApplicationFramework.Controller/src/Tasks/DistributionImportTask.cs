/*
 * Imports an application from a distribution server into the catalog. A single plugin step fetches
 * the package files and wraps each in a PluginImport tagged with the connection name. Every
 * resulting item is then checked for an existing wrapped package and handed to its own import
 * sub-task. The task takes its package ID from the child receipts those sub-tasks produce and
 * records history only after that ID is known.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using PluginInfo;
using AdminStudio.Utilities;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    public class DistributionImportTask : DistributionBaseTask
    {
        public DistributionImportTask(IClientAFInterface client, Receipt receipt)
            : base(client, receipt, true)
        {
        }

        /// <summary>
        /// Raises a package history event for the receipt's current PackageID, so in this task it
        /// is called only after that ID has been set from the child receipts.
        /// </summary>
        public override void RecordHistory(string message)
        {
            EventNexus.Raise(this, new PackageHistoryEventArgs(Client.Connection, ManagementAction.ReceivePackage, message, Receipt.PackageID));
        }

        protected override bool ExecuteTasks(bool threadSafe = false, BasePlugin pluginInstance = null)
        {
            IImportData ImportDataCreator(string filePath)
            {
                ReportMessage("Creating Import object for file {0}", filePath);
                return new PluginImport(filePath, true) { SystemConnectionName = Receipt.DeploymentData.ConnectionName };                   
            }


            // Deployment data that is not an import request ends the task with false before any
            // plugin call.
            var importData = Receipt.DeploymentData as IDeploymentImport;
            if (importData == null)
            {
                ReportMessage("null importData encountered in DistributionImportTask->ExecuteTasks()");
                return false;
            }

            ReportMessage("Beginning import from distribution server {0} into group {1}", importData.Server, importData.TargetASGroupPath);            

            // Ignores the incoming state and builds the first one from the plugin's import,
            // passing the receipt's ID, cancel token and progress along with the application ID
            // and share directory.
            ImportDistResult StartImport(ImportDistResult _)
            {
                var pluginImportData = (pluginInstance as ISupportDistributionImport).Import(CreateCredentialsFromDeploymentData(Receipt.DeploymentData), 
                    new DistributeImportActionData(Receipt.ReceiptID, Receipt.CancelTokenSource.Token, importData.ApplicationID, importData.ShareDirectory, Receipt.Progress), ImportDataCreator);
                return new ImportDistResult(pluginImportData);
            }

            Receipt.GroupPath = importData.TargetASGroupPath; // needed to take work into the right group directory.

            var pluginImported = ExecuteSequence<ImportDistResult>(StartImport);
            
            // A missing result or an empty list of imported items counts as failure.
            if (pluginImported == null || !pluginImported.ImportData.Any())
            {
                ReportMessageWithType("Failed to import application", TransactionMessageType.Error);
                return false;
            }

            ReportMessage("Beginning import of distribution data gathered from server {0}", importData.Server);

            var catalog = new CatalogDataLayer(Client.Connection);

            foreach (var data in pluginImported.ImportData)
            {                
                // Returns false at the first item that already has a wrapped package in the
                // catalog; items before it have already been sent to import sub-tasks by then.
                if (catalog.IsSCCMPackageWrapped(data))
                {
                    ReportMessageWithType("Unable to reimport the package as a wrapped package for this already exists in the catalog. Please delete the wrapped package and try again.", TransactionMessageType.Error);
                    return false;
                }

                // The sub-task result is not checked here; success is judged afterwards from the
                // child receipts' package IDs.
                InvokeSubTaskAndWait(new DistributionDoPluginImportEventArgs(new List<IImportData>() { data }, Receipt), 150);
            }

            // Takes the package ID from the first child receipt with a non-zero ID; the import
            // fails if none has one.
            if (!Receipt.ChildReceipts.Any(x => x.PackageID != 0))
            {
                ReportMessageWithType("Failed to import application", TransactionMessageType.Error);
                return false;
            }
            Receipt.PackageID = Receipt.ChildReceipts.First(x => x.PackageID != 0).PackageID;

            // The chosen ID is non-zero but may be negative, e.g. child IDs 0 and -1 give -1 and
            // no history entry.
            if (Receipt.PackageID > -1)
            {            
                RecordHistory("Imported from Distribution Source;");
            }
            
            ReportMessage("Completed Distribution Import");

            // ImportData was already enumerated by the earlier check, so when this line is reached
            // the expression is true.
            return pluginImported.ImportData != null;
        }

        public override AFActionType GetTaskType()
        {
            return AFActionType.Deploy;
        }

        public override Type GetActionSupportedInterface()
        {
            return typeof(ISupportDistributionImport);
        }

        public override string TaskName
        {
            get { return "Distribution Import"; }
        }

        /// <summary>
        /// Carries the plugin's imported items through ExecuteSequence.
        /// </summary>
        private sealed class ImportDistResult
        {
            public IEnumerable<IImportData> ImportData { get; private set; }

            public ImportDistResult(IEnumerable<IImportData> importData)
            {
                ImportData = importData;
            }
        }
    }
}
