/*
 * Runs the queue side of auto import. A timer-driven state machine takes the next pending request
 * from the catalog, checks the file, resolves its application group and raises an import event. It
 * then polls the resulting receipt until it completes and records the outcome on the request.
 * CheckAndKickOffImport starts work only when the request queue and the transaction manager are
 * both empty. Catalog calls that change request rows run under objLock, which QueueImport in the
 * other part of the class also takes.
 */
namespace AdminStudio.ApplicationFramework.Controller
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Timers;

    using AdminStudio.ApplicationFramework.DataAccessLayer;
    using AdminStudio.ApplicationFramework.Events;
    using AdminStudio.ApplicationFramework.Shared;
    using AdminStudio.ApplicationFramework.SharedObjects;
    using AdminStudio.Logger;
    using AdminStudio.SCCM.Model;
    using AdminStudio.Utilities;
    using AdminStudio.Utilities.Model;
    using AdminStudio.Utilities.Provider;

    using PluginInfo;
    using PluginInfo.Enums;

    public partial class AutoImport
    {
        #region State machine for auto import

        private Timer _StateMachineTimer;
        private Receipt _activeReceipt { get; set; }
        public void SetActiveReceipt(Receipt receipt)
        {
            _activeReceipt = receipt;
        }

        /// <summary>
        /// Needs _activeReceipt set, as CheckAndKickOffImport does before the state becomes
        /// Waiting. An unfinished receipt is replaced by the copy returned from a GetReceiptsByID
        /// event and false is returned, so a completion is acted on one tick later.
        /// </summary>
        private bool IsReceiptCompleted()
        {
            if (_activeReceipt.State != TransactionState.Completed && _activeReceipt.State != TransactionState.CompletedAsNoOp)
            {
                List<Receipt> receiptList = new List<Receipt>() { _activeReceipt };
                ConsumerMessageEventArgs e = new ConsumerMessageEventArgs(receiptList, MessageAction.GetReceiptsByID);
                Events.EventNexus.Raise<ConsumerMessageEventArgs>(this, e);
                _activeReceipt = e.Receipts[0];
            }
            else if (_activeReceipt.State == TransactionState.Completed || _activeReceipt.State == TransactionState.CompletedAsNoOp)
            {
                // Completed maps to Imported and CompletedAsNoOp to SkipImported, so the catalog
                // request records whether the import did any work.
                UpdateAutoImportRequest(_activeReceipt.FileName, _activeReceipt.State == TransactionState.Completed ? AutoImportStatus.Imported : AutoImportStatus.SkipImported);
                // After the status is stored the receipt is deleted and cleared, and the true
                // result moves the state back to Idle.
                DeleteReceiptEventArgs e = new DeleteReceiptEventArgs(new List<Receipt>() { _activeReceipt });
                Events.EventNexus.Raise<DeleteReceiptEventArgs>(this, e);
                _activeReceipt = null;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Waiting with a completed receipt goes to Idle, a state other than Waiting that starts an
        /// import goes to Waiting, and anything else keeps its state. The &amp;&amp; short-circuit
        /// means no new import is attempted while Waiting.
        /// </summary>
        private void StateMachineTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _CurrentState = _CurrentState == StateMachineState.Waiting && IsReceiptCompleted() ? StateMachineState.Idle :
               _CurrentState != StateMachineState.Waiting && CheckAndKickOffImport() ? StateMachineState.Waiting : _CurrentState;

            // Idle polls every 30 minutes, any other state every 5 seconds, so an
            // in-flight import is tracked closely while an idle queue is checked rarely.
            _StateMachineTimer.Interval = _CurrentState == StateMachineState.Idle ? 1800000 : 5000;
        }

        /// <summary>
        /// Called on a background task from the constructor when the subscribed directory is
        /// enabled, so the first tick comes 30 minutes after start.
        /// </summary>
        private void InstantiateStateMachine()
        {
            _StateMachineTimer = new Timer();
            _StateMachineTimer.Interval = 30 * 60 * 1000;		// every 30 minutes
            _StateMachineTimer.Elapsed += StateMachineTimer_Elapsed;
            _StateMachineTimer.AutoReset = true;
            _CurrentState = StateMachineState.Idle;
            _StateMachineTimer.Start();
        }

        /// <summary>
        /// Returns false without touching the catalog while the request queue or the transaction
        /// manager still has work, so only one auto import runs at a time. Otherwise, under
        /// objLock, it builds the next import and raises it. It then keeps, as the receipt to poll,
        /// the receipt found on the first client request of the event arguments after the raise.
        /// </summary>
        public bool CheckAndKickOffImport()
        {
            if (RequestQueue.QueueCount > 0 || _TM.ActiveReceiptsCount > 0)
                return false;

            lock (this.objLock)
            {
                ImportEventArgs importArg = GetImportArgs();
                if (importArg == null)
                    return false;

                EventNexus.Raise<ImportEventArgs>(this, importArg);

                Receipt receipt = importArg.ClientRequest[0].Receipt;
                SetActiveReceipt(receipt);
            }

            return true;
        }

        /// <summary>
        /// Rows are keyed by file name together with this controller instance and the current
        /// subscribed directory's row ID.
        /// </summary>
        public void UpdateAutoImportRequest(string fileName, AutoImportStatus status)
        {
            lock (this.objLock)
            {
                GetCatalogDataLayer().UpdateAutoImportRequest(fileName, AFController.AFInstanceID, status, CurrentOption.RowID);
            }
        }

        /// <summary>
        /// Returns null when nothing is queued, when the file fails validation (ValidateFile has
        /// already stored the failure status), or when the group path cannot be created.
        /// </summary>
        private ImportEventArgs GetImportArgs()
        {
            ASAutoImportRequest queueItem = GetCatalogDataLayer().GetNextAutoImportRequest(AFController.AFInstanceID, CurrentOption.RowID);

            if (queueItem == null)
                return null;

            if (!ValidateFile(queueItem.FileName))
            {
                return null;
            }

            string groupPath;
            // With sub-groups, the group is the file's folder relative to the subscribed
            // directory. For directory C:\Pkgs and file C:\Pkgs\Vendor\App\setup.msi, if
            // Strip_AAC_Folders leaves the folder unchanged, Remove cuts the first 7 characters
            // and the group path is \Vendor\App. Without sub-groups, the directory's configured
            // group path is used.
            if (queueItem.SubscribedDirectoryId.IsSubGroupRequired)
            {
                string subscriberDirectory = queueItem.SubscribedDirectoryId.Directory;

                FileInfo fi = new FileInfo(queueItem.FileName);
                string packageLocation = fi.DirectoryName;
                GeneralUtilities.Strip_AAC_Folders(ref packageLocation);

                groupPath = packageLocation.Remove(0, subscriberDirectory.Length);
            }
            else
            {
                groupPath = GeneralUtilities.NormalizeApplicationGroupPath(queueItem.SubscribedDirectoryId.GroupPath);
            }

            ASCMGroups group;
            if (!TryResolveGroupPath(groupPath, out group))
            {
                return null;
            }

            Hashtable otherData = new Hashtable();
            // Only .msi files get a Transforms entry. Any exception from reading support files,
            // including a missing Transforms key, is logged and the import goes ahead without
            // transforms.
            if (Path.GetExtension(queueItem.FileName).Equals(".msi", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    Dictionary<string, string> suppFiles = new Dictionary<string, string>();
                    PluginHelper.GetSupportFiles(queueItem.FileName, suppFiles);
                    if (suppFiles != null && suppFiles.Any())
                    {
                        otherData["Transforms"] = suppFiles["Transforms"];
                    }
                }
                catch
                {
                    Logging.logger.InfoFormat("Skipping Transform files for file {0}.", queueItem.FileName);
                }
            }

            // .msu files are imported with an empty group path, and duplicate detection is always
            // requested.
            ImportItem iItem = new ImportItem()
            {
                GroupPath = Path.GetExtension(queueItem.FileName).EqualsIgnoreCase(".msu") ? "" : groupPath,
                Path = queueItem.FileName,
                Metadata = otherData,
                EnforceDuplicateDetection = true
            };

            ImportEventArgs importArgs = new ImportEventArgs(Connection, new List<IImportItem>() { iItem });
            Logging.logger.InfoFormat("Importing new file {0} to group {1}.", queueItem.FileName, groupPath);
            return importArgs;
        }
        
        /// <summary>
        /// CreateGroupPath is asked for an Application group, and a null result counts as failure.
        /// </summary>
        private bool TryResolveGroupPath(string groupPath, out ASCMGroups group)
        {
            group = GetCatalogDataLayer().CreateGroupPath(groupPath, (int)GroupTypes.Application);
            return group != null;
        }

        /// <summary>
        /// The layer is built on first use from Connection and then reused, so Connection must be
        /// set before the first call, as the constructor does.
        /// </summary>
        private CatalogDataLayer GetCatalogDataLayer()
        {
            if (cdl == null)
                cdl = new CatalogDataLayer(Connection);

            return cdl;
        }    

        /// <summary>
        /// Records Fatal and returns false when listing the folder or anything else throws. Records
        /// FileNotExists and returns false when the folder reads but the file is absent.
        /// </summary>
        private bool ValidateFile(string fileName)
        {
            try
            {
                FileInfo file;
                // Try destination.
                DirectoryInfo dInfo = new DirectoryInfo(Path.GetDirectoryName(fileName));
                // Reading the folder throws when it is missing or unreadable, which the catch
                // records as Error.
                dInfo.EnumerateFileSystemInfos().Any();
                // Try Source
                if (File.Exists(fileName))
                {
                    file = new FileInfo(fileName);
                }
                else
                {
                    Logging.logger.DebugFormat(string.Format("Auto Import Failed for {0} due to File does not exists error.", fileName));
                    UpdateAutoImportRequest(fileName, AutoImportStatus.FileNotExists);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logging.logger.DebugFormat(string.Format("Auto Import Failed for {0} due to {1}", fileName, ex.Message));
                UpdateAutoImportRequest(fileName, AutoImportStatus.Fatal);
                return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Disposing detaches and disposes the file watchers through StopWatching.
        /// </summary>
        public void Dispose()
        {
            StopWatching();
        }
    }
}
