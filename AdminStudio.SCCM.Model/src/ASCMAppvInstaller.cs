/*
 * Stores App-V installer details and resolves the App-V package type of its first content package
 * through an XPO object lookup. The getter caches the resolved type in a field, and ToString maps
 * that type to a label, with server packages shown separately.
 */
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    public class ASCMAppvInstaller : ASCMInstaller
    {
        /// <summary>
        /// Holds the 4.x desktop default until a lookup replaces it; the getter treats this value
        /// as unresolved.
        /// </summary>
        private AppVPackageType _appVPackageType = AppVPackageType.eptAppV4xDesktop;

        #region Public Properties

        public AppVPackageType AppVPkgType
        {
            get
            {
                if (_appVPackageType == AppVPackageType.eptAppV4xDesktop && Contents.Count != 0)
                {
                    // FindObject returns the csVpAppVPackage whose PkgRowID_ equals the first
                    // content's package RowID, or null; on null the default stays, and the lookup
                    // runs again on the next read.
                    csVpAppVPackage appVPackage = Session.FindObject<csVpAppVPackage>(new BinaryOperator("PkgRowID_", Contents[0].Package.RowID));
                    if (appVPackage != null)
                        _appVPackageType = appVPackage.PackageType;
                }

                return _appVPackageType;
            }
        }

        public override string ToString()
        {
            // For example, a 4.x server type gives "Server App-V", while a 5.x desktop type falls
            // to the shared branch and gives "AppV".
            switch (AppVPkgType)
            {
                case AppVPackageType.eptAppV4xServer:
                    return "Server App-V";
                case AppVPackageType.eptAppV4xDesktop:
                case AppVPackageType.eptAppVUnknown:
                case AppVPackageType.eptAppV5xDesktop:
                default:
                    return nameof(InstallerType.AppV);
            }
        }

        #endregion

        #region Persistent Properties

        private string fContentFile;
        [Size(255)]
        public string ContentFile
        {
            get { return fContentFile; }
            // SetPropertyValue stores the value and raises XPO's change notification, so the new
            // value is written when the session saves.
            set { SetPropertyValue<string>("ContentFile", ref fContentFile, value); }
        }

        private string fManifestFile;
        [Size(255)]
        public string ManifestFile
        {
            get { return fManifestFile; }
            set { SetPropertyValue<string>("ManifestFile", ref fManifestFile, value); }
        }

        private string fModificationData;
        [Size(255)]
        public string ModificationData
        {
            get { return fModificationData; }
            set { SetPropertyValue<string>("ModificationData", ref fModificationData, value); }
        }

        private string fPackageGuid;
        [Size(255)]
        public string PackageGuid
        {
            get { return fPackageGuid; }
            set { SetPropertyValue<string>("PackageGuid", ref fPackageGuid, value); }
        }

        private bool fRequireLoad;
        public bool RequireLoad
        {
            get { return fRequireLoad; }
            set { SetPropertyValue<bool>("RequireLoad", ref fRequireLoad, value); }
        }

        private string fVersionGuid;
        [Size(255)]
        public string VersionGuid
        {
            get { return fVersionGuid; }
            set { SetPropertyValue<string>("VersionGuid", ref fVersionGuid, value); }
        }

        #endregion

        public ASCMAppvInstaller(Session session) : base(session) { }

        /// <summary>
        /// Binds the object to XPO's Session.DefaultSession for callers that do not supply a
        /// session.
        /// </summary>
        public ASCMAppvInstaller() : base(Session.DefaultSession) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}
