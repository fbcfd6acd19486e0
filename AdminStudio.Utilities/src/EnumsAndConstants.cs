/*
 * Shared enumerations and compile-time constants for the utilities: setting and node keys,
 * connection-string provider fragments, query templates with string.Format placeholders, bit
 * values for package kinds, and text tokens for script wrapping. None of it has behaviour; callers
 * compare, format or combine the values. A const value is copied into each assembly that uses it
 * at compile time, so changing one requires rebuilding those assemblies. Some enums carry a
 * Description attribute whose text can differ from the member name. A few enums start at 1 or -1,
 * so their default value of 0 names no member.
 */
using System;

namespace AdminStudio.Utilities
{
    /// <summary>
    /// Undefined is 0, so a field that was never set reads as Undefined.
    /// </summary>
    public enum ASCMContentHandlingMode
    {
        Undefined = 0,
        DoNothing = 1,
        Download = 2,
        DownloadContentForStreaming = 3
    }

    /// <summary>
    /// Every value is written out, so reordering the members would not change their numbers.
    /// Connectives (And, Or) and comparisons share this one enum.
    /// </summary>
    public enum ASExpressionOperator
    {
        Undefined = 0,
        AllOf = 1,
        And = 2,
        BeginsWith = 3,
        Between = 4,
        Contains = 5,
        EndsWith = 6,
        GreaterEquals = 7,
        GreaterThan = 8,
        IsEquals = 9,
        LessEquals = 10,
        LessThan = 11,
        NoneOf = 12,
        NotBeginsWith = 13,
        NotBetween = 14,
        NotContains = 15,
        NotEndsWith = 16,
        NotEquals = 17,
        OneOf = 18,
        Or = 19,
        Other = 20,
    }

    /// <summary>
    /// FeatureUpdate is 0, so a default ASPackageUpdateType reads as FeatureUpdate.
    /// </summary>
    public enum ASPackageUpdateType
    {
        FeatureUpdate = 0,
        CommandlineUpdate = 1,
        RefreshPackage = 2,
        PluginDataUpdate = 3,
        Upgrade = 4
    }

    /// <summary>
    /// Unknown is the last member, at 7. A default AppModelTabType is therefore Dependency, not
    /// Unknown.
    /// </summary>
    public enum AppModelTabType
    {
        Dependency = 0,
        DetectionMethod = 1,
        Requirement = 2,
        Supercedence = 3,
        ReturnCode = 4,
        Program = 5,
        Content = 6,
        Unknown = 7,
    }

    /// <summary>
    /// Each member is a distinct bit (1, 2, 4, 8), but the enum has no Flags attribute. Because 0
    /// names no member, default(AppVPackageType) is not eptAppVUnknown.
    /// </summary>
    public enum AppVPackageType
    {
        eptAppVUnknown = 1,
        eptAppV4xDesktop = 2,
        eptAppV4xServer = 4,
        eptAppV5xDesktop = 8,
    }

    public enum ApplicationReferenceType
    {
        Dependency = 0,
        Superdedence = 1
    }

    /// <summary>
    /// Only three distinct numbers exist. Each alias shares its number with Manage, Stop or
    /// QueryState, so Enum.ToString and Enum.GetName may return either name for it. Compare values,
    /// not names.
    /// </summary>
    public enum AutoImportActions
    {
        Manage = 0,
        Stop = 1,
        QueryState = 2,
        // The names the client sends and the transaction manager reads for the same actions.
        Start = Manage,
        NewWatch = Manage,
        StopAutoImport = Stop,
        GetAutoImportState = QueryState
    }

    /// <summary>
    /// The members are numbered 0 through 6 implicitly, and SkipImported's explicit 7 is the next
    /// number in line. Inserting a member before SkipImported would give Updated the value 7 as
    /// well. Each Description repeats its member's name.
    /// </summary>
    public enum AutoImportStatus
    {
        [System.ComponentModel.Description("Created")]
        Created,
        [System.ComponentModel.Description("Processing")]
        Processing,
        [System.ComponentModel.Description("Imported")]
        Imported,
        [System.ComponentModel.Description("AccessDenied")]
        AccessDenied,
        [System.ComponentModel.Description("FileNotExists")]
        FileNotExists,
        [System.ComponentModel.Description("Fatal")]
        Fatal,
        [System.ComponentModel.Description("Updated")]
        Updated,
        /// <summary>
        /// Not imported because the catalog already holds the file in the same group.
        /// </summary>
        [System.ComponentModel.Description("SkipImported")]
        SkipImported = 7
    }

