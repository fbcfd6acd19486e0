using System.Linq;
using DevExpress.Xpo;
using System.Drawing.Design;
using DevExpress.Data.Filtering;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// A link row between a package and a group. Order gives the package's place within the group.
    /// </summary>
    public class ASAppVServerConnectionGroupPackages : XPObject
    {
        #region Private Fields & Constructors
        private ASCMPackage fPkgRowID_;
        private ASAppVServerConnectionGroup fGroupID;
        private int fOrder;
        private bool fisDeleted;
        private bool fisNewlyAdded;

        /// <summary>
        /// Read-only and not stored, and it returns an empty string when no package is linked.
        /// </summary>
        public string PackageName
        {
            get
            {
                if (PkgRowID_ != null)
                {
                    return PkgRowID_.DisplayedProductName;
                }
                return string.Empty;
            }
        }
        #region Constructors
        public ASAppVServerConnectionGroupPackages()
            : base(DevExpress.Xpo.Session.DefaultSession)
        {
            // This constructor is used when an object is loaded from a persistent storage.
            // Do not place any code here or place it only when the class is persisted using this constructor meaningfully.
        }

        public ASAppVServerConnectionGroupPackages(Session session)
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
        /// <summary>
        /// The association makes the package list its group memberships.
        /// </summary>
        [Association(@"ASAppVServerConnectionGroupPackagesReferencesASCMPackage")]
        public ASCMPackage PkgRowID_
        {
            get { return fPkgRowID_; }
            set { SetPropertyValue<ASCMPackage>("PkgRowID_", ref fPkgRowID_, value); }
        }

        [Association(@"ASAppVServerConnectionGroupPackagesReferencesASAppVServerConnectionGroup")]
        public ASAppVServerConnectionGroup GroupID
        {
            get { return fGroupID; }
            set { SetPropertyValue<ASAppVServerConnectionGroup>("GroupID", ref fGroupID, value); }
        }

        /// <summary>
        /// No uniqueness is enforced, so two packages can share an Order value.
        /// </summary>
        public int Order
        {
            get { return fOrder; }
            set { SetPropertyValue<int>("Order", ref fOrder, value); }
        }

        /// <summary>
        /// Filtered out in BuildAppVConnectionGroup, but only while it stays in memory.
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
        #endregion
    }
}
