using System;
using System.Runtime.CompilerServices;
using AdminStudio.Utilities;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// Represents a dependency between two SCCM package constructs(Package or Deployment Type).
    /// </summary>
    public class ASCMDependency : XPObject
    {
        /// <summary>
        /// Prefers the catalog application's name; otherwise ApplicationID of the form "x|name"
        /// yields the part after the bar, and any other shape is returned unchanged, including
        /// null.
        /// </summary>
        public string ApplicationName
        {
            get
            {
                if (DependentDT != null && DependentDT.Application != null)
                    return DependentDT.Application.Name;
                if (!string.IsNullOrEmpty(ApplicationID))
                {
                    string[] tmpList = ApplicationID.Split(new string[1]
          {
            "|"
          }, StringSplitOptions.RemoveEmptyEntries);
                    if (tmpList.Length == 2)
                        return tmpList[1];
                }
                return ApplicationID;
            }
        }

        public string GroupName
        {
            get
            {
                if (DependencyGroup == null)
                    return null;
                return DependencyGroup.GroupName;
            }
        }

        /// <summary>
        /// Catalog dependencies show "ProductName [Installer]"; otherwise the part after the bar in
        /// ApplicationScopeID, e.g. "s|Title" gives "Title", else the raw value.
        /// </summary>
        public string Type
        {
            get
            {
                // Checks Application but reads Package, so a catalog dependency is expected to
                // have its Package set too.
                if (DependentDT != null && DependentDT.Application != null)
                    return string.Format("{0} [{1}]", DependentDT.Package.ProductName, DependentDT.Installer);
                if (!string.IsNullOrEmpty(ApplicationScopeID))
                {
                    string[] tmpList = ApplicationScopeID.Split(new string[1]
          {
            "|"
          }, StringSplitOptions.RemoveEmptyEntries);
                    if (tmpList.Length == 2)
                        return tmpList[1];
                }
                return ApplicationScopeID;
            }
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ASCMDependency"/> class.
        /// </summary>
        /// <param name="session">The session.</param>
        public ASCMDependency(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ASCMDependency"/> class.
        /// </summary>
        public ASCMDependency()
            : base(Session.DefaultSession)
        {
        }

        /// <summary>
        /// After the construction.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // New dependencies default to auto install; CreateGroup overwrites this from the
            // helper data.
            AutoInstall = true;
        }

        #endregion  //Constructors

        #region Properties
        private ASCMDeploymentType fDeploymentType;
        /// <summary>
        /// Gets or sets the deployment type.
        /// </summary>
        /// <value>The deployment type.</value>
        [Association("ASCMDependencyReferencesASCMDeploymentType")]
        public ASCMDeploymentType DeploymentType
        {
            get { return fDeploymentType; }
            set
            {
                SetPropertyValue("DeploymentType", ref fDeploymentType, value);
            }
        }

        private ASCMPackage fPackage;
        /// <summary>
        /// Gets or sets the package.
        /// </summary>
        /// <value>The package.</value>
        [Association("ASCMDependencyReferencescstblPackage1")]
        public ASCMPackage Package
        {
            get { return fPackage; }
            set
            {
                SetPropertyValue("Package", ref fPackage, value);
            }
        }

        /// <summary>
        /// Package and DependencyPackage both reference ASCMPackage and are told apart only by
        /// their association names.
        /// </summary>
        private ASCMPackage fDependencyPackage;
        /// <summary>
        /// Gets or sets the dependency package.
        /// </summary>
        /// <value>The dependency package.</value>
        [Association("ASCMDependencyReferencescstblPackage")]
        public ASCMPackage DependencyPackage
        {
            get { return fDependencyPackage; }
            set { SetPropertyValue("DependencyPackage", ref fDependencyPackage, value); }
        }

        private int fPriority;
        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        /// <value>The priority.</value>
        public int Priority
        {
            get { return fPriority; }
            set { SetPropertyValue<int>("Priority", ref fPriority, value); }
        }

        private bool fAutoInstall;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is auto install.
        /// </summary>
        /// <value><c>true</c> if this instance is auto install; otherwise, <c>false</c>.</value>
        public bool AutoInstall
        {
            get { return fAutoInstall; }
            set { SetPropertyValue<bool>("AutoInstall", ref fAutoInstall, value); }
        }

        private string fApplicationID;
        /// <summary>
        /// The application logical ID of the package that this dependency requires.
        /// </summary>
        [Size(255)]
        public string ApplicationID
        {
            get { return fApplicationID; }
            set { SetPropertyValue<string>("ApplicationID", ref fApplicationID, value); }
        }

        private string fApplicationScopeID;
        /// <summary>
        /// The application scopeID of the package that this dependency requires
        /// </summary>
        [Size(255)]
        public string ApplicationScopeID
        {
            get { return fApplicationScopeID; }
            set { SetPropertyValue<string>("ApplicationScopeID", ref fApplicationScopeID, value); }
        }

        private string fDependencyID;
        /// <summary>
        /// Gets or sets the dependency ID.
        /// </summary>
        /// <value>The dependency ID.</value>
        public string DependencyID
        {
            get { return fDependencyID; }
            set { SetPropertyValue<string>("DependencyID", ref fDependencyID, value); }
        }

        private string fDependencyScopeID;
        /// <summary>
        /// Gets or sets the dependency scope ID.
        /// </summary>
        /// <value>The dependency scope ID.</value>
        public string DependencyScopeID
        {
            get { return fDependencyScopeID; }
            set { SetPropertyValue<string>("DependencyScopeID", ref fDependencyScopeID, value); }
        }

        private ASCMDeploymentType fDependentDT;
        /// <summary>
        /// Gets or sets the dependent DT.
        /// </summary>
        /// <value>The dependent DT.</value>
        [Association("ASCMDependencyReferencesASCMDeploymentType1")]
        public ASCMDeploymentType DependentDT
        {
            get { return fDependentDT; }
            set { SetPropertyValue("DependentDT", ref fDependentDT, value); }
        }

        private PackageSource fSource;
        /// <summary>
        /// Gets or sets the source type of this dependency.
        /// </summary>
        /// <value>The source type of this dependency.</value>
        [Size(50)]
        public PackageSource Source
        {
            get { return fSource; }
            set { SetPropertyValue("Source", ref fSource, value); }
        }

        private ASCMDependencyGroup fDependencyGroup;
        /// <summary>
        /// Gets or sets the dependency group.
        /// </summary>
        /// <value>The dependency group.</value>
        [Association("ASCMDependencyReferencesASCMDependencyGroup")]
        public ASCMDependencyGroup DependencyGroup
        {
            get { return fDependencyGroup; }
            set { SetPropertyValue("DependencyGroup", ref fDependencyGroup, value); }
        }

        #endregion //Properties

        #region Methods
        
        /// <summary>
        /// Catalog dependencies resolve the ID per connection from the dependent deployment type;
        /// others return the stored value for every connection.
        /// </summary>
        public string GetDependencyID(string connectionName)
        {
            if (!IsDependencyFromCatalog())
            {
                return DependencyID;
            }

            return DependentDT.GetDeploymentIDByConnectionName(connectionName);
        }

        public string GetDependencyScopeID(string connectionName)
        {
            if (!IsDependencyFromCatalog())
            {
                return DependencyScopeID;
            }

            return DependentDT.GetScopeIDByConnectionName(connectionName);
        }

        /// <summary>
        /// For non-catalog dependencies ApplicationID must contain a bar, e.g. "id|name" gives
        /// "id"; with no bar IndexOf returns -1 and Substring throws, and a null value throws as
        /// well.
        /// </summary>
        public string GetApplicationID(string connectionName)
        {
            if (!IsDependencyFromCatalog())
            {
                return ApplicationID.Substring(0, ApplicationID.IndexOf('|'));
            }

            return DependentDT.Application.GetApplicationIDByConnectionName(connectionName);
        }

        /// <summary>
        /// Returns -1 for non-catalog dependencies; catalog ones need Application.Group_ set, or
        /// reading RowID fails.
        /// </summary>
        public int CatalogGroupID
        {
            get
            {
                if (!IsDependencyFromCatalog())
                {
                    return -1;
                }

                return DependentDT.Application.Group_.RowID;
            }
        }

        /// <summary>
        /// A dependency counts as from the catalog only when it has a dependent deployment type
        /// that belongs to an application.
        /// </summary>
        internal bool IsDependencyFromCatalog()
        {
            return DependentDT != null && DependentDT.Application != null;
        }

        #endregion  //Methods
    }
}
