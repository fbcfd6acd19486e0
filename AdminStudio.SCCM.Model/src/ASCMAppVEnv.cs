/*
 * Persists an App-V environment and flattens it, for one connection, into helper objects. An
 * environment owns ordered groups (ASCMAppVEnvGroup), and each group owns ordered package entries
 * (ASCMAppVEnvGroupObject). The per-connection IDs live in separate ASCMAppVEnvDeployment rows.
 * BuildAppVEnvironment starts from a deployment type's package and finds each live group entry
 * that references it. It then climbs to the owning environment and walks back down through all of
 * that environment's groups and entries, filling AppVEnvHelper, AppVEnvGroupHelper and
 * AppVEnvGroupObjectHelper trees with connection-specific IDs.
 */
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using System.Linq;
using System.Collections.Generic;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// With deferred deletion off, deleting an environment removes its row outright instead of only
    /// marking it as deleted.
    /// </summary>
    [DeferredDeletion(false)]
    public class ASCMAppVEnv : XPObject
    {
        public ASCMAppVEnv(Session session) : base(session){ }
        #region Properties

        string appVEnvName;
        public string AppVEnvName
        {
            get { return appVEnvName; }
            set { SetPropertyValue("AppVEnvName", ref appVEnvName, value); }
        }
        string description;
        public string Description
        {
            get { return description; }
            set { SetPropertyValue("Description", ref description, value); }
        }
        /// <summary>
        /// Size(255) caps the column for this ID, and the same cap applies to AppVEnvID below.
        /// </summary>
        [Size(255)]
        public string ScopeID
        {
            get { return scopeID; }
            set { SetPropertyValue("ScopeID", ref scopeID, value); }
        }
        [Size(255)]
        public string AppVEnvID
        {
            get { return appVEnvID; }
            set { SetPropertyValue("AppVEnvID", ref appVEnvID, value); }
        }
        string scopeID;
        string appVEnvID;

        // Collection of related AppVEnvGroups
        XPCollection<ASCMAppVEnvGroup> appvEnvGroups;
        /// <summary>
        /// XPO pairs this collection with ASCMAppVEnvGroup.AppvEnv by this exact association
        /// string, so both ends must be renamed together.
        /// </summary>
        [Association("AppvEnv-AppvEnvGroups")]
        public XPCollection<ASCMAppVEnvGroup> AppvEnvGroups
        {
            // Each read sets DeleteObjectOnRemove, so removing a group from this collection
            // deletes the group object instead of only clearing its AppvEnv link.
            get
            {
                XPCollection<ASCMAppVEnvGroup> groups = GetCollection<ASCMAppVEnvGroup>("AppvEnvGroups");
                groups.DeleteObjectOnRemove = true;
                return groups;
            }
            set { SetPropertyValue("AppvEnvGroups", ref appvEnvGroups, value); }
        }
        /// <summary>
        /// Pairs with ASCMAppVEnvDeployment.AppVEnv; each entry holds the IDs this environment
        /// received on one connection.
        /// </summary>
        [Association("ASCMAppVEnvDeploymentReferencesASCMAppVEnv", typeof(ASCMAppVEnvDeployment))]
        public XPCollection<ASCMAppVEnvDeployment> ASCMAppVEnvDeploymentsCollection
        {
            get { return GetCollection<ASCMAppVEnvDeployment>("ASCMAppVEnvDeploymentsCollection"); }
        }
        #endregion


        #region Public static methods

        /// <summary>
        /// Returns one helper per live group entry of the deployment type's package. A package
        /// listed in two groups of the same environment yields that environment twice, and a
        /// package in no group yields an empty list.
        /// </summary>
        public static IList<AppVEnvHelper> BuildAppVEnvironment(Session session, ASCMDeploymentType deploymentType, string connectionName)
        {
            IList<AppVEnvHelper> allAppVEnvHelperList = new List<AppVEnvHelper>();
            // Entries are matched on the package's RowID, and the using block disposes the
            // collection only after all helpers have been built.
            using (var appvEnvGroupObjectList = new XPCollection<ASCMAppVEnvGroupObject>(session, new BinaryOperator("Package", deploymentType.Package.RowID)))
	        {
                // The filter below skips an entry when the entry, its group or its environment has
                // XPO's IsDeleted set. The non-persistent isDeleted fields on those classes are
                // not consulted.
                if (appvEnvGroupObjectList.Any())
	            {
                    //Iterate thorugh the AppvEnvGroupObjectList and get all the AppVEnvironments in the Catalog DB
                    foreach (ASCMAppVEnvGroupObject groupObjects in appvEnvGroupObjectList.Where(dt => !dt.IsDeleted && !dt.AppvEnvGroup.IsDeleted && !dt.AppvEnvGroup.AppvEnv.IsDeleted)) 
                    {
                        allAppVEnvHelperList.Add(BuildAppVEnvironment(groupObjects.AppvEnvGroup.AppvEnv, connectionName));
                    }
	            }
	        }
            return allAppVEnvHelperList;
        }

        /// <summary>
        /// Looks up the deployment row for this environment and connection. When none exists,
        /// AppVEnvID and ScopeID become empty strings while CatalogID (the Oid), name, description
        /// and groups are still filled.
        /// </summary>
        private static AppVEnvHelper BuildAppVEnvironment(ASCMAppVEnv appvEnv, string connectionName)
        {
            ASCMAppVEnvDeployment ascmAppvEnvDeployment = ASCMAppVEnvDeployment.GetAppVEnvDeploymentByConnection(appvEnv.Session, appvEnv.Oid, connectionName);
            return new AppVEnvHelper
            {
                CatalogID = appvEnv.Oid,
                GroupName = appvEnv.AppVEnvName,
                Description = appvEnv.Description,
                AppVEnvID = ascmAppvEnvDeployment != null ? ascmAppvEnvDeployment.AppVEnvID : string.Empty,
                AppVEnvironment = BuildAppvGroupHelper(appvEnv.AppvEnvGroups, connectionName),
                ScopeID = ascmAppvEnvDeployment != null ? ascmAppvEnvDeployment.ScopeID : string.Empty
            };
        }
        /// <summary>
        /// Copies every group of the environment in collection order, with no IsDeleted filter, and
        /// carries GroupOrder as Order so consumers can sort. An environment with no groups gives
        /// an empty list.
        /// </summary>
        private static IList<AppVEnvGroupHelper> BuildAppvGroupHelper(XPCollection<ASCMAppVEnvGroup> ascmAppvEnvGroupList, string connectionName)
        {
            List<AppVEnvGroupHelper> appvGroupHelperList = new List<AppVEnvGroupHelper>();
            foreach (var appvEnvGroup in ascmAppvEnvGroupList)
	        {
                appvGroupHelperList.Add(new AppVEnvGroupHelper
                {
                    GroupName = appvEnvGroup.AppVEnvGroupName,
                    Order = appvEnvGroup.GroupOrder,
                    AppVDeploymentTypes = BuildAppVGroupObjectHelper(appvEnvGroup.GroupDeploymentTypes, connectionName)
                });
	        }
            return appvGroupHelperList;
        }
        /// <summary>
        /// Each entry's package must have at least one deployment type; the first one supplies the
        /// application group, application, deployment and scope IDs for this connection. Order
        /// comes from DTOrder and CatalogDeploymentID from the package RowID.
        /// </summary>
        private static IList<AppVEnvGroupObjectHelper> BuildAppVGroupObjectHelper(XPCollection<ASCMAppVEnvGroupObject> ascmAppvEnvGroupObjectList, string connectionName)
        {
            List<AppVEnvGroupObjectHelper> appVGroupObjectHelper = new List<AppVEnvGroupObjectHelper>();
            foreach (var appVEnvGroupObject in ascmAppvEnvGroupObjectList)
	        {
                ASCMDeploymentType deploymentType = appVEnvGroupObject.Package.ASCMDeploymentTypes[0];
                appVGroupObjectHelper.Add(new AppVEnvGroupObjectHelper 
                { 
                    ApplicationGroupID = deploymentType.Application.Group_.RowID,
                    ApplicationID = deploymentType.Application.GetApplicationIDByConnectionName(connectionName),
                    DeploymentID = deploymentType.GetDeploymentIDByConnectionName(connectionName),
                    Order = appVEnvGroupObject.DTOrder,
                    CatalogDeploymentID = appVEnvGroupObject.Package.RowID,
                    ScopeID = deploymentType.GetScopeIDByConnectionName(connectionName)
                });
	        }
            return appVGroupObjectHelper;
        } 

        /// <summary>
        /// Instance shortcut for ASCMAppVEnvDeployment.GetAppVEnvDeploymentByConnection with this
        /// environment's Oid; it yields null when the environment has no row for that connection.
        /// </summary>
        public ASCMAppVEnvDeployment GetAppVEnvByConnection ( string connectionName)
        {
            return ASCMAppVEnvDeployment.GetAppVEnvDeploymentByConnection(Session, this.Oid, connectionName);
        }

        #endregion
    }
}