    /// <summary>
    /// Unknown is 0 and is the default.
    /// </summary>
    public enum Classifications
    {
        Unknown,
        Client,
        Server
    }

    public enum ConditionType
    {
        Setting,
        Expression
    }

    /// <summary>
    /// Unknown is 0, so a default ConnectionType names neither authentication mode.
    /// </summary>
    public enum ConnectionType
    {
        Unknown,
        WindowsAuthentication,
        SQLServerAuthentication,
    }

    public enum ConnectorOperator
    {
        None,
        And,
        Or
    }

    public static class Constants
    {
        /// <summary>
        /// Only the string values reach callers. Most keys here begin with nd or root.
        /// </summary>
        public const string GENERAL = "ndGeneral";
        public const string ROOT_GENERAL = "rootGeneral";
        public const string IMPORT = "ndImport";
        public const string ROOT_IMPORT = "rootImport";
        public const string VALIDATE = "ndValidate";
        public const string RULES = "ndRules";
        public const string DUPLICATE_PACKAGE = "ndDuplicatePackage";
        public const string SOFTWARE_REPOSITORY = "ndSoftwareRep";
        public const string ROOT_SERVERS = "rootServers";
        public const string CONFIGURATION_MANAGER = "ndConfigurationManager";
        public const string ACT = "ndACTDatabase";
        public const string WELROTEC_BUS = "ndWelrotecBus";
        public const string TEST_CENTER = "ndTestCenter";
        public const string MOBILE_TEST = "ndMobile";
        public const string APPLICAITON_CATALOG = "ndApplicationCatalog";
        public const string LOCATIONS = "ndLocations";
        public const string SOFTWARE_TAG = "ndSoftwareTags";
        public const string UPDATES = "ndUpdates";
        public const string QUALITY = "ndQuality";
        public const string VIRTUAL_PACKAGES = "ndVirtualPackages";
        public const string NOTIFICATION_SETTINGS = "ndNotificationSettings";

        public const string BEST_PRACTICES = "Installer Best Practices";
        public const string CONFLICT_TYPES = "Application Types";

        /// <summary>
        /// Both provider fragments end in a semicolon, so further key=value pairs can follow
        /// directly without adding a separator.
        /// </summary>
        public const string OLEDBPROVIDER = "PROVIDER=SQLNCLI11;";
        public const string XPOPROVIDER = "XpoProvider=MSSqlServer;";

        public const string APPLICATION_MODEL = "ApplicationModel";

        public const string PACKAGE_AUTO_IMPORT = "ndAutoImport";
        public const string ROOT_WELROTECINTEGRATION = "rootWelrotecIntegration";
        public const string NODE_FSG = "ndFSG";
        public const string NODE_AS_FSG = "ndASFSG";
        public const string NODE_SVM = "ndSVM";
        public const string NODE_PLUGIN_OPTIONS = "ndPluginOptions";
        /// <summary>
        /// NODE_POWERSHELL_WRAP_OPTIONS and NODE_PS_WRAP hold the same string, so either name
        /// matches the same key.
        /// </summary>
        public const string NODE_POWERSHELL_WRAP_OPTIONS = "ndPSWrapOptions";
        public const string IIS_SERVERS = "ndIISServer";
        public const string NODE_PS_WRAP = "ndPSWrapOptions";
        public const string PASSWD_ENCRYPTION_KEY = "ENCRYPTION_KEY_PLACEHOLDER";
        public const string PASSWD_SUFFIX = "SUFFIX_PLACEHOLDER";
        /// <summary>
        /// Ends in a slash, so a page name can be appended directly.
        /// </summary>
        public const string AS_HelpLibrary = "ASHelpLibrary/";

