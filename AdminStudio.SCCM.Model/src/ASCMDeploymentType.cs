/*
 * Persists a deployment type that ties one application, one package and one installer together,
 * and derives display and SCCM export data from them. Display values such as Name, Type and
 * ApplicationName read through the Package and Application references. Detection methods,
 * programs, user experience and return codes come from casting Installer to a concrete installer
 * class and forwarding to that class's collections. Other lookups query the session directly:
 * package data rows decide universal-app status, the AppxPackageDependencies table supplies
 * framework dependencies, and deployment records are keyed by connection name. A separate
 * non-persistent class holds a flattened copy of these values along with SCCM identifiers and
 * catalog dependency fields.
 */
using System;
using System.ComponentModel;
using System.Linq;
using AdminStudio.Logger;
using AdminStudio.SCCM.Model.ApplicationDataModelCode;
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// Class containing information about allowed deployment types
    /// </summary>
    public class ASCMDeploymentType : XPObject
    {
        /// <summary>
        /// When no application is linked, callers get an empty string instead of null.
        /// </summary>
        public string ApplicationName
        {
            get
            {
                return Application != null ? Application.Name : string.Empty;
            }
        }

        /// <summary>
        /// The display name comes from the package's displayed product name, and is an empty string
        /// when no package is linked.
        /// </summary>
        public string Name
        {
            get
            {
                return Package != null ? Package.DisplayedProductName : string.Empty;
            }
        }

        /// <summary>
        /// Unlike Name, there is no null guard here, so Package must be set before this is read.
        /// </summary>
        public PackageType PackageType
        {
            get
            {
                return Package.Flags;
            }
        }

        /// <summary>
        /// Maps the package flags to a display label. Installer-based kinds defer to the
        /// installer's own ToString, and the other kinds get fixed text. If Package is null, or
        /// Installer is null for an installer-based kind, the exception is caught, logged with this
        /// object's Oid, and the label is an empty string.
        /// </summary>
        public string Type
        {
            get
            {
                try
                {
                    PackageType flags = Package.Flags;

                    switch (flags)
                    {
                        case PackageType.eptUnknown:
                        case PackageType.eptAppV:
                        case PackageType.eptMSI:
                        case PackageType.eptPS1:
                        case PackageType.eptEXE:
                            // Unknown, App-V, MSI, PS1 and EXE packages all take their label from
                            // the linked installer.
                            return Installer.ToString();
                        case PackageType.eptOSC:
                            return "OS Snapshot";
                        case PackageType.eptNCP:
                            return "Native Channel Package";
                        case PackageType.eptCitrix:
                            return "Citrix XenApp Profile";
                        case PackageType.eptThinApp:
                            return "VMware ThinApp 4.x";
                        case PackageType.eptThinApp5:
                            return "VMware ThinApp 5.x";
                        case PackageType.eptWebApp:
                            return "Web Application";
                        case PackageType.eptMSIX:
                        // For MSIX and Appx, the label depends on a package-data row with key
                        // IsUniversalApp in csAppxCustomTable for this package's RowID. Only the
                        // exact string "True" gives Universal Windows App; any other value, or no
                        // row at all, gives Windows RT App.
                        case PackageType.eptAppx:

                            // See if it is a Universal App
                            ASCMPackageData appxPackageData = Session.FindObject<ASCMPackageData>(new BinaryOperator("EntityKey", "IsUniversalApp") & new BinaryOperator("PkgRowID_", Package.RowID) & new BinaryOperator("StorageName", "csAppxCustomTable"));

                            if (appxPackageData != null && appxPackageData.EntityValue == "True")
                                return "Universal Windows App";

                            return "Windows RT App";

                        case PackageType.eptIOS:
                            return "iOS App";
                        case PackageType.eptAPK:
                            return "Android App";
                        case PackageType.eptAPKDL:
                            return "Android Public App";
                        case PackageType.eptIOSDL:
                            return "iOS Public App";
                        case PackageType.eptXAPDL:
                            return "Windows Phone Public App";
                        case PackageType.eptAPPXDL:
                            return "Windows Store Public App";
                        case PackageType.eptWebDeploy:
                            return "Web Deploy Package";
                        case PackageType.eptPKG:
                            return "Mac Installer Package";
                        case PackageType.eptDMG:
                            return "Apple Disk Image Package";
                        case PackageType.eptAppDL:
                            return "Apple Mac Public App";
                        // Flag values not listed above give an empty label rather than an error.
                        default:
                            return String.Empty;
                    }
                }
                catch (NullReferenceException)
                {
                    // Reached through the null-reference catch, so a missing Package or Installer
                    // shows as a blank type instead of breaking the caller.
                    Logging.logger.ErrorFormat("Installer object for deploymentType OID {0} is null", Oid);
                    return string.Empty;
                }

            }
        }

        /// <summary>
        /// Returns the value of a deployment property (defined for the install
        /// program) from the SCCM session database table PropertyValueTable.
        /// </summary>
        public string GetDeploymentPropertyValue(string propertyName)
        {
            // Class info for the distribution-specific PropertyValueTable is generated at runtime
            // from the session. The loop then reads this object's PropertyValueCollection, follows
            // each entry's Property reference, and compares that reference's Name with the
            // requested name.
            var classGenerator = new XPClassGenerator(Session);

            #region PART 1 - Generation of PropertyValueTable XPClassInfo

            XPClassInfo propertyNameValueCi = null;
            XPClassInfo propertyClassInfo = classGenerator.GetXPClassInfoForTable(classGenerator.distributionSpecificTables["PropertyValueTable"]);
            #endregion

            #region PART 2 - Fetching the PropertyValue object based on Model XPClassInfo

            XPBaseObject item = this;

            using (var pvCollection = propertyNameValueCi.GetMember("PropertyValueCollection").GetValue(item) as XPCollection)
            {
                // An empty string is returned when no entry matches or the collection is empty.
                string propertyValue = string.Empty;
                foreach (BasePersistentClass property in pvCollection)
                {
                    var propertyColl = propertyClassInfo.GetMember("Property").GetValue(property) as BasePersistentClass;
                    // The comparison is case-sensitive and ordinal. The loop has no break, so when
                    // several entries share a name the value from the last one wins.
                    if (propertyColl != null && (propertyColl.GetMemberValue("Name")).ToString() == propertyName)
                    {
                        propertyValue = (property.GetMemberValue("Value")).ToString();
                    }
                }
                return propertyValue;
            }

            #endregion
        }

        public string GetDeploymentIDByConnectionName(string connectionName)
        {
            // Finds the package deployment for this package's RowID on the named connection, and
            // returns an empty string when there is none. Package must be set.
            ASCMPackageDeployment packageDeployment = ASCMPackageDeployment.GetPackageDeploymentByConnection(Session, Package.RowID, connectionName);
            return packageDeployment != null ? packageDeployment.DeploymentID : string.Empty;
        }

        public string GetScopeIDByConnectionName(string connectionName)
        {
            // Uses the RowID of the application's group, not of the application itself, so
            // Application and its Group_ must both be set.
            ASCMApplicationDeployment applicationDeployment = ASCMApplicationDeployment.GetApplicationDeploymentByConnection(Session, Application.Group_.RowID, connectionName);
            return applicationDeployment != null ? applicationDeployment.ScopeID : string.Empty;
        }

        /// <summary>
        /// Only MSI and script installers supply detection methods; any other installer type, or a
        /// null Installer, gives null. When the collection has items, DeleteObjectOnRemove is
        /// switched on as a side effect of reading it. After that, removing an item from the
        /// returned collection deletes it from the database instead of just unlinking it.
        /// </summary>
        [NonPersistent]
        public XPCollection<ASCMDetectionMethod> DetectionMethods
        {
            get
            {
                // First check for Msi Installers
                ASCMMsiInstaller msiInstaller = Installer as ASCMMsiInstaller;
                if (msiInstaller != null)
                {
                    if (msiInstaller.DetectionMethods != null && msiInstaller.DetectionMethods.Count > 0)
                        msiInstaller.DetectionMethods.DeleteObjectOnRemove = true;

                    return msiInstaller.DetectionMethods;
                }

                // Then check for Script Installers
                ASCMScriptInstaller scriptInstaller = Installer as ASCMScriptInstaller;
                if (scriptInstaller != null)
                {
                    if (scriptInstaller.DetectionMethods != null && scriptInstaller.DetectionMethods.Count > 0)
                        scriptInstaller.DetectionMethods.DeleteObjectOnRemove = true;

                    return scriptInstaller.DetectionMethods;
                }

                return null;
            }

        }

        /// <summary>
        /// A new collection, filtered by Package equal to the package's RowID, is built on every
        /// read. Two reads therefore return independent instances, and Package must be set.
        /// </summary>
        [NonPersistent]
        public XPCollection<ASCMContent> Contents
        {
            get
            {
                return new XPCollection<ASCMContent>(Session, new BinaryOperator("Package", Package.RowID));
            }
        }

        /// <summary>
        /// Only MSI and script installers supply programs; any other type gives null.
        /// InstallCommandLine relies on that null to return an empty string.
        /// </summary>
        [NonPersistent]
        public XPCollection<ASCMPropertyValue> Programs
        {
            get
            {
                ASCMMsiInstaller msiInstaller = Installer as ASCMMsiInstaller;
                if (msiInstaller != null)
                    return msiInstaller.Programs;

                ASCMScriptInstaller scriptInstaller = Installer as ASCMScriptInstaller;
                if (scriptInstaller != null)
                    return scriptInstaller.Programs;

                return null;
            }
        }

        /// <summary>
        /// Installer types are tried in the order MSI, script, Appx, Appx deep link, MSIX, and the
        /// first cast that succeeds wins. Any other type gives null.
        /// </summary>
        [NonPersistent]
        public XPCollection<ASCMPropertyValue> UserExperience
        {
            get
            {
                // First check for Msi Installers
                ASCMMsiInstaller msiInstaller = Installer as ASCMMsiInstaller;
                if (msiInstaller != null)
                    return msiInstaller.UserExperience;

                // Then check for Script Installers
                ASCMScriptInstaller scriptInstaller = Installer as ASCMScriptInstaller;
                if (scriptInstaller != null)
                    return scriptInstaller.UserExperience;

                // Then check for APPx Installers
                ASCMAppxInstaller appxInstaller = Installer as ASCMAppxInstaller;
                if (appxInstaller != null)
                    return appxInstaller.UserExperience;

                ASCMAppxDeepLinkInstaller appxDeepLinkInstaller = Installer as ASCMAppxDeepLinkInstaller;
                if (appxDeepLinkInstaller != null)
                    return appxDeepLinkInstaller.UserExperience;

                ASCMMsixInstaller msixInstaller = Installer as ASCMMsixInstaller;
                if (msixInstaller != null)
                    return msixInstaller.UserExperience;

                return null;
            }
        }

        /// <summary>
        /// MSI, script, Appx and MSIX installers are supported. As with DetectionMethods, a
        /// non-empty collection has DeleteObjectOnRemove switched on before it is returned.
        /// </summary>
        [NonPersistent]
        public XPCollection<ASCMReturnCodes> ReturnCodes
        {
            get
            {
                if (Installer is ASCMMsiInstaller)
                {
                    ASCMMsiInstaller msiInstaller = Installer as ASCMMsiInstaller;

                    if (msiInstaller.ReturnCodes != null && msiInstaller.ReturnCodes.Any())
                        msiInstaller.ReturnCodes.DeleteObjectOnRemove = true;

                    return msiInstaller.ReturnCodes;
                }
                if (Installer is ASCMScriptInstaller)
                {
                    ASCMScriptInstaller scriptInstaller = Installer as ASCMScriptInstaller;

                    if (scriptInstaller.ReturnCodes != null && scriptInstaller.ReturnCodes.Any())
                        scriptInstaller.ReturnCodes.DeleteObjectOnRemove = true;

                    return scriptInstaller.ReturnCodes;
                }
                if (Installer is ASCMAppxInstaller)
                {
                    ASCMAppxInstaller appxInstaller = Installer as ASCMAppxInstaller;

                    if (appxInstaller.ReturnCodes != null && appxInstaller.ReturnCodes.Any())
                        appxInstaller.ReturnCodes.DeleteObjectOnRemove = true;

                    return appxInstaller.ReturnCodes;
                }
                if (Installer is ASCMMsixInstaller)
                {
                    ASCMMsixInstaller appxInstaller = Installer as ASCMMsixInstaller;

                    if (appxInstaller.ReturnCodes != null && appxInstaller.ReturnCodes.Any())
                        appxInstaller.ReturnCodes.DeleteObjectOnRemove = true;

                    return appxInstaller.ReturnCodes;
                }

                return null;
            }
        }

        [NonPersistent]
        public XPCollection<ASCMPackageData> PackageData
        {
            get
            {
                // This passes the package's own package-data collection straight through, so
                // Package must be set.
                return Package.ASCMPackageDatas;
            }
        }

        public string InstallCommandLine
        {
            get
            {
                // The Programs getter runs again on each access here, which repeats the installer
                // casts.
                if (Programs == null)
                    return string.Empty;

                // Takes the first program property named InstallCommandLine, and returns an empty
                // string when there is none.
                var nameValue = Programs.FirstOrDefault(x => x.PropertyName == "InstallCommandLine");
                if (nameValue == null)
                    return string.Empty;

                return nameValue.Value;
            }
        }

        /// <summary>
        /// Runs a raw query against AppxPackageDependencies on every read and maps each row's
        /// columns by position: index 2 is the name, 3 the minimum version, 4 the processor
        /// architecture and 5 the included-with-package flag. The first two columns are skipped.
        /// The query itself runs outside the try, so a query failure propagates. An error while
        /// reading rows is logged, and the rows built so far are still returned.
        /// </summary>
        public BindingList<AppXFrameworkData> FrameworkInfoAppx
        {
            get
            {
                // Reads the framework dependencies of the package from AppxPackageDependencies
                string query = string.Format("select * from AppxPackageDependencies where PkgRowID_= {0}", Package.RowID);
                var selectData = Session.ExecuteQuery(query);
                AppXFrameworkData appxDependency;
                BindingList<AppXFrameworkData> listDependency = new BindingList<AppXFrameworkData>();
                try
                {
                    int count = 0;
                    foreach (SelectStatementResultRow row in selectData.ResultSet[0].Rows)
                    {
                        appxDependency = new AppXFrameworkData();
                        appxDependency.Name = row.Values[2].ToString(); ;
                        appxDependency.MinVersion = row.Values[3].ToString();
                        appxDependency.ProcessorArchitecture = row.Values[4].ToString();
                        appxDependency.IncludedWithPackage = row.Values[5].ToString();
                        listDependency.Add(appxDependency);
                        count++;
                    }
                }
                catch (Exception x)
                {
                    Logging.logger.Error(string.Format("Add Frameworks failed with error {0}.", x.Message));
                }
                return listDependency;
            }
        }

        #region Constructor
        /// <summary>
        /// XPO uses this constructor when it loads an object into or creates one in a given
        /// session.
        /// </summary>
        public ASCMDeploymentType(Session session) : base(session) { }

        /// <summary>
        /// The parameterless form binds the object to XPO's default session.
        /// </summary>
        public ASCMDeploymentType() : base(Session.DefaultSession) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
        #endregion

        #region Persistent Properties

        /// <summary>
        /// Size(255) limits each of these string columns to 255 characters.
        /// </summary>
        private string fScopeID;
        [Size(255)]
        public string ScopeID
        {
            get { return fScopeID; }
            set { SetPropertyValue<string>("ScopeID", ref fScopeID, value); }
        }

        private string fDeploymentID;
        [Size(255)]
        public string DeploymentID
        {
            get { return fDeploymentID; }
            set { SetPropertyValue<string>("DeploymentID", ref fDeploymentID, value); }
        }

        private int fPriority;
        public int Priority
        {
            get { return fPriority; }
            set { SetPropertyValue<int>("Priority", ref fPriority, value); }
        }

        /// <summary>
        /// Each association name must match the one used on the other class for XPO to pair the two
        /// ends.
        /// </summary>
        private ASCMApplication fApplication;
        [Association("ASCMDeploymentTypeReferencesASCMApplication")]
        public ASCMApplication Application
        {
            get { return fApplication; }
            set { SetPropertyValue<ASCMApplication>("Application", ref fApplication, value); }
        }

        private ASCMPackage fPackage;
        [Association("ASCMDeploymentTypeReferencescstblPackage")]
        public ASCMPackage Package
        {
            get { return fPackage; }
            set { SetPropertyValue<ASCMPackage>("Package", ref fPackage, value); }
        }

        private ASCMInstaller fInstaller;
        [Association("ASCMDeploymentTypeReferencesASCMInstaller")]
        public ASCMInstaller Installer
        {
            get { return fInstaller; }
            set { SetPropertyValue<ASCMInstaller>("Installer", ref fInstaller, value); }
        }
        #endregion

        #region Association Lists
        /// <summary>
        /// Association collections are managed by XPO and loaded lazily through GetCollection,
        /// using the property name as the key.
        /// </summary>
        [Association("ASCMDependencyReferencesASCMDeploymentType", typeof(ASCMDependency))]
        public XPCollection<ASCMDependency> DependencyList
        {
            get { return GetCollection<ASCMDependency>("DependencyList"); }
        }

        [Association("ASCMDependencyGroupReferencesASCMDeploymentType", typeof(ASCMDependencyGroup))]
        public XPCollection<ASCMDependencyGroup> DependencyGroups
        {
            get { return GetCollection<ASCMDependencyGroup>("DependencyGroups"); }
        }

        [Association("ASCMDetectionMethodGroupReferencesASCMDeploymentType", typeof(ASCMDetectionMethodGroup))]
        public XPCollection<ASCMDetectionMethodGroup> DetectionMethodGroups
        {
            get { return GetCollection<ASCMDetectionMethodGroup>("DetectionMethodGroups"); }
        }

        [Association("ASCMRequirementReferencesASCMDeploymentType", typeof(ASCMRequirement))]
        public XPCollection<ASCMRequirement> Requirements
        {
            get { return GetCollection<ASCMRequirement>("Requirements"); }
        }

        [Association("ASCMSupercedenceReferencesASCMDeploymentType", typeof(ASCMSupercedence))]
        public XPCollection<ASCMSupercedence> Supersedes
        {
            get { return GetCollection<ASCMSupercedence>("Supersedes"); }
        }

        /// <summary>
        /// A second association name with the "1" suffix lets ASCMSupercedence refer to a
        /// deployment type on two separate sides. Supersedes and SupercededBy therefore hold
        /// different sets.
        /// </summary>
        [Association("ASCMSupercedenceReferencesASCMDeploymentType1", typeof(ASCMSupercedence))]
        public XPCollection<ASCMSupercedence> SupercededBy
        {
            get { return GetCollection<ASCMSupercedence>("SupercededBy"); }
        }

        /// <summary>
        /// This is the counterpart of DependencyList, tied to the dependency's second reference to
        /// a deployment type.
        /// </summary>
        [Association("ASCMDependencyReferencesASCMDeploymentType1", typeof(ASCMDependency))]
        public XPCollection<ASCMDependency> ASCMDependencys
        {
            get { return GetCollection<ASCMDependency>("ASCMDependencys"); }
        }
        #endregion
    }

    /// <summary>
    /// Plain, non-persistent copy of a deployment type. Oid lets a row be matched back to its
    /// persisted ASCMDeploymentType.
    /// </summary>
    public class ASCMDeploymentTypeForUI
    {
        public int Oid { get; set; }

        /// <summary>
        /// This is used only for some of SCCM distribution point's deployment types which are not included in the package.
        /// </summary>
        public bool Selected { get; set; }
        public int Priority { get; set; }
        public string Application { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }

        public string SccmApplicationID { get; set; }
        public string SccmApplicationScopeID { get; set; }
        public string SccmDeploymentID { get; set; }
        public string SccmDeploymentScopeID { get; set; }

        /// <summary>
        /// Catalog Depenency Display Name - If we add a dependency from the catalog, use the catalog display name over the existing one
        /// </summary>
        public string DependencyName { get; set; }

        /// <summary>
        /// New Depenency From Catalog Name
        /// </summary>
        public string DependencyNameInCatalog { get; set; }

        /// <summary>
        /// New Depenency From Catalog ID in Xpress Catalog
        /// </summary>
        public int DependencyIdInCatalog { get; set; }

        /// <summary>
        /// Need for MSI Tables Dependency UI View
        /// </summary>
        public bool AutoInstall { get; set; }

    }
}
