/*
 * Pushes distributed application data to a portal through a plugin, then stores the portal's
 * catalog id against the matching application in the catalog database. ExecuteTasks builds two
 * steps and hands them to ExecuteSequence. The sync step loads the application data and stores it
 * in a local that the catalog step reads afterwards, so the catalog step only has data once the
 * sync step has been evaluated. Gateway credentials come from the catalog, and distribution
 * credentials come from the receipt's deployment data. History recording is a no-op.
 */
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Logger;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;
using PluginInfo;
using System;
using System.Linq;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    public class AppPortalSyncTask : DistributionBaseTask
    {
        /// <summary>
        /// Passes false for connectShare, so the inherited ReadyTask fills in deployment
        /// credentials but never connects to a file share.
        /// </summary>
        public AppPortalSyncTask(IClientAFInterface client, Receipt receipt)
            : base(client, receipt, false)
        {
        }

        public override void RecordHistory(string Text)
        {
            return;
        }
        public override AFActionType GetTaskType()
        {
            return AFActionType.Deploy;
        }

        public override Type GetActionSupportedInterface()
        {
            return typeof(ISupportAppPortalNotification);
        }

        protected override bool ExecuteTasks(bool threadSafe, BasePlugin pluginInstance)
        {
            // A plugin without the notification interface fails the task before any data is
            // loaded.
            if (!(pluginInstance is ISupportAppPortalNotification))
            {
                return false;
            }

            PublishActionData data = null;
            // Arguments are evaluated left to right: gateway credentials first, then the loaded
            // application data is assigned to data, then the deployment credentials. This means
            // data is set before SyncToAppPortal runs, whatever that call returns.
            Func<bool, bool> syncTask = x => ((ISupportAppPortalNotification)pluginInstance).SyncToAppPortal(GetFSGCredentials(Client.Connection), data = LoadDistributedApplicationData(Client.Connection, Receipt.DeploymentData, Receipt.Progress), CreateCredentialsFromDeploymentData(Receipt.DeploymentData));
            // Reads the data captured by the sync step; if that step has not run, data is still
            // null and SaveCatalogId returns false.
            Func<bool, bool> updateCatalogTask = x => SaveCatalogId(Client.Connection.ConnectionString, data);
            bool success = ExecuteSequence(syncTask, updateCatalogTask);
            return success;
        }

        /// <summary>
        /// Each missing or invalid piece logs an error and returns false; only a fully valid chain
        /// reaches the database update. Only the first package's import properties are used.
        /// </summary>
        private bool SaveCatalogId(string connection, IActionData pData)
        {
            if (pData == null)
            {
                Logging.logger.Error("Action data is null!");
                return false;
            }

            var appData = pData as PublishActionData;
            if (appData == null)
            {
                Logging.logger.Error("Invalid action data passed!");
                return false;
            }

            var sccmApplicationData = appData.PackageData.FirstOrDefault();
            if (sccmApplicationData == null)
            {
                Logging.logger.Error("Package data not found!");
                return false;
            }

            var catalogId = sccmApplicationData.GetImportProperty("CatalogId");
            if (String.IsNullOrEmpty(catalogId))
            {
                Logging.logger.Error("App Portal Catalog Id nout found in property set!");
                return false;
            }

            var applicationId = sccmApplicationData.GetImportProperty("GroupID");
            if (String.IsNullOrEmpty(applicationId))
            {
                Logging.logger.Error("Application Id not found in property set!");
                return false;
            }

            var id = 0;
            // The group id must be a positive integer: "42" gives 42 and continues, while "0",
            // "-3" or "abc" are rejected.
            if (!int.TryParse(applicationId, out id) || id < 1)
            {
                Logging.logger.Error("Invalid application Id!");
                return false;
            }

            var dataContext = new CatalogDataLayer(new FNConnectionInfo(connection));
            // The result is whatever the data layer reports for the update.
            return dataContext.UpdateAppPortalCatalogId(catalogId, id);
        }

        private PublishActionData LoadDistributedApplicationData(IFNConnectionInfo connection, IDeploymentData deploymentData, IProgressReport progress)
        {
            // With no deployment data the sync receives null, and the catalog step then logs that
            // the action data is null.
            if (deploymentData == null)
                return null;

            var dataContext = new CatalogDataLayer(connection);
            return dataContext.LoadDistributedApplicationData
                                                (Receipt.ReceiptID,
                                                 Receipt.CancelTokenSource.Token,
                                                 deploymentData,
                                                 progress, ReportMessage);
        }

        /// <summary>
        /// Returns null when the catalog holds no gateway credentials; otherwise the site name and
        /// share directory are empty and custom data is null.
        /// </summary>
        protected DeploymentCredentials GetFSGCredentials(IFNConnectionInfo connection)
        {
            var dataContext = new CatalogDataLayer(connection);
            var credentials = dataContext.GetWelrotecServiceGatewayCredentials();
            if (credentials == null)
                return null;

            return CreateCredentialsFromConnection(credentials.Name, credentials.Server, credentials.Username,
                                                      credentials.DecryptedPassword);
        }

        public override string TaskName
        {
            get
            {
                return "Sync To AppPortal";
            }
        }
    }
}