        // Object Queries
        public const string SMS_QUERY_DEPLOYMENT_TYPE = "SELECT * FROM SMS_DeploymentType WHERE ModelName=\"{0}\" AND IsLatest='True' AND IsEnabled='true'";
        /// <summary>
        /// Like SMS_QUERY_DEPLOYMENT_TYPE, this template takes the model name as {0} for
        /// string.Format, inside double quotes, and keeps only rows where IsLatest and IsEnabled
        /// are true.
        /// </summary>
        public const string SMS_QUERY_APPLICATION = "SELECT * FROM SMS_Application WHERE ModelName=\"{0}\" AND IsLatest='True' AND IsEnabled='true'";
        public const string SMS_QUERY_APPVEnv = "SELECT * FROM SMS_VirtualEnvironment WHERE ModelName=\"{0}\" AND IsLatest='True' AND IsEnabled='true'";
        public const string SMS_QUERY_CUSTOM_REQUIREMENT_TEMPLATE_MODEL = "SELECT * FROM SMS_GlobalCondition WHERE ModelName=\"{0}\" AND IsLatest='True' AND IsEnabled='true'";
        /// <summary>
        /// Filters only on Setting_UniqueID, with no IsLatest or IsEnabled condition.
        /// </summary>
        public const string SMS_QUERY_CUSTOM_REQUIREMENT = "SELECT * FROM SMS_ConfigurationItemSettings WHERE Setting_UniqueID=\"{0}\"";
        /// <summary>
        /// Takes two arguments joined by a slash inside one quoted InstanceKey. Example: arguments
        /// A and B give InstanceKey='A/B'.
        /// </summary>
        public const string SMS_QUERY_CONTAINER_ITEM = "SELECT ContainerNodeID FROM SMS_ObjectContainerItem WHERE InstanceKey='{0}/{1}'";
        /// <summary>
        /// The quotes enclose only the model name, so it is matched exactly as given.
        /// </summary>
        public const string SMS_QUERY_DEPLOYMENT_TYPE_ENABLED = "SELECT * FROM SMS_Application WHERE ModelName='{0}' AND IsLatest='True' AND IsEnabled='true'";

        public const string NEW_RULE_PREFIX = "Rule_";

        /// <summary>
        /// Each ACE_ package kind is its own bit, so kinds can be OR-ed into one mask and tested
        /// with &amp;. Example: ACE_MSI_PACKAGE | ACE_APPV_PACKAGE = 0x21.
        /// </summary>
        public const int ACE_MSI_PACKAGE = 0x1;
        public const int ACE_SNAPSHOT_PACKAGE = 0x2;
        public const int ACE_OTHER_SETUPS = 0x4;
        public const int ACE_NCP_PACKAGE = 0x8;
        public const int ACE_VIRT_PACKAGE = 0x10;
        public const int ACE_APPV_PACKAGE = 0x20;

        /// <summary>
        /// 0x200 lies above all six package bits (the highest is 0x20), so it can share a mask with
        /// them without overlapping.
        /// </summary>
        public const int ACERULE_SOURCE_TARGET = 0x200;

        public const string WEBSERVICE_CATALOG_CONNECTION_ENTRY_NAME = "WebServiceCatalog";

        public const string STR_TreeView = "TreeView";
        public const string STR_Optimize = "Optimize";
        public const string STR_ShowTimeStamps = "ShowTimeStamps";
        public const string STR_MaxPagesToCrawl = "MaxPagesToCrawl";
        public const string STR_OverwriteMST = "OverwriteMST";

        public const string WELROTEC_BUS_NAMED_CONNECTION = "WelrotecBUS";
        public const string STR_HostProcess = "AdminStudioHost";

        /// <summary>
        /// Closing and opening square brackets; together they wrap a name as "[" + name + "]".
        /// </summary>
        public const string STR_TOKEN_END = "]";
        public const string STR_TOKEN_START = "[";

        public const string ANDROID_RISK_ASSESSMENT = "Android Mobile Risk Assessment";
        public const string APPLE_RISK_ASSESSMENT = "Apple Mobile Risk Assessment";
        public const string WINDOWS_RISK_ASSESSMENT = "Windows Mobile Risk Assessment";
        public const string ANDROID_MOBILE_TEST = "Android Mobile Tests";
        public const string WINDOWS_MOBILE_TEST = "Windows Mobile Tests";
        /// <summary>
        /// This value says iOS rather than Apple, unlike APPLE_RISK_ASSESSMENT, so match on the
        /// value and not on the naming pattern.
        /// </summary>
        public const string APPLE_MOBILE_TEST = "iOS Mobile Tests";

