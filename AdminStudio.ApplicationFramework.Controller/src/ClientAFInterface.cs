using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider;

namespace AdminStudio.ApplicationFramework.SharedObjects
{
    /// <summary>
    /// A client's request as the controller holds it: the kind of task it asks for, the catalog,
    /// the request with its receipt, and the task's own data. The transaction manager names a new
    /// request by what the client asked for (PackageTesting, Deployment, ...); the controller picks
    /// the task by the task's name (Test, Deploy, ...). The constructor turns the first into the
    /// second, so RequestedAction is always a name AFController.CreateTask knows.
    /// </summary>
    public class ClientAFInterface : IClientAFInterface
    {
        private static readonly Dictionary<RequestType, RequestType> TaskKinds = new Dictionary<RequestType, RequestType>
        {
            { RequestType.PackageTesting, RequestType.Test },
            { RequestType.PackageFix, RequestType.Fix },
            { RequestType.SelectiveFix, RequestType.FixTestResults },
            { RequestType.CatalogConstruction, RequestType.TestProject },
            { RequestType.Deployment, RequestType.Deploy },
            { RequestType.Connector, RequestType.TestDistribution },
            { RequestType.ApplicationInformation, RequestType.GetApplicationInformation },
            { RequestType.DistributionImport, RequestType.ImportDistributionPoint },
            { RequestType.DeploymentTestConnection, RequestType.TestConnection },
            { RequestType.SyncToAppPortal, RequestType.UpdateAppPortalApplication },
            { RequestType.ExtractFID, RequestType.UpdateAppPortalApplicationFromFNMP },
            { RequestType.ValidateSupportFilesForPackage, RequestType.ValidateSupportFiles },
            { RequestType.ExtractInfo, RequestType.ExtractPackageInfo },
            { RequestType.AutomatedApplicationConverter, RequestType.ConvertPackage },
            { RequestType.PluginOptionsUI, RequestType.OpenPluginUI },
            { RequestType.TestPluginInformation, RequestType.TestPluginInfo },
            { RequestType.UpdatePackageFeatures, RequestType.ExtractPackageFeatures },
            { RequestType.GetDeploymentCustomData, RequestType.ApplicationCustomDataRequest },
            { RequestType.PluginUpgrade, RequestType.CheckForPluginUpgrade },
            { RequestType.PackageWrap, RequestType.Wrap },
            { RequestType.PackageFeedImport, RequestType.PackageRequestFeed },
        };

        public ClientAFInterface(RequestType requestType, IFNConnectionInfo connection)
        {
            RequestedAction = TaskKinds.TryGetValue(requestType, out var taskKind) ? taskKind : requestType;
            Connection = connection;
            Request = new ClientRequest();
        }

        public RequestType RequestedAction { get; private set; }

        public IFNConnectionInfo Connection { get; private set; }

        public IClientRequest Request { get; private set; }

        public Receipt Receipt => Request.Receipt;

        public TransactionState State
        {
            get { return Receipt == null ? TransactionState.New : Receipt.State; }
            set { Receipt?.ChangeState(value); }
        }

        public object TaskData { get; private set; }

        public Type TaskDataType { get; private set; }

        public void SetTaskData(object data)
        {
            TaskData = data;
            TaskDataType = data?.GetType();
        }

        /// <summary>
        /// Moves the request's receipt to the state. A receipt that only holds the receipts of a
        /// directory's files or of several items is left as it is: its children carry the states.
        /// </summary>
        public Receipt UpdateRequestState(TransactionState state)
        {
            if (Receipt != null && !IsGroup(Receipt) && !Receipt.IsDirectory())
                Receipt.ChangeState(state);
            return Receipt;
        }

        #region CreateReceipt

        /// <summary>A file, web address or directory to import into a group, as a new package.</summary>
        public Receipt CreateReceipt(string path, string groupPath, IFNConnectionInfo connection, bool enforceDuplicateDetection)
        {
            var receipt = NewReceipt(connection, path, groupPath);
            receipt.EnforceDuplicateDetection = enforceDuplicateDetection;
            if (receipt.IsDirectory())
            {
                // Every importable file under the directory becomes a child; the directory itself
                // is never run.
                foreach (string file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories).Where(IsImportable))
                {
                    var child = NewReceipt(connection, file, groupPath);
                    child.EnforceDuplicateDetection = enforceDuplicateDetection;
                    receipt.ChildReceipts.Add(child);
                }
            }
            return Add(receipt);
        }

        /// <summary>A file to import again over an existing package.</summary>
        public Receipt CreateReceipt(string path, string groupPath, int existingPackageId, bool generateSoftwareTag, IFNConnectionInfo connection)
        {
            var receipt = NewReceipt(connection, path, groupPath);
            receipt.ExistingPackageId = existingPackageId;
            receipt.GenerateSoftwareTag = generateSoftwareTag;
            return Add(receipt);
        }

