using System;
using WelrotecIntegration.SVM;
using PluginInfo;

using AdminStudio.Logger;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.Shared.Enumerations;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    /// <summary>
    /// Task that syncs, previews or downloads packages from the vendor package feed.
    /// </summary>
    public class NonPluginPackageFeedTask : NonPluginReadyTask
    {
        #region CTOR
        public NonPluginPackageFeedTask(IClientAFInterface client, Receipt receipt) : base(client, receipt)
        {
        }
        #endregion

        #region OVERRIDES
        public override AFActionType GetTaskType()
        {
            return AFActionType.PackageFeed;
        }

        public static NonPluginPackageFeedTask CreatePackageFeedTask(IClientAFInterface client, Receipt receipt)
        {
            // Null is returned when no package feed is configured, so callers have to check for
            // null.
            if (PackageFeedUriBuilder.IsPackageFeedConfigured)
            {
                return new NonPluginPackageFeedTask(client, receipt);
            }

            return null;
        }

        public override bool ReadyTask()
        {
            return true;
        }

        protected override string GetTaskFailedMessage()
        {
            return "Package feed task failed. For more information see the logs.";
        }

        protected override string GetTaskSucceededMessage()
        {
            return "The package feed task completed successfully.";
        }

        public override string TaskName
        {
            get
            {
                return "Non Plugin Package Feed Task";
            }
        }

        /// <summary>
        /// Always caled by the CreateTask to make sure that the task
        /// implements the correct interfaces
        /// </summary>
        /// <returns>the interface that we expect the task to implement.</returns>
        public override Type GetActionSupportedInterface()
        {
            return null;
        }

        /// <summary>
        /// Record history entries to the catalog history table.  These entries are displayed in the catalog history window.
        /// POINT OF CONFUSION:
        /// This interface does not currently record history to package history because the we would need to know which package to save history on.
        /// </summary>
        /// <param name="message">string representing the history event.</param>
        public override void RecordHistory(string message)
        {
            EventNexus.Raise<CatalogHistoryEventArgs>(this, new CatalogHistoryEventArgs(Client.Connection, Shared.Enumerations.PackageHistoryAction.PackageFeed, message));
        }

        /// <summary>
        /// Main task execution.
        /// </summary>
        /// <param name="pluginInstance">This is not currently set or used.</param>
        /// <returns>TRUE: task completed successfully.  FALSE: task failed or was cancelled by user.</returns>
        protected override bool ExecuteTasks(bool threadSafe = false, PluginInfo.BasePlugin pluginInstance = null)
        {
            var catalogDatalayer = new CatalogDataLayer(base.Client.Connection, new Guid(), true);
            var reqType = base.Receipt.PackageFeedRequestData.RequestType;
            // Where means a download; the three sync and preview types fetch feed data; any other
            // type is logged and fails. The clients name the same requests otherwise: a download is
            // DownloadCatalog, a whole sync SyncCatalogDownload or, from the scheduler, TrueSync,
            // and the details of one entry GetDetails.
            switch (reqType)
            {
                case PackageFeedRequestType.Where:
                case PackageFeedRequestType.DownloadCatalog:
                    return DownloadPackage(catalogDatalayer);
                case PackageFeedRequestType.SyncAll:
                case PackageFeedRequestType.SyncCatalogDownload:
                case PackageFeedRequestType.TrueSync:
                case PackageFeedRequestType.SyncSelected:
                case PackageFeedRequestType.Preview:
                case PackageFeedRequestType.GetDetails:
                    return ProcessPackageFeedRequest(catalogDatalayer);
                default:
                    Logging.logger.Error(string.Format("Unsupported PackageFeedRequestType {0}.", reqType));  
                    return false;
            }
        }

        /// <summary>
        /// This will process package feed requests based upon the PackageFeedRequestType. Possible types are:("SyncAll", "SyncSelected", "Preview")
        /// </summary>
        /// <returns>TRUE: task completed successfully.  FALSE: task failed or was cancelled by user.</returns>
        private bool ProcessPackageFeedRequest(ICatalogDataLayer cdl)
        {
            var reqType = base.Receipt.PackageFeedRequestData.RequestType;
            var packageFeedId = base.Receipt.PackageFeedRequestData.PackageFeedId;
            var siteUri = new PackageFeedUriBuilder(packageFeedId, (int)reqType).BuildUri();
            // The second argument, 2, is passed unchanged to GetPackageFeedDataAsync.
            var jsonResponse = AsyncExecutor.RunSync(() => PackageFeedDataSyncService.GetPackageFeedDataAsync(siteUri, 2));
            var response = JsonConverter.Deserialize<PackageFeedResponse>(jsonResponse);

            // This null check comes after deserialization, so Deserialize has already received the
            // raw response before it runs.
            if (jsonResponse.IsNull())
            {
                return false;
            }

            //* if this is an evaluation version Preview package feed data only *
            if (AdminStudioLicense.IsPackageFeedEvalMode() || packageFeedId > 0)
            {
                ReportMessageWithType(JsonConverter.Serialize(response), TransactionMessageType.Package_Feed_Preview);
                return true;
            }

            // Saving requires both the package feed license module and a successful response.
            if (AdminStudioLicense.HasPackageFeedModule() && (response.Success))
            {
                return cdl.SavePackageFeedData(response);
            }
            else
            {
                Logging.logger.Error("Error syncing package feed data.");
                return false;
            }
        }

        /// <summary>
        /// Downloads the package from SVM via http.
        /// </summary>
        /// <returns>TRUE: task completed successfully.  FALSE: task failed or was cancelled by user.</returns>
        private bool DownloadPackage(ICatalogDataLayer cdl)
        {
            var packageFeedId = base.Receipt.PackageFeedRequestData.PackageFeedId;

            // Outside evaluation mode, the feed ID has to exist in the catalog before a download
            // starts.
            if (!AdminStudioLicense.IsPackageFeedEvalMode() && !cdl.DoesPackageFeedIdExists(packageFeedId))
            {
                Logging.logger.Error("Invalid Package Feed Id.");
                return false;
            }

            var requestType = base.Receipt.PackageFeedRequestData.RequestType;

            var siteUri = new PackageFeedUriBuilder(packageFeedId, (int)requestType).GetDownloadUrl();

            // The result of the download is discarded, so this method always returns true once the
            // download call completes.
            AsyncExecutor.RunSync(() =>  
            { 
                var downloader = new PackageFeedFileDownLoader(new Action<string>(ReportMessage));
                return downloader.DownloadAsync(siteUri, base.Receipt.PackageFeedRequestData.TargetPackageFolder, base.Receipt.PackageFeedRequestData.FileName, base.Receipt.CancelTokenSource, null, null);
            });

            return true;
        }
        #endregion
    }
}