        public const string CLASS_NAME = "ClassName";
        public const string PROPERTY_NAME = "PropertyName";

        public const string APPX_MOBILE_TYPE = "IsMobileApp";
        public const string APPX_DESKTOP_TYPE = "IsDesktopApp";

        // Global constants for installer types in .NET code.
        public const string WiseScriptInstaller = "WiseScript Installer";
        /// <summary>
        /// Advanced and Legacy are the only names here without Installer, but their values still
        /// end in Installer.
        /// </summary>
        public const string InnoSetupInstaller = "Inno Setup Installer";
        public const string NullsoftInstaller = "Nullsoft Installer";
        public const string WiXBurnInstaller = "WiX Burn Installer";
        public const string Advanced = "Advanced Installer";
        public const string Legacy = "Legacy Installer";
        public const string InstallShieldInstaller = "InstallShield Installer";
        public const string SuiteInstallShieldInstaller = "InstallShield Suite Installer";
        public const string InstallScriptInstaller = "InstallScript Installer";
        public const string InstallAnywhereInstaller = "InstallAnywhere Installer";

        public const string PACKAGE_FEED_SYNC_INTERVAL = "PackageFeedSyncInterval";

        public static class PackageFeedConstant
        {
            public const string COMMANDLINE = "PackageFeedCommandline";
            public const string ID = "PackageFeedId";
            public const string AUTH_REQUIRED = "PackageFeedAuthRequired";
            public const string TARGET_PACKAGE_FOLDER = "PackageFeedTargetPackageFolder";
            public const string FILE_NAME = "PackageFeedFileName";
            public const string FILE_VERSION = "PackageFeedFileVersion";
            public const string INSTALLATION_PATH = "PackageFeedInstallationPath";
            public const string PLATFORM = "PackageFeedPlatform";
            public const string PACKAGE_FEED_TOKEN = "Package Feed Token";
            public const string PACKAGE_FEED_URI = "Package Feed URI";
            public const string EVALUATION_PARAMETER_FOR_PACKAGEFEED_API = "eval";
            /// <summary>
            /// Four-digit year and a 24-hour clock (HH), so 2:05 pm is written 14:05:00. Exact
            /// parsing needs this same pattern.
            /// </summary>
            public const string DATE_FORMAT = @"yyyy-MM-dd HH:mm:ss";
            public const string PACKAGE_FEED_LAST_SYNC_DATE = "Package Feed Last Sync Date";
            public const int DOWNLOAD_COMPLETE_PERCENTAGE = 100;
            public const string NODE_PACKAGE_FEED_OPTIONS = "NodePackageFeedOptions";
            public const string PACKAGE_FEED_MODULE = "Package Feed Module";
        }
        public static class PackageFeedOptionConstants
        {
            //Package Feed Option Constants
            public const string PACKAGE_FEED_DOWNLOAD_PATH = "PackageFeedDownloadPath";
            public const string WINDOWS_AUTHENTICATION = "WindowsAuthentication";
            public const string USER_NAME = "UserName";
            public const string PASSWORD = "Password";
        }

