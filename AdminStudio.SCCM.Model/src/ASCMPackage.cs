/*
 * Maps one row of the cstblPackage table to a DevExpress XPO object and builds the package's
 * derived views on top of it. XPO loads the persistent properties and association collections. The
 * remaining members read them, chiefly Flags and SoftwareRepositoryFlag, to pick an icon, a type
 * label, file paths on disk or on the repository share, change checks against file timestamps, and
 * a property DataSet for display. Many members run their own queries or raw SQL through the
 * object's Session, so that Session must be live when they are called. AppV values come from a
 * cached related record, which InitializeAppVSettings must load before the private AppV properties
 * are read.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.IO;
using System.Data;
using System.Globalization;
using System.Text;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;
using System.Collections.Generic;

using AdminStudio.Logger;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider;

namespace AdminStudio.SCCM.Model
{    
    /// <summary>
    /// DeferredDeletion(false) makes XPO delete the row outright rather than mark it as deleted, so
    /// deleting a package removes its cstblPackage row.
    /// </summary>
    [DisconnectedObject]
    [Persistent("cstblPackage"), DeferredDeletion(false)]
    public class ASCMPackage : XPLiteObject
    {    
        #region XPO Overrides

        /// <summary>
        /// Binds the package to the given session; every query member in this class runs through
        /// that session, so it must stay open while they are used.
        /// </summary>
        public ASCMPackage(Session session): base(session) { }    
        /// <summary>
        /// Falls back to XPO's shared default session, so objects made this way query whatever that
        /// default session is connected to.
        /// </summary>
        public ASCMPackage(): base(Session.DefaultSession) { }
        public override void AfterConstruction() { base.AfterConstruction(); }
        /// <summary>
        /// Gives the column-ordinal to member mapping used when loading rows by position; a result
        /// set loaded with it must list its columns in exactly this order, ordinals 0 through 16.
        /// PkgType, DeploymentToolInformationId and HasAdvTSTransform have no entry here, so this
        /// mapping does not fill them.
        /// </summary>
        public static LoadDataMemberOrderItem[] GetColumnMappings()
        {
            return new LoadDataMemberOrderItem[] {
            new LoadDataMemberOrderItem(0, "RowID"),
            new LoadDataMemberOrderItem(1, "PackageCode"),
            new LoadDataMemberOrderItem(2, "ProductCode"),
            new LoadDataMemberOrderItem(3, "ProductVersion"),
            new LoadDataMemberOrderItem(4, "UpgradeCode"),
            new LoadDataMemberOrderItem(5, "ProductName"),
            new LoadDataMemberOrderItem(6, "Manufacturer"),
            new LoadDataMemberOrderItem(7, "ProductLanguage"),
            new LoadDataMemberOrderItem(8, "FileName"),
            new LoadDataMemberOrderItem(9, "Comments"),
            new LoadDataMemberOrderItem(10, "ImportDate"),
            new LoadDataMemberOrderItem(11, "FileModifiedDate"),
            new LoadDataMemberOrderItem(12, "Flags"),
            new LoadDataMemberOrderItem(13, "DisplayedProductName"),
            new LoadDataMemberOrderItem(14, "OriginalMsiFileName"),
            new LoadDataMemberOrderItem(15, "SoftwareRepositoryFlag"),
            new LoadDataMemberOrderItem(16, "OriginalPackageLocation") }; 
        }

        #endregion

        #region Image Caching Helpers

        /// <summary>
        /// Converts a pack URI into an image through ImageSourceConverter; if the converter throws,
        /// for example on a missing resource, the message is logged at debug level and null is
        /// returned instead of an exception.
        /// </summary>
        private static ImageSource GetImage(string source)
        {
            try
            {
                return new ImageSourceConverter().ConvertFromString(source) as ImageSource;
            }
            catch (Exception ex)
            {
                Logging.logger.Debug(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Lazily loads each package-type icon and keeps it in a static field shared by every
        /// package object. Each getter loads on first use; because a failed load leaves its field
        /// null, the next access tries the resource again rather than remembering the failure.
        /// </summary>
        static private class ImageSourceHelper
        {
            private static ImageSource _msiCachedImage;
            public static ImageSource Msi
            {
                get
                {
                    if (_msiCachedImage == null)
                    {
                        _msiCachedImage = GetImage("pack://application:,,,/AdminStudio.Controls;component/images/msi32.png");
                    }
                    return _msiCachedImage;
                }
            }

            private static ImageSource _appvCachedImage;
            public static ImageSource AppV
            {
                get
                {
                    if (_appvCachedImage == null)
                    {
                        _appvCachedImage = GetImage("pack://application:,,,/AdminStudio.Controls;component/images/appv32.png");
                    }
                    return _appvCachedImage;
                }
            }

            private static ImageSource _webAppCachedImage;
            public static ImageSource WebApp
            {
                get
                {
                    if (_webAppCachedImage == null)
                    {
                        _webAppCachedImage = GetImage("pack://application:,,,/AdminStudio.Controls;component/images/webapp32.png");
                    }
                    return _webAppCachedImage;
                }
            }

            private static ImageSource _citrixCachedImage;
            public static ImageSource Citrix
            {
                get
                {
                    if (_citrixCachedImage == null)
                    {
                        _citrixCachedImage = GetImage("pack://application:,,,/AdminStudio.Controls;component/images/Citrix32.png");
                    }
                    return _citrixCachedImage;
                }
            }
            
            private static ImageSource _thinAppCachedImage;
            public static ImageSource ThinApp
            {
                get
                {
                    if (_thinAppCachedImage == null)
                    {
                        _thinAppCachedImage = GetImage("pack://application:,,,/AdminStudio.Controls;component/images/ThinApp32.png");
                    }
                    return _thinAppCachedImage;
                }
            }

            private static ImageSource _appxCachedImage;
            public static ImageSource AppX
            {
                get
                {
                    if (_appxCachedImage == null)
                    {
                        _appxCachedImage = GetImage("pack://application:,,,/AdminStudio.Controls;component/images/Appx_32x30.png");
                    }
                    return _appxCachedImage;
                }
            }

            private static ImageSource _appxDeepLinkCachedImage;
            public static ImageSource AppXDeepLink
            {
                get
                {
                    if (_appxDeepLinkCachedImage == null)
                    {
                        _appxDeepLinkCachedImage = GetImage("pack://application:,,,/AdminStudio.Controls;component/images/AppxDeepLink_32x30.png");
                    }
                    return _appxDeepLinkCachedImage;
                }
            }

            private static ImageSource _exeCachedImage;
            public static ImageSource Exe
            {
                get
                {
                    if (_exeCachedImage == null)
                    {
                        _exeCachedImage = GetImage("pack://application:,,,/AdminStudio.Controls;component/images/Exe32.png");
                    }
                    return _exeCachedImage;
                }
            }

            private static ImageSource _iOSCachedImage;
            public static ImageSource iOS
            {
                get
                {
                    if (_iOSCachedImage == null)
                    {
                        _iOSCachedImage = GetImage("pack://application:,,,/AdminStudio.Controls;component/images/Ipa32.png");
                    }
                    return _iOSCachedImage;
                }
            }

            private static ImageSource _xpfCachedImage;

            private static ImageSource _apkCachedImage;
            public static ImageSource Android
            {
                get
                {
                    if (_apkCachedImage == null)
                    {
                        _apkCachedImage = GetImage("pack://application:,,,/AdminStudio.Controls;component/images/apk32.png");
                    }
                    return _apkCachedImage;
                }
            }

            private static ImageSource _apkDeepLinkCachedImage;
            public static ImageSource AndroidStore
            {
                get
                {
                    if (_apkDeepLinkCachedImage == null)
                    {
                        _apkDeepLinkCachedImage = GetImage("pack://application:,,,/AdminStudio.Controls;component/images/apkDeepLink32.png");
                    }
                    return _apkDeepLinkCachedImage;
                }
            }

            private static ImageSource _iOSDeepLinkCachedImage;
            public static ImageSource iOSDeepLink
            {
                get
                {
                    if (_iOSDeepLinkCachedImage == null)
                    {
                        _iOSDeepLinkCachedImage = GetImage("pack://application:,,,/AdminStudio.Controls;component/images/ipaDeepLink32.png");
                    }
                    return _iOSDeepLinkCachedImage;
                }
            }

            private static ImageSource _XAPDeepLinkCachedImage;
            public static ImageSource XAPDeepLink
            {
                get
                {
                    if (_XAPDeepLinkCachedImage == null)
                    {
                        _XAPDeepLinkCachedImage = GetImage("pack://application:,,,/AdminStudio.Controls;component/images/xapDeepLink32.png");
                    }
                    return _XAPDeepLinkCachedImage;
                }
            }

            private static ImageSource _WebDeployCachedImage;
            public static ImageSource WebDeploy
            {
                get
                {
                    if (_WebDeployCachedImage == null)
                    {
                        _WebDeployCachedImage = GetImage("pack://application:,,,/AdminStudio.Controls;component/images/WebDeploy32.png");
                    }
                    return _WebDeployCachedImage;
                }
            }

            private static ImageSource _DmgCachedImage;
            public static ImageSource Dmg
            {
                get
                {
                    if (_DmgCachedImage == null)
                    {
                        _DmgCachedImage = GetImage("pack://application:,,,/AdminStudio.Controls;component/images/Dmg32.png");
                    }
                    return _DmgCachedImage;
                }
            }
            
            private static ImageSource _PkgCachedImage;
            public static ImageSource Pkg
            {
                get
                {
                    if (_PkgCachedImage == null)
                    {
                        _PkgCachedImage = GetImage("pack://application:,,,/AdminStudio.Controls;component/images/Pkg32.png");
                    }
                    return _PkgCachedImage;
                }
            }

            private static ImageSource _appDeepLinkCachedImage;
            public static ImageSource AppDeepLink
            {
                get
                {
                    if (_appDeepLinkCachedImage == null)
                    {
                        _appDeepLinkCachedImage = GetImage("pack://application:,,,/AdminStudio.Controls;component/images/AppleAppStore32.png");
                    }
                    return _appDeepLinkCachedImage;
                }
            }
            private static ImageSource _appPS1CachedImage;
            public static ImageSource Ps1
            {
                get
                {
                    if (_appPS1CachedImage == null)
                    {
                        _appPS1CachedImage = GetImage("pack://application:,,,/AdminStudio.Controls;component/images/PS1.png");
                    }
                    return _appPS1CachedImage;
                }
            }

            private static ImageSource _MsixCachedImage;
            public static ImageSource Msix
            {
                get
                {
                    if (_MsixCachedImage == null)
                    {
                        _MsixCachedImage = GetImage("pack://application:,,,/AdminStudio.Controls;component/images/Msix32.png");
                    }
                    return _MsixCachedImage;
                }
            }
        }
        #endregion

        #region Non-DataMapped Data Properties

        /// <summary>
        /// Related AppV record for this package, loaded and refreshed only by
        /// InitializeAppVSettings; until that runs it is null, and the private AppV properties then
        /// return null or a default.
        /// </summary>
        private csVpAppVPackage _appvPackageData;
        /// <summary>
        /// Memoized server URL built by AppVUrlComplete; InitializeAppVSettings clears it whenever
        /// it reloads the AppV record, so the URL is rebuilt from the new data.
        /// </summary>
        private string _appvUrlComplete;

        #endregion Non-DataMapped Data Properties

        #region Persistent Properties

        private int fRowID;
        /// <summary>
        /// Key(true) has the key generated on save; many members below use RowID as the foreign-key
        /// value in criteria and raw SQL, so their lookups only match rows once the object has been
        /// saved.
        /// </summary>
        [Key(true)]
        public int RowID
        {
            get { return fRowID; }
            set { SetPropertyValue<int>("RowID", ref fRowID, value); }
        }
        private string fPackageCode;
        [Indexed(Name = "N_PackageCodeIndex")]
        public string PackageCode
        {
            get { return fPackageCode; }
            set { SetPropertyValue<string>("PackageCode", ref fPackageCode, value); }
        }
        private string fProductCode;
        [Indexed(Name = "N_ProductCodeIndex")]
        public string ProductCode
        {
            get { return fProductCode; }
            set { SetPropertyValue<string>("ProductCode", ref fProductCode, value); }
        }
        private string fProductVersion;
        [Indexed(Name = "N_ProductVersionIndex")]
        public string ProductVersion
        {
            get { return fProductVersion; }
            set { SetPropertyValue<string>("ProductVersion", ref fProductVersion, value); }
        }
        private string fUpgradeCode;
        [Indexed(Name = "N_UpgradeCodeIndex")]
        public string UpgradeCode
        {
            get { return fUpgradeCode; }
            set { SetPropertyValue<string>("UpgradeCode", ref fUpgradeCode, value); }
        }
        private string fProductName;
        /// <summary>
        /// Size sets the column length: this and the other 255-wide text fields hold at most 255
        /// characters, Comments allows 4000 and OriginalPackageLocation 512, while fields without
        /// Size use XPO's default string length.
        /// </summary>
        [Size(255), Indexed(Name = "N_ProductNameIndex")]
        public string ProductName
        {
            get { return fProductName; }
            set { SetPropertyValue<string>("ProductName", ref fProductName, value); }
        }
        private string fManufacturer;
        [Size(255)]
        public string Manufacturer
        {
            get { return fManufacturer; }
            set { SetPropertyValue<string>("Manufacturer", ref fManufacturer, value); }
        }
        /// <summary>
        /// Numeric culture identifier; LanguageDisplayName turns it into a readable name and treats
        /// zero or negative values as unknown, and AddTransform copies it to each new transform
        /// record as text.
        /// </summary>
        private int fProductLanguage;
        [Indexed(Name = "N_ProductLanguageIndex")]
        public int ProductLanguage
        {
            get { return fProductLanguage; }
            set { SetPropertyValue<int>("ProductLanguage", ref fProductLanguage, value); }
        }
        private string fFileName;
        [Size(255), Indexed(Name = "N_FileNameIndex")]
        public string FileName
        {
            get { return fFileName; }
            set { SetPropertyValue<string>("FileName", ref fFileName, value); }
        }
        private string fComments;
        [Size(4000)]
        public string Comments
        {
            get { return fComments; }
            set { SetPropertyValue<string>("Comments", ref fComments, value); }
        }
        /// <summary>
        /// Shown in ToDataSet through ToLongDateString, so only the date part, formatted in the
        /// current culture, reaches the details table.
        /// </summary>
        private DateTime fImportDate;
        public DateTime ImportDate
        {
            get { return fImportDate; }
            set { SetPropertyValue<DateTime>("ImportDate", ref fImportDate, value); }
        }
        /// <summary>
        /// Last-write time of the main file as recorded; HasMainFileBeenModified subtracts it from
        /// the file's current UTC write time, and that subtraction ignores DateTime.Kind, so the
        /// stored value must be UTC for the comparison to line up.
        /// </summary>
        private DateTime fFileModifiedDate;
        public DateTime FileModifiedDate
        {
            get { return fFileModifiedDate; }
            set { SetPropertyValue<DateTime>("FileModifiedDate", ref fFileModifiedDate, value); }
        }
        /// <summary>
        /// Package type that the switches in PackageImage, GetPackageTypeString, ToDataSet and
        /// GetPackagePath branch on by exact value; a value not listed in a switch goes to its
        /// default branch, and ToDataSet, which has none, then adds no type-specific rows.
        /// </summary>
        private PackageType fFlags;
        public PackageType Flags
        {
            get { return fFlags; }
            set { SetPropertyValue<PackageType>("Flags", ref fFlags, value); }
        }
        /// <summary>
        /// CheckNulls fills this from ProductName when it is null; ToDataSet shows it only for
        /// eptPKG and eptDMG packages.
        /// </summary>
        private string fDisplayedProductName;
        [Size(255)]
        public string DisplayedProductName
        {
            get { return fDisplayedProductName; }
            set { SetPropertyValue<string>("DisplayedProductName", ref fDisplayedProductName, value); }
        }
        /// <summary>
        /// File name used inside repository folders: DoesMainFileExist joins it to the checkout
        /// directory and GetPackagePath to the repository folder, and for eptWebApp a value
        /// starting with http: or https: makes GetPackagePath return null.
        /// </summary>
        private string fOriginalMsiFileName;
        [Size(255)]
        public string OriginalMsiFileName
        {
            get { return fOriginalMsiFileName; }
            set { SetPropertyValue<string>("OriginalMsiFileName", ref fOriginalMsiFileName, value); }
        }
        /// <summary>
        /// Only the value 1 marks a package as held in the software repository (see
        /// InSoftwareRepository); 0 and every other value make the path and change checks treat
        /// FileName as a local path.
        /// </summary>
        private int fSoftwareRepositoryFlag;
        public int SoftwareRepositoryFlag
        {
            get { return fSoftwareRepositoryFlag; }
            set { SetPropertyValue<int>("SoftwareRepositoryFlag", ref fSoftwareRepositoryFlag, value); }
        }
        /// <summary>
        /// For repository packages this holds a prefix and a path separated by "::";
        /// GetOriginalPackagePath returns the part after the first separator, and for local
        /// packages it returns the value unchanged.
        /// </summary>
        private string fOriginalPackageLocation;
        [Size(512)]
        public string OriginalPackageLocation
        {
            get { return fOriginalPackageLocation; }
            set { SetPropertyValue<string>("OriginalPackageLocation", ref fOriginalPackageLocation, value); }
        }
        /// <summary>
        /// Reference side of a one-to-many link; the association name must match the Association
        /// attribute on ASCMSupportedPackageTypes for XPO to pair both sides.
        /// </summary>
        private ASCMSupportedPackageTypes fPkgType;
        [Association("ASCMPackageReferencesASCMSupportedPackageTypes")]
        public ASCMSupportedPackageTypes PkgType
        {
            get { return fPkgType; }
            set { SetPropertyValue<ASCMSupportedPackageTypes>("PkgType", ref fPkgType, value); }
        }
        private ASDeploymentToolInformation fDeploymentToolInformationId;
        /// <summary>
        /// What the last package conversion made of this package; null for a package never converted.
        /// </summary>
        public ASDeploymentToolInformation DeploymentToolInformationId
        {
            get { return fDeploymentToolInformationId; }
            set { SetPropertyValue<ASDeploymentToolInformation>("DeploymentToolInformationId", ref fDeploymentToolInformationId, value); }
        }
        private bool fHasAdvTSTransform;
        /// <summary>
        /// True when the package was converted to an advertisement script with a transform.
        /// </summary>
        public bool HasAdvTSTransform
        {
            get { return fHasAdvTSTransform; }
            set { SetPropertyValue<bool>("HasAdvTSTransform", ref fHasAdvTSTransform, value); }
        }
        /// <summary>
        /// Each association below is the one side of a one-to-many link. The string name must equal
        /// the Association attribute on the related class's reference property, or XPO cannot pair
        /// them. GetCollection loads the related rows the first time the property is read.
        /// </summary>
        [Association("ASCMContentReferencescstblPackage")]
        public XPCollection<ASCMContent> ASCMContents { get { return GetCollection<ASCMContent>("ASCMContents"); } }
        [Association("ASCMDependencyReferencescstblPackage")]
        public XPCollection<ASCMDependency> ASCMDependencys { get { return GetCollection<ASCMDependency>("ASCMDependencys"); } }
        /// <summary>
        /// A second, separately named association to ASCMDependency, so that class holds two
        /// package references; ASCMDependencys and ASCMDependencys1 each collect the rows pointing
        /// here through one of them.
        /// </summary>
        [Association("ASCMDependencyReferencescstblPackage1")]
        public XPCollection<ASCMDependency> ASCMDependencys1 { get { return GetCollection<ASCMDependency>("ASCMDependencys1"); } }
        [Association("ASCMDeploymentTypeReferencescstblPackage")]
        public XPCollection<ASCMDeploymentType> ASCMDeploymentTypes { get { return GetCollection<ASCMDeploymentType>("ASCMDeploymentTypes"); } }
        [Association("ASCMDetectionMethodReferencescstblPackage")]
        public XPCollection<ASCMDetectionMethod> DetectionMethods { get { return GetCollection<ASCMDetectionMethod>("DetectionMethods"); } }
        [Association("ASCMRequirementReferencescstblPackage")]
        public XPCollection<ASCMRequirement> ASCMRequirements { get { return GetCollection<ASCMRequirement>("ASCMRequirements"); } }
        [Association("ASCMReturnCodesReferencescstblPackage")]
        public XPCollection<ASCMReturnCodes> ASCMReturnCodesCollection { get { return GetCollection<ASCMReturnCodes>("ASCMReturnCodesCollection"); } }
        [Association("ASCMSupercedenceReferencescstblPackage")]
        public XPCollection<ASCMSupercedence> ASCMSupercedences { get { return GetCollection<ASCMSupercedence>("ASCMSupercedences"); } }
        /// <summary>
        /// As with the dependency collections, two named associations let ASCMSupercedence refer to
        /// packages twice; each collection gathers the rows linked through one of those references.
        /// </summary>
        [Association("ASCMSupercedenceReferencescstblPackage1")]
        public XPCollection<ASCMSupercedence> ASCMSupercedences1 { get { return GetCollection<ASCMSupercedence>("ASCMSupercedences1"); } }
        [Association("cstblSoftwareTagsReferencesASCMPackage")]
        public XPCollection<ASCMSoftwareTags> cstblSoftwareTagsCollection { get { return GetCollection<ASCMSoftwareTags>("cstblSoftwareTagsCollection"); } }
        [Association("cstblPEBasicDataReferencesASCMPackage")]
        public XPCollection<ASCMPEBasicData> cstblPEBasicDatas { get { return GetCollection<ASCMPEBasicData>("cstblPEBasicDatas"); } }
        [Association("ASCMPackageDataReferencesASCMPackage")]
        public XPCollection<ASCMPackageData> ASCMPackageDatas { get { return GetCollection<ASCMPackageData>("ASCMPackageDatas"); } }
        [Association("ASCMPackageExeDependenciesReferencesASCMPackage")]
        public XPCollection<ASCMPackageExeDependencies> ASCMPackageExeDependenciesCollection { get { return GetCollection<ASCMPackageExeDependencies>("ASCMPackageExeDependenciesCollection"); } }
        [Association("ASCMPackageHistoryLogReferencesASCMPackage")]
        public XPCollection<ASCMPackageHistoryLog> ASCMPackageHistoryLogs { get { return GetCollection<ASCMPackageHistoryLog>("ASCMPackageHistoryLogs"); } }
        [Association("ASCMPackageVersionHistoryReferencesASCMPackage")]
        public XPCollection<ASCMPackageVersionHistory> ASCMPackageVersionHistorys { get { return GetCollection<ASCMPackageVersionHistory>("ASCMPackageVersionHistorys"); } }
        [Association("ASCMSoftRepCheckOutReferencesASCMPackage")]
        public XPCollection<ASCMSoftRepCheckOut> ASCMSoftRepCheckOuts { get { return GetCollection<ASCMSoftRepCheckOut>("ASCMSoftRepCheckOuts"); } }
        [Association("ASCMTransformPropertiesReferencesASCMPackage")]
        public XPCollection<ASCMTransformProperties> ASCMTransformPropertiesCollection { get { return GetCollection<ASCMTransformProperties>("ASCMTransformPropertiesCollection"); } }        
        [Association("ASCMTransformFileReferencesASCMPackage")]
        public XPCollection<ASCMTransformFile> ASCMTransformFiles { get { return GetCollection<ASCMTransformFile>("ASCMTransformFiles"); } }
        [Association("ASCMPatchFileReferencesASCMPackage")]
        public XPCollection<ASCMPatchFile> ASCMPatchFiles { get { return GetCollection<ASCMPatchFile>("ASCMPatchFiles"); } }
        [Association("ASCMPackageDeploymentReferencesASCMPackage")]
        public XPCollection<ASCMPackageDeployment> ASCMPackageDeploymentsCollection { get { return GetCollection<ASCMPackageDeployment>("ASCMPackageDeploymentsCollection"); } }
        [Association("ASAppVServerConnectionGroupPackagesReferencesASCMPackage")]
        public XPCollection<ASAppVServerConnectionGroupPackages> ConnectionGroupPackages { get { return GetCollection<ASAppVServerConnectionGroupPackages>("ConnectionGroupPackages"); } }
        [Association("ASWebDeployParameterValueReferencesASCMPackage")]
        public XPCollection<ASWebDeployParameterValue> ASWebDeployParameterValues { get { return GetCollection<ASWebDeployParameterValue>("ASWebDeployParameterValues"); } }
        [Association("ASExtendedAttributeDataReferencesASCMPackage")]
        public XPCollection<ASExtendedAttributeData> ASExtendedAttributeDatas { get { return GetCollection<ASExtendedAttributeData>("ASExtendedAttributeDatas"); } }

        [Association("ASCMSuitePackagesReferencesASCMPackage")]
        public XPCollection<ASCMSuitePackages> ASCMSuitePackagesCollection { get { return GetCollection<ASCMSuitePackages>("ASCMSuitePackagesCollection"); } }

        [Association("ASCMPackageJavaSummaryReferencesASCMPackage")]
        public XPCollection<ASCMPackageJavaSummary> ASCMPackageJavaSummaries { get { return GetCollection<ASCMPackageJavaSummary>("ASCMPackageJavaSummaries"); } }

        [Association("ASPluginUpgradeRequestReferencesASCMPackage")]
        public XPCollection<ASPluginUpgradeRequest> ASPluginUpgradeRequests { get { return GetCollection<ASPluginUpgradeRequest>("ASPluginUpgradeRequests"); } }

        #endregion

        #region Non-Persisted Properties

        /// <summary>
        /// Returns an ImageSource that will show the proper icon for the package.
        /// </summary>
        [DoNotDynamicConvertProperty]
        public ImageSource PackageImage
        {
            // Several types share an icon: both ThinApp values, both Appx values, and eptIPSW with
            // eptIOS. eptOSC, eptNCP, eptEXE and any unlisted type fall through to the Exe icon.
            // An icon that failed to load comes back as null.
            get
            {
                switch (Flags)
                {
                    case PackageType.eptMSI:                                    // MSI
                        return ImageSourceHelper.Msi;

                    case PackageType.eptAppV:                                      // AppV
                        return ImageSourceHelper.AppV;

                    case PackageType.eptWebApp:                                    // WebApp
                        return ImageSourceHelper.WebApp;

                    case PackageType.eptThinApp:                                    // VMware ThinApp
                    case PackageType.eptThinApp5:
                        return ImageSourceHelper.ThinApp;

                    case PackageType.eptCitrix:                                    // Citrix XenApp
                        return ImageSourceHelper.Citrix;

                    case PackageType.eptAppx:
                    case PackageType.eptAppxC:
                        return ImageSourceHelper.AppX;

                    case PackageType.eptAPPXDL:
                        return ImageSourceHelper.AppXDeepLink;

                    case PackageType.eptIPSW:                                   // Phone
                    case PackageType.eptIOS:
                        return ImageSourceHelper.iOS;

                    case PackageType.eptIOSDL:
                        return ImageSourceHelper.iOSDeepLink;

                    case PackageType.eptAPK:                                  // Android
                        return ImageSourceHelper.Android;

                    case PackageType.eptAPKDL:                          // Android Deeplink
                        return ImageSourceHelper.AndroidStore;

                    case PackageType.eptXAPDL:                              // Windows Phone Deeplink
                        return ImageSourceHelper.XAPDeepLink;

                    case PackageType.eptWebDeploy:
                        return ImageSourceHelper.WebDeploy;

                    case PackageType.eptDMG:
                        return ImageSourceHelper.Dmg;

                    case PackageType.eptPKG:
                        return ImageSourceHelper.Pkg;

                    case PackageType.eptAppDL:                                    // Apple App Store Link
                        return ImageSourceHelper.AppDeepLink;

                    case PackageType.eptPS1:
                        return ImageSourceHelper.Ps1;

                    case PackageType.eptMSIX:
                        return ImageSourceHelper.Msix;

                    case PackageType.eptOSC:
                    case PackageType.eptNCP:
                    case PackageType.eptEXE:
                    default:
                        return ImageSourceHelper.Exe;   // EXE
                }
            }
        }

        /// <summary>
        /// Expression-bodied, so it rereads SoftwareRepositoryFlag on every call; most path and
        /// change checks below branch on it first.
        /// </summary>
        public bool InSoftwareRepository => SoftwareRepositoryFlag == 1;

        /// <summary>
        /// A checkout counts only for repository packages, so a local package with checkout rows
        /// still reports false; Any() loads the checkout collection if it has not been read yet.
        /// </summary>
        public bool IsPackageCheckedOut()
        {
            return InSoftwareRepository && ASCMSoftRepCheckOuts.Any();
        }

        /// <summary>
        /// Resolves where the main file should be and tests it on disk. A repository package with a
        /// checkout uses the first checkout's LocalDirectory joined to OriginalMsiFileName with a
        /// backslash, e.g. C:\Work and app.msi give C:\Work\app.msi. A local package uses FileName
        /// as stored.
        /// </summary>
        public bool DoesMainFileExist()
        {
            string file = FileName;
            if (InSoftwareRepository)
            {
                var checkOut = ASCMSoftRepCheckOuts.FirstOrDefault();
                if (checkOut != null)
                {
                    var directory = checkOut.LocalDirectory;
                    file = string.Format("{0}\\{1}", directory, OriginalMsiFileName);
                }
                else
                {
                    // A repository package without any checkout has no local copy to test, so it
                    // is reported as present without touching the disk.
                    return true;
                }
            }
            return File.Exists(file);
        }

        /// <summary>
        /// Repository packages and the eptWebApp and eptPS1 types are never reported as modified.
        /// Otherwise a missing file counts as modified, and so does an existing file whose UTC
        /// write time differs from FileModifiedDate by two seconds or more. A stored 10:00:00
        /// against 10:00:01.5 on disk gives 1.5 and false; 10:00:02 gives 2.0 and true. Math.Abs
        /// makes an older file on disk count the same way.
        /// </summary>
        public bool HasMainFileBeenModified()
        {
            if (InSoftwareRepository || Flags.In(PackageType.eptWebApp, PackageType.eptPS1))
            {
                return false;
            }
            return !File.Exists(FileName) || (Math.Abs((File.GetLastWriteTimeUtc(FileName) - FileModifiedDate).TotalSeconds) >= 2.0);
        }

        /// <summary>
        /// Only local MSI packages are checked. The transform rows are queried fresh by PkgRowID_
        /// rather than read from ASCMTransformFiles, and a package without transforms returns
        /// false.
        /// </summary>
        public bool HasTransformBeenModified()
        {
            if (InSoftwareRepository || Flags != PackageType.eptMSI)
            {
                return false;
            }

            using (var transformCollection = new XPCollection<ASCMTransformFile>(Session, CriteriaOperator.Parse("PkgRowID_=" + RowID)))
            {
                // Dates are compared as their ToString forms, which use the current culture and
                // drop fractions of a second. So, unlike the two-second tolerance for the main
                // file, any whole-second difference reports a change, and so does a missing
                // transform file.
                return transformCollection.Any(transform => !File.Exists(transform.TransformFile) || transform.FileModifiedDate.ToString() != File.GetLastWriteTimeUtc(transform.TransformFile).ToString());
            }
        }

        /// <summary>
        /// Applies the same rule as HasTransformBeenModified to the patch rows of this package:
        /// local MSI packages only, a missing file or a differing whole-second write time reports a
        /// change.
        /// </summary>
        public bool HasPatchBeenModified()
        {
            if (InSoftwareRepository || Flags != PackageType.eptMSI)
            {
                return false;
            }

            using (var patchCollection = new XPCollection<ASCMPatchFile>(Session, CriteriaOperator.Parse("PkgRowID_=" + RowID)))
            {
                return patchCollection.Any(patch => !File.Exists(patch.PatchFile) || patch.FileModifiedDate.ToString() != File.GetLastWriteTimeUtc(patch.PatchFile).ToString());
            }
        }

        /// <summary>
        /// Records a transform for this package in three committed steps. It drops any existing
        /// record with the same package and stored name, adds the new record, then resets the
        /// InstallCommandLine of parent applications tied to the first deployment type's installer.
        /// Each step commits uow, so a failure in a later step leaves the earlier commits in place.
        /// </summary>
        public void AddTransform(UnitOfWork uow, string transformPath)
        {
            // Repository packages store only the file name, e.g. D:\t\fix.mst becomes fix.mst,
            // while local packages keep the full path; the duplicate lookup below uses the same
            // form, so adding the same transform again replaces its record instead of adding a
            // second one.
            var transformFileName = InSoftwareRepository ? Path.GetFileName(transformPath) : transformPath;

            // First delete the transform if it already exists in XPO
            var tFile = Session.FindObject<ASCMTransformFile>(
                    new BinaryOperator("PkgRowID_", this) &
                    new BinaryOperator("TransformFile", transformFileName));

            // Deleting and committing before the insert leaves one record per package and stored
            // name when a transform is added again.
            if (tFile != null)
            {
                uow.Delete(tFile);
                uow.CommitChanges();
            }

            // The write time is read from transformPath, the full original location, even when
            // only the file name is stored; the numeric language is copied as text.
            var t = new ASCMTransformFile(uow)
            {
                PkgRowID_ = this,
                TransformFile = transformFileName,
                OriginalTransformLocation = transformPath,
                FileModifiedDate = File.GetLastWriteTimeUtc(transformPath),
                ProductLanguage = ProductLanguage.ToString()
            };

            uow.CommitChanges();
    
            // Across every parent application, selects each InstallCommandLine property whose
            // MsiInstaller is the very same object as the first deployment type's installer; the
            // object casts force a reference comparison. ASCMDeploymentTypes must hold at least
            // one entry, or the index throws.
            foreach (var prop in from app in ParentApplications from property in app.Properties where property.PropertyName == "InstallCommandLine" && (object)property.MsiInstaller == ASCMDeploymentTypes[0].Installer select property)
            {
                // Passes an empty command line for each matched property; the final commit below
                // persists what these calls change.
                prop.SetInstallerCommandLine(this, "");
            }

            uow.CommitChanges();
        }
        
        /// <summary>
        /// Returns the same fixed text for every package; no package data is read.
        /// </summary>
        public string SubscribedText
        {
            get
            {
                return "Not associated with any subscribed database";
            }
        }
        
        /// <summary>
        /// Runs up to two scalar SQL queries. The first counts conflict rows for this package with
        /// State = 1. Only when that count is positive does the second read the latest
        /// ConflictRunDate from the configuration table.
        /// </summary>
        public string ConflictResultsText
        {
            get
            {
                string cmd = string.Format(
                    "SELECT COUNT(RowID) FROM cstblConflictResults WHERE " +
                    "PkgRowID_ = {0} AND State = 1",
                    RowID);
                // The nullable cast lets a null scalar compare as false instead of throwing, so a
                // null count reads as no active conflicts.
                var conflictsExist = (int?)Session.ExecuteScalar(cmd) > 0;
                if (conflictsExist == true)
                {
                    cmd = string.Format(
                    "SELECT MAX(ConflictRunDate) FROM cstblConflictConfiguration WHERE " +
                    "PkgRowID_ = {0}",
                    RowID);

                var conflictsLastChecked = Session.ExecuteScalar(cmd);
                // A null date falls through to the same text as having no active conflicts;
                // otherwise the date is formatted with the current culture.
                if (conflictsLastChecked != null)
                    return string.Format("Conflicts last checked on {0}", conflictsLastChecked);
                }

                return "There is no conflict information persisted for this product.";
            }
        }
        
        /// <summary>
        /// Two transforms a.mst and b.mst give "This product has 2 transforms. ( a.mst b.mst )",
        /// and a single one uses the singular. The names are the stored TransformFile values, so
        /// repository packages show bare file names.
        /// </summary>
        public string TransformsText
        {
            get
            {
                if (!ASCMTransformFiles.Any())
                    return "This package does not have any transforms.";
                int nTrans = ASCMTransformFiles.Count;
                var transformsText = new StringBuilder();
                transformsText.AppendFormat("This product has {0} {1}. ( {2} )", nTrans, nTrans > 1 ? "transforms" : "transform",
                    string.Join(" ", ASCMTransformFiles.Select(t => t.TransformFile)));
                return transformsText.ToString();
            }
        }

        /// <summary>
        /// For a repository package the text after the first "::" is returned, e.g.
        /// Z::D:\pkg\app.msi gives D:\pkg\app.msi; local packages get OriginalPackageLocation as
        /// stored.
        /// </summary>
        public string GetOriginalPackagePath()
        {
            if (InSoftwareRepository)
            {
                return OriginalPackageLocation.Substring(OriginalPackageLocation.IndexOf("::") + "::".Length);
            }
            else
            {
                return OriginalPackageLocation;
            }
        }

        public string InstallCommandLine => GetCommandline(true);

        public string UnInstallCommandLine => GetCommandline(false);

        /// <summary>
        /// Reads the command line stored for the first deployment type's installer. The installer's
        /// runtime type decides whether the criteria match the MsiInstaller or the ScriptInstaller
        /// reference, and the flag picks the install or uninstall property name. At least one
        /// deployment type and a matching property value must exist; a null lookup result makes the
        /// Value read throw.
        /// </summary>
        string GetCommandline(bool isInstallCommandline)
        {
            var val = ASCMDeploymentTypes[0].Installer is ASCMMsiInstaller ? "MsiInstaller" : "ScriptInstaller";
            var commandLinePropertie =
           Session.FindObject<ASCMPropertyValue>(
               new BinaryOperator("Property.Name", isInstallCommandline ? "InstallCommandLine" : "UninstallCommandLine") &
               new BinaryOperator(val, ASCMDeploymentTypes[0].Installer));
            return commandLinePropertie.Value;
        }

        /// <summary>
        /// Both are recomputed on every read; for repository packages PackagePath runs a query and
        /// opens a share connection each time it is read.
        /// </summary>
        public string PackagePath => GetPackagePath();
        public string InstallationLocation => GetInstallationLocation();

        /// <summary>
        /// For eptPS1 packages, returns the RowID of the first child suite package whose file has a
        /// .msi extension, compared without regard to case. Every other type, a PS1 package without
        /// such a child, and any exception all yield this package's own RowID.
        /// </summary>
        public int GetFixablePackageID()
        {
            try
            {
                if (Flags == PackageType.eptPS1)
                {
                    // An invalidated object does not query through its own Session; its child rows
                    // are read through a fresh unit of work from DatabaseAccess instead.
                    var suitePackages = this.IsInvalidated
                        ? new XPCollection<ASCMSuitePackages>(DatabaseAccess.CreateUnitOfWork(),
                            new BinaryOperator("ParentPkgRowID_", RowID))
                        : new XPCollection<ASCMSuitePackages>(Session,
                            new BinaryOperator("ParentPkgRowID_", RowID));

                    if (suitePackages == null)
                    {
                        return RowID;
                    }

                    var msiPackage =
                        suitePackages.Where(
                            x => PathExtensions.path_ext(x.FileName).EqualsIgnoreCase(".msi")).
                            FirstOrDefault();

                    // The child's PkgRowID_ is converted to the integer returned; with no .msi
                    // child the package's own RowID is the answer.
                    return msiPackage == null ? RowID : Convert.ToInt32(msiPackage.PkgRowID_);
                }
            }
            catch (Exception exception)
            {
                Logging.logger.Error(exception);
            }

            return RowID;
        }

        /// <summary>
        /// Reads the InstallationLocation entry from this package's key/value data under the
        /// csPackageInfo storage name; with no such entry the result is an empty string.
        /// </summary>
        public string GetInstallationLocation()
        {
            var metaPropertie =
                Session.FindObject<ASCMPackageData>(
                    new BinaryOperator("EntityKey", "InstallationLocation") &
                    new BinaryOperator("PkgRowID_", RowID) &
                    new BinaryOperator("StorageName", "csPackageInfo"));

            if (metaPropertie != null)
            {
                return metaPropertie.EntityValue;
            }

            return string.Empty;
        }
        
        
        /// <summary>
        /// Updates the existing csPackageInfo InstallationLocation entry or creates one, and
        /// returns an empty string in both cases. Save runs through this object's Session, so if
        /// that Session is a unit of work the change reaches the database only when it commits.
        /// </summary>
        public string SetInstallationLocation(string installationLocation)
        {
            var metaPropertie =
                            Session.FindObject<ASCMPackageData>(
                                new BinaryOperator("EntityKey", "InstallationLocation") &
                            new BinaryOperator("PkgRowID_", RowID) &
                                new BinaryOperator("StorageName", "csPackageInfo"));

            if (metaPropertie != null)
            {
                // An existing entry takes the value as given, null included, and is saved without
                // the truncation step the new-entry branch runs.
                metaPropertie.EntityValue = installationLocation;
                metaPropertie.Save();
            }
            else
            {
                // A new entry turns a null location into an empty string and links itself to this
                // package through PkgRowID_.
                var installationLocationObject = new ASCMPackageData(Session)
                {
                    StorageName = "csPackageInfo",
                    EntityKey = "InstallationLocation",
                    EntityValue = installationLocation ?? string.Empty,
                    PkgRowID_ = this,
                };

                //Added to handle truncation of the data
                installationLocationObject.HandleTruncations();
                installationLocationObject.Save();
            }

            return string.Empty;
        }

        /// <summary>
        /// Local packages return FileName directly. A repository package needs the repository root
        /// and proxy account from the first row of cssysSoftRepAttributes, then a successful
        /// connection to that share, then a folder chosen by type. The result joins root, folder,
        /// RowID and OriginalMsiFileName; a missing row or a failed connection returns null.
        /// </summary>
        public string GetPackagePath()
        {
            if (InSoftwareRepository)
            {
                Logging.logger.Debug("Verifying Software repository path...");

                // The account name, the encrypted password and the root directory are read below
                // by ordinals 0, 1 and 2, so the column order in this query matters.
                var result =
                    Session.ExecuteQuery(
                        "SELECT TOP 1 ProxyAccountName, ProxyAccountPassword, RootDirectory, SchemaVersion FROM cssysSoftRepAttributes");

                var data = result.ResultSet.FirstOrDefault();
                // No result set, or one without rows, ends the lookup with null after a debug log.
                if (data == null || !data.Rows.Any())
                {
                    Logging.logger.DebugFormat("Please verify Software Repository information...");
                    return null;
                }

                var row = data.Rows.First();

                var proxyUserName = SafeGetValue<string>(row, 0);
                var proxyUserPassword = SafeGetValue<string>(row, 1);
                var rootDirectory = SafeGetValue<string>(row, 2); // Software Repository location                
                // The stored password is decrypted, and the literal shown on the next line is
                // removed from the decrypted text before it is passed to the share connection.
                var actualPassword = new GeneralUtilities("").DecryptString(proxyUserPassword);
                actualPassword = actualPassword.Replace("StUdIo", string.Empty);

                // The share must be reachable with the proxy account before any path is built;
                // otherwise the method logs the root directory and returns null.
                var connectedToShare = WNetConnection.ConnectToShare(rootDirectory, proxyUserName, actualPassword);
                if (connectedToShare)
                {
                    // With root R, RowID 42 and file app.msi, eptMSI gives R\Packages\42\app.msi.
                    // eptAppV, eptCitrix and eptThinApp give R\Virtual Packages\42\app.msi. Every
                    // other type, eptThinApp5 included, gives R\Other Setups\42\app.msi.
                    switch (Flags)
                    {
                        case PackageType.eptMSI:
                            {
                                rootDirectory = System.IO.Path.Combine(rootDirectory,
                                    System.IO.Path.Combine("Packages", RowID.ToString()));
                                break;
                            }

                        case PackageType.eptAppV:
                        case PackageType.eptCitrix:
                        case PackageType.eptThinApp:
                            {
                                rootDirectory = System.IO.Path.Combine(rootDirectory,
                                    System.IO.Path.Combine("Virtual Packages", RowID.ToString()));
                                break;
                            }

                        case PackageType.eptWebApp:
                            {
                                // A web application stored as a URL has no file in the repository,
                                // so null is returned; the prefix test is case-sensitive and
                                // matches only lower-case http: or https:.
                                if (OriginalMsiFileName.StartsWith("http:") || OriginalMsiFileName.StartsWith("https:"))
                                {
                                    return null;
                                }

                                rootDirectory = System.IO.Path.Combine(rootDirectory,
                                    System.IO.Path.Combine("Other Setups", RowID.ToString()));
                                break;
                            }

                        case PackageType.eptEXE:
                        case PackageType.eptPS1:
                        default:
                            {
                                rootDirectory = System.IO.Path.Combine(rootDirectory,
                                    System.IO.Path.Combine("Other Setups", RowID.ToString()));
                                break;
                            }
                    }

                    return System.IO.Path.Combine(rootDirectory, OriginalMsiFileName);
                }

                Logging.logger.DebugFormat("Failed to connect Software Repository directory {0}", rootDirectory);
                return null;
            }

            // Local packages skip the repository lookup and get the stored FileName unchanged.
            return FileName;
        }

        /// <summary>
        /// Casts the value at the given ordinal to T and returns default(T) for a null value; a
        /// value of another type makes the cast throw.
        /// </summary>
        public static T SafeGetValue<T>(SelectStatementResultRow row, int ordinal)
        {
            T result = (T)row.Values[ordinal];
            if (result == null)
            {
                return default(T);
            }
            return result;
        }

        /// <summary>
        /// Returns the first checkout's LocalDirectory for a repository package; local packages and
        /// repository packages without a checkout get an empty string.
        /// </summary>
        public string GetLocalCheckedoutPath()
        {
            if (InSoftwareRepository)
            {
                var checkout = ASCMSoftRepCheckOuts.FirstOrDefault();
                if (checkout != null)
                {
                    return checkout.LocalDirectory;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Stored transform names, bare file names for repository packages, in collection order;
        /// TransformFilePaths lists the original full locations in that same order.
        /// </summary>
        public List<string> Transforms
        {
            get
            {
                return ASCMTransformFiles.Select(t => t.TransformFile).ToList();
            }
        }

        public List<string> TransformFilePaths
        {
            get
            {
                return ASCMTransformFiles.Select(t => t.OriginalTransformLocation).ToList();
            }
        }

        /// <summary>
        /// Original locations of the patch files, in the order of ASCMPatchFiles.
        /// </summary>
        public List<string> PatchFilePaths
        {
            get
            {
                return ASCMPatchFiles.Select(p => p.OriginalPatchLocation).ToList();
            }
        }

        /// <summary>
        /// Two patches p1.msp and p2.msp give "This product has 2 patches. ( p1.msp p2.msp )"; one
        /// patch uses the singular, and none gives the fixed no-patches text.
        /// </summary>
        public string PatchesText
        {
            get
            {
                int nPatches = ASCMPatchFiles.Count;
                if (nPatches == 0)
                    return "This package does not have any patches.";

                var patchesText = new StringBuilder();
                patchesText.AppendFormat("This product has {0} {1}. ( {2} )", nPatches, nPatches > 1 ? "patches" : "patch",
                    string.Join(" ", ASCMPatchFiles.Select(p => p.PatchFile)));
                return patchesText.ToString();
            }
        }

        /// <summary>
        /// Deferred query that joins applications to group-package rows: an application is included
        /// when its Group_ RowID equals the ParentGroupCode of a group-package row for this
        /// package. It runs again on each enumeration, and an application matched by two such rows
        /// appears twice.
        /// </summary>
        public IEnumerable<ASCMApplication> ParentApplications => from a in new XPQuery<ASCMApplication>(Session)
            join gp in new XPQuery<ASCMGroupPackages>(Session)
            on a.Group_.RowID equals gp.ParentGroupCode
            where gp.PkgRowID_ == RowID
            select a;

        /// <summary>
        /// Takes the first group-package row for this package and counts every group-package row
        /// whose MemberGroupCode equals that row's ParentGroupCode. With no row for this package
        /// the count is zero, and only the first row's parent group is considered when there are
        /// several.
        /// </summary>
        public int ParentCount
        {
            get
            {
                var memberPackages = Session.FindObject <ASCMGroupPackages>(new BinaryOperator("PkgRowID_", RowID));
                if (memberPackages == null)
                    return 0;
                using (var appPackages = new XPCollection<ASCMGroupPackages>(Session,
                        new BinaryOperator("MemberGroupCode", memberPackages.ParentGroupCode)))
                {
                    return appPackages.Count;
                }
            }
        }

        /// <summary>
        /// A count of 1 gives the single-application text; any other count, zero included, uses the
        /// numeric form, e.g. 3 gives "This product is referenced by 3 applications".
        /// </summary>
        [DisconnectedObjectDoNotGeneratePropertyAttribute()]
        public string ApplicationsText
        {
            get
            {
                int nParents = ParentCount;
                if (nParents == 1)
                    return "Only the current application references this product";
                return String.Format("This product is referenced by {0} applications", nParents);
            }
        }

        /// <summary>
        /// Lists packages linked to this one through cstblVirtPackageAssoc in either direction: as
        /// the virtual side of a link whose main side is this package, or as the main side of a
        /// link whose virtual side is this package. No result set, or an empty one, gives the
        /// no-associations text.
        /// </summary>
        [DisconnectedObjectDoNotGeneratePropertyAttribute()]
        public string AssociationsText 
        {
            get
            {
                // AND binds tighter than OR, so the unparenthesized first pair forms one whole
                // condition and the parenthesized pair the other.
                string cmd = string.Format("SELECT cstblPackage.ProductName, cstblPackage.Flags FROM cstblPackage, cstblVirtPackageAssoc WHERE " +
                    "cstblPackage.RowID = cstblVirtPackageAssoc.VirtPkgRowID_ AND cstblVirtPackageAssoc.MainPkgRowID_ = {0} " +
                    "OR (cstblPackage.RowID = cstblVirtPackageAssoc.MainPkgRowID_ AND cstblVirtPackageAssoc.VirtPkgRowID_ = {0})", RowID);
                var tTable = Session.ExecuteQuery(cmd);

                int nAssoc;
                if (tTable == null || tTable.ResultSet == null || tTable.ResultSet.Length == 0)
                    nAssoc = 0;
                else
                    nAssoc = tTable.ResultSet[0].Rows.Length;

                var associationText = new StringBuilder();
                if (nAssoc > 0)
                {
                    associationText.AppendFormat("This product has {0} {1}.", nAssoc, nAssoc > 1 ? "associations" : "association");
                }
                else
                {
                    associationText.Append("This package does not have any associations.");
                    return associationText.ToString();
                }

                associationText.Append(" ( ");
                // Each name is followed by a tag from its Flags column, and only MSI is appended
                // without a leading space. For example, Foo of type eptMSI and Bar of type eptAppV
                // give "This product has 2 associations. ( Foo[MSI] Bar [App-V]  ) ". Types
                // without their own tag get [Other].
                foreach (var row in tTable.ResultSet[0].Rows)
                {
                    associationText.Append(row.Values[0]);
                    switch ((PackageType)row.Values[1])
                    {
                        case PackageType.eptMSI:
                            associationText.Append("[MSI] ");
                            break;
                        case PackageType.eptAppV:
                            associationText.Append(" [App-V] ");
                            break;
                        case PackageType.eptCitrix:
                            associationText.Append(" [XenApp] ");
                            break;
                        case PackageType.eptThinApp:
                            associationText.Append(" [ThinApp] ");
                            break;
                        default:
                            associationText.Append(" [Other] ");
                            break;
                    }
                }
                associationText.Append(" ) ");

                return associationText.ToString();
            }
        }

        /// <summary>
        /// ProductLanguage is read as a Windows culture identifier: 1033 gives the display name of
        /// en-US in the current UI language. Zero or negative values give an empty string, and so
        /// does an identifier the runtime rejects, because the exception it throws is caught.
        /// </summary>
        public string LanguageDisplayName
        {
            get
            {
                try
                {
                    if (ProductLanguage <= 0)
                        return string.Empty;
                    var info = CultureInfo.GetCultureInfo(ProductLanguage);
                    return info.DisplayName;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }
        
        #region AppV Properties

        /// <summary>
        /// This and the AppV properties below return null until InitializeAppVSettings has loaded
        /// the AppV record; once it is loaded, they return the trimmed field from that record.
        /// </summary>
        private string AppVFB1Size
        {
            get
            {
                if (_appvPackageData == null)
                {
                    return null;
                }
                return _appvPackageData.FormattedFeatureBlockSize.Trim();
            }
        }

        private string AppVTotalSize
        {
            get
            {
                if (_appvPackageData == null)
                {
                    return null;
                }
                return _appvPackageData.FormattedTotalFileSize.Trim();
            }
        }

        private string AppVCompressed
        {
            get
            {
                if (_appvPackageData == null)
                {
                    return null;
                }
                // A stored AppVNoCompression of "1" means no compression, so the answer is
                // inverted: "1" gives No and anything else gives Yes.
                return _appvPackageData.AppVNoCompression.Trim() == "1" ? "No" : "Yes";
            }
        }

        private string AppVClientVersion
        {
            get
            {
                if (_appvPackageData == null)
                {
                    return null;
                }
                return _appvPackageData.ClientVersion.Trim();
            }
        }

        private string AppVVersionID
        {
            get
            {
                if (_appvPackageData == null)
                {
                    return null;
                }
                return _appvPackageData.AppVVersionGuid.Trim();
            }
        }

        private string AppVPackageId
        {
            get
            {
                if (_appvPackageData == null)
                {
                    return null;
                }
                return _appvPackageData.AppVPackageGuid.Trim();
            }
        }

        private string AppVPackageVersion
        {
            get
            {
                if (_appvPackageData == null)
                {
                    return null;
                }
                return _appvPackageData.AppVPackageVersion.Trim();
            }
        }

        private string AppVUrlProtocol
        {
            get
            {
                if (_appvPackageData == null)
                {
                    return null;
                }
                return _appvPackageData.AppVServerURLProtocol.Trim();
            }
        }

        private string AppVUrlHost
        {
            get
            {
                if (_appvPackageData == null)
                {
                    return null;
                }
                return _appvPackageData.AppVServerURLHost.Trim();
            }
        }

        private string AppVUrlPort
        {
            get
            {
                if (_appvPackageData == null)
                {
                    return null;
                }
                return _appvPackageData.AppVServerURLPort.Trim();
            }
        }

        private string AppVUrlPath
        {
            get
            {
                if (_appvPackageData == null)
                {
                    return null;
                }
                return _appvPackageData.AppVServerURLPath.Trim();
            }
        }

        private string AppVOS
        {
            get
            {
                if (_appvPackageData == null)
                {
                    return null;
                }
                // Unlike the other AppV fields, the OS list is returned without trimming.
                return _appvPackageData.FormattedOSList;
            }
        }

        /// <summary>
        /// Built on first read and cached in _appvUrlComplete until InitializeAppVSettings clears
        /// it. Each branch yields text that is never empty, so later reads reuse the cached value.
        /// </summary>
        private string AppVUrlComplete
        {
            get
            {
                if (string.IsNullOrEmpty(_appvUrlComplete))
                {
                    // With no AppV record loaded, host and path are both null, so the result is
                    // "Not Available", and that text is cached like any other result.
                    if ((AppVUrlHost == "Not Available") || (string.IsNullOrEmpty(AppVUrlHost) && string.IsNullOrEmpty(AppVUrlPath)))
                    {
                        _appvUrlComplete = "Not Available";
                    }
                    else if (AppVUrlProtocol.Equals("File", StringComparison.OrdinalIgnoreCase))
                    {
                        _appvUrlComplete = string.Format("{0}://{1}", AppVUrlProtocol, AppVUrlPath);
                    }
                    else if (!string.IsNullOrEmpty(AppVUrlPort))
                    {
                        _appvUrlComplete = string.Format("{0}://{1}:{2}/{3}",
                                                         AppVUrlProtocol, AppVUrlHost, AppVUrlPort, AppVUrlPath);
                    }
                    else
                    {
                        _appvUrlComplete = string.Format("{0}://{1}/{2}", AppVUrlProtocol, AppVUrlHost, AppVUrlPath);
                    }
                }
                return _appvUrlComplete;
            }
        }

        /// <summary>
        /// Without a loaded AppV record this reports eptAppV4xDesktop, so callers take the desktop
        /// branch instead of receiving nothing.
        /// </summary>
        private AppVPackageType AppVPackageType
        {
            get
            {
                if (_appvPackageData == null)
                {
                    return AppVPackageType.eptAppV4xDesktop;
                }
                return _appvPackageData.PackageType;
            }
        }

        /// <summary>
        /// Loads the AppV record keyed by this package's RowID when none is cached or when the
        /// cached one belongs to a different Session, and clears the cached URL at the same time. A
        /// package without an AppV record leaves the field null, so the next call queries again.
        /// </summary>
        public void InitializeAppVSettings()
        {
            if ((_appvPackageData == null) || (_appvPackageData.Session != Session))
            {
                _appvPackageData = Session.FindObject<csVpAppVPackage>(new BinaryOperator("PkgRowID_", RowID));
                _appvUrlComplete = null;
            }
        }

        #endregion AppV Properties

        /// <summary>
        /// Delegates the decision to the database function dbo.PackageHasFixes, and any positive
        /// result counts; the (int) cast needs the scalar to come back as an int.
        /// </summary>
        public bool HasFixes()
        {
            var c = (int)Session.ExecuteScalar(string.Format("SELECT dbo.PackageHasFixes({0})", RowID));
            return c > 0;
        }

        /// <summary>
        /// Produces the Type text for the details table. Most types map to fixed text. eptAppV
        /// tells server from desktop by the loaded AppV record, eptEXE prefers a stored
        /// ExePackageType entry, and the Appx types check an IsUniversalApp entry. Any other type
        /// uses the first deployment type's Type, or the enum's description when there is none.
        /// </summary>
        string GetPackageTypeString()
        {
            switch (Flags)
            {
                case PackageType.eptMSI:
                    return "MSI";

                case PackageType.eptAppV:
                    // Loads the AppV record first; without one, AppVPackageType reports the
                    // desktop value, so the non-server label is returned.
                    InitializeAppVSettings();
                    return AppVPackageType == AppVPackageType.eptAppV4xServer ? "Microsoft Server App-V" : "Microsoft App-V";

                case PackageType.eptThinApp:
                    return "VMware ThinApp 4.x";

                case PackageType.eptThinApp5:
                    return "VMware ThinApp 5.x";

                case PackageType.eptCitrix:
                    return "Citrix XenApp Profile";

                case PackageType.eptEXE:
                    var intallAnywherePackage = Session.FindObject<ASCMPackageData>(
                        new BinaryOperator("EntityKey", "ExePackageType") &
                        new BinaryOperator("PkgRowID_", RowID) &
                        new BinaryOperator("StorageName", "csExePackageType"));

                    if (intallAnywherePackage != null)
                    {
                        return intallAnywherePackage.EntityValue;
                    }

                    return "Legacy Installer";

                case PackageType.eptPS1:
                    return "Script Installer";

                case PackageType.eptWebApp:
                    return "Web Application";

                case PackageType.eptOSC:
                    return "OS Snapshot";

                case PackageType.eptNCP:
                    return "Native Channel Package";

                case PackageType.eptWebDeploy:
                    return "Web Deploy Package";

                case PackageType.eptMSIX:
                    return "MSIX";

                case PackageType.eptAppx:
                case PackageType.eptAppxC:
                    var isUniversal = Session.FindObject<ASCMPackageData>(
                        new BinaryOperator("EntityKey", "IsUniversalApp") &
                        new BinaryOperator("PkgRowID_", RowID) &
                        new BinaryOperator("StorageName", "csAppxCustomTable"));

                    // Only the exact text True counts; a missing entry or any other value, such as
                    // lower-case true, gives the second label.
                    return (isUniversal != null &&
                        isUniversal.EntityValue == "True") ? "Universal Windows App" : "Windows RT App";

                default:
                    var type = ASCMDeploymentTypes.FirstOrDefault();

                    if (type != null)
                    {
                        return type.Type;
                    }

                    return GeneralUtilities.GetEnumDescription(Flags);
            }
        }

        #region Fill in DataTable For Application Details Dialog

        /// <summary>
        /// Adds the rows every package shows, in display order: Type first, then, except for
        /// eptWebDeploy, manufacturer, comments, version and language, and finally file and import
        /// date.
        /// </summary>
        void CreateDefaultDataRows(DataTable table)
        {
            table.Rows.Add(GetPropertyDataRow(table, "Type", GetPackageTypeString()));

            if (Flags != PackageType.eptWebDeploy)
            {
                table.Rows.Add(GetPropertyDataRow(table, "Manufacturer", Manufacturer));
                table.Rows.Add(GetPropertyDataRow(table, "Administrator Comments", Comments));
                table.Rows.Add(GetPropertyDataRow(table, "Software Version", ProductVersion));
                table.Rows.Add(GetPropertyDataRow(table, "Language", LanguageDisplayName));
            }

            table.Rows.Add(GetPropertyDataRow(table, "File", FileName));
            table.Rows.Add(GetPropertyDataRow(table, "Date Imported", ImportDate.ToLongDateString()));
        }

        /// <summary>
        /// Builds a single Properties table with ID, Property and Value columns, where every row
        /// carries this package's RowID as ID. The common rows come first, then rows chosen by
        /// Flags. Types without a case below, such as eptAPK or eptIOS, get only the common rows.
        /// The table is returned inside a DataSet named Deployment.
        /// </summary>
        public DataSet ToDataSet()
        {
            DataTable dt = new DataTable("Properties");

            dt.Columns.Add(new DataColumn("ID"));
            dt.Columns.Add(new DataColumn("Property"));
            dt.Columns.Add(new DataColumn("Value"));

            CreateDefaultDataRows(dt);

            switch (Flags)
            {
                case PackageType.eptMSI:
                    {
                        dt.Rows.Add(GetPropertyDataRow(dt, "Package Code", PackageCode));
                        dt.Rows.Add(GetPropertyDataRow(dt, "Product Code", ProductCode));
                        dt.Rows.Add(GetPropertyDataRow(dt, "Upgrade Code", UpgradeCode));
                        dt.Rows.Add(GetPropertyDataRow(dt, "Transforms", TransformsText));
                        dt.Rows.Add(GetPropertyDataRow(dt, "Patches", PatchesText));
                        dt.Rows.Add(GetPropertyDataRow(dt, "Associations", AssociationsText));
                        break;
                    }

                case PackageType.eptPS1:
                    {
                        // Trim throws on a null code; CheckNulls replaces null codes with empty
                        // strings, and blank codes are left out of the table.
                        if (!string.IsNullOrEmpty(PackageCode.Trim()))
                        {
                            dt.Rows.Add(GetPropertyDataRow(dt, "Package Code", PackageCode));
                        }
                        if (!string.IsNullOrEmpty(ProductCode.Trim()))
                        {
                            dt.Rows.Add(GetPropertyDataRow(dt, "Product Code", ProductCode));
                        }
                        if (!string.IsNullOrEmpty(UpgradeCode.Trim()))
                        {
                            dt.Rows.Add(GetPropertyDataRow(dt, "Upgrade Code", UpgradeCode));
                        }
                        
                        dt.Rows.Add(GetPropertyDataRow(dt, "Transforms", TransformsText));
                        dt.Rows.Add(GetPropertyDataRow(dt, "Patches", PatchesText));
                        dt.Rows.Add(GetPropertyDataRow(dt, "Associations", AssociationsText));
                        break;
                    }

                // The AppV properties read below return null unless this load has run first.
                case PackageType.eptAppV:
                    {
                        InitializeAppVSettings();
                        dt.Rows.Add(GetPropertyDataRow(dt, "Package Id", AppVPackageId));
                        dt.Rows.Add(GetPropertyDataRow(dt, "Version Id", AppVVersionID));
                        dt.Rows.Add(GetPropertyDataRow(dt, "Package Version", AppVPackageVersion));
                        dt.Rows.Add(GetPropertyDataRow(dt, "Supported OS", AppVOS));
                        dt.Rows.Add(GetPropertyDataRow(dt, "Primary Feature Block Size", AppVFB1Size));
                        dt.Rows.Add(GetPropertyDataRow(dt, "Total Size", AppVTotalSize));
                        dt.Rows.Add(GetPropertyDataRow(dt, "Associations", AssociationsText));
                        // The server URL row appears for every AppV type except the 5.x desktop
                        // type.
                        if (AppVPackageType != AppVPackageType.eptAppV5xDesktop)
                        {
                            dt.Rows.Add(GetPropertyDataRow(dt, "Server URL Location", AppVUrlComplete));
                        }
                        dt.Rows.Add(GetPropertyDataRow(dt, "Compressed", AppVCompressed));
                        dt.Rows.Add(GetPropertyDataRow(dt, "Client Version", AppVClientVersion));
                        break;
                    }

                case PackageType.eptCitrix:
                case PackageType.eptThinApp:
                case PackageType.eptThinApp5:
                    {
                        dt.Rows.Add(GetPropertyDataRow(dt, "Package Code", PackageCode));
                        dt.Rows.Add(GetPropertyDataRow(dt, "Product Code", ProductCode));
                        dt.Rows.Add(GetPropertyDataRow(dt, "Associations", AssociationsText));
                        break;
                    }

                case PackageType.eptEXE:
                    {
                        var packageType = Session.FindObject<ASCMPackageData>(
                            new BinaryOperator("EntityKey", "ExePackageType") &
                            new BinaryOperator("PkgRowID_", RowID) &
                            new BinaryOperator("StorageName", "csExePackageType"));

                        // The extra rows appear only when the stored ExePackageType entry equals
                        // the literal compared here; any other EXE package gets just the common
                        // rows. Each later entry is looked up on its own, and a missing one shows
                        // as an empty value.
                        if (packageType != null && packageType.EntityValue.Equals("InstallAnywhere Installer"))
                        {
                            var installAnywhereProductDescription = Session.FindObject<ASCMPackageData>(
                            new BinaryOperator("EntityKey", "ProductDescription") &
                            new BinaryOperator("PkgRowID_", RowID) &
                            new BinaryOperator("StorageName", "csExeInstallAnywhereInfo"));

                            var installAnywhereProductUrl = Session.FindObject<ASCMPackageData>(
                                new BinaryOperator("EntityKey", "ProductURL") &
                                new BinaryOperator("PkgRowID_", RowID) &
                                new BinaryOperator("StorageName", "csExeInstallAnywhereInfo"));

                            var installAnywhereName = Session.FindObject<ASCMPackageData>(
                                new BinaryOperator("EntityKey", "InstallerName") &
                                new BinaryOperator("PkgRowID_", RowID) &
                                new BinaryOperator("StorageName", "csExeInstallAnywhereInfo"));

                            var installAnywhereVendorName = Session.FindObject<ASCMPackageData>(
                                new BinaryOperator("EntityKey", "VendorName") &
                                new BinaryOperator("PkgRowID_", RowID) &
                                new BinaryOperator("StorageName", "csExeInstallAnywhereInfo"));

                            var installAnywhereCopyRight = Session.FindObject<ASCMPackageData>(
                                new BinaryOperator("EntityKey", "Copyright") &
                                new BinaryOperator("PkgRowID_", RowID) &
                                new BinaryOperator("StorageName", "csExeInstallAnywhereInfo"));

                            var installAnywhereSupportUrl = Session.FindObject<ASCMPackageData>(
                                new BinaryOperator("EntityKey", "SupportURL") &
                                new BinaryOperator("PkgRowID_", RowID) &
                                new BinaryOperator("StorageName", "csExeInstallAnywhereInfo"));

                            var installAnywhereLicense = Session.FindObject<ASCMPackageData>(
                              new BinaryOperator("EntityKey", "License") &
                              new BinaryOperator("PkgRowID_", RowID) &
                              new BinaryOperator("StorageName", "csExeInstallAnywhereInfo"));

                            var iAExeVersion = Session.FindObject<ASCMPackageData>(
                              new BinaryOperator("EntityKey", "IAExeVersion") &
                              new BinaryOperator("PkgRowID_", RowID) &
                              new BinaryOperator("StorageName", "csExeInstallAnywhereInfo"));

                            var installerIconImageName = Session.FindObject<ASCMPackageData>(
                              new BinaryOperator("EntityKey", "InstallerIconImageName") &
                              new BinaryOperator("PkgRowID_", RowID) &
                              new BinaryOperator("StorageName", "csExeInstallAnywhereInfo"));

                            dt.Rows.Add(GetPropertyDataRow(dt, "Product Name", ProductName));
                            dt.Rows.Add(GetPropertyDataRow(dt, "Product Code", ProductCode));
                            dt.Rows.Add(GetPropertyDataRow(dt, "Product Description", installAnywhereProductDescription == null ? string.Empty : installAnywhereProductDescription.EntityValue));
                            dt.Rows.Add(GetPropertyDataRow(dt, "Product URL", installAnywhereProductUrl == null ? string.Empty : installAnywhereProductUrl.EntityValue));
                            dt.Rows.Add(GetPropertyDataRow(dt, "Installer Name", installAnywhereName == null ? string.Empty : installAnywhereName.EntityValue));
                            dt.Rows.Add(GetPropertyDataRow(dt, "Vendor Name", installAnywhereVendorName == null ? string.Empty : installAnywhereVendorName.EntityValue));
                            dt.Rows.Add(GetPropertyDataRow(dt, "Copyright", installAnywhereCopyRight == null ? string.Empty : installAnywhereCopyRight.EntityValue));
                            dt.Rows.Add(GetPropertyDataRow(dt, "Support URL", installAnywhereSupportUrl == null ? string.Empty : installAnywhereSupportUrl.EntityValue));
                            dt.Rows.Add(GetPropertyDataRow(dt, "License", installAnywhereLicense == null ? string.Empty : installAnywhereLicense.EntityValue));
                            dt.Rows.Add(GetPropertyDataRow(dt, "IA Version", iAExeVersion == null ? string.Empty : iAExeVersion.EntityValue));
                            dt.Rows.Add(GetPropertyDataRow(dt, "Installer Icon Image Name", installerIconImageName == null ? string.Empty : installerIconImageName.EntityValue));
                        }
                        break;

                    }

                case PackageType.eptOSC:
                case PackageType.eptNCP:
                    {
                        dt.Rows.Add(GetPropertyDataRow(dt, "Associations", AssociationsText));
                        dt.Rows.Add(GetPropertyDataRow(dt, "Conflict Results", ConflictResultsText));
                        break;
                    }

                // User name and password come from WebAppCustomTable entries; the password entry
                // is decrypted through GeneralUtilities before it goes into the table, and a
                // missing entry shows as an empty value.
                case PackageType.eptWebApp:
                    {
                        var accessProtection = Session.FindObject<ASCMPackageData>(
                            new BinaryOperator("EntityKey", "User") &
                            new BinaryOperator("PkgRowID_", RowID) &
                            new BinaryOperator("StorageName", "WebAppCustomTable"));

                        var credentialInformation = Session.FindObject<ASCMPackageData>(
                            new BinaryOperator("EntityKey", "Password") &
                            new BinaryOperator("PkgRowID_", RowID) &
                            new BinaryOperator("StorageName", "WebAppCustomTable"));

                        dt.Rows.Add(GetPropertyDataRow(dt, "User Name", accessProtection == null ? string.Empty : accessProtection.EntityValue));
                        dt.Rows.Add(GetPropertyDataRow(dt, "Password", credentialInformation == null ? string.Empty : new GeneralUtilities("").DecryptString(credentialInformation.EntityValue)));
                        break;
                    }

                case PackageType.eptIOSDL:
                case PackageType.eptAPKDL:
                case PackageType.eptAPPXDL:
                case PackageType.eptXAPDL:
                case PackageType.eptAppDL:
                    {
                        // GetEntityValueByKey receives a new unit of work on this session's data
                        // layer rather than the session itself.
                        var uow = new UnitOfWork(Session.DataLayer);
                         dt.Rows.Add(GetPropertyDataRow(dt, "Genre(s)", ASCMPackageData.GetEntityValueByKey(uow, "Genres", RowID)));
                        break;
                    }
                case PackageType.eptAppx:
                case PackageType.eptAppxC:
                case PackageType.eptMSIX:
                    {
                        var isMobile = Session.FindObject<ASCMPackageData>(
                           new BinaryOperator("EntityKey", "IsMobileApp") &
                           new BinaryOperator("PkgRowID_", RowID) &
                           new BinaryOperator("StorageName", "csAppxCustomTable"));

                        // Each device-support row is added only when its entry exists, and the
                        // stored value is shown as is.
                        if (isMobile != null) dt.Rows.Add(GetPropertyDataRow(dt, "Supports Mobile Devices", isMobile.EntityValue));

                        var isDesktop = Session.FindObject<ASCMPackageData>(
                           new BinaryOperator("EntityKey", "IsDesktopApp") &
                           new BinaryOperator("PkgRowID_", RowID) &
                           new BinaryOperator("StorageName", "csAppxCustomTable"));

                        if (isDesktop != null) dt.Rows.Add(GetPropertyDataRow(dt, "Supports Desktops", isDesktop.EntityValue));
                        break;
                    }

                // Each parameter row for this package becomes one property row, named by Name with
                // its DefaultValue as the value. Without a result set the table keeps only the
                // common rows, which for eptWebDeploy skip manufacturer, comments, version and
                // language.
                case PackageType.eptWebDeploy:
                    {         
                        var query =  $"SELECT Name, DefaultValue FROM csWebDeployParametersInfo where PkgRowID_ = {RowID}";
                        var packageCollection = Session.ExecuteQuery(query);
                        var resultSet = packageCollection.ResultSet.FirstOrDefault();
                        if (resultSet == null) break;

                        foreach (SelectStatementResultRow row in resultSet.Rows)
                        {
                            dt.Rows.Add(GetPropertyDataRow(dt, row.Values[0].ToString(), row.Values[1].ToString()));
                        }
                        break;
                    }

                // Package and disk-image types add only the displayed product name after the
                // common rows.
                case PackageType.eptPKG:
                case PackageType.eptDMG:
                    dt.Rows.Add(GetPropertyDataRow(dt, "Displayed Product Name", DisplayedProductName));
                    break;

            }

            // The collection initializer adds dt to the new DataSet's Tables.
            return new DataSet("Deployment") { Tables = { dt } };
        }

        /// <summary>
        /// Creates a row with the table's schema but does not add it, so callers pass the result to
        /// dt.Rows.Add; the table must have the ID, Property and Value columns that ToDataSet
        /// creates.
        /// </summary>
        public DataRow GetPropertyDataRow(DataTable dt, string property, string value)
        {
            DataRow dRow = dt.NewRow();
            dRow["ID"] = RowID;
            dRow["Property"] = property;
            dRow["Value"] = value;

            return dRow;
        }
        #endregion

        #region Parent/Child helper methods

        /// <summary>
        /// A package counts as a child when any suite-package row names it in PkgRowID_.
        /// </summary>
        public bool IsChildPackage()
        {
            return Session.FindObject<ASCMSuitePackages>(new BinaryOperator("PkgRowID_", RowID)) != null;
        }

        /// <summary>
        /// Returns true as soon as a suite row names this package as child. The parent is then
        /// looked up by that row's ParentPkgRowID_, so parentPackage is null when no package has
        /// that RowID. Only the first matching suite row is used.
        /// </summary>
        public bool TryGetParentPackage(out ASCMPackage parentPackage)
        {
            var suitePackage = Session.FindObject<ASCMSuitePackages>(new BinaryOperator("PkgRowID_", RowID));
            if (suitePackage == null)
            {
                parentPackage = null;
                return false;
            }

            parentPackage = Session.FindObject<ASCMPackage>(new BinaryOperator("RowID", suitePackage.ParentPkgRowID_));
            return true;
        }

        /// <summary>
        /// Follows the first suite row that names this package as parent, so only one child is
        /// returned when there are several.
        /// </summary>
        public bool TryGetChildPackage(out ASCMPackage childPackage)
        {
            var suitePackage = Session.FindObject<ASCMSuitePackages>(new BinaryOperator("ParentPkgRowID_", RowID));
            if (suitePackage == null)
            {
                childPackage = null;
                return false;
            }

            childPackage = Session.FindObject<ASCMPackage>(new BinaryOperator("RowID", suitePackage.PkgRowID_));
            return true;
        }

        #endregion

        #region Miscellaneous

        /// <summary>
        /// Replaces null text fields with empty strings, with two derived exceptions. ProductName
        /// falls back to FileName without folder and extension, e.g. C:\x\App.msi gives App, and
        /// DisplayedProductName then copies ProductName. The order matters, because the display
        /// name must see the filled ProductName. Assignments that change a value go through
        /// SetPropertyValue and mark the object as modified.
        /// </summary>
        public void CheckNulls()
        {
            PackageCode = PackageCode ?? string.Empty;
            ProductCode = ProductCode ?? string.Empty;
            UpgradeCode = UpgradeCode ?? string.Empty;
            ProductVersion = ProductVersion ?? string.Empty;
            Manufacturer = Manufacturer ?? string.Empty;
            Comments = Comments ?? string.Empty;
            ProductName = ProductName ?? Path.GetFileNameWithoutExtension(FileName);
            DisplayedProductName = DisplayedProductName ?? ProductName;
        }

        /// <summary>
        /// Shows the product name, which is null until CheckNulls or an import fills it.
        /// </summary>
        public override string ToString()
        {
            return ProductName;
        }

        /// <summary>
        /// True when the package data has a csMsixCustomTable entry whose key matches IsSigned in
        /// any case and whose lower-cased value is 1 or true. The null-conditional combined with ==
        /// true turns a null collection into false.
        /// </summary>
        public bool IsSigned => ASCMPackageDatas?.Where(
                                  data =>
                                  data.StorageName == "csMsixCustomTable" &&
                                  data.EntityKey.EqualsIgnoreCase("IsSigned") &&
                                  data.EntityValue.ToString().ToLowerInvariant().In("1", "true"))
                              .Any() == true;

        /// <summary>
        /// Follows the first suite row that names this package as child to its parent, then checks
        /// the parent's csPackageInfo IsWrapped entry. Only the exact value 1 counts, and a package
        /// with no parent returns false.
        /// </summary>
        public bool IsParentPackageWrapped()
        {
            var suitePackage = Session.FindObject<ASCMSuitePackages>(new BinaryOperator("PkgRowID_", RowID));
            if (suitePackage == null)
            {
                return false;
            }

            var packageData = Session.FindObject<ASCMPackageData>(
                new BinaryOperator("PkgRowID_", suitePackage.ParentPkgRowID_) &
                new BinaryOperator("StorageName", "csPackageInfo") &
                new BinaryOperator("EntityKey", "IsWrapped"));

            return (packageData != null && packageData.EntityValue == "1");
        }
        #endregion

        #endregion
    }
}
