/*
 * Groups application manager settings into property bags with no behavior: general display,
 * validation, resolution, duplicate-package, extended attribute, import, rules, history and
 * software repository settings. Bool fields start false, and strings, lists and nested option
 * objects start null, so readers must supply their own defaults. ApplicaitonManagerHistoryOptions
 * nests one ApplicationManagerPackageHistoryOperations per tracked operation.
 * ApplicationManagerImportOptions holds a list of ApplicaitonManagerImportIgonreTable entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AdminStudio.Utilities.Model
{
    /// <summary>
    /// Four display flags plus the SQL server as a single string. No connection string is built
    /// here.
    /// </summary>
    public class ApplicationManagerGeneralOptions
    {
        private bool confirmDragDropOperations;
        private bool displayBrokenMSIMSTLinks;
        private bool displayViewNodesWithData;
        private bool displayRPTReports;
        private string sqlServer;

        public bool ConfirmDragDropOperations { get => confirmDragDropOperations; set => confirmDragDropOperations = value; }
        public bool DisplayBrokenMSIMSTLinks { get => displayBrokenMSIMSTLinks; set => displayBrokenMSIMSTLinks = value; }
        public bool DisplayViewNodesWithData { get => displayViewNodesWithData; set => displayViewNodesWithData = value; }
        public bool DisplayRPTReports { get => displayRPTReports; set => displayRPTReports = value; }
        public string SqlServer { get => sqlServer; set => sqlServer = value; }
    }

    /// <summary>
    /// Warnings and Info flags sit alongside separate validation file and rule strings for MSI and
    /// for MSM. Each pair is stored independently of the other.
    /// </summary>
    public class ApplicationManagerValidateOptions
    {
        private bool warnings;
        private bool info;
        private string cubFile_MSI;
        private string iceRules_MSI;
        private string cubFile_MSM;
        private string iceRules_MSM;

        public bool Warnings { get => warnings; set => warnings = value; }
        public bool Info { get => info; set => info = value; }
        public string CubFile_MSI { get => cubFile_MSI; set => cubFile_MSI = value; }
        public string IceRules_MSI { get => iceRules_MSI; set => iceRules_MSI = value; }
        public string CubFile_MSM { get => cubFile_MSM; set => cubFile_MSM = value; }
        public string IceRules_MSM { get => iceRules_MSM; set => iceRules_MSM = value; }
    }

    /// <summary>
    /// Three independent resolution flags, all false until set.
    /// </summary>
    public class ApplicationManagerResolutionOptions
    {
        private bool performResolutionsAgainstTransformFile;
        private bool previewAndApproveResolutions;
        private bool maximizeUserFlexelibility;

        public bool PerformResolutionsAgainstTransformFile { get => performResolutionsAgainstTransformFile; set => performResolutionsAgainstTransformFile = value; }
        public bool PreviewAndApproveResolutions { get => previewAndApproveResolutions; set => previewAndApproveResolutions = value; }
        public bool MaximizeUserFlexelibility { get => maximizeUserFlexelibility; set => maximizeUserFlexelibility = value; }
    }

    /// <summary>
    /// Seven flags, each named after a package attribute, plus DuplicatePackageNameSyntax as a
    /// free-form string whose syntax nothing here checks.
    /// </summary>
    public class ApplicationManagerDuplicatePackage
    {
        private bool packageCodeProperty;
        private bool productCodeProperty;
        private bool productLanguage;
        private bool productVersion;
        private bool listOfTransformFiles;
        private bool packageGUID;
        private bool versionGuid;
        private string duplicatePackageNameSyntax;

        public bool PackageCodeProperty { get => packageCodeProperty; set => packageCodeProperty = value; }
        public bool ProductCodeProperty { get => productCodeProperty; set => productCodeProperty = value; }
        public bool ProductLanguage { get => productLanguage; set => productLanguage = value; }
        public bool ProductVersion { get => productVersion; set => productVersion = value; }
        public bool ListOfTransformFiles { get => listOfTransformFiles; set => listOfTransformFiles = value; }
        public bool PackageGUID { get => packageGUID; set => packageGUID = value; }
        public bool VersionGuid { get => versionGuid; set => versionGuid = value; }
        public string DuplicatePackageNameSyntax { get => duplicatePackageNameSyntax; set => duplicatePackageNameSyntax = value; }
    }

    /// <summary>
    /// IntegrateWithWFM is a string, not a bool, so its accepted values depend on the code that
    /// reads it.
    /// </summary>
    public class ApplicationManagerExtendedAttributes
    {
        private string extendedAttributeDescFile;
        private string integrateWithWFM;

        public string ExtendedAttributeDescFile { get => extendedAttributeDescFile; set => extendedAttributeDescFile = value; }
        public string IntegrateWithWFM { get => integrateWithWFM; set => integrateWithWFM = value; }
    }

    /// <summary>
    /// Eight import flags plus IgnoreTables, which has no initializer, so code that adds to it must
    /// first assign a list.
    /// </summary>
    public class ApplicationManagerImportOptions
    {
        private bool checkForValidationErrors;
        private bool checkForConflicts;
        private bool automaticallyRunPackageExpert;
        private bool importBinaryData;
        private bool importCustomTables;
        private bool abortOnFatalError;
        private bool extractFileDependencies;
        private bool integrateInstallScriptHeaders;
        /// <summary>
        /// Null until assigned. The setter stores the caller's list reference, not a copy, so later
        /// changes to that list show through IgnoreTables.
        /// </summary>
        private List<ApplicaitonManagerImportIgonreTable> ignoreTables;

        public bool CheckForValidationErrors { get => checkForValidationErrors; set => checkForValidationErrors = value; }
        public bool CheckForConflicts { get => checkForConflicts; set => checkForConflicts = value; }
        public bool AutomaticallyRunPackageExpert { get => automaticallyRunPackageExpert; set => automaticallyRunPackageExpert = value; }
        public bool ImportBinaryData { get => importBinaryData; set => importBinaryData = value; }
        public bool ImportCustomTables { get => importCustomTables; set => importCustomTables = value; }
        public bool AbortOnFatalError { get => abortOnFatalError; set => abortOnFatalError = value; }
        public bool ExtractFileDependencies { get => extractFileDependencies; set => extractFileDependencies = value; }
        public bool IntegrateInstallScriptHeaders { get => integrateInstallScriptHeaders; set => integrateInstallScriptHeaders = value; }
        public List<ApplicaitonManagerImportIgonreTable> IgnoreTables { get => ignoreTables; set => ignoreTables = value; }
    }
    /// <summary>
    /// One table entry with free-text comments. Nothing enforces unique TableName values in the
    /// list.
    /// </summary>
    public class ApplicaitonManagerImportIgonreTable
    {
        private string tableName;
        private string comments;

        public string TableName { get => tableName; set => tableName = value; }
        public string Comments { get => comments; set => comments = value; }
    }

    /// <summary>
    /// Warning, info and conflict-check flags plus CustomACERuleFile as an unchecked string.
    /// </summary>
    public class ApplicationManagerRulesOptions
    {
        private bool warnings;
        private bool info;
        private bool checkConflicts;
        private string customACERuleFile;

        public bool Warnings { get => warnings; set => warnings = value; }
        public bool Info { get => info; set => info = value; }
        public bool CheckConflicts { get => checkConflicts; set => checkConflicts = value; }
        public string CustomACERuleFile { get => customACERuleFile; set => customACERuleFile = value; }
    }

    /// <summary>
    /// MaximumLogPerPackage is a plain int, so zero or negative values are accepted. Each of the
    /// eight operation properties stays null until an ApplicationManagerPackageHistoryOperations is
    /// assigned.
    /// </summary>
    public class ApplicaitonManagerHistoryOptions
    {
        private int maximumLogPerPackage;
        private ApplicationManagerPackageHistoryOperations import;
        private ApplicationManagerPackageHistoryOperations validation;
        private ApplicationManagerPackageHistoryOperations conflictDetection;
        private ApplicationManagerPackageHistoryOperations resolution;
        private ApplicationManagerPackageHistoryOperations extendedAttributeModification;
        private ApplicationManagerPackageHistoryOperations packageDescriptionModification;
        private ApplicationManagerPackageHistoryOperations packageMoveCopy;
        private ApplicationManagerPackageHistoryOperations patchAnanlysis;

        public int MaximumLogPerPackage { get => maximumLogPerPackage; set => maximumLogPerPackage = value; }
        public ApplicationManagerPackageHistoryOperations Import { get => import; set => import = value; }
        public ApplicationManagerPackageHistoryOperations Validation { get => validation; set => validation = value; }
        public ApplicationManagerPackageHistoryOperations ConflictDetection { get => conflictDetection; set => conflictDetection = value; }
        public ApplicationManagerPackageHistoryOperations Resolution { get => resolution; set => resolution = value; }
        public ApplicationManagerPackageHistoryOperations ExtendedAttributeModification { get => extendedAttributeModification; set => extendedAttributeModification = value; }
        public ApplicationManagerPackageHistoryOperations PackageDescriptionModification { get => packageDescriptionModification; set => packageDescriptionModification = value; }
        public ApplicationManagerPackageHistoryOperations PackageMoveCopy { get => packageMoveCopy; set => packageMoveCopy = value; }
        public ApplicationManagerPackageHistoryOperations PatchAnanlysis { get => patchAnanlysis; set => patchAnanlysis = value; }
    }

    /// <summary>
    /// Log and Display are set independently, so an operation can be displayed without being
    /// logged, or the reverse.
    /// </summary>
    public class ApplicationManagerPackageHistoryOperations
    {
        private bool log;
        private bool display;

        public bool Log { get => log; set => log = value; }
        public bool Display { get => display; set => display = value; }
    }

    /// <summary>
    /// Repository switch, location and credentials. Password is kept exactly as assigned, with no
    /// encryption step like the one in AutoImportOption's constructor.
    /// </summary>
    public class ApplicationManagerSoftwareRepository
    {
        private bool enableSoftwareRepository;
        private string repositoryLocation;
        private string loginId;
        private string password;

        public bool EnableSoftwareRepository { get => enableSoftwareRepository; set => enableSoftwareRepository = value; }
        public string RepositoryLocation { get => repositoryLocation; set => repositoryLocation = value; }
        public string LoginId { get => loginId; set => loginId = value; }
        public string Password { get => password; set => password = value; }
    }
}