        public static class WrapperConstant
        {
            /// <summary>
            /// A normal string literal, so each doubled backslash is one backslash at runtime. The
            /// path is relative and has to be combined with a base folder.
            /// </summary>
            public const string WISE_SCRIPT_PACKAGE_EDITTOR = "WiseScript Package Editor\\WiseScript Package Editor\\WISE32.exe";
            public const string WISE_SCRIPT_INSTALL_TEMPLATE = "WiseScriptInstallTemplate.wse";
            public const string WISE_SCRIPT_UNINSTALL_TEMPLATE = "WiseScriptUnInstallTemplate.wse";
            /// <summary>
            /// Matches a space only when an even number of double quotes lie both before it and
            /// after it, so splitting on it breaks a command line at spaces outside quoted
            /// sections. Example: setup.exe /s "C:\My Dir" splits into setup.exe, /s and "C:\My
            /// Dir".
            /// </summary>
            public const string REGEXSPLIT = "(?<=^[^\"]*(?:\"[^\"]*\"[^\"]*)*) (?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)";
            /// <summary>
            /// These brace tokens, like TITLE below, are plain text with no numeric index. A string
            /// containing them makes string.Format throw FormatException, so they are substituted
            /// by text replacement.
            /// </summary>
            public const string INSTALL_COMMAND = "{InstallPackage}";
            public const string EXECUTE_COMMAND = "{ExecutePackage}";
            public const string UNINSTALL_COMMAND = "{UninstallPackage}";
            public const string EXECUTE_UNINSTALL_COMMAND = "{ExecuteUninstallPackage}";
            public const string EXECUTE_PROGRAM = "Execute";
            public const string INSTALL_FILE = "Install File";
            public const string SOURCE = "Source";
            public const string DESTINATION = "Destination";
            public const string PATHNAME = "Pathname";
            public const string COMMANDLINE = "Command Line";
            /// <summary>
            /// TEMP and SYSTEM32 end in a backslash, so a file name can be appended directly.
            /// Example: TEMP + "setup.exe" gives %TEMP%\setup.exe.
            /// </summary>
            public const string TEMP = @"%TEMP%\";
            public const string INSTALL_COMMAND_LINE = "InstallCommandLine";
            public const string UNINSTALL_COMMAND_LINE = "UninstallCommandLine";
            public const string SYSTEM32 = @"%SYS32%\";
            /// <summary>
            /// One value has the .exe extension and one does not, so a comparison against one does
            /// not match the other.
            /// </summary>
            public const string MSIEXEC = @"msiexec.exe";
            public const string MSIEXECUTABLE = @"msiexec";
            public const string ITEM = @"item:";
            public const string FLAGS = @"Flags=0000000010000010";
            public const string END = "end";
            public const string TITLE = @"{Title}";
        }

        public const string APP_COMPAT_CAPTION = "Operating System Compatibility";
        public const string BROWSER_COMPAT_CAPTION = "Browser Compatibility";
        public const string REMOTE_APP_COMPAT_CAPTION = "Remote Application Publishing Compatibility";
        public const string APP_VIRT_COMPAT_CAPTION = "Application Virtualization Compatibility";
        public const string APP_CONFLICTS_CAPTION = "Application Conflicts";
        public const string RISK_ASSESSMENT_CAPTION = "Risk Assessment";
        public const string PACKAGE_QUALITY_CAPTION = "Best Practices";
        public const string MSIX_CONVERSION_COMPAT_CAPTION = "MSIX Conversion Compatibility";
    }

    /// <summary>
    /// The Description text can differ from the member name; for example, FileVersion carries "File
    /// Version" and SHA1Hash carries "SHA-1 Hash".
    /// </summary>
    public enum CustomRequirementDefinition
    {
        [System.ComponentModel.Description("Size")]
        Size,
        [System.ComponentModel.Description("File Version")]
        FileVersion,
        [System.ComponentModel.Description("Date Created")]
        DateCreated,
        [System.ComponentModel.Description("Date Modified")]
        DateModified,
        [System.ComponentModel.Description("Company")]
        Company,
        [System.ComponentModel.Description("Product Name")]
        ProductName,
        [System.ComponentModel.Description("SHA-1 Hash")]
        SHA1Hash,
        [System.ComponentModel.Description("Permissions")]
        Permissions,
        [System.ComponentModel.Description("Attributes")]
        Attributes,
    }

    /// <summary>
    /// Has the same nine members in the same order as CustomRequirementDefinition (Version in place
    /// of FileVersion), so the numbers 0 to 8 line up between the two enums.
    /// </summary>
    public enum CustomRequirementProperty
    {
        Size,
        Version,
        DateCreated,
        DateModified,
        Company,
        ProductName,
        SHA1Hash,
        Permissions,
        Attributes
    }

    /// <summary>
    /// String is 0 and is the default.
    /// </summary>
    public enum DataType
    {
        String,
        DateAndTime,
        Integer,
        FloatingPoint,
        Version,
        Boolean,
        StringArray,
        IntegerArray
    }

    public enum DeploymentSystemType
    {
        SCCM2012,
        XenApp
    }

    public enum DetectionTypes
    {
        FileSystem,
        Registry,
        WindowsInstaller,
        Script
    }

    /// <summary>
    /// None is 0, so a default value claims no grouping.
    /// </summary>
    public enum DetectionmethodGroupingPossibilities
    {
        None,
        IsAGroup,
        CanFormAGroup,
        CannotFormAGroup
    }

    public enum DeviceType
    {
        Windows
    }

