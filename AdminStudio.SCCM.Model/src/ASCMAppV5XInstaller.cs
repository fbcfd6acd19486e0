/*
 * Stores App-V 5.x installer details for a deployment package and works out its App-V package
 * type. AddAppVDetails fills in the config-file paths and GUIDs from the package folder and its
 * App-V record. Each value is stored through XPO's SetPropertyValue, so the owning Session tracks
 * the change. AppVPkgType reads the type from the database the first time it is needed, and
 * ToString turns that type into a display label.
 */
using System;
using System.IO;
using System.Linq;
using AdminStudio.Utilities;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    [Serializable]
    public class ASCMAppV5XInstaller : ASCMInstaller
    {
        /// <summary>
        /// Starts at the 4.x desktop value, which AppVPkgType treats as not yet loaded; while the
        /// field holds that value, the getter queries again on each read.
        /// </summary>
        private AppVPackageType appVPkgType = Utilities.AppVPackageType.eptAppV4xDesktop;
        public ASCMAppV5XInstaller(Session session) : base(session)
        {
        }

        public void AddAppVDetails(ASCMPackage package, csVpAppVPackage appvPackage)
        {
            string sftPackagePath = package.GetPackagePath();
            // A null or empty path ends the method with every property left unchanged.
            if (string.IsNullOrEmpty(sftPackagePath))
                return;

            string sftFileDirectory = Path.GetDirectoryName(sftPackagePath);
            // FirstOrDefault takes the first match the file system returns, or null when there is
            // none, so UserConfigFile is cleared in that case; for a package at pkg\App.appv, the
            // file pkg\App_UserConfig.xml would match.
            UserConfigFile = Directory.EnumerateFiles(sftFileDirectory, "*UserConfig.xml").FirstOrDefault();
            DeploymentConfigFile = Directory.EnumerateFiles(sftFileDirectory, "*DeploymentConfig.xml").FirstOrDefault();
            PackageGuid = appvPackage.AppVPackageGuid.Trim();
            VersionGuid = appvPackage.AppVVersionGuid.Trim();
        }

        #region Public Properties

        public AppVPackageType AppVPkgType
        {
            get
            {
                // The query runs only when at least one content row exists, because the lookup key
                // is the package RowID of the first content item.
                if (appVPkgType == AppVPackageType.eptAppV4xDesktop && Contents.Count != 0)
                {
                    string packageTypeSql = "SELECT PackageType FROM csVpAppVPackage WHERE PkgRowID_ = @pkgRowId";
                    // ExecuteScalar runs the parameterized SQL and returns the PackageType column
                    // of the first row, and that text is then parsed by enum member name.
                    string packageType = Session.ExecuteScalar(packageTypeSql, new[] { "@pkgRowId" }, new object[] { Contents[0].Package.RowID }).ToString();
                    appVPkgType = (AppVPackageType)Enum.Parse(typeof(AppVPackageType), packageType);
                }

                return appVPkgType;
            }
        }

        #endregion

        public override string ToString()
        {
            // Only 4.x server packages get their own label; every other type, including unknown,
            // returns the name of InstallerType.AppV, which is "AppV".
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

        #region Persistent Properties

        private string fContentFile;
        [Size(255)]
        public string ContentFile
        {
            get { return fContentFile; }
            set { SetPropertyValue(nameof(ContentFile), ref fContentFile, value); }
        }

        private string fUserConfigFile;
        [Size(255)]
        public string UserConfigFile
        {
            get { return fUserConfigFile; }
            set { SetPropertyValue(nameof(UserConfigFile), ref fUserConfigFile, value); }
        }

        private string fDeploymentConfigFile;
        [Size(255)]
        public string DeploymentConfigFile
        {
            get { return fDeploymentConfigFile; }
            set { SetPropertyValue(nameof(DeploymentConfigFile), ref fDeploymentConfigFile, value); }
        }

        private string fPackageGuid;
        [Size(255)]
        public string PackageGuid
        {
            get { return fPackageGuid; }
            set { SetPropertyValue(nameof(PackageGuid), ref fPackageGuid, value); }
        }

        private bool fRequireLoad;
        public bool RequireLoad
        {
            get { return fRequireLoad; }
            set { SetPropertyValue(nameof(RequireLoad), ref fRequireLoad, value); }
        }

        private string fVersionGuid;
        [Size(255)]
        public string VersionGuid
        {
            get { return fVersionGuid; }
            set { SetPropertyValue(nameof(VersionGuid), ref fVersionGuid, value); }
        }

        #endregion
    }
}
