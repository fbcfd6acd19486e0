/*
 * Defines an XPO persistent App-V server connection group and turns the groups linked to a
 * deployment type's package into helper objects for one named connection. The public
 * BuildAppVConnectionGroup finds the group-package link records for the package. It skips any link
 * or group that XPO has marked deleted. Each remaining link's group goes to the private overload.
 * That overload adds the connection-specific GroupGUID and VersionGUID and calls
 * BuildAppVGroupPackageHelper to list every package in the group. The same session and connection
 * name are passed down through all three methods.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using System.ComponentModel;
using System.Drawing.Design;
using DevExpress.Data.Filtering;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// The XPObject base supplies the integer Oid that link records and deployment records use to
    /// refer to this group.
    /// </summary>
    public class ASAppVServerConnectionGroup : XPObject
    {
        #region Private Fields & Constructors
        private string fName;
        private bool fPublishedFromServer;
        private string fADName;
        private bool fPackageToGroupAccess;
        private string fDescription;
        private int fPriority;
        private bool fisDeleted;
        private bool fisNewlyAdded;

        /// <summary>
        /// Returns one helper per live group that contains the deployment type's package, so a
        /// package in three groups yields three helpers. If no link records exist, the list is
        /// empty, not null.
        /// </summary>
        public static IList<AppVServerConnectionGroupHelper> BuildAppVConnectionGroup(Session session, ASCMDeploymentType deploymentType, string connectionName)
        {
            var list = new List<AppVServerConnectionGroupHelper>();
            // Matches link records on the package's RowID, not on the deployment type. All
            // deployment types of the same package therefore return the same groups.
            using (var deploymentTypeCol = new XPCollection<ASAppVServerConnectionGroupPackages>(session, new BinaryOperator("PkgRowID_", deploymentType.Package.RowID)))
            {
                if (deploymentTypeCol.Any())
                {
                    // IsDeleted is XPO's own deletion state, not the non-persistent isDeleted flag
                    // declared below. Objects flagged only through isDeleted still pass this
                    // filter.
                    foreach (var cg in deploymentTypeCol.Where(dt => !dt.IsDeleted && !dt.GroupID.IsDeleted))
                    {
                        list.Add(BuildAppVConnectionGroup(cg.GroupID, connectionName));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Copies the group's stored fields into a helper. The deployment record for the given
        /// connection supplies the GUIDs.
        /// </summary>
        private static AppVServerConnectionGroupHelper BuildAppVConnectionGroup(ASAppVServerConnectionGroup appvConGroup, string connectionName)
        {
            // Looks up the deployment record for this group and connection. If there is none, both
            // GUIDs in the helper become empty strings instead of null.
            var appvServerConnectionGroupDeployment = ASAppVServerConnectionGroupDeployment.GetAppVConGroupDeploymentByConnection(appvConGroup.Session, appvConGroup.Oid, connectionName);
            return new AppVServerConnectionGroupHelper
            {
                GroupID = appvConGroup.Oid,
                GroupName = appvConGroup.Name,
                ADAccess = appvConGroup.ADName,
                IsServerPublished = appvConGroup.PublishedFromServer,
                AddPackageToGroupAccess = appvConGroup.PackageToGroupAccess,
                Description = appvConGroup.Description,
                GroupGUID = appvServerConnectionGroupDeployment != null ? appvServerConnectionGroupDeployment.GroupGUID : string.Empty,
                VersionGUID = appvServerConnectionGroupDeployment != null ? appvServerConnectionGroupDeployment.VersionGUID : string.Empty,
                AppVDeploymentTypes = BuildAppVGroupPackageHelper(appvConGroup.APPVConGroupPkgCollection, connectionName)
            };
        }

        /// <summary>
        /// Builds one entry per link record in the group. Each entry keeps the link's Order and the
        /// group's Oid, so callers can sort and regroup the packages.
        /// </summary>
        private static IList<AppVConnectioPackageHelper> BuildAppVGroupPackageHelper(XPCollection<ASAppVServerConnectionGroupPackages> xPCollectionPackages, string connectionName)
        {
            var appvConPkgHelpers = new List<AppVConnectioPackageHelper>();
            foreach (var appPkg in xPCollectionPackages)
            {
                // Takes the package's first deployment type (index 0) as the source for the
                // application group and the connection-specific deployment and application IDs.
                var dt = appPkg.PkgRowID_.ASCMDeploymentTypes[0];
                var depPackageId = dt.GetDeploymentIDByConnectionName(connectionName);
                appvConPkgHelpers.Add(new AppVConnectioPackageHelper
                {
                    Name = appPkg.PkgRowID_.DisplayedProductName,
                    PkgId = appPkg.PkgRowID_.RowID,
                    ApplicationGroupID = dt.Application.Group_.RowID,
                    DepApplicationID = dt.Application.GetApplicationIDByConnectionName(connectionName),
                    DepPackageID = depPackageId,
                    Order = appPkg.Order,
                    ConGroupID = appPkg.GroupID.Oid
                });
            }
            return appvConPkgHelpers;
        }
        #region Constructors
        /// <summary>
        /// Binds the object to XPO's DefaultSession. The session overload below binds it to a
        /// caller-supplied session instead.
        /// </summary>
        public ASAppVServerConnectionGroup()
            : base(DevExpress.Xpo.Session.DefaultSession)
        {
            // This constructor is used when an object is loaded from a persistent storage.
            // Do not place any code here or place it only when the class is persisted using this constructor meaningfully.
        }

        public ASAppVServerConnectionGroup(Session session)
            : base(session)
        {
            // This constructor is used when an object is loaded from a persistent storage.
            // Do not place any code here or place it only when the class is persisted using this constructor meaningfully.
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // Place here your initialization code.  
        }
        #endregion
        #endregion

        #region Properties
        public string Name
        {
            get { return fName; }
            set { SetPropertyValue<string>("Name", ref fName, value); }
        }

        public bool PublishedFromServer
        {
            get { return fPublishedFromServer; }
            set { SetPropertyValue<bool>("PublishedFromServer", ref fPublishedFromServer, value); }
        }

        public string ADName
        {
            get { return fADName; }
            set { SetPropertyValue<string>("ADName", ref fADName, value); }
        }

        public bool PackageToGroupAccess
        {
            get { return fPackageToGroupAccess; }
            set { SetPropertyValue<bool>("PackageToGroupAccess", ref fPackageToGroupAccess, value); }
        }

        public string Description
        {
            get { return fDescription; }
            set { SetPropertyValue<string>("Description", ref fDescription, value); }
        }

        /// <summary>
        /// Stored with the group but not copied into AppVServerConnectionGroupHelper by the
        /// builders above.
        /// </summary>
        public int Priority
        {
            get { return fPriority; }
            set { SetPropertyValue<int>("Priority", ref fPriority, value); }
        }

        /// <summary>
        /// NonPersistent, so this flag and isNewlyAdded exist only in memory and are lost when the
        /// object is reloaded.
        /// </summary>
        [NonPersistent]
        public bool isDeleted
        {
            get { return fisDeleted; }
            set { SetPropertyValue<bool>("isDeleted", ref fisDeleted, value); }
        }

        [NonPersistent]
        public bool isNewlyAdded
        {
            get { return fisNewlyAdded; }
            set { SetPropertyValue<bool>("isNewlyAdded", ref fisNewlyAdded, value); }
        }

        /// <summary>
        /// One side of a one-to-many link whose other end is
        /// ASAppVServerConnectionGroupPackages.GroupID. XPO loads it lazily through GetCollection.
        /// </summary>
        [Association(@"ASAppVServerConnectionGroupPackagesReferencesASAppVServerConnectionGroup", typeof(ASAppVServerConnectionGroupPackages))]
        public XPCollection<ASAppVServerConnectionGroupPackages> APPVConGroupPkgCollection
        {
            get { return GetCollection<ASAppVServerConnectionGroupPackages>("APPVConGroupPkgCollection"); }
        }

        /// <summary>
        /// Holds one record per connection plugin, carrying that connection's GroupGUID and
        /// VersionGUID. GetAppVConGroupDeploymentByConnection searches these records.
        /// </summary>
        [Association(@"ASAppVServerConnectionGroupDeploymentReferencesASAppVServerConnectionGroup", typeof(ASAppVServerConnectionGroupDeployment))]
        public XPCollection<ASAppVServerConnectionGroupDeployment> APPVConGroupDepCollection
        {
            get { return GetCollection<ASAppVServerConnectionGroupDeployment>("APPVConGroupDepCollection"); }
        }
        #endregion
    }
}