    /// <summary>
    /// The numbers rise as priority falls, so sorting ascending by value puts High first. 0 names
    /// no member.
    /// </summary>
    public enum DistributionPriority
    {
        High = 1,
        Medium = 2,
        Low = 3
    }

    /// <summary>
    /// Has no access modifier, so it is internal and not visible outside this assembly. Up to
    /// effVPE, each member is a single bit.
    /// </summary>
    enum EFlexFeature
    {
        effUnknown = 0x1,
        effASIDE = 0x2,
        effMsi2vp = 0x8,
        effAIW = 0x010,

        effConflictSolver = 0x20,

        effOSSnapshot = 0x0100,

        effNovellDistribution = 0x0400,
        effPatchManager = 0x0800,
        effPatchImpWiz = 0x01000,
        effQualityMonitor = 0x02000,

        effReplicationMgr = 0x00080000,

        effAES = 0x0400000,

        effBatchConvert = 0x1000000,
        effLANDesk = 0x2000000,
        effVPE = 0x4000000,
        /// <summary>
        /// Each of these is effVPE's bit plus a small number in the low bits. Examples:
        /// effCmdLineAAC = 0x4000001, effVirtCatalog = 0x4000003, effPackageFeed = 0x400000E.
        /// </summary>
        effCmdLineAAC = effVPE | 0x1,
        effEnterpriseReports = effVPE | 0x02,
        effVirtCatalog = effVPE | 0x03,
        effAppCompatPro = effVPE | 0x08,
        effAppCompatEntDesktop = effVPE | 0x0a,
        effMobile = effVPE | 0x0C,
        effWebService = effVPE | 0x0D,
        effPackageFeed = effVPE | 0x0E,
    }

    public enum FileAttributeType
    {
        On,
        Off,
        DoNotVerify
    }

    public enum FilePermissionType
    {
        Allow,
        Deny
    }

    public enum FileSystemProperties
    {
        DateCreated,
        DateModified,
        Version,
        SizeInBytes
    }

    public enum FileSystemTypes
    {
        File,
        Folder
    }

    /// <summary>
    /// MSI is 0 and is the default.
    /// </summary>
    public enum InstallerType
    {
        MSI,
        AppV,
        Script,
        Appx,
        Ipa,
        MSIX
    }

    /// <summary>
    /// The Description text differs from some names: System carries "System Drive" and Specific
    /// carries "Specific Drive".
    /// </summary>
    public enum LogicalDrive
    {
        [System.ComponentModel.Description("Any")]
        Any,
        [System.ComponentModel.Description("System Drive")]
        System,
        [System.ComponentModel.Description("Specific Drive")]
        Specific
    }

    /// <summary>
    /// None is the last member, at 13. A default LogicalName is therefore CPUSpeed.
    /// </summary>
    public enum LogicalName
    {
        CPUSpeed,
        FreeDiskSpace,
        NumberOfProcessors,
        OperatingSystem,
        TotalPhysicalMemory,
        PrimaryDevice,
        ActiveDirectorySite,
        ConfigurationManagerSite,
        OrganizationalUnit,
        OperatingSystemLanguage,
        WindowStoreInactive,
        MinimumOSVersion,
        Ownership,
        None,
    }

    /// <summary>
    /// True is 1, Null is 2 and False is 3, so the numbers do not follow bool's false-before-true
    /// order. 0 names no member.
    /// </summary>
    public enum LogonRequirement
    {
        True = 1,
        Null = 2,
        False = 3
    }

    public enum MsiProperties
    {
        UpgradeCode,
        Version,
        ProductCode
    }

    /// <summary>
    /// UNKNOWN is -1 and no member is 0, so default(Operator) names none of them.
    /// </summary>
    public enum Operator
    {
        UNKNOWN = -1,
        AND = 1,
        OR = 2
    }

    /// <summary>
    /// The Description text differs from the names: PowerShellWrapOptions carries "PSWrapper".
    /// </summary>
    public enum OptionType
    {
        [System.ComponentModel.Description("PSWrapper")]
        PowerShellWrapOptions,
        [System.ComponentModel.Description("PackageFeedOptions")]
        PackageFeedOptions
    }

    /// <summary>
    /// Catalog is 0 and is the default.
    /// </summary>
    public enum PackageSource
    {
        Catalog,
        SCCM,
        Published,
        Auto,
    }
}
