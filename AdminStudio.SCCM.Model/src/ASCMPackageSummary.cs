using System;
using System.Collections.ObjectModel;

using DevExpress.Xpo;

using AdminStudio.SCCM.Interfaces;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// Leaf node of the tree for one package; no database table backs it.
    /// </summary>
    [NonPersistent]
    public class ASCMPackageSummary : XPObject, IAssessmentItem, IASCMCommonSummary
    {
        #region CTORs

        public ASCMPackageSummary(Session session) : base(session)
        {
            QualityAssessmentLevel = RiskAssessmentLevel = ConflictAssessmentLevel = 
                BrowserCompatAssessmentLevel = AppCompatAssessmentLevel = VirtualizationAssessmentLevel = RemoteAppAssessmentLevel = MSIXConversionCompatAssessmentLevel = 
                    TestStates.NotRun;

            // Starts empty rather than null so name comparisons do not throw.
            GroupName = string.Empty;
        }

        #endregion CTORs

        #region Properties

        ASCMPackage _package;
        public ASCMPackage Package
        {
            get { return _package; }
            set
            {
                _package = value;

                RaisePropertyChangedEvent("Package");
            }
        }

        /// <summary>
        /// -1 marks the type as not yet set, since it matches no defined value.
        /// </summary>
        PackageType _packageType = (PackageType)(-1);
        /// <summary>
        /// Indicates Package type: MSI, Legacy or App-V/Web App
        /// </summary>
        public PackageType Type
        {
            get { return _packageType; }
            set { _packageType = value; }
        }

        public TestStates QualityAssessmentLevel { get; set; }

        public TestStates RiskAssessmentLevel { get; set; }

        public TestStates ConflictAssessmentLevel { get; set; }

        public TestStates AppCompatAssessmentLevel { get; set; }

        public TestStates BrowserCompatAssessmentLevel { get; set; }

        public TestStates VirtualizationAssessmentLevel { get; set; }

        public TestStates RemoteAppAssessmentLevel { get; set; }

        public TestStates MSIXConversionCompatAssessmentLevel { get; set; }

        public string PackageName
        {
            get { return _packageName; }
            set { _packageName = value; }
        }
        private string _packageName;

        public ObservableCollection<object> TestCategories { get; set; }

        public ObservableCollection<object> TestResults { get; set; }

        public ObservableCollection<object> Tests { get; set; }

        #endregion Properties
        
        #region AppsAndPkgTable Column Properties

        /// <summary>
        /// Gets or sets the IsExpanded.
        /// This determines whether this package has been expanded.
        /// </summary>
        public bool IsExpanded { get; set; }

        /// <summary>
        /// Gets or sets the Index.
        /// This specifies where the packages appear alphabetically.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Determines if this package is an MSI
        /// </summary>
        public bool IsMSI
        {
            get
            {
                if (Package != null)
                {
                    // Without a package, all three type checks report false.
                    return (Package.Flags == PackageType.eptMSI);
                }

                return false;
            }
        }

        /// <summary>
        /// Determines if this package is an App-V package
        /// </summary>
        public bool IsAppV
        {
            get
            {
                if (Package != null)
                {
                    return (Package.Flags == PackageType.eptAppV);
                }

                return false;
            }
        }

        /// <summary>
        /// Determines if this package is a Web Application
        /// </summary>
        public bool IsWebApp
        {
            get
            {
                if (Package != null)
                {
                    return (Package.Flags == PackageType.eptWebApp);
                }

                return false;
            }
        }

        public string GroupName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the parentID.
        /// This is used to build groups and applications into a hierarchy.
        /// </summary>
        public int ParentID
        {
            get;
            set;
        }

        /// <summary>
        /// Need this for the small mistery in SummaryType, ASCMPackageSummary doesn't have it's own groupName, instead using from its parent and this is a easier way to compare, hopefully might be of some help.
        /// Yes, we need better architecture...
        /// </summary>
        public string AppName
        {
            // Prefers the package's displayed product name, falling back to PackageName when no
            // package is attached.
            get
            {
                if (Package == null)
                {
                    return PackageName;
                }

                return Package.DisplayedProductName;            
            }
        }

        #endregion AppsAndPkgTable Column Properties
    }
}
