/*
 * Creates a catalog database or upgrades an existing one, then announces the change through
 * EventNexus events. ExecuteTasks runs BuildCatalog through ExecuteSequence and keeps its result.
 * The success and failure messages later read that result, together with the name and upgrade flag
 * that BuildCatalog records. A new catalog is first created through the server's master database.
 * The shared construction step then runs. On success, data layers are refreshed between steps, and
 * two events are raised in a fixed order. A failed creation may delete the half-built database.
 */
using System;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.Shared.Classes;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Logger;
using AdminStudio.Utilities;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    public class CatalogTask : NonPluginReadyTask
    {
        /// <summary>
        /// Filled as action, name, outcome, giving for example: Upgrade of catalog "Main"
        /// Succeeded.
        /// </summary>
        private const string GENERAL_MESSAGE = "{0} of catalog \"{1}\" {2}";
        private const string UPGRADE = "Upgrade";
        private const string CREATION = "Creation";

        protected ICatalogAFInterface GetAFInterface()
        {
            return (ICatalogAFInterface)Client;
        }

        /// <summary>
        /// The base receives client.Request.Receipt, not the receipt argument. A client that is not
        /// an ICatalogAFInterface is rejected with ArgumentException.
        /// </summary>
        public CatalogTask(IClientAFInterface client, Receipt receipt)
            : base(client, client.Request.Receipt)
        {
            if (!(client is ICatalogAFInterface))
            {
                throw new ArgumentException("CatalogTask requires a IClientAFInterface parameter");
            }
        }

        /// <summary>
        /// Set by BuildCatalog. Until it runs, messages read false and null, so they say Creation
        /// with an empty name.
        /// </summary>
        private bool IsUpgrade { get; set; }
        private string CatalogName { get; set; }

        protected override string GetTaskFailedMessage()
        {
            return string.Format(GENERAL_MESSAGE, IsUpgrade ? UPGRADE : CREATION, CatalogName, "Failed : " + CatalogCreationResult.GetDescriptionAttributeValue());
        }

        protected override string GetTaskSucceededMessage()
        {
            return string.Format(GENERAL_MESSAGE, IsUpgrade ? UPGRADE : CREATION, CatalogName, "Succeeded");
        }

        private CatalogConstructionResults CatalogCreationResult { get; set; }

        protected override bool ExecuteTasks(bool threadSafe = false, BasePlugin pluginInstance = null)
        {
            var intf = GetAFInterface();
            Func<CatalogConstructionResults, CatalogConstructionResults> toRun = x => BuildCatalog(intf);
            CatalogCreationResult = ExecuteSequence(toRun);

            // History is recorded whether or not the build succeeded.
            RecordHistory("Catalog action completed;");

            return CatalogCreationResult == CatalogConstructionResults.Success;
        }

        public CatalogConstructionResults BuildCatalog(ICatalogAFInterface client)
        {
            CatalogName = client.CatalogName;
            IsUpgrade = client.IsUpgrade;
            
            // Catalog upgrade does not need to create the DB or change connection string
            if (!client.IsUpgrade)
            {
                string progress;
                // Connects to master on the same server with the same credentials, because the
                // target database does not exist yet.
                var connectionConfig = new CatalogDataLayer(new FNConnectionInfo(client.Connection.Server, "master", client.Connection.UserId, client.Connection.Password, client.Connection.ConnectionType));
                var creationResults = connectionConfig.CreateCatalog(client.Connection.Database, out progress);
                
                if (creationResults != CatalogConstructionResults.Success)
                {
                    Logging.logger.Error(string.Format("Error in BuildCatalog : {0}", progress));
                    // Creation failure returns early, so no construction runs and no events are
                    // raised.
                    return creationResults;
                }
            }

            var dac = new CatalogDataLayer(client.Connection, Guid.Empty, false);

            var results = CatalogConstructionFactory.GetCatalogConstruction(dac, client, true).Execute();

            int oldUniqueId = 0;
            if (results == CatalogConstructionResults.Success)
            {
                if (client.IsUpgrade)
                {
                    // CatalogConstruction has changed the DB engine type which caused the datalayer to be corrupt
                    // We need to inform the datalayer to update the database connection string used and more specifically the database engine type
                    dac.RefreshDataLayers();

                    dac = new CatalogDataLayer(client.Connection, Guid.Empty, false);
                    // The previous unique id is read only on upgrade. For a new catalog it stays 0
                    // in the completion event.
                    oldUniqueId = dac.GetCatalogInformation().UniqueId;
                }
                var catalogChangedEvent = new CatalogChangedEvent(client.Connection) {isUpgrade = client.IsUpgrade};
                catalogChangedEvent.ClientRequest.Add(client.Request);
                EventNexus.Raise(null, catalogChangedEvent);

                // Creates tables for the custom data types - custom action keys
                dac.RefreshDataLayers();
                // Uses the task's Client connection rather than the client parameter; both come
                // from the same client object in ExecuteTasks.
                dac = new CatalogDataLayer(Client.Connection);
                dac.CreateXPObjectTypeRecords();

                // XPObjects have to have new connection
                dac.RefreshDataLayers();
                var catalogUpgradeEvent = new CatalogUpgradeComplete(client.Connection, oldUniqueId);
                catalogUpgradeEvent.ClientRequest.Add(client.Request);
                EventNexus.Raise(null, catalogUpgradeEvent);
            }
            else 
            {
                // Deletion happens only when creating, only for results listed in
                // DeleteOnFailResults, and only when the database exists. A failed upgrade never
                // deletes anything.
                if (!client.IsUpgrade && DeleteOnFailResults.contains(results) && dac.DoesCatalogExist(client.Connection.Database))
                {
                    dac.DeleteCatalog();
                }
            }

            return results;

        }

        /// <summary>
        /// Raises a catalog history event with the given text
        /// </summary>
        /// <param name="message">Text to record</param>
        public override void RecordHistory(string message)
        {
            EventNexus.Raise(this, new CatalogHistoryEventArgs(Client.Connection, 0, message));
        }

        public override AFActionType GetTaskType()
        {
            return AFActionType.Catalog;
        }

        public override Type GetActionSupportedInterface()
        {
            return typeof(ISupportCatalog);
        }

        public override string TaskName
        {
            get
            {
                return "Build Catalog";
            }
        }
    }
}
