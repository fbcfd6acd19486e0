/*
 * Publishes one application to a distribution system through a deploy plugin and records the
 * outcome in the catalog. ExecuteTasks hands seven local steps to ExecuteSequence in a fixed
 * order. Each step takes the previous PublishState and returns a new one, so the custom tables,
 * loaded action data, publish result and commit flag move forward from step to step. Dependent
 * packages found in the catalog or in App-V groups are each distributed as a separate sub-task
 * built from a clone of the receipt's deployment data. The task reports success only when the
 * plugin's publish succeeded and returned an application ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Logger;
using PluginInfo;
using AdminStudio.Utilities;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    class DistributeTask : DistributionBaseTask
    {
        /// <summary>
        /// Set only from the publish result in SendApplicationDeploymentID, so it stays unset when
        /// publishing fails.
        /// </summary>
        private string ApplicationID { get; set; }

        public DistributeTask(IClientAFInterface client, Receipt receipt)
            : base(client, receipt, true)
        {
        }

        /// <summary>
        /// Immutable snapshot passed between the publish steps; a step changes it by building a new
        /// instance rather than by setting properties.
        /// </summary>
        private sealed class PublishState
        {
            public IActionData DistributionData { get; private set; }
            public DistributionResult DistributionResult { get; private set; }
            public IEnumerable<string> AdditionalTables { get; private set; }
            public bool CommitDataResult { get; private set; }
            private PublishState(IActionData data, DistributionResult result, IEnumerable<string> additionalTables, bool commitDataResult)
            {
                DistributionData = data;
                DistributionResult = result;
                AdditionalTables = additionalTables;
                CommitDataResult = commitDataResult;
            }

            /// <summary>
            /// Merges new values over the previous snapshot. A null argument keeps the earlier
            /// value, and the commit flag is OR'ed, so once any step reports true it stays true.
            /// With no previous snapshot the arguments themselves form the base; for example,
            /// previous null and tables T give a state with only AdditionalTables = T.
            /// </summary>
            public PublishState(PublishState previous, IActionData data = null, DistributionResult result = null, IEnumerable<string> additionalTables = null, bool commitDataResult = false)
            {
                previous = previous ?? new PublishState(data, result, additionalTables, commitDataResult);
                DistributionData = data ?? previous.DistributionData;
                DistributionResult = result ?? previous.DistributionResult;
                AdditionalTables = additionalTables ?? previous.AdditionalTables;
                CommitDataResult = commitDataResult || previous.CommitDataResult;
            }
        }

        protected override string GetTaskFailedMessage()
        {
            return string.Format("Application {0} distribution to \"{1}\" failed.", ApplicationName, ConnectionName);
        }

        protected override string GetTaskSucceededMessage()
        {
            return string.Format("Application {0} was successfully distributed to \"{1}\".", ApplicationName, ConnectionName);
        }

        private string ConnectionName { get; set; }

        private string ApplicationName { get; set; }

        /// <summary>
        /// pluginInstance is used here as IDeployPlugin and inside the steps as ISupportPublish, so
        /// the plugin passed in is expected to implement both.
        /// </summary>
        protected override bool ExecuteTasks(bool threadSafe = false, BasePlugin pluginInstance = null)
        {
            var plugin = (IDeployPlugin)pluginInstance;

            PublishState SetupPluginData(PublishState x)
            {
                var customData = (pluginInstance as ISupportPublish).CustomDataForPublish();
                // Starts from a null previous state, so this step only sets AdditionalTables to
                // the plugin's custom tables.
                return new PublishState(null as PublishState, additionalTables: customData);
            }


            PublishState ImportPackageInfo(PublishState x)
            {
                var importData = LoadImportData(Client.Connection, Receipt.DeploymentData, x.AdditionalTables, Receipt.Progress);
                // Passing null for the tables keeps the tables from the previous state rather than
                // clearing them.
                return new PublishState(x, importData, additionalTables: null);
            }


            PublishState PublishPackage(PublishState x)
            {              
                var distributionResult = (plugin as ISupportPublish).Publish(CreateCredentialsFromDeploymentData(Receipt.DeploymentData), x.DistributionData);
                return new PublishState(x, result: distributionResult);
            }


            PublishState SendApplicationDeploymentId(PublishState x)
            {
                return new PublishState(x, commitDataResult: SendApplicationDeploymentID(Client.Connection.ConnectionString, Receipt.DeploymentData, x.DistributionData, x.DistributionResult));
            }


            PublishState DistributeAppVEnvironment(PublishState x)
            {
                // ProcessAppVEnvironment returns null, so DistributionData falls back to the
                // earlier value and the connection group step still sees the loaded action data.
                return new PublishState(x, ProcessAppVEnvironment(Client.Connection, Receipt.DeploymentData, x.DistributionData));
            }


            PublishState DistributeAppVServerConGroup(PublishState x)
            {
                return new PublishState(x, ProcessAppVServerConGroup(Client.Connection, x.DistributionData, plugin.ID));
            }


            PublishState NotifyAFP(PublishState x)
            {
                return new PublishState(x, commitDataResult: NotifyAppPortal(GetFSGCredentials(Client.Connection), CreateCredentialsFromDeploymentData(Receipt.DeploymentData), x.DistributionData, x.DistributionResult, plugin));
            }

            // Set before the steps run so that both result messages name the target connection.
            ConnectionName = Receipt.DeploymentData.ConnectionName;

           var finalResult = ExecuteSequence<PublishState>(          
                SetupPluginData, 
                ImportPackageInfo, 
                PublishPackage, // must happen before NotifyAFP as the plugin is needed to get the application deployment id.
                NotifyAFP,
                SendApplicationDeploymentId,                
                DistributeAppVEnvironment, // must happen before DistributeAppVServerConGroup as the deployed environment is a dependent package of the connection group.
                DistributeAppVServerConGroup);

            if (finalResult != null && finalResult.DistributionResult != null)
            {
                // The system version is appended with a dash, e.g. version "5" turns description
                // "X" into "X-5"; without a version the description is logged alone.
                string version = finalResult.DistributionResult.DistributionSystemVersion == null ? "" : "-" + finalResult.DistributionResult.DistributionSystemVersion;

                // A BuildMajor that is not set (0) is logged as "1".
                Instrumentation.LogCEIP(Instrumentation.Category.Distribution, pluginInstance.Description + version, finalResult.DistributionResult.BuildMajor > 0 ? finalResult.DistributionResult.BuildMajor.ToString() : "1", true);
            }

            // Success needs a publish result that reports success and carries a non-empty
            // application ID; the commit flag from notification and catalog recording does not
            // affect it.
            return finalResult != null && finalResult.DistributionResult != null && finalResult.DistributionResult.IsPublishSuccessful && !string.IsNullOrEmpty(finalResult.DistributionResult.ApplicationID);
        }

        /// <summary>
        /// Records a successful publish in the catalog. It stores the catalog group ID as the
        /// receipt's package ID, takes the application name from the first package entry, and saves
        /// deployment data for that group and connection. When there is no result or the publish
        /// failed, it returns false and changes nothing.
        /// </summary>
        protected bool SendApplicationDeploymentID(string connectionString, IDeploymentData data, IActionData pData, DistributionResult result)
        {
            if (result == null || !result.IsPublishSuccessful)
            {
                return false;
            }

            var action = (PublishActionData) pData;
            Receipt.PackageID = action.CatalogGroupID;

            ApplicationID = result.ApplicationID;
            ApplicationName = action.PackageData.First().CMApplicationName;

            CatalogDataLayer dl = new CatalogDataLayer(new FNConnectionInfo(connectionString));
            IImportData installation = action.PackageData.First();

            dl.AddDeploymentData(action.CatalogGroupID, data.ConnectionName, result, installation);

            return true;
        }

        /// <summary>
        /// Forwards the publish result to the app portal only if the plugin supports app portal
        /// notification and both a result and gateway credentials exist; otherwise it returns
        /// false. The distribution system credentials are passed through even when null.
        /// </summary>
        protected bool NotifyAppPortal(DeploymentCredentials fsgCredentials, DeploymentCredentials dsCredentials, IActionData actionData, DistributionResult result, IDeployPlugin deployPlugin)
        {
            var notifyPlugin = deployPlugin as ISupportAppPortalNotification;
            if (notifyPlugin == null || result == null || fsgCredentials == null)
            {
                return false;
            }

            return notifyPlugin.NotifyAppPortal(fsgCredentials, actionData, result, dsCredentials);
        }

        /// <summary>
        /// Reads the service gateway credentials stored in the catalog and converts them to
        /// DeploymentCredentials using the decrypted password. It returns null when none are
        /// stored, which makes NotifyAppPortal skip the notification.
        /// </summary>
        protected DeploymentCredentials GetFSGCredentials(IFNConnectionInfo connection)
        {
            var cData = new CatalogDataLayer(connection);

            var credentials = cData.GetWelrotecServiceGatewayCredentials();
            if (credentials == null)
            {
                return null;
            }
            return CreateCredentialsFromConnection(credentials.Name, credentials.Server, credentials.Username, credentials.DecryptedPassword);
        }

        protected IActionData ProcessAppVEnvironment(IFNConnectionInfo connection, IDeploymentData deploymentData, IActionData actionData)
        {
            // Picks App-V group objects that have neither an application ID nor a scope ID; each
            // one is distributed as a dependent application.
            var homelessEnvironments = (actionData as PublishActionData).PackageData.EnumerateAppVGroupObjectHelpers().Where(envObj => string.IsNullOrEmpty(envObj.ApplicationID) && string.IsNullOrEmpty(envObj.ScopeID));

            foreach (var environment in homelessEnvironments)
            {
                var data = DeploymentData.Clone(Receipt.DeploymentData);
                data.ApplicationID = environment.ApplicationGroupID.ToString();
                data.DependentApplication = true;
                // Each sub-task gets its own clone of the receipt's deployment data, with the
                // application ID replaced by the group ID and marked dependent, so the parent data
                // is left unchanged.
                InvokeSubTaskAndWait(new DistributeEventArgs(connection, new List<IDeploymentData>() { data }, Receipt), 150);
            }
            return null;
        }

        /// <summary>
        /// Deploys each connection group package that has no dependent package ID yet; a failed
        /// sub-task is reported and the loop continues with the next package. Returns null so the
        /// publish state keeps its action data.
        /// </summary>
        private IActionData ProcessAppVServerConGroup(IFNConnectionInfo connection, IActionData actionData, Guid pluginID)
        {
            var noInstalledPackages = (actionData as PublishActionData).PackageData.EnumerateAppVGroupPackagetHelpers().Where((conPkg =>
                    string.IsNullOrEmpty(conPkg.DepPackageID)));

            foreach (var item in noInstalledPackages)
            {
                var data = DeploymentData.Clone(Receipt.DeploymentData);
                data.ApplicationID = item.ApplicationGroupID.ToString();
                data.DependentApplication = true;
                if (!InvokeSubTaskAndWait(new DistributeEventArgs(connection, new List<IDeploymentData>() { data }, Receipt), 150))
                {
                    ReportMessage("A dependent package could not be deployed");
                }
            }
            return null;
        }

        /// <summary>
        /// Deploys dependencies first, then loads the application's own data with the receipt's
        /// cancellation token and progress reporter. ApplicationID must be an integer string, since
        /// int.Parse throws otherwise; null deployment data yields null.
        /// </summary>
        protected IActionData LoadImportData(IFNConnectionInfo connection, IDeploymentData deploymentData, IEnumerable<string> additionalTables, IProgressReport progress)
        {
            if (deploymentData == null)
                return null;

            var cData = new CatalogDataLayer(connection);
            var dependentPackages = cData.GetDependencies(int.Parse(deploymentData.ApplicationID), deploymentData);

            LoadDependentPackageData(connection, dependentPackages);

            // Custom dependencies, which can use the plugin's additional tables, are queried only
            // when the standard lookup found none.
            if (dependentPackages.Count() == 0)
            {
                var customDependentPackages = cData.GetCustomDependencies(int.Parse(deploymentData.ApplicationID), deploymentData, additionalTables, ReportMessage);
                LoadDependentPackageData(connection, customDependentPackages);
            }

            return cData.LoadApplicationData(Receipt.ReceiptID, Receipt.CancelTokenSource.Token, deploymentData, additionalTables, progress, ReportMessage);
        }

        /// <summary>
        /// Deploys each dependency with a non-negative catalog group ID as a dependent sub-task. A
        /// null list does nothing, negative IDs are skipped, and a failed sub-task only produces a
        /// message.
        /// </summary>
        private void LoadDependentPackageData(IFNConnectionInfo connection, IEnumerable<DependencyHelper> dependencies)
        {
            if (dependencies != null)
            {
                foreach (var dependentPackage in dependencies)
                {
                    if (dependentPackage.CatalogGroupID >= 0)
                    {
                        var data = DeploymentData.Clone(Receipt.DeploymentData);
                        data.ApplicationID = dependentPackage.CatalogGroupID.ToString();
                        data.DependentApplication = true;
                        if (!InvokeSubTaskAndWait(new DistributeEventArgs(connection, new List<IDeploymentData>() { data }, Receipt), 150))
                        {
                            ReportMessage("A dependent package could not be deployed");
                        }
                    }
                }
            }
        }

        public override void RecordHistory(string message)
        {
            //Message displayed, silent recording.
        }

        public override AFActionType GetTaskType()
        {
            return AFActionType.Deploy;
        }

        public override Type GetActionSupportedInterface()
        {
            return typeof(ISupportPublish);
        }

        public override string TaskName
        {
            get { return "Distribute"; }
        }
    }
}
