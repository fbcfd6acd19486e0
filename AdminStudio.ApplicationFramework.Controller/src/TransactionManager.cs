/*
 * Turns framework events into controller requests, tracks their receipts and keeps per-connection
 * auto-import watchers. The constructor subscribes one handler per event type. Most handlers build
 * a client through a matching Pass method, which creates a receipt and for some request types
 * already queues it; the handler then initializes, tracks and queues the request and marks the
 * event handled. Every receipt, children included, lives in _receipts keyed by receipt ID, while
 * clients are grouped in _clients by their connection's hash code. Status, progress, cancel and
 * release events read and update those two maps, and NewWatch rebuilds the AutoImport list from
 * catalog settings.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.Shared.Classes;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Logger;
using AdminStudio.SCCM.Model;
using AdminStudio.SCCM.Model.Disconnected;
using AdminStudio.Utilities;
using AdminStudio.Utilities.PluginHelpers;
using AdminStudio.Utilities.Provider;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.Controller
{
    public class TransactionManager : ITransactionManager
    {
        /// <summary>
        /// Every tracked receipt by ID, children included, since TrackChildReceipts adds each one
        /// separately. Adding an ID that is already present throws, and the status, progress,
        /// cancel and release handlers all read from here.
        /// </summary>
        private ConcurrentDictionary<Guid, Receipt> _receipts;
        /// <summary>
        /// Clients grouped by connection hash code, filled by StoreClientInformation. The list
        /// objects are changed in place, so TryUpdate is called with the same reference as old and
        /// new value. A key is dropped once its list empties in ReleaseReceiptResources.
        /// </summary>
        private ConcurrentDictionary<int, List<IClientAFInterface>> _clients;
        /// <summary>
        /// AutoImport watchers for all connections in one list, each identified by its option row
        /// ID; NewWatch, ResetAutoImport and StopAutoImport add and remove entries.
        /// </summary>
        private List<AutoImport> _autoImports;

        public int ActiveReceiptsCount
        {
            get
            {
                // Counts tracked receipts whose state is still pending. Child receipts count on
                // their own, so a pending parent with two pending children adds three.
                return _receipts.Values.Where(pendingReceipt => pendingReceipt.State.PendingState()).Count();
            }
        }

        public TransactionManager()
        {
            _receipts = new ConcurrentDictionary<Guid, Receipt>();
            _clients = new ConcurrentDictionary<int, List<IClientAFInterface>>();
            _autoImports = new List<AutoImport>();

            // Each subscription maps one event type to one handler. Most handlers report back
            // through the event args, filling in results or ClientRequest and setting Handled.
            EventNexus.Subscribe<ImportEventArgs>((sender, importEvent) => DoImport(importEvent));
            EventNexus.Subscribe<QueryEventArgs>((sender, queryEvent) => RunAFQuery(queryEvent));
            EventNexus.Subscribe<GetTransactionUpdateEventArgs>((sender, statusEvent) => GetStatus(statusEvent));
            EventNexus.Subscribe<TestEventArgs>((sender, testEvent) => RunTests(testEvent));
            EventNexus.Subscribe<FixEventArgs>((sender, fixEvent) => RunFixes(fixEvent));
            EventNexus.Subscribe<SelectiveFixEventArgs>((sender, selectiveFixEvent) => RunSelectiveFixes(selectiveFixEvent));
            EventNexus.Subscribe<ProviderProgressEventArgs>((sender, progressEvent) => UpdateProgress(progressEvent));
            EventNexus.Subscribe<DeleteReceiptEventArgs>((sender, deleteEvent) => ReleaseTransaction(deleteEvent));
            EventNexus.Subscribe<CurrentReceiptArgs>((sender, currentReceiptEvent) => FindReceipt(currentReceiptEvent));
            EventNexus.Subscribe<CatalogConstructionEventArgs>((sender, catalogConstructionEvent) => DoCatalogConstruction(catalogConstructionEvent));
            EventNexus.Subscribe<DistributeEventArgs>((sender, distributionEvent) => DoDistribute(distributionEvent));
            EventNexus.Subscribe<CancelRequestEvent>((sender, cancelEvent) => CancelRequest(cancelEvent));
            EventNexus.Subscribe<PackageHistoryEventArgs>((sender, historyEvent) => RecordPackageHistory(historyEvent));
            EventNexus.Subscribe<GroupHistoryEventArgs>((sender, historyEvent) => RecordGroupHistory(historyEvent));
            EventNexus.Subscribe<CatalogHistoryEventArgs>((sender, historyEvent) => RecordCatalogHistory(historyEvent));
            EventNexus.Subscribe<ConnectionEvent>((sender, connectionEvent) => ConnectionStartupActions(connectionEvent));
            EventNexus.Subscribe<ApplicationTreeEventArgs>((sender, connectionEvent) => GetApplicationTree(connectionEvent));
            EventNexus.Subscribe<ApplicationInformationEventArgs>((sender, applicationInformationEvent) => GetApplicationInformation(applicationInformationEvent));
            EventNexus.Subscribe<ImportFromDistributionEventArgs>((sender, importEvent) => DoImportFromDistribution(importEvent));
            EventNexus.Subscribe<DistributionDoPluginImportEventArgs>((sender, pluginImportEvent) => DoDistributePluginImport(pluginImportEvent));
            EventNexus.Subscribe<DeploymentTestConnectionArgs>((sender, deploymentTestConnectionEvent) => DeploymentTestConnection(deploymentTestConnectionEvent));
            EventNexus.Subscribe<AutoImportEvent>((sender, autoImportEvent) => HandleAutoImportEvent(autoImportEvent));
            EventNexus.Subscribe<ValidateSupportFilesEventArgs>((sender, validateEvent) => ValidateSupportFiles(validateEvent));
            EventNexus.Subscribe<SyncToAppPortalArgs>((sender, syncToAppPortalEvent) => SyncToAppPortal(syncToAppPortalEvent));
            EventNexus.Subscribe<FNMPSyncEventArgs>((sender, fnmpSyncEvent) => ExtractFID(fnmpSyncEvent));
            EventNexus.Subscribe<CustomViewerEventArgs>((sender, customViewEvent) => GetCustomView(customViewEvent));
            EventNexus.Subscribe<PluginOptionsEventArgs>((sender, pluginOptionsEvent) => GetPluginOptionsView(pluginOptionsEvent));
            EventNexus.Subscribe<SupportedPluginsEventArgs>((sender, supportedPluginsEvent) => GetSupportedPluginsByType(supportedPluginsEvent));
            EventNexus.Subscribe<ExtractInfoEventArgs>((sender, extractInfoEvent) => ExtractInfo(extractInfoEvent));
            EventNexus.Subscribe<UpdatePackageFeaturesEventArgs>((sender, updatePackageFeaturesEvent) => UpdatePackageFeatures(updatePackageFeaturesEvent));
            EventNexus.Subscribe<PluginUpgradeEventArgs>((sender, pluginUpgradeEventArgsEvent) => InvokePluginUpgrade(pluginUpgradeEventArgsEvent));
            EventNexus.Subscribe<PackageWrapEventArgs>((sender, packageWrapEventArgsEvent) => WrapPackage(packageWrapEventArgsEvent));
            EventNexus.Subscribe<PackageFeedArgs>((sender, packageFeedArgs) => ProcessPackageFeed(packageFeedArgs));
            // Deployment type conversion has no Pass method of its own; ControllerHandOff builds a
            // generic client straight from the event data, tracks it and queues it.
            EventNexus.Subscribe<DeploymentTypeConversionEvent>((sender, automatedApplicationConverter) => ControllerHandOff<DeploymentTypeConversionEvent, DeploymentTypeConversionRequest>(automatedApplicationConverter, RequestType.AutomatedApplicationConverter, true));
            EventNexus.Subscribe<TestPluginInfoEventArgs>((sender, pluginInfoEvent) => GetTestPluginInformation(pluginInfoEvent));
            EventNexus.Subscribe<GetDeploymentCustomDataEventArgs>((sender, deploymentCustomDataEvent) => GetDeploymentCustomData(deploymentCustomDataEvent));
        }

        private void WrapPackage(PackageWrapEventArgs packageWrapEventArgsEvent)
        {
            IClientAFInterface client = PassPackageWrapRequestToController(packageWrapEventArgsEvent);
            // A null receipt means the package lookup or receipt creation failed in
            // PassPackageWrapRequestToController, so the request is not initialized, tracked or
            // queued.
            if (client.Request.Receipt == null)
            {
                Logging.logger.Error("Package wrap request invalid. The source package could not be found or the receipt could not be created.");
                return;
            }

            // The request is initialized, then tracked, then queued. Tracking before queuing puts
            // the receipt in _receipts before the queue receives the client, so progress, status
            // and cancel lookups by its ID can find it.
            client.Request.Initialize();
            TrackClientRequest(packageWrapEventArgsEvent, client);
            RequestQueue.PutRequest(client);
        }

        private void InvokePluginUpgrade(PluginUpgradeEventArgs pluginUpgradeEventArgsEvent)
        {
            IClientAFInterface client = PassPluginUpgradeRequestToController(pluginUpgradeEventArgsEvent);
            // No receipt here means the package failed the update checks in
            // PassPluginUpgradeRequestToController, or an exception was swallowed there.
            if (client.Request.Receipt == null)
            {
                Logging.logger.Error("Request invalid. This could indicate that either the package is updated or it is not a valid package.");
                return;
            }
            client.Request.Initialize();
            TrackClientRequest(pluginUpgradeEventArgsEvent, client);
            RequestQueue.PutRequest(client);
        }

        #region internal methods

        private IClientAFInterface PassPackageWrapRequestToController(PackageWrapEventArgs packageWrapEventArgsEvent)
        {
            // The client is created before the try so it can still be returned, without a receipt,
            // when the package lookup fails.
            ClientAFInterface client = new ClientAFInterface(RequestType.PackageWrap, packageWrapEventArgsEvent.ConnectionInfo);
            try
            {
                CatalogDataLayer catalogDataLayer = new CatalogDataLayer(packageWrapEventArgsEvent.ConnectionInfo);
                // If the lookup yields null, reading PackagePath throws into the catch, and the
                // caller receives a client with no receipt.
                ASCMPackageDisconnected package = catalogDataLayer.GetPackageByID(packageWrapEventArgsEvent.Data.SourcePackageId);
                client.CreateReceipt(packageWrapEventArgsEvent.Data, packageWrapEventArgsEvent.ConnectionInfo, package.PackagePath);
            }
            catch (Exception e)
            {
                Logging.logger.ErrorFormat("Error creating package wrap request {0}", e.Message);
                // On failure the client is flagged only when a receipt exists; otherwise it is
                // returned without a receipt and the caller skips it.
                if (client.Request != null && client.Receipt != null)
                {
                    client.State = TransactionState.Error;
                }
            }
            return client;
        }

        private IClientAFInterface PassPluginUpgradeRequestToController(PluginUpgradeEventArgs pluginUpgradeEventArgs)
        {
            ClientAFInterface client = new ClientAFInterface(RequestType.PluginUpgrade, pluginUpgradeEventArgs.ConnectionInfo);
            try
            {
                CatalogDataLayer catalogDataLayer = new CatalogDataLayer(pluginUpgradeEventArgs.ConnectionInfo);
                ASCMPackage package = null;
                bool isPackageValidForUpdate;
                // There are two validation paths. A plugin data update accepts only an EXE package
                // whose stored EXE type maps to something other than Unknown. Any other upgrade
                // type accepts a package returned by TryGetValidPackageToUpdate that is flagged
                // EXE or MSI.
                if (ASPackageUpdateType.PluginDataUpdate.ToString() == pluginUpgradeEventArgs.Data.UpgradeType)
                {
                    //Won't be executing on a distributed package
                    package = catalogDataLayer.GetASCMPackageByID(pluginUpgradeEventArgs.Data.PackageId);
                    isPackageValidForUpdate = package != null && package.Flags.In<PackageType>(PackageType.eptEXE) &&
                                              !catalogDataLayer.GetExeType(pluginUpgradeEventArgs.Data.PackageId).GetEnumFromDescription<ExeHelper.ExeType>().In(ExeHelper.ExeType.Unknown);
                }
                else
                {
                    isPackageValidForUpdate = catalogDataLayer.TryGetValidPackageToUpdate(pluginUpgradeEventArgs.Data.PackageId, out package) && package.Flags.In(PackageType.eptEXE, PackageType.eptMSI);
                }
                // A rejected package returns the client without a receipt, and InvokePluginUpgrade
                // treats that as an invalid request and stops.
                if (!isPackageValidForUpdate)
                {
                    return client;
                }
                var path = pluginUpgradeEventArgs.Data.Path;
                // An explicit path wins. For a null or empty Path the lifted comparison null > 0
                // or 0 > 0 is false, so the package's FileName is used instead. For example, Path
                // "" gives package.FileName, while Path "a.msi" is passed as is.
                client.CreateReceipt(pluginUpgradeEventArgs.Data, pluginUpgradeEventArgs.ConnectionInfo, path?.Length > 0 ? path : package.FileName);
            }
            catch
            {
                // Failures are swallowed without logging here. The error state is set only when a
                // request and a receipt both exist.
                if (client.Request != null && client.Receipt != null)
                {
                    client.State = TransactionState.Error;
                }
            }
            return client;
        }

        private void GetCustomView(CustomViewerEventArgs customViewEvent)
        {
            // Answered synchronously from AFController; no receipt or queue entry is created for
            // custom views.
            customViewEvent.Viewer = AFController.GetCustomView(customViewEvent.ConnectionInfo, customViewEvent.ID);
            customViewEvent.Handled = true;
        }

        private void GetPluginOptionsView(PluginOptionsEventArgs pluginOptionsEvent)
        {
            IClientAFInterface client = PassPluginOptionsUIRequestToController(pluginOptionsEvent);

            // The options request goes through the same initialize, track and queue steps as the
            // other queued requests.
            client.Request.Initialize();
            TrackClientRequest(pluginOptionsEvent, client);
            RequestQueue.PutRequest(client);
        }

        private void GetSupportedPluginsByType(SupportedPluginsEventArgs supportedPluginsEvent)
        {
            // Like custom views, the supported plugin list is filled in directly with no receipt
            // or queuing.
            supportedPluginsEvent.SupportedPlugins = AFController.GetSupportedPluginsByType(supportedPluginsEvent.SupportedTypes);
            supportedPluginsEvent.Handled = true;
        }

        private void ReleaseTransaction(DeleteReceiptEventArgs deleteEvent)
        {
            // Each listed receipt goes through ReleaseReceipt, which recurses into children. The
            // event is marked handled once every listed receipt has been processed.
            deleteEvent.Receipts.ForEach(x => ReleaseReceipt(x));
            deleteEvent.Handled = true;
        }

        private void CancelRequest(CancelRequestEvent cancelArgs)
        {
            // IDs not in _receipts are skipped. Cancel(true) signals the receipt's token and lets
            // the first exception from a registered callback propagate out of this handler.
            // Handled is not set for cancel events.
            cancelArgs.Receipts.Select(x => x.ReceiptID).ToList().ForEach(x =>
            {
                Receipt receipt = null;
                _receipts.TryGetValue(x, out receipt);
                if (receipt != null)
                {
                    receipt.CancelTokenSource.Cancel(true);
                }
            });
        }

        private void ReleaseReceipt(Receipt receipt)
        {
            // Null is accepted because ReleaseReceipt also runs over child receipt lists.
            if (receipt == null)
            {
                return;
            }

            // A parent is not marked itself; only its leaf receipts are, through the recursion.
            // For a parent with children A and B, both A and B are marked and the parent's own
            // entry is left as it was.
            if (receipt.HasChildren())
            {
                receipt.ChildReceipts.ForEach(x => ReleaseReceipt(x));
                return;
            }
            // The mark is applied through UpdateReceipt so the entry stored in _receipts is the
            // one changed. UpdateReceipt also raises the close message when the resulting receipt
            // has Release set.
            receipt = UpdateReceipt(receipt, (Receipt newReceipt) =>
            {
                newReceipt.MarkForRelease();
                return newReceipt;
            });

            if (!receipt.State.PendingState())
            {
                ReleaseReceiptResources(receipt);
            }
        }

        private void ReleaseReceiptResources(Receipt receipt)
        {
            // A CloseMessage event for this single receipt is raised first. Then the client owning
            // the receipt is removed from its connection's list. The entry in _receipts is left in
            // place.
            ConsumerMessageEventArgs eventArgs = new ConsumerMessageEventArgs(new List<Receipt> { receipt }, MessageAction.CloseMessage);

            EventNexus.Raise(this, eventArgs);

            if (receipt.Connection != null)
            {
                // This uses the same key scheme as StoreClientInformation, the connection's hash
                // code. The receipt's Connection must hash like the ConnectionInfo the client was
                // stored under, or the client is not found.
                int key = receipt.Connection.GetHashCode();
                List<IClientAFInterface> clients;
                if (_clients.TryGetValue(key, out clients))
                {
                    if (clients != null)
                    {
                        // Clients are matched by the ReceiptID of their request's receipt. When
                        // none matches, Find returns null and Remove(null) leaves the list
                        // unchanged.
                        clients.Remove(clients.Find(x => x.Request.Receipt.ReceiptID == receipt.ReceiptID));

                        // The list was changed in place, so TryUpdate is given the same reference
                        // as both the new and the comparison value.
                        _clients.TryUpdate(key, clients, clients);
                    }

                    // The key is removed only once no client is left for that connection hash.
                    if (clients == null || clients.Count == 0)
                    {
                        _clients.TryRemove(key, out clients);
                    }
                }
            }
        }

        private void UpdateProgress(ProviderProgressEventArgs progressEventArgs)
        {
            IProgressReport report = progressEventArgs.Report;

            // FindReceipt(Guid) returns a new untracked Receipt for an unknown ID. Progress for
            // such a transaction is therefore written to that throwaway object rather than to any
            // stored receipt.
            Receipt receipt = FindReceipt(report.TransactionID);

            if (receipt != null)
            {
                // The report must be a ProgressReport. Any other IProgressReport implementation
                // makes this cast throw InvalidCastException.
                receipt.Progress = (ProgressReport)progressEventArgs.Report;
                receipt.Progress.UpdateProgress();
            }
        }

        public void FindReceipt(CurrentReceiptArgs updateReceiptArgs)
        {
            // Both null checks only log at debug level and leave the args as they were.
            if (updateReceiptArgs == null)
            {
                Logging.logger.DebugFormat("TransacationManager.FindReceipt arg is null", 0);
                return;
            }

            if (updateReceiptArgs.Receipt == null)
            {
                Logging.logger.DebugFormat("TransacationManager.FindReceipt called with null receipt", 0);
                return;
            }

            Receipt found = FindReceipt(updateReceiptArgs.Receipt.ReceiptID);
            if (found == null)
            {
                updateReceiptArgs.Receipt = new Receipt(updateReceiptArgs.Receipt.ReceiptID);
                return;
            }

            // The args receive a newly constructed Receipt built from the tracked one, not the
            // instance held in _receipts.
            updateReceiptArgs.Receipt = new Receipt(found);
        }

        /// <summary>
        /// This never returns null. An unknown ID yields a new Receipt built from that ID, and that
        /// receipt is not added to _receipts.
        /// </summary>
        public Receipt FindReceipt(Guid receiptID)
        {
            Receipt receipt;
            if (_receipts.TryGetValue(receiptID, out receipt))
            {
                return receipt;
            }

            return new Receipt(receiptID);
        }

        /// <summary>
        /// Returns whichever entry the dictionary enumerates first, which has no defined order.
        /// Returns null when nothing is tracked.
        /// </summary>
        public Receipt FindReceipt()
        {
            if (_receipts.Count > 0)
            {
                return _receipts.First().Value;
            }

            return null;
        }

        public void ConnectionStartupActions(ConnectionEvent connectionEvent)
        {
            // Watchers for the connection start synchronously. The package feed scheduler starts
            // on the thread pool after a one-minute delay, and this method returns without waiting
            // for it.
            NewWatch(connectionEvent.Connection);

           // The task is neither awaited nor stored, so an exception from building or starting the
           // scheduler is not observed by this method.
           Task.Run(async () =>
           {
               await Task.Delay(TimeSpan.FromMinutes(1));
               new PackageFeedScheduler(connectionEvent.Connection, this).Start();
           });
        }

        public Receipt UpdateReceipt(Receipt oldReceipt, Func<Receipt, Receipt> updateReceiptProc)
        {
            // A null receipt in gives null out, after a debug log entry.
            if (oldReceipt == null)
            {
                Logging.logger.Debug("TM:UpdateReceipt oldReceipt is null");
                return oldReceipt;
            }

            // updateReceiptProc receives the stored entry for the receipt's ID through the
            // TryUpdateGetNewValue dictionary extension. Its result is what this method returns.
            Receipt newReceipt = _receipts.TryUpdateGetNewValue(oldReceipt.ReceiptID, x => updateReceiptProc(x));
            // When the update leaves Release set, the close message is raised and the client entry
            // removed at once, using the receipt passed in for its ID and connection.
            if (newReceipt.Release)
            {
                ReleaseReceiptResources(oldReceipt);
            }
            return newReceipt;
        }

        #endregion

        #region Transaction Creation Methods

        public void DoImport(ImportEventArgs importEvent)
        {
            // Import follows the plain pattern: one client holding a receipt per import item is
            // built first, then it is initialized, tracked and queued.
            IClientAFInterface client = PassImportRequestToController(importEvent);

            client.Request.Initialize();
            TrackClientRequest(importEvent, client);

            RequestQueue.PutRequest(client);
        }


        public void DoDistribute(DistributeEventArgs distributeEvent)
        {

            IClientAFInterface client = PassDistributeRequestToController(distributeEvent);

            client.Request.Initialize();
            TrackClientRequest(distributeEvent, client);

            RequestQueue.PutRequest(client);

            // DeploymentData is attached after queuing. It holds only the first item, or null when
            // Items is empty.
            client.Request.Receipt.DeploymentData = distributeEvent.Items.FirstOrDefault();
        }

        public void DoImportFromDistribution(ImportFromDistributionEventArgs importEvent)
        {
            IClientAFInterface client = PassDistributeImportRequestToController(importEvent);

            client.Request.Initialize();
            TrackClientRequest(importEvent, client);

            RequestQueue.PutRequest(client);
        }

        public void DoDistributePluginImport(DistributionDoPluginImportEventArgs distributeImportEvent)
        {
            //NOTE: We want this method to be synchronous, so we call RequestQueue.PutRequest in this method rather
            // than after it is called in the caller.
            PassDistributePluginImportRequestToController(distributeImportEvent);
        }

        /// <summary>
        /// PassCatalogConstructionRequestToController already queued the client after
        /// CreateTransaction, so this handler only initializes and tracks it. Initialize therefore
        /// runs after the request is on the queue.
        /// </summary>
        public void DoCatalogConstruction(CatalogConstructionEventArgs catalogConstructionEvent)
        {
            ICatalogAFInterface client = PassCatalogConstructionRequestToController(catalogConstructionEvent);

            client.Request.Initialize();
            TrackClientRequest(catalogConstructionEvent, client);
        }

        #endregion

        #region Status messages

        public IEnumerable<object> GetStatus(GetTransactionUpdateEventArgs statusEvent)
        {
            // Handled is set first, so it stays true even if a lookup below throws.
            statusEvent.Handled = true;

            // The incoming receipts are copied aside before the list is cleared, because the same
            // list is then refilled with the tracked versions in the same order.
            List<Receipt> tempReceipts = new List<Receipt>();
            tempReceipts.AddRange(statusEvent.Receipts);

            statusEvent.Receipts.Clear();
            if (tempReceipts != null && tempReceipts.Count > 0)
            {
                // Each entry becomes the stored receipt for its ID, or a new untracked Receipt
                // when the ID is unknown, so the list keeps its count. For example, three receipts
                // in give three receipts out, even if one ID is no longer tracked.
                tempReceipts.ForEach(x => statusEvent.Receipts.Add(FindReceipt(x.ReceiptID)));
            }

            return statusEvent.Receipts.Convert();
        }

        #endregion

        #region AF Query actions

        public void RunAFQuery(QueryEventArgs queryEvent)
        {
            List<SupportedPlugin> supportTypes = new List<SupportedPlugin>();

            // Query types not listed here leave supportTypes as the empty list created above.
            switch (queryEvent.Query)
            {
                case RequestType.ImportQuery:
                    supportTypes = AFController.SupportedImportTypes;
                    break;
                case RequestType.DeploymentQuery:
                    supportTypes = AFController.SupportedDeploymentTypes;
                    break;
                case RequestType.PackageConversionQuery:
                    supportTypes = AFController.SupportedPackageConversionTypes;
                    break;
            }

            // This is an assignment, not a comparison. Handled becomes true only when the chosen
            // list has at least one entry; otherwise TypesSupported is left untouched.
            if (queryEvent.Handled = supportTypes.Count > 0)
            {
                queryEvent.TypesSupported = supportTypes;
            }
        }

        #endregion

        #region Verification/Fix actions

        public void RunTests(TestEventArgs testEvent)
        {
            // PassTestingRequestToController has already queued the client, so only tracking
            // remains. This handler does not call Initialize.
            IClientAFInterface client = PassTestingRequestToController(testEvent);

            TrackClientRequest(testEvent, client);
        }

        public void ExtractFID(FNMPSyncEventArgs fnmpSyncEvent)
        {
            // The ExtractFID client is queued inside its Pass method; here it is only tracked.
            IClientAFInterface client = PassExtractFIDRequestToController(fnmpSyncEvent);

            TrackClientRequest(fnmpSyncEvent, client);
        }

        public void RunFixes(FixEventArgs fixEvent)
        {
            // PassFixRequestToController picks PackageFix because the runtime type is exactly
            // FixEventArgs. It has already queued the client, so only tracking remains.
            IClientAFInterface client = PassFixRequestToController(fixEvent);

            TrackClientRequest(fixEvent, client);
        }

        public void RunSelectiveFixes(SelectiveFixEventArgs selectiveFixEvent)
        {
            // The same Pass method picks SelectiveFix from the exact runtime type and carries the
            // chosen test IDs into the receipt.
            IClientAFInterface client = PassFixRequestToController(selectiveFixEvent);

            TrackClientRequest(selectiveFixEvent, client);
        }

        #endregion

        #region Application Information (app tree)

        public void GetApplicationTree(ApplicationTreeEventArgs connectionEvent)
        {
            // Application tree requests travel as Connector requests whose receipt holds the
            // connection details copied in PassAppTreeRequestToController.
            IClientAFInterface client = PassAppTreeRequestToController(connectionEvent);

            client.Request.Initialize();
            TrackClientRequest(connectionEvent, client);
            RequestQueue.PutRequest(client);
        }

        public void GetApplicationInformation(ApplicationInformationEventArgs connectionEvent)
        {
            IClientAFInterface client = PassApplicationInformationRequestToController(connectionEvent);

            client.Request.Initialize();
            TrackClientRequest(connectionEvent, client);
            RequestQueue.PutRequest(client);
        }

        #endregion

        #region Get Plugin Information (Extended Metadata to Receipt.PluginGUID)

        public void GetTestPluginInformation(TestPluginInfoEventArgs pluginInfoEvent)
        {
            IClientAFInterface client = PassTestPluginInfoRequestToController(pluginInfoEvent);

            TrackClientRequest(pluginInfoEvent, client);
        }

        #endregion

        #region Simple Controller Handoff
        /// <summary>
        /// This generic path needs no Pass method. The event's data goes straight into a
        /// GenericAFInterface, which is initialized, tracked when doTrackRequest is true, and
        /// queued, and the event is marked handled. Handled is set only after queuing succeeds. On
        /// an exception the error is logged, the client is put in error state when it has a
        /// request, and the client is returned.
        /// </summary>
        private IGenericAFInterface<DATATYPE> ControllerHandOff<EVENTTYPE, DATATYPE>(EVENTTYPE eventParm, RequestType requestType, bool doTrackRequest = true) where EVENTTYPE : BaseDataEventArgs<DATATYPE> where DATATYPE : IActionData
        {
            GenericAFInterface<DATATYPE> client = null;
            try
            {
                client = new GenericAFInterface<DATATYPE>(requestType, eventParm.ConnectionInfo, eventParm.Data);

                client.Request.Initialize();
                if (doTrackRequest)
                {
                    TrackClientRequest(eventParm, client);
                }
                RequestQueue.PutRequest(client);
                eventParm.Handled = true;
            }
            catch (Exception e)
            {
                Logging.logger.ErrorFormat("Error in ControllHandoff {0}", e.Message);
                if (client.Request != null)
                {
                    client.State = TransactionState.Error;
                }
            }
            return client;
        }
        #endregion
        #region Extract Information
        /// <summary>
        /// PassExtractInfoRequestToController sets Handled itself but does not queue; this handler
        /// initializes, tracks and queues.
        /// </summary>
        public void ExtractInfo(ExtractInfoEventArgs extractInfoEvent)
        {
            IClientAFInterface client = PassExtractInfoRequestToController(extractInfoEvent);

            client.Request.Initialize();
            TrackClientRequest(extractInfoEvent, client);
            RequestQueue.PutRequest(client);
        }
        #endregion

        #region UpdatePackageFeatures
        public void UpdatePackageFeatures(UpdatePackageFeaturesEventArgs updatePackageFeaturesEvent)
        {
            // This works like DoDistributePluginImport: the Pass method stores and queues one
            // client per feature GUID itself, so nothing more happens here.
            PassUpdatePackageFeaturesRequestToController(updatePackageFeaturesEvent);
        }
        #endregion

        #region Supporting Base Event Methods

        /// <summary>
        /// The key is the connection's hash code, so connections that hash equally share one list.
        /// The new client is appended to an existing list or starts a new one, and its receipt tree
        /// is then added to _receipts.
        /// </summary>
        private void StoreClientInformation(BaseEventArgs baseEvent, IClientAFInterface client)
        {
            int key = baseEvent.ConnectionInfo.GetHashCode();
            List<IClientAFInterface> clients = new List<IClientAFInterface>();
            clients.Add(client);
            List<IClientAFInterface> storedClients;
            // TryAdd fails when the key already exists, and the stored list is then extended in
            // place and written back with the same reference. If the key vanishes between TryAdd
            // and TryGetValue, the client is not stored in _clients, though its receipts are still
            // tracked below.
            if (!_clients.TryAdd(key, clients) && _clients.TryGetValue(key, out storedClients))
            {
                clients = storedClients;
                clients.Add(client);
                _clients.TryUpdate(key, clients, storedClients);
            }
            // This throws when any receipt ID in the tree is already tracked. The client is
            // already in _clients by then, and through TrackClientRequest the event is left
            // unhandled because CompleteEvent has not run.
            TrackChildReceipts(client.Request.Receipt);
        }

        private void CompleteEvent(BaseEventArgs baseEvent, IClientAFInterface client)
        {
            // Replaces any previous ClientRequest list with a list holding only this single
            // request.
            baseEvent.ClientRequest = new List<IClientRequest> { client.Request };
            baseEvent.Handled = true;
        }

        private void TrackClientRequest(BaseEventArgs baseEvent, IClientAFInterface client)
        {
            // Storing runs first. A duplicate receipt ID throws there, before the event is marked
            // handled.
            StoreClientInformation(baseEvent, client);
            CompleteEvent(baseEvent, client);
        }

        public void TrackChildReceipts(Receipt receipt)
        {
            // Recursion example: a parent with two children adds three entries. If any ID is
            // already present, the exception stops the walk and entries added so far stay in
            // place.
            if (!_receipts.TryAdd(receipt.ReceiptID, receipt))
            {
                throw new Exception(String.Format("Transaction Mananger could not add receipt {0} for {1} to list.", receipt.ReceiptID, receipt.FileName));
            }
            if (receipt.HasChildren())
            {
                receipt.ChildReceipts.ForEach(x => TrackChildReceipts(x));
            }
        }

        #endregion

        #region Get Plugin Editor

        public void GetDeploymentCustomData(GetDeploymentCustomDataEventArgs connectionEvent)
        {
            IClientAFInterface client = PassDeploymentCustomDataToController(connectionEvent);

            client.Request.Initialize();
            TrackClientRequest(connectionEvent, client);
            RequestQueue.PutRequest(client);
        }

        #endregion

        #region Pass Methods

        private static ICatalogAFInterface PassCatalogConstructionRequestToController(CatalogConstructionEventArgs eventArgs)
        {
            CatalogAFInterface client = new CatalogAFInterface(RequestType.CatalogConstruction, eventArgs.ConnectionInfo, eventArgs.Data);

            try
            {
                // The transaction is created and queued inside the try. A failure sets error state
                // on a client that has a request, and the client is returned either way.
                client.CreateTransaction();
                RequestQueue.PutRequest(client);
            }
            catch (Exception)
            {
                if (client.Request != null)
                {
                    client.State = TransactionState.Error;
                }
            }
            return client;
        }

        private static IClientAFInterface PassFixRequestToController(TestEventArgs testEvent)
        {
            ClientAFInterface client = null;
            bool doSelective = false;

            // The type match is exact, so a subclass of FixEventArgs or SelectiveFixEventArgs
            // matches neither branch, and the method logs and returns null.
            if (testEvent.GetType().Equals(typeof(FixEventArgs)))
            {
                client = new ClientAFInterface(RequestType.PackageFix, testEvent.ConnectionInfo);
            }
            else if (testEvent.GetType().Equals(typeof(SelectiveFixEventArgs)))
            {
                SelectiveFixEventArgs selectiveFixEvent = testEvent as SelectiveFixEventArgs;
                client = new ClientAFInterface(RequestType.SelectiveFix, selectiveFixEvent.ConnectionInfo);
                doSelective = true;
            }

            if (client == null)
            {
                Logging.logger.Error("Could not find the Type of the event for testEvent" + testEvent.GetType());
                return null;
            }

            try
            {
                if (doSelective)
                {
                    SelectiveFixEventArgs selectiveFixEvent = testEvent as SelectiveFixEventArgs;
                    // Selective fixes carry the chosen test IDs into the receipt, while a full fix
                    // passes null.
                    client.CreateReceipt(testEvent.PackageOrGroupId, selectiveFixEvent.TestIDs);
                }
                else
                {
                    client.CreateReceipt(testEvent.PackageOrGroupId, null);
                }
                // User options become the task data before the client is queued.
                client.SetTaskData(testEvent.UserOptions);
                RequestQueue.PutRequest(client);
            }
            catch (Exception)
            {
                if (client.Request != null)
                {
                    client.State = TransactionState.Error;
                }
            }
            return client;
        }

        private static IClientAFInterface PassTestingRequestToController(TestEventArgs testEvent)
        {
            ClientAFInterface client = new ClientAFInterface(RequestType.PackageTesting, testEvent.ConnectionInfo);
            try
            {
                client.CreateReceipt(testEvent.PackageOrGroupId, null);
                client.SetTaskData(testEvent.UserOptions);
                RequestQueue.PutRequest(client);
            }
            catch (Exception)
            {
                if (client.Request != null)
                {
                    client.State = TransactionState.Error;
                }
            }
            return client;
        }

        private static IClientAFInterface PassExtractFIDRequestToController(FNMPSyncEventArgs fnmpEvent)
        {
            ClientAFInterface client = new ClientAFInterface(RequestType.ExtractFID, fnmpEvent.ConnectionInfo);
            try
            {
                // The ExtractFID receipt is built from the connection alone, with no package or
                // group ID.
                client.CreateReceipt(fnmpEvent.ConnectionInfo);
                RequestQueue.PutRequest(client);
            }
            catch (Exception)
            {
                if (client.Request != null)
                {
                    client.State = TransactionState.Error;
                }
            }
            return client;
        }

        private static IClientAFInterface PassImportRequestToController(ImportEventArgs importEvent)
        {
            ClientAFInterface client = new ClientAFInterface(RequestType.Import, importEvent.ConnectionInfo);
            try
            {
                // Each item adds one receipt to the same client. An ExistingPackageId above zero
                // takes the overload that also receives that ID and the software tag flag. Zero or
                // less takes the duplicate-detection flag instead.
                foreach (IImportItem item in importEvent.Items)
                {
                    if (item.ExistingPackageId > 0)
                    {
                        client.CreateReceipt(item.Path, item.GroupPath, item.ExistingPackageId, item.GenerateSoftwareTag, client.Connection);
                    }
                    else
                    {
                        client.CreateReceipt(item.Path, item.GroupPath, client.Connection, item.EnforceDuplicateDetection);
                    }

                    // Metadata is copied into the receipt that Request.Receipt exposes right after
                    // this item's CreateReceipt. Keys and values are stored through ToString, so a
                    // null value throws into the catch.
                    if (item.Metadata.Count > 0)
                    {
                        foreach (DictionaryEntry entry in item.Metadata)
                        {
                            client.Request.Receipt.CustomData[entry.Key.ToString()] = entry.Value.ToString();
                        }
                    }
                }
            }
            catch
            {
                // Any exception stops the loop. Receipts created for earlier items remain, and the
                // client is flagged as failed when it has a request.
                if (client.Request != null)
                {
                    client.State = TransactionState.Error;
                }
            }

            return client;
        }

        private static IClientAFInterface PassDistributeRequestToController(DistributeEventArgs distributeEvent)
        {
            ClientAFInterface client = new ClientAFInterface(RequestType.Deployment, distributeEvent.ConnectionInfo);

            try
            {
                // Each deployment item gets a receipt linked to the event's ParentReceipt, all on
                // one shared client.
                foreach (IDeploymentData item in distributeEvent.Items)
                {
                    client.CreateReceipt(item, distributeEvent.ConnectionInfo, distributeEvent.ParentReceipt);
                }
            }
            catch
            {
                if (client.Request != null)
                {
                    client.State = TransactionState.Error;
                }
            }
            return client;
        }

        private static IClientAFInterface PassDistributeImportRequestToController(ImportFromDistributionEventArgs importEvent)
        {
            ClientAFInterface client = new ClientAFInterface(RequestType.DistributionImport, importEvent.ConnectionInfo);
            try
            {
                // Each deployment import item adds a receipt on the single DistributionImport
                // client, using the client's own connection.
                foreach (IDeploymentImport item in importEvent.Items)
                {
                    client.CreateReceipt(item, client.Connection);
                }
            }
            catch
            {
                if (client.Request != null)
                {
                    client.State = TransactionState.Error;
                }
            }
            return client;
        }

        private List<IClientAFInterface> PassDistributePluginImportRequestToController(DistributionDoPluginImportEventArgs distributeImportEvent)
        {
            // Each item gets its own Import client, which is stored and queued inside the loop. By
            // the time this method returns, every item that succeeded is already on the queue.
            Receipt parentReceipt = distributeImportEvent.ParentReceipt;
            try
            {
                List<IClientAFInterface> clients = new List<IClientAFInterface>();
                foreach (IImportData item in distributeImportEvent.Items)
                {
                    ClientAFInterface client = new ClientAFInterface(RequestType.Import, distributeImportEvent.ConnectionInfo);
                    client.CreateReceipt(item.FileName, item.GroupPath, parentReceipt);
                    client.SetTaskData(item);
                    clients.Add(client);
                    // StoreClientInformation is used instead of TrackClientRequest because the
                    // event's ClientRequest must list every client, and that list is set once
                    // after the loop.
                    StoreClientInformation(distributeImportEvent, client);
                    RequestQueue.PutRequest(client);
                }
                distributeImportEvent.Handled = true;
                distributeImportEvent.ClientRequest = clients.Select(x => x.Request).ToList();
                return clients;
            }
            catch
            {
                // A failure marks the parent receipt as errored and returns an empty list. Clients
                // queued for earlier items stay in _clients and on the queue, and Handled is not
                // set.
                parentReceipt.ChangeState(TransactionState.Error);
                return new List<IClientAFInterface>();
            }
        }

        private Dictionary<int, bool> GetAutoImportDirectories(IFNConnectionInfo connection)
        {
            CatalogDataLayer dal = new CatalogDataLayer(connection);
            // Returns a map from each auto-import option row ID to whether that option is enabled.
            return dal.GetAutoImportDirectories();
        }

        private void ResetAutoImport(IFNConnectionInfo connection, AutoImport ai)
        {
            // The row ID is read before removal because the replacement watcher is built from it.
            int id = ai.CurrentOption.RowID;
            _autoImports.Remove(ai);
            AutoImport autoImport = new AutoImport(connection, this, id);
            _autoImports.Add(autoImport);
            autoImport.Watch();
        }

        private void RecordPackageHistory(PackageHistoryEventArgs args)
        {
            // History is written straight to the catalog database. No receipt is created, nothing
            // is queued and Handled is not set; the same holds for the group and catalog history
            // handlers below.
            CatalogDataLayer dal = new CatalogDataLayer(args.ConnectionInfo);
            dal.RecordPackageHistory(args.ID, args.Message, args.Action);
        }

        private void RecordGroupHistory(GroupHistoryEventArgs args)
        {
            CatalogDataLayer dal = new CatalogDataLayer(args.ConnectionInfo);
            dal.RecordGroupHistory(args.ID, args.ApplicationID, args.Message, args.Action);
        }

        private void RecordCatalogHistory(CatalogHistoryEventArgs args)
        {
            CatalogDataLayer dal = new CatalogDataLayer(args.ConnectionInfo);
            dal.RecordCatalogHistory(args.Message, (CatalogLogAction)args.Action);
        }

        private IClientAFInterface PassAppTreeRequestToController(ApplicationTreeEventArgs connectionEvent)
        {
            ClientAFInterface client = new ClientAFInterface(RequestType.Connector, connectionEvent.ConnectionInfo);
            try
            {
                // The connection fields from the event data are copied into a DeploymentData,
                // which becomes the Connector receipt's data.
                IDeploymentData data = new DeploymentData
                {
                    ConnectionName = connectionEvent.Data.ConnectionName,
                    SystemName = connectionEvent.Data.SystemName,
                    UserName = connectionEvent.Data.UserName,
                    Password = connectionEvent.Data.Password,
                    TargetGroup = connectionEvent.Data.TargetGroup
                };
                client.CreateReceipt(data, connectionEvent.ConnectionInfo);

            }
            catch
            {
                if (client.Request != null)
                {
                    client.State = TransactionState.Error;
                }
            }
            return client;
        }

        private IClientAFInterface PassApplicationInformationRequestToController(ApplicationInformationEventArgs connectionEvent)
        {
            ClientAFInterface client = new ClientAFInterface(RequestType.ApplicationInformation, connectionEvent.ConnectionInfo);
            try
            {
                client.CreateReceipt(connectionEvent.Data, null, connectionEvent.ConnectionInfo, true);

            }
            catch
            {
                if (client.Request != null)
                {
                    client.State = TransactionState.Error;
                }
            }
            return client;
        }

        private static IClientAFInterface PassConnectionTestRequestToController(DeploymentTestConnectionArgs eventArgs)
        {
            ClientAFInterface client = new ClientAFInterface(RequestType.DeploymentTestConnection, eventArgs.ConnectionInfo);
            try
            {
                // The request is queued inside the try; DeploymentTestConnection then initializes
                // and tracks the client without queuing it again.
                client.CreateReceipt(eventArgs.Data, eventArgs.ConnectionInfo);
                RequestQueue.PutRequest(client);
            }
            catch (Exception)
            {
                if (client.Request != null)
                {
                    client.State = TransactionState.Error;
                }
            }
            return client;
        }

        private static IClientAFInterface PassSyncToAppPortalRequestToController(SyncToAppPortalArgs eventArgs)
        {
            ClientAFInterface client = new ClientAFInterface(RequestType.SyncToAppPortal, eventArgs.ConnectionInfo);
            try
            {
                // This is queued here as well; SyncToAppPortal only initializes and tracks.
                client.CreateReceipt(eventArgs.Data, eventArgs.ConnectionInfo);
                RequestQueue.PutRequest(client);
            }
            catch (Exception)
            {
                if (client.Request != null)
                {
                    client.State = TransactionState.Error;
                }
            }
            return client;
        }

        private static IClientAFInterface PassPackageFeedRequestDataToController(PackageFeedArgs eventArgs)
        {
            ClientAFInterface client = new ClientAFInterface(RequestType.PackageFeedImport, eventArgs.ConnectionInfo);
            try
            {
                // Unlike the connection test and sync methods, this one does not queue;
                // ProcessPackageFeed does that after tracking.
                client.CreateReceipt(eventArgs.PackageFeedRequestData, eventArgs.ConnectionInfo);
            }
            catch (Exception)
            {
                if (client.Request != null)
                {
                    client.State = TransactionState.Error;
                }
            }
            return client;
        }

        public void DeploymentTestConnection(DeploymentTestConnectionArgs deploymentTestConnectionEvent)
        {
            IClientAFInterface client = PassConnectionTestRequestToController(deploymentTestConnectionEvent);

            client.Request.Initialize();
            TrackClientRequest(deploymentTestConnectionEvent, client);
        }

        public void SyncToAppPortal(SyncToAppPortalArgs syncToAppPortalEvent)
        {
            IClientAFInterface client = PassSyncToAppPortalRequestToController(syncToAppPortalEvent);

            client.Request.Initialize();
            TrackClientRequest(syncToAppPortalEvent, client);
        }

        public void ProcessPackageFeed(PackageFeedArgs packageFeedArgs)
        {
            IClientAFInterface client = PassPackageFeedRequestDataToController(packageFeedArgs);

            client.Request.Initialize();
            TrackClientRequest(packageFeedArgs, client);
            RequestQueue.PutRequest(client);
        }

        private void ValidateSupportFiles(ValidateSupportFilesEventArgs validateEvent)
        {
            IClientAFInterface client = PassValidateSupportFilesRequestToController(validateEvent);

            client.Request.Initialize();
            TrackClientRequest(validateEvent, client);
            RequestQueue.PutRequest(client);
        }

        private IClientAFInterface PassValidateSupportFilesRequestToController(ValidateSupportFilesEventArgs validateEvent)
        {
            ClientAFInterface client = new ClientAFInterface(RequestType.ValidateSupportFilesForPackage, validateEvent.ConnectionInfo);
            try
            {
                // Only the first item is used, and an empty Items list throws
                // ArgumentOutOfRangeException into the catch. The group path is empty, and false
                // is passed where imports pass EnforceDuplicateDetection in the same overload.
                client.CreateReceipt(validateEvent.Items[0].Path, "", client.Connection, false);

                if (validateEvent.Items[0].Metadata.Count > 0)
                {
                    foreach (DictionaryEntry entry in validateEvent.Items[0].Metadata)
                    {
                        client.Request.Receipt.CustomData[entry.Key.ToString()] = entry.Value.ToString();
                    }
                }
            }
            catch
            {
                if (client.Request != null)
                {
                    client.State = TransactionState.Error;
                }
            }
            return client;
        }

        private static IClientAFInterface PassExtractInfoRequestToController(ExtractInfoEventArgs extractInfoEvent)
        {
            ClientAFInterface client = new ClientAFInterface(RequestType.ExtractInfo, extractInfoEvent.ConnectionInfo);
            try
            {
                // The receipt name is a dot followed by the custom description attribute of the
                // package type. It is placed under the parent receipt's group path.
                string pkgExtension = string.Format(".{0}", ((PackageType)extractInfoEvent.Data.PkgType).GetDescriptionFromCustomAttribute<CustomDescriptionAttribute>());
                client.CreateReceipt(pkgExtension, extractInfoEvent.ParentReceipt.GroupPath, extractInfoEvent.ParentReceipt);
                // The file items and the import data are paired in one Tuple, so both travel as a
                // single task data object.
                client.SetTaskData(new Tuple<IEnumerable<KeyValuePair<string, bool>>, IImportData>(extractInfoEvent.FileItems, extractInfoEvent.Data));
                // Handled is set here, before ExtractInfo tracks and queues the client.
                extractInfoEvent.Handled = true;
            }
            catch
            {
                if (client.Request != null)
                {
                    client.State = TransactionState.Error;
                }
            }

            return client;
        }

        private List<IClientAFInterface> PassUpdatePackageFeaturesRequestToController(UpdatePackageFeaturesEventArgs updatePackageFeaturesEvent)
        {
            Receipt parentReceipt = updatePackageFeaturesEvent.ParentReceipt;
            List<IClientAFInterface> clients = new List<IClientAFInterface>();

            try
            {
                // Each feature GUID gets one client with a receipt under the parent. That client
                // is stored and queued before the next GUID is handled.
                foreach (Guid guid in updatePackageFeaturesEvent.Items)
                {
                    ClientAFInterface client = new ClientAFInterface(RequestType.UpdatePackageFeatures, updatePackageFeaturesEvent.ConnectionInfo);
                    client.CreateReceipt(guid, parentReceipt);
                    client.SetTaskData(guid);
                    clients.Add(client);
                    StoreClientInformation(updatePackageFeaturesEvent, client);
                    RequestQueue.PutRequest(client);
                }

                updatePackageFeaturesEvent.Handled = true;
                updatePackageFeaturesEvent.ClientRequest = clients.Select(x => x.Request).ToList();
                return clients;
            }
            catch
            {
                // On failure the parent receipt is set to Error and the clients built so far are
                // returned. The event is not marked handled in that case.
                parentReceipt.ChangeState(TransactionState.Error);
                return clients;
            }
        }

        private static IClientAFInterface PassPluginOptionsUIRequestToController(PluginOptionsEventArgs pluginOptionsEvent)
        {
            ClientAFInterface client = new ClientAFInterface(RequestType.PluginOptionsUI, pluginOptionsEvent.ConnectionInfo);
            try
            {
                client.CreateReceipt(pluginOptionsEvent.Data, null, pluginOptionsEvent.ConnectionInfo, true);
            }
            catch
            {
                if (client.Request != null)
                {
                    client.State = TransactionState.Error;
                }
            }
            return client;
        }

        private static IClientAFInterface PassTestPluginInfoRequestToController(TestPluginInfoEventArgs pluginInfoEvent)
        {
            ClientAFInterface client = new ClientAFInterface(RequestType.TestPluginInformation, pluginInfoEvent.ConnectionInfo);

            try
            {
                // The receipt is built from the test ID alone. Queuing happens here, so
                // GetTestPluginInformation only tracks the client.
                client.CreateReceipt(pluginInfoEvent.TestID);
                RequestQueue.PutRequest(client);
            }
            catch (Exception)
            {
                if (client.Request != null)
                {
                    client.State = TransactionState.Error;
                }
            }
            return client;
        }

        private IClientAFInterface PassDeploymentCustomDataToController(GetDeploymentCustomDataEventArgs connectionEvent)
        {
            ClientAFInterface client = new ClientAFInterface(RequestType.GetDeploymentCustomData, connectionEvent.ConnectionInfo);
            try
            {
                client.CreateReceipt(connectionEvent.Data, connectionEvent.ConnectionInfo);
                // PluginID is parsed as a Guid. A null or malformed value throws into the catch
                // and flags the client as failed.
                client.Request.Receipt.PluginGUID = new Guid(connectionEvent.Data.PluginID);
            }
            catch
            {
                if (client.Request != null)
                {
                    client.State = TransactionState.Error;
                }
            }
            return client;
        }

        #endregion

        private List<AutoImport> FindAIRules(IFNConnectionInfo connection)
        {
            // Watchers belong to a connection when both Server and Database match; no other
            // connection fields are compared.
            return _autoImports.Where(ai => ai.Connection.Server == connection.Server && ai.Connection.Database == connection.Database).ToList();
        }

        public void HandleAutoImportEvent(AutoImportEvent autoImportEvent)
        {
            switch (autoImportEvent.Action)
            {
                case AutoImportActions.NewWatch:
                    NewWatch(autoImportEvent.Connection);
                    break;
                case AutoImportActions.StopAutoImport:
                    // The check is made per connection, but StopAutoImport then disposes every
                    // watcher in _autoImports, whatever its connection.
                    if (FindAIRules(autoImportEvent.Connection).Any())
                        StopAutoImport();
                    break;
                case AutoImportActions.GetAutoImportState:
                    // The state is Inactive unless at least one of this connection's watchers
                    // reports Active.
                    autoImportEvent.State = AutoImportState.Inactive;

                    if (FindAIRules(autoImportEvent.Connection).Any(x => x.Active))
                    {
                        autoImportEvent.State = AutoImportState.Active;
                    }
                    break;
            }
            // Handled is set for every action, including any the switch does not list.
            autoImportEvent.Handled = true;
        }

        private void StopAutoImport()
        {
            // This iterates a copy made with ToList, so removing from _autoImports inside the loop
            // does not break enumeration.
            _autoImports.ToList().ForEach(ai =>
            {
                _autoImports.Remove(ai);
                ai.Dispose();
                ai = null;
            });
        }

        private void NewWatch(IFNConnectionInfo connection)
        {
            // Each option falls into one of three cases. A disabled option disposes any watcher
            // for that row. An enabled option with no watcher creates one and keeps it only if
            // IsCreated. An enabled option with a watcher replaces it through ResetAutoImport when
            // its directory can be read, and otherwise leaves it alone.
            Dictionary<int, bool> options = GetAutoImportDirectories(connection);
            foreach (KeyValuePair<int, bool> kvp in options)
            {
                // Watchers are matched by row ID alone, across every connection held in
                // _autoImports.
                AutoImport ai = _autoImports.Where(x => x.CurrentOption.RowID == kvp.Key).FirstOrDefault();
                if (!kvp.Value)
                {
                    if (ai != null)
                    {
                        _autoImports.Remove(ai);
                        ai.Dispose();
                        ai = null;
                    }
                }
                else if (ai == null)
                {
                    AutoImport autoImport = new AutoImport(connection, this, kvp.Key);
                    if (autoImport.IsCreated)
                    {
                        _autoImports.Add(autoImport);
                        autoImport.Watch();
                    }
                }
                else if (IsValidDirectory(ai.CurrentOption.Directory))
                {
                    ResetAutoImport(connection, ai);
                }
            }

            // This second pass drops watchers whose row ID no longer appears in the options at
            // all. The IDs are copied with ToList before Except, so removing watchers here does
            // not disturb the sequence being enumerated. For example, with watchers for rows 1, 2
            // and 5 and options for rows 1 and 2, the watcher for row 5 is disposed.
            foreach (int removedRowId in _autoImports.Select(x => x.CurrentOption.RowID).ToList().Except(options.Select(x => x.Key)))
            {
                AutoImport ai = _autoImports.Where(x => x.CurrentOption.RowID == removedRowId).First();
                if (ai != null)
                {
                    _autoImports.Remove(ai);
                    ai.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns true only when the path can be enumerated and exists. Any exception, including
        /// one from a null or malformed path, gives false after a debug log entry.
        /// </summary>
        private bool IsValidDirectory(string path)
        {
            try
            {
                // Reading the folder throws when the path cannot be read, so access problems come
                // back as false through the catch rather than escaping.
                Directory.EnumerateFileSystemEntries(path).Any();
                if (!Directory.Exists(path))
                {
                    Logger.Logging.logger.DebugFormat(String.Format("Path {0} does not exists!", path), 1);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Logging.logger.DebugFormat(String.Format("Path {0} cannot be accessed due to {1}", path, e.Message), 1);
                return false;
            }
        }


        /// <summary>
        /// Returns the live request objects of every client stored under the connection's hash
        /// code. Returns an empty list when no client is stored under that key.
        /// </summary>
        public List<IClientRequest> GetRequest(IFNConnectionInfo connection)
        {
            List<IClientAFInterface> clients = null;
            List<IClientRequest> requests = new List<IClientRequest>();

            int key = connection.GetHashCode();
            _clients.TryGetValue(key, out clients);

            if (clients != null)
            {
                clients.ForEach(client => requests.Add(client.Request));
            }

            return requests;
        }
    }
}