        /// <summary>Work done under a running task's receipt, which waits for it as one of its children.</summary>
        public Receipt CreateReceipt(string fileName, string groupPath, Receipt parentReceipt)
        {
            return Add(NewReceipt(Connection, fileName, groupPath), parentReceipt);
        }

        /// <summary>The features of one plug-in's packages, refreshed under a running task's receipt.</summary>
        public Receipt CreateReceipt(Guid pluginID, Receipt parentReceipt)
        {
            var receipt = NewReceipt(Connection, pluginID.ToString(), parentReceipt?.GroupPath);
            receipt.PluginGUID = pluginID;
            return Add(receipt, parentReceipt);
        }

        /// <summary>Tests or fixes of a package; testIDs, joined by ';', picks the tests to fix.</summary>
        public Receipt CreateReceipt(int packageID, string testIDs)
        {
            var receipt = NewReceipt(Connection, null, null);
            receipt.PackageID = packageID;
            receipt.TestIDs = testIDs;
            return Add(receipt);
        }

        /// <summary>Information about one test.</summary>
        public Receipt CreateReceipt(string testID)
        {
            var receipt = NewReceipt(Connection, null, null);
            receipt.TestIDs = testID;
            return Add(receipt);
        }

        /// <summary>Work on the catalog as a whole.</summary>
        public Receipt CreateReceipt(IFNConnectionInfo connection)
        {
            return Add(NewReceipt(connection, connection?.Database, null));
        }

        /// <summary>Work on a deployment system connection, under a running task's receipt when one is given.</summary>
        public Receipt CreateReceipt(IDeploymentData deploymentData, IFNConnectionInfo connection, Receipt parentReceipt)
        {
            var receipt = NewReceipt(connection, deploymentData?.ConnectionName, null);
            receipt.DeploymentData = deploymentData;
            return Add(receipt, parentReceipt);
        }

        public Receipt CreateReceipt(IDeploymentData deploymentData, IFNConnectionInfo connection)
        {
            return CreateReceipt(deploymentData, connection, null);
        }

        /// <summary>An application to bring in from a deployment system.</summary>
        public Receipt CreateReceipt(IDeploymentImport importItem, IFNConnectionInfo connection)
        {
            var receipt = NewReceipt(connection, importItem?.ConnectionName, importItem?.TargetASGroupPath);
            receipt.DeploymentData = importItem as IDeploymentData;
            return Add(receipt);
        }

        public Receipt CreateReceipt(WrapData wrapData, IFNConnectionInfo connection, string packagePath)
        {
            var receipt = NewReceipt(connection, packagePath, null);
            receipt.WrapData = wrapData;
            return Add(receipt);
        }

        public Receipt CreateReceipt(UpgradeData upgradeData, IFNConnectionInfo connection, string packagePath)
        {
            var receipt = NewReceipt(connection, packagePath, null);
            receipt.UpdatePackageData = upgradeData;
            receipt.PackageID = upgradeData?.PackageId ?? 0;
            return Add(receipt);
        }

        public Receipt CreateReceipt(PackageFeedRequestData packageFeedRequestData, IFNConnectionInfo connection)
        {
            var receipt = NewReceipt(connection, packageFeedRequestData?.FileName, null);
            receipt.PackageFeedRequestData = packageFeedRequestData;
            return Add(receipt);
        }

        #endregion

        protected Receipt NewReceipt(IFNConnectionInfo connection, string fileName, string groupPath)
        {
            // FNConnectionInfo is the one kind of connection there is; the receipt carries it as such.
            return new Receipt { Connection = (FNConnectionInfo)(connection ?? Connection), FileName = fileName, GroupPath = groupPath };
        }

        /// <summary>
        /// The first receipt becomes the request's receipt. Each further one, as for a request naming
        /// several files, joins it under a grouping receipt that only holds them, like a directory.
        /// A receipt made under a parent receipt is also added to that parent's children, so the
        /// parent's task waits for it.
        /// </summary>
        protected Receipt Add(Receipt receipt, Receipt parentReceipt = null)
        {
            if (parentReceipt != null)
            {
                receipt.ParentReceipt = parentReceipt;
                parentReceipt.ChildReceipts.Add(receipt);
            }

            if (Request.Receipt == null)
            {
                Request.Receipt = receipt;
            }
            else
            {
                if (!IsGroup(Request.Receipt))
                {
                    var group = NewReceipt(Connection, null, Request.Receipt.GroupPath);
                    group.ChildReceipts.Add(Request.Receipt);
                    Request.Receipt = group;
                }
                Request.Receipt.ChildReceipts.Add(receipt);
            }
            return receipt;
        }

        /// <summary>A receipt that only holds the receipts of a request naming several items.</summary>
        public static bool IsGroup(Receipt receipt)
        {
            return receipt != null && string.IsNullOrEmpty(receipt.FileName) && receipt.HasChildren();
        }

        private static bool IsImportable(string file)
        {
            string extension = Path.GetExtension(file).TrimStart('.');
            return extension.Length > 0 && (int)GeneralUtilities.GetPackageTypeFromDescription(extension) >= 0;
        }
    }
}
