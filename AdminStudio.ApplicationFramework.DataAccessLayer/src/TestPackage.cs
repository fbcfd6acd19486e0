/*
 * Loads one catalog package by id through the data layer, works out where its content lives (local
 * file, folder, checked-out copy, extracted temp folder or web URL), and builds the lists of tests
 * to run against it, or in fix mode the fixable failures recorded for it. The constructor runs
 * everything in order: InitializePackage resolves the path, AddWebCredentials may load stored
 * logon data, and InitializeTestData fills the test dictionaries and then decides, per test type,
 * whether a rerun is needed. Callers then read the results through NeedsTesting, the CanBe*
 * predicates and the properties. LoadCustomData and LoadMSICustomData separately rebuild a plugin
 * import catalog from database tables. Dispose can revert a checkout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;
using AdminStudio.Utilities.TestCenter;
using AdminStudio.TestCenter;
using AdminStudio.ApplicationFramework.SharedObjects.Interfaces;
using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;
using AdminStudio.Logger;
using AdminStudio.Utilities.Provider;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
    /// <summary>
    /// Implements ITestable over one catalog package; all loading happens in the constructor, so an
    /// instance is either fully prepared or left uninitialized when construction returns.
    /// </summary>
    public sealed class TestPackage : ITestable, IDisposable
    {
        #region members

        /// <summary>
        /// Holds the missing-path message written by PackagePathExists; IsInitialized reports it
        /// before any other failure text.
        /// </summary>
        string _pathNotExist = string.Empty;

        string _packageCode = string.Empty;
        string _productCode = string.Empty;
        string _packagePath = string.Empty;
        string _displayText = string.Empty;
        string _connectionString = string.Empty;
        string _lastFixTransform = string.Empty;
        /// <summary>
        /// Candidate start pages, tried in this order by DetectStartPage; the first one present in
        /// the folder wins, so "index.htm" beats "default.html" when both exist.
        /// </summary>
        string[] _possibleStartPages = new string[] { "index.htm", "index.html", "welcome.htm", "welcome.html", "default.htm", "default.html", "login.htm", "login.html" };
        string _detectedStartPage = string.Empty;
        List<string> _transforms = new List<string>();
        /// <summary>
        /// Test lists keyed by type; filled by InitializeTestData and its helpers, and in both
        /// modes by BuildAppCompatTestDictionaries. Dictionary.Add throws ArgumentException on a
        /// repeated key, which every filling method catches and logs.
        /// </summary>
        Dictionary<TestType, List<IASTest>> _testsToRun = new Dictionary<TestType, List<IASTest>>();
        /// <summary>
        /// Fixable failures grouped by test type; filled only in fix mode by InitFixableTests.
        /// </summary>
        Dictionary<TestType, List<IASTest>> _testsTofix = new Dictionary<TestType, List<IASTest>>();
        /// <summary>
        /// Test type to rule-set id; written in the same step as _testTypesByRuleId so the two maps
        /// mirror each other.
        /// </summary>
        Dictionary<TestType, int> _ruleIdsByTestType = new Dictionary<TestType, int>();
        Dictionary<int, TestType> _testTypesByRuleId = new Dictionary<int, TestType>();
        /// <summary>
        /// Static lookup from rule-set enum to test type. Only OS or browser categories whose
        /// internal id converts to one of these keys get processed; rsUnknown is a key but maps to
        /// ttUnknown and is then skipped.
        /// </summary>
        static Dictionary<TestCenter.eRuleSet, TestType> _ruleSetTestTypeMapping = new Dictionary<TestCenter.eRuleSet, TestType>()
        {
            { TestCenter.eRuleSet.rsUnknown, TestType.ttUnknown },
            { TestCenter.eRuleSet.rsWindows7_64BitCompatibility, TestType.ttW764 },
            { TestCenter.eRuleSet.rsWindows7SP1, TestType.ttW7SP1 },
            { TestCenter.eRuleSet.rsWindows8ConsumerPreview64Compatibility, TestType.ttW8 },
            { TestCenter.eRuleSet.rsWindows8R1_64BitCompatibility, TestType.ttW864 },
            { TestCenter.eRuleSet.rsWindows10, TestType.ttW10 },
            { TestCenter.eRuleSet.rsWindowsVista, TestType.ttVista },
            { TestCenter.eRuleSet.rsWindowsServer2008, TestType.ttW2K8 },
            { TestCenter.eRuleSet.rsDesktopUpgradeAssessment, TestType.ttDesktopUpgradeAssessment },
            { TestCenter.eRuleSet.rsPackageOSCompatibility, TestType.ttOSCompatibility },
            { TestCenter.eRuleSet.rsWindowsServer2008R2Compatibility, TestType.ttWR2 },
            { TestCenter.eRuleSet.rsWindowsServer2012R2, TestType.ttW2K12 },
            { TestCenter.eRuleSet.rsWindowsServer2016, TestType.ttW2K16 },
            { TestCenter.eRuleSet.rsWindows101703_32BitCompatibility, TestType.ttW170332 },
            { TestCenter.eRuleSet.rsWindows101703_64BitCompatibility, TestType.ttW170364 },
            { TestCenter.eRuleSet.rsWindows101709_32BitCompatibility, TestType.ttW170932 },
            { TestCenter.eRuleSet.rsWindows101709_64BitCompatibility, TestType.ttW170964 },
            { TestCenter.eRuleSet.rsWindows101803_32BitCompatibility, TestType.ttW180332 },
            { TestCenter.eRuleSet.rsWindows101803_64BitCompatibility, TestType.ttW180364 },
            { TestCenter.eRuleSet.rsWindows101809_32BitCompatibility, TestType.ttW180932 },
            { TestCenter.eRuleSet.rsWindows101809_64BitCompatibility, TestType.ttW180964 },
            { TestCenter.eRuleSet.rsWindows101903_32BitCompatibility, TestType.ttW190332 },
            { TestCenter.eRuleSet.rsWindows101903_64BitCompatibility, TestType.ttW190364 },
            { TestCenter.eRuleSet.rsWindowsInternetExplorer8Compatibility, TestType.ttIE8 },
            { TestCenter.eRuleSet.rsWindowsInternetExplorer9Compatibility, TestType.ttIE9 },
            { TestCenter.eRuleSet.rsWindowsInternetExplorer10ConsumerPreview, TestType.ttIE10 },
            { TestCenter.eRuleSet.rsWindowsInternetExplorer11, TestType.ttIE11 },
            { TestCenter.eRuleSet.rsWindowsEdge, TestType.ttEdge },
            { TestCenter.eRuleSet.rsChrome, TestType.ttChrome },
            { TestCenter.eRuleSet.rsFirefox, TestType.ttFirefox },
            { TestCenter.eRuleSet.rsSafari, TestType.ttSafari },
            { TestCenter.eRuleSet.rsOpera, TestType.ttOpera },
            { TestCenter.eRuleSet.rsOpenRegistryGlobal, TestType.ttOpenRegistry },
            { TestCenter.eRuleSet.rsOpenRegistryUser, TestType.ttOpenRegistryUser },
            { TestCenter.eRuleSet.rsOpenFileExtensionsWUserShellApi, TestType.ttOEFE },
            { TestCenter.eRuleSet.rsOpenOSReferences, TestType.ttOpenOSReferences },
            { TestCenter.eRuleSet.rsExternalTools, TestType.ttExternalTools },
            { TestCenter.eRuleSet.rsOpenDriverLoaderFolderBasedApi, TestType.ttOpenDriverLoaderFolderBased },
            { TestCenter.eRuleSet.rsOpenDriverLoaderPublicApi, TestType.ttOpenDriverLoaderPublicApi },
            { TestCenter.eRuleSet.rsWindowsServer2012Deployability, TestType.ttW2K12ADDeployability },
            { TestCenter.eRuleSet.rsWindows10Deployability, TestType.ttW10ADDeployability },
        };

        int _packageId;
        /// <summary>
        /// Parent package id, -1 by default; code treats any value above zero as having a parent.
        /// </summary>
        int _parentPackageId;
        ASCMPackage _package;
        ITestEngineDataLayer _dataLayer;
        PluginInfo.IImportData _customData;
        PackageType _packageType;
        /// <summary>
        /// Folder with extracted content, used for the package path when the catalog path does not
        /// exist but a parent id is set.
        /// </summary>
        ASTempDirectory _tempDir;
        /// <summary>
        /// Fix mode: load fixable failures instead of the full test lists, and force retesting in
        /// PopulateTestOptimizationData.
        /// </summary>
        bool _isFixPackage;
        string _user;
        string _domain;
        string _password;
        
        /// <summary>
        /// Only loaded in fix mode, together with _lastFixTransform through an out parameter.
        /// </summary>
        LastFixState _lastFixState;
        string _vdaTestUrl = string.Empty;

        string _vdaUserName = string.Empty;
        string _vdaPassword = string.Empty;

        /// <summary>
        /// Per-type rerun decision written by PopulateTestOptimizationData; NeedsTesting treats a
        /// type missing here as needing a run.
        /// </summary>
        Dictionary<TestType, bool> _testingRequiredByType = new Dictionary<TestType, bool>();

        /// <summary>
        /// Starts true and becomes false only when a repository package has no local checkout path.
        /// </summary>
        bool _packageCheckedOut = true;

        const string FILENOTCHECKEDOUT = "The package was not checked out from the repository";

        #endregion

        #region constructor

        ///<summary>
        ///target constructor
        ///</summary>
        public TestPackage(int packageId, ITestEngineDataLayer dataLayer, bool fixOnly = false, int parentPackageID = -1, ASTempDirectory path = null)
        {
            // These fields must be set before InitializePackage, which reads the data layer, the
            // id and, through ParentUniqueId, the parent id.
            _dataLayer = dataLayer;
            _packageId = packageId;
            _parentPackageId = parentPackageID;
            _isFixPackage = fixOnly;
            _tempDir = path;

            // InitializePackage throws ArgumentException when the id is not in the catalog, so
            // construction fails; a false return means no usable path was found, and the instance
            // stays uninitialized with no tests loaded.
            if (InitializePackage(path))
            {

                // Web credentials are read only for web application packages and only when the
                // license includes web compatibility testing.
                if (_packageType == PackageType.eptWebApp && AdminStudioLicense.HasWebCompatibilityTesting())
                    AddWebCredentials();


                InitializeTestData();
                // Set last, after the test data exists, so IsInitialized returns true only for a
                // fully built instance.
                _initialized = true;
            }
            else
            {
                Logging.logger.InfoFormat("Package {0} failed to initialize for testing", _package.DisplayedProductName);
            }
        }

        /// <summary>
        /// Rebuilds CustomData, then adds each existing table named either in the package's
        /// ASCMCustomTableLog data entries or in the caller's list. A null list counts as empty.
        /// Names are deduplicated ignoring case, each is checked for existence with an OBJECT_ID
        /// query, and tables that load no data are skipped.
        /// </summary>
        public void LoadCustomData(List<string> customTables)
        {
            if (customTables == null)
                customTables = new List<string>();
            CreateCustomData();

            // Deferred query; it is evaluated inside the unit of work below.
            var packageDataTables = _package.ASCMPackageDatas.Where(data => data.StorageName == "ASCMCustomTableLog").Select(table => table.EntityValue);
            _dataLayer.Execute(delegate (UnitOfWork session)
            {
                // Example: the package log names "Foo" and the caller passes "foo" and "Bar";
                // Distinct keeps "Foo" and "Bar", each gets one existence query, and only names
                // for which the query returns 1 are loaded.
                foreach (var customTable in packageDataTables.Concat(customTables).Distinct(StringComparer.OrdinalIgnoreCase).Where(t => (int)session.ExecuteScalar(String.Format("IF OBJECT_ID('{0}', 'U') IS NOT NULL SELECT 1 AS result ELSE SELECT 0 AS result;", EscapeSqlLiteral(t))) == 1))
                {
                    // Differs from the MSI variant only in the final argument and in the HasData
                    // check that follows.
                    var loadCustomTable = new LoadDatabaseTable(session, customTable, _package, null, null, false);
                    if (loadCustomTable.HasData)
                        ImportDataExtension.AddToCatalog(CustomData, loadCustomTable.Storage);
                }
                // Reports success to Execute no matter how many tables were loaded.
                return true;
            });
        }

        /// <summary>
        /// Replaces CustomData with a new import object that copies the package's metadata; support
        /// files list transforms first, then patches.
        /// </summary>
        void CreateCustomData()
        {
            CustomData = new PluginInfo.PluginImport(_package.GetPackagePath(), false)
            {
                Comments = _package.Comments,
                DisplayedProductName = _package.DisplayedProductName,
                ImportDate = _package.ImportDate,
                Manufacturer = _package.Manufacturer,
                OriginalMSIFileName = _package.OriginalMsiFileName,
                OriginalPackageLocation = _package.OriginalPackageLocation,
                PackageCode = _package.PackageCode,
                PkgType = (int)_package.PkgType,
                PluginID = Guid.Empty,
                ProductCode = _package.ProductCode,
                ProductLanguage = _package.ProductLanguage,
                ProductName = _package.ProductName,
                ProductVersion = _package.ProductVersion,
                UpgradeCode = _package.UpgradeCode
            };
            CustomData.SupportFiles.AddRange(_package.TransformFilePaths);
            CustomData.SupportFiles.AddRange(_package.PatchFilePaths);
        }

        /// <summary>
        /// Unlike LoadCustomData, uses only the caller's table names, needs a non-null list (it is
        /// not replaced with an empty one here), and adds each existing table's storage without
        /// checking HasData.
        /// </summary>
        public void LoadMSICustomData(List<string> customTables)
        {
            CreateCustomData();

            var packageDataTables = _package.ASCMPackageDatas.Select(table => table.EntityValue);
            
            _dataLayer.Execute(delegate (UnitOfWork session)
            {
                foreach (var customTable in customTables.Distinct(StringComparer.OrdinalIgnoreCase).Where(t => (int)session.ExecuteScalar(String.Format("IF OBJECT_ID('{0}', 'U') IS NOT NULL SELECT 1 AS result ELSE SELECT 0 AS result;", EscapeSqlLiteral(t))) == 1))
                {
                    var loadCustomTable = new LoadDatabaseTable(session, customTable, _package, null, null, true);
                    ImportDataExtension.AddToCatalog(CustomData, loadCustomTable.Storage);
                }
                return true;
            });
        }

        /// <summary>
        /// Doubles single quotes so the name stays inside the quoted SQL literal, e.g. O'Brien
        /// becomes O''Brien; null passes through unchanged.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Resolves the package path in this order: repository checkout, then the catalog path; if
        /// that path does not exist, falls back to the extracted folder when a parent id is set,
        /// otherwise reports failure.
        /// </summary>
        private bool InitializePackage(ASTempDirectory extractedPath)
        {
            _package = _dataLayer.GetPackage(_packageId);
            if (_package == null)
            {
                throw new ArgumentException(string.Format("Could not find Package with id ['{0}'] in the specified Applicaiton Catalog.  Make sure the package exists in the Application Catalog, and correct PackageId is provided.", _packageId));
            }

            // Caches identity fields so later property reads and the CanBe* checks do not go back
            // to the package object.
            _packageType = _package.Flags;
            _displayText = _package.DisplayedProductName;
            _packageCode = _package.PackageCode;
            _productCode = _package.ProductCode;
            _tempDir = extractedPath;

            string packagePath;
            // For repository packages the path is the checkout folder joined with the original MSI
            // file name; with no checkout path the bare file name is kept and the package is
            // flagged as not checked out.
            if (_package.InSoftwareRepository)
            {
                packagePath = _package.OriginalMsiFileName;
                string checkOutPath = _package.GetLocalCheckedoutPath();
                if (!String.IsNullOrEmpty(checkOutPath))
                    packagePath = System.IO.Path.Combine(checkOutPath, packagePath);
                else
                    _packageCheckedOut = false;
            }
            else
            {
                packagePath = _package.GetPackagePath();
            }

            // An existing path takes the package's transform list as is; the parent branch builds
            // transform paths from the extracted folder instead.
            if (PackagePathExists(packagePath))
            {
                _packagePath = packagePath;
                _transforms = _package.TransformFilePaths;
            }
            else if (ParentUniqueId > 0)
            {
                ValidateAndSetPackagePath(extractedPath);
                foreach (string transform in _package.TransformFilePaths)
                {
                    _transforms.Add(extractedPath + transform);
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Points the package path at the original MSI file name inside the extracted folder,
        /// searching subfolders when it is not directly there. Returns true in every case, even
        /// when the search finds nothing and the joined path is left as it is.
        /// </summary>
        private bool ValidateAndSetPackagePath(ASTempDirectory extractedPath)
        {
            _packagePath = System.IO.Path.Combine(extractedPath, _package.OriginalMsiFileName);
            _tempDir = extractedPath;
            //when a package is managed package, we don't extract the admin image to IS app catalog, but save the local package content to a checked out folder
            //so we need to change the package path accordingly
            if (!System.IO.File.Exists(_packagePath))
            {
                // The file name acts as the search pattern; the first match in the returned order
                // is used.
                var fileCollection = Directory.GetFiles(extractedPath, _package.OriginalMsiFileName, SearchOption.AllDirectories);
                if (fileCollection.Count() > 0)
                { _packagePath = fileCollection[0]; }
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Fills the test dictionaries for normal or fix mode, reads the VDA settings, and only
        /// then computes rerun flags, because GenerateSignature reads the finished lists for each
        /// type.
        /// </summary>
        private void InitializeTestData()
        {
            if (!_isFixPackage)
            {
                // These tests we might frequently need to reference.
                var issueTotal = _dataLayer.GetAllTestsByType(TestType.ttIssueSummary, true);
                // Fetched before the try block, so a failure from these calls is not handled by
                // its ArgumentException catch.
                var adTest = _dataLayer.GetAllTestsByType(TestType.ttADDeployability, true);
                var vActiveTests = _dataLayer.GetAllTestsByType(TestType.ttVirtualizationActive, true);
                var w2012ADTests = _dataLayer.GetAllTestsByType(TestType.ttW2K12ActiveDirectory, true);
                var w2016Tests = _dataLayer.GetAllTestsByType(TestType.ttW2K16ActiveDirectory, true);

                // A repeated key here throws and skips the remaining Adds in this block, including
                // AddMacOSXTests; the Init helpers after the catch still run.
                try
                {
                    _testsToRun.Add(TestType.ttMSIValidation, _dataLayer.GetAllTestsByType(TestType.ttMSIValidation, true));
                    _testsToRun.Add(TestType.ttACE_Custom, _dataLayer.GetAllTestsByType(TestType.ttACE_Custom, true));
                    _testsToRun.Add(TestType.ttADVisibility, _dataLayer.GetAllTestsByType(TestType.ttADVisibility, true));
                    _testsToRun.Add(TestType.ttADUpgradeDetection, _dataLayer.GetAllTestsByType(TestType.ttADUpgradeDetection, true));
                    _testsToRun.Add(TestType.ttOSD, _dataLayer.GetAllTestsByType(TestType.ttOSD, true));
                    _testsToRun.Add(TestType.ttPatchValidation, _dataLayer.GetAllTestsByType(TestType.ttPatchValidation, true));

                    // Reuse the collection instead of calling the SP again.
                    _testsToRun.Add(TestType.ttIssueSummary, issueTotal);
                    _testsToRun.Add(TestType.ttADDeployability, adTest);
                    _testsToRun.Add(TestType.ttVirtualizationActive, vActiveTests);
                    _testsToRun.Add(TestType.ttW2K12ActiveDirectory, w2012ADTests);
                    _testsToRun.Add(TestType.ttW2K16ActiveDirectory, w2016Tests);
                    _testsToRun.Add(TestType.ttAdvertisementValidation, _dataLayer.GetAllTestsByType(TestType.ttAdvertisementValidation, true));
                    _testsToRun.Add(TestType.ttQualityAssuranceChecks, _dataLayer.GetAllTestsByType(TestType.ttQualityAssuranceChecks, true));
                    _testsToRun.Add(TestType.ttMSIPackageHealthCheck, _dataLayer.GetAllTestsByType(TestType.ttMSIPackageHealthCheck, true));
                    AddMacOSXTests();

                }
                catch (ArgumentException ex)
                {
                    AdminStudio.Logger.Logging.logger.Error(ex.Message);
                }

                // Each of these helpers catches its own ArgumentException, so one failing type
                // does not stop the others.
                InitOSCompatTestList();
                InitVDATest();
                InitMobileBestPractices();
                InitMobileRiskAssessment();
            }
            else
            {
                // In fix mode _testsToRun holds only the OS compatibility types that
                // InitFixableTests registers, so rerun flags are computed just for those.
                _lastFixState = _dataLayer.GetLastFixState(_packageId, out _lastFixTransform);
                InitFixableTests();
            }

            // Runs in both modes; besides returning the URL it sets the FSG flag and the VDA
            // credentials.
            _vdaTestUrl = GetVDAUrl();


            foreach (var type in _testsToRun.Keys)
            {
                PopulateTestOptimizationData(type);
            }
        }

        private void AddMacOSXTests()
        {
            _testsToRun.Add(TestType.ttMacOSXProperties, _dataLayer.GetAllTestsByType(TestType.ttMacOSXProperties, true));
            _testsToRun.Add(TestType.ttMacOSXSparseness, _dataLayer.GetAllTestsByType(TestType.ttMacOSXSparseness, true));
            _testsToRun.Add(TestType.ttMacOSXSandbox, _dataLayer.GetAllTestsByType(TestType.ttMacOSXSandbox, true));
            _testsToRun.Add(TestType.ttMacOSXRemoteTarget, _dataLayer.GetAllTestsByType(TestType.ttMacOSXRemoteTarget, true));
        }

        /// <summary>
        /// Groups fixable failures by test type, creating each list the first time its type
        /// appears. The lookup uses the parent id when one was given, otherwise the package's own
        /// id.
        /// </summary>
        private void InitFixableTests()
        {
            foreach (ASTest expectedFailure in _dataLayer.GetFixableAppCompatFailures(_parentPackageId == -1 ? _packageId : _parentPackageId, true))
            {
                try
                {
                    if (!_testsTofix.ContainsKey(expectedFailure.TestType))
                        _testsTofix.Add(expectedFailure.TestType, new List<IASTest>());

                    _testsTofix[expectedFailure.TestType].Add(expectedFailure);
                }
                catch (ArgumentException ex)
                {
                    AdminStudio.Logger.Logging.logger.Error(ex.Message);
                }
            }

            // Also registers the OS compatibility test types and rule-id maps in fix mode; the
            // browser set is not loaded here.
            var appCompatTestSet = _dataLayer.GetTestSetByName("Operating System Compatibility");
            if (appCompatTestSet != null)
            {
                BuildAppCompatTestDictionaries(appCompatTestSet);
            }
        }

        /// <summary>
        /// Queues VDA tests; whether they run still depends on callers and the VDA URL that
        /// GetVDAUrl sets.
        /// </summary>
        private void InitVDATest()
        {
            try
            {
                _testsToRun.Add(TestType.ttVDA, _dataLayer.GetAllTestsByType(TestType.ttVDA, true));
            }
            catch (ArgumentException ex)
            {
                AdminStudio.Logger.Logging.logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Registers both OS and browser compatibility sets; a category in both would be added
        /// twice, and the second add is caught and logged in BuildAppCompatTestDictionaries.
        /// </summary>
        private void InitOSCompatTestList()
        {
            var appCompatTestSet = _dataLayer.GetTestSetByName("Operating System Compatibility");
            if (appCompatTestSet != null)
                BuildAppCompatTestDictionaries(appCompatTestSet);

            var browserCompatSet = _dataLayer.GetTestSetByName("Browser Compatibility");
            if (browserCompatSet != null)
                BuildAppCompatTestDictionaries(browserCompatSet);
        }

        private void InitMobileBestPractices()
        {
            try
            {
                _testsToRun.Add(TestType.ttMobileBestPractices, _dataLayer.GetAllTestsByType(TestType.ttMobileBestPractices, true));
            }
            catch (ArgumentException ex)
            {
                AdminStudio.Logger.Logging.logger.Error(ex.Message);
            }
        }

        private void InitMobileRiskAssessment()
        {
            try
            {
                _testsToRun.Add(TestType.ttMobileRiskAssessment, _dataLayer.GetAllTestsByType(TestType.ttMobileRiskAssessment, true));
                _testsToRun.Add(TestType.ttIOS11, _dataLayer.GetAllTestsByType(TestType.ttIOS11, true));
                _testsToRun.Add(TestType.ttIOS12, _dataLayer.GetAllTestsByType(TestType.ttIOS12, true));
            }
            catch (ArgumentException ex)
            {
                AdminStudio.Logger.Logging.logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// For each category of the set whose internal id maps to a known rule set, queues that
        /// type's tests and records the type/id pair in both rule maps. A non-numeric internal id
        /// makes Convert.ToInt32 throw in the Where filter, which is outside the try and so
        /// propagates.
        /// </summary>
        private void BuildAppCompatTestDictionaries(ASTestSet testSet)
        {
            foreach (ASTestCategory testCategory in testSet.ASTestCategories.Where(c => RuleSetMappingContainsKey(c.CategoryInternalId)))
            {
                int rulesetId = Convert.ToInt32(testCategory.CategoryInternalId);
                try
                {
                    TestType rulesetTestType = _ruleSetTestTypeMapping[(TestCenter.eRuleSet)(rulesetId)];
                    // rsUnknown maps to ttUnknown and is skipped, so it never gets a test list.
                    if (rulesetTestType == TestType.ttUnknown)
                        continue;

                    // _testsToRun is added to first, so a type already queued throws before either
                    // rule-id map is touched.
                    _testsToRun.Add(rulesetTestType, _dataLayer.GetAllTestsByType(rulesetTestType, true));
                    _ruleIdsByTestType.Add(rulesetTestType, rulesetId);
                    _testTypesByRuleId.Add(rulesetId, rulesetTestType);
                }
                catch (ArgumentException ex)
                {
                    AdminStudio.Logger.Logging.logger.Error(string.Format("{0} - ID={1}", ex.Message, rulesetId));
                }
                catch (Exception ex)
                {
                    // Catches anything else, for example a failure from the data layer, and logs
                    // the rule set with its message.
                    AdminStudio.Logger.Logging.logger.Error(string.Format("InternalId - eRuleSet Mapping failed: {0} {1}", ex.Message, (TestCenter.eRuleSet)(rulesetId)));
                }
            }
        }

        /// <summary>
        /// Casting any int to the enum succeeds, so an id outside the enum simply misses the key
        /// and returns false.
        /// </summary>
        private static bool RuleSetMappingContainsKey(string categoryInternalId)
        {
            return _ruleSetTestTypeMapping.ContainsKey((TestCenter.eRuleSet)Convert.ToInt32(categoryInternalId));
        }

        /// <summary>
        /// Accepts a file URI naming an existing file or folder (and sets the start page), or an
        /// http/https URL without contacting it; anything else returns false. A relative path gives
        /// a relative Uri whose Scheme throws InvalidOperationException; a failed TryCreate leaves
        /// uri null. Both are caught, and the check falls through to the URL test, so
        /// "app\setup.msi" returns false.
        /// </summary>
        private bool PackagePathExists(string path)
        {
            Uri uri = null;
            Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out uri);
            try
            {
                if (uri.Scheme == Uri.UriSchemeFile)
                {
                    //we need to make sure the path exists here, especially for QLM cases, pkg path to which doesn't exist
                    //to cause error in subsequent test runs.
                    if (!File.Exists(path) && !Directory.Exists(path))
                    {
                        AdminStudio.Logger.Logging.logger.InfoFormat("The file path {0} for the package {1} does not exist", path, _package.DisplayedProductName);
                        // Kept for IsInitialized so the caller gets the reason as well as the
                        // false result.
                        _pathNotExist = String.Format("The file path {0} for the package {1} does not exist", path, _package.DisplayedProductName);
                        return false;
                    }

                    // A folder gets a start page from the candidate list; a single file is its own
                    // start page.
                    if ((File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        DetectStartPage(path);
                    }
                    else
                    {
                        _detectedStartPage = path;
                    }

                    return true;
                }
            }
            catch (Exception)
            {
                //pass the aboslute path  forward here.
            }
            //check if the path is a url
            if (path.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase) || path.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase))
            {
                try
                {
                    if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                        return true;
                }
                catch (Exception)
                {
                    //fall throughend of the function
                }
            }

            return false;
        }

        /// <summary>
        /// Leaves _detectedStartPage empty when no candidate file exists in the folder.
        /// </summary>
        private void DetectStartPage(string Folder)
        {
            foreach (var fileName in _possibleStartPages)
            {
                if (File.Exists(System.IO.Path.Combine(Folder, fileName)))
                {
                    _detectedStartPage = System.IO.Path.Combine(Folder, fileName);
                    return;
                }
            }
        }

        bool _initialized;

        /// <summary>
        /// The message and the return value are worked out separately: a missing-path message comes
        /// first, then the not-checked-out text for repository packages, otherwise an empty string.
        /// </summary>
        public bool IsInitialized(out string failureMessage)
        {
            if (!string.IsNullOrEmpty(_pathNotExist))
            {
                failureMessage = _pathNotExist;
            }
            else if (_package.InSoftwareRepository && !_packageCheckedOut)
            {
                failureMessage = FILENOTCHECKEDOUT;
            }
            else
            {
                failureMessage = string.Empty;
            }

            return _initialized;
        }

        #region Security Tests

        /// <summary>
        /// Reads the first row of the first result set as domain, user and encrypted password,
        /// decrypting the password through GeneralUtilities. Any exception is logged by stack trace
        /// and the fields stay null. The delegate's result says whether a result set came back, not
        /// whether a row was read.
        /// </summary>
        private void AddWebCredentials()
        {
            string sSQL = @"SELECT DomainName,UserName,Password FROM cstblPackageWebCredentials Where PkgRowID_=" + _packageId;
            
            _dataLayer.Execute(delegate (UnitOfWork uow)
            {
                SelectedData dsQry = null;

                try
                {
                    dsQry = uow.ExecuteQuery(sSQL);
                    if (dsQry != null && dsQry.ResultSet.Length > 0)
                    {
                        SelectStatementResult rdSet = dsQry.ResultSet[0];
                        if (rdSet.Rows.Length > 0)
                        {
                            SelectStatementResultRow rd = rdSet.Rows[0];

                            _domain = rd.Values[0].ToString();
                            _user = rd.Values[1].ToString();
                            GeneralUtilities GU = new GeneralUtilities("");
                            _password = GU.DecryptString(rd.Values[2].ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    AdminStudio.Logger.Logging.logger.Error(ex.StackTrace);

                }

                return (dsQry != null && dsQry.ResultSet.Length > 0);
            });
        }

        /// <summary>
        /// Filled by GetVDAUrl only when VDA is registered; otherwise empty.
        /// </summary>
        public string VDAUsername
        {
            get { return _vdaUserName; }
        }

        public string VDAPassword
        {
            get { return _vdaPassword; }
        }

        /// <summary>
        /// Sets the FSG flag when FSG is configured, and stores the VDA credentials and returns the
        /// URL only when VDA is also registered; every other case returns an empty string and
        /// leaves the credential fields at their defaults.
        /// </summary>
        private string GetVDAUrl()
        {
            string vdaUrl = string.Empty;
            string vdaUser = string.Empty;
            string vdaPass = string.Empty;

            if (_dataLayer.IsFSGConfigured())
            {
                _IsFSGConfigured = true;
                if (_dataLayer.IsVDARegistered(out vdaUrl, out vdaUser, out vdaPass))
                {
                    _vdaUserName = vdaUser;
                    _vdaPassword = vdaPass;

                    return vdaUrl;
                }
            }

            return string.Empty;
        }

        #endregion

        #region Test Optimization

        public string ProductCode
        {
            get { return _productCode; }
        }

        /// <summary>
        /// Returns the stored flag only if the package's PkgType accepts it through IsPackageType;
        /// otherwise eptUnknown. The CanBe* checks below use the raw flag instead.
        /// </summary>
        public PackageType PackageTypeFlag
        {
            get 
            {
                return _package.PkgType.IsPackageType(_packageType) ? _packageType : PackageType.eptUnknown;
            }
        }

        public bool PackageCheckedOut
        {
            get { return _packageCheckedOut; }
        }

        /// <summary>
        /// True when the file on disk, in UTC, is at least 10 minutes newer than the recorded
        /// modified date: 9 minutes newer gives false, 10 gives true, and an older disk file gives
        /// a negative span and false.
        /// </summary>
        private bool CheckFileModifiedDate()
        {
            DateTime packageFileModified = _package.FileModifiedDate;
            DateTime diskFileModified = File.GetLastWriteTime(_packagePath).ToUniversalTime();

            TimeSpan timeDifference = diskFileModified.Subtract(packageFileModified);

            if (timeDifference.TotalMinutes >= 10)
                return true;

            return false;
        }

        /// <summary>
        /// Strictly greater: an import time equal to the last run does not force a rerun.
        /// </summary>
        private bool IsImportDateNewerThanLastRunUTC(TestType TestType)
        {
            DateTime import = _package.ImportDate;
            DateTime lastRun = _dataLayer.GetLastRunUTC(_package.RowID, TestType);

            if (import > lastRun)
                return true;
            else
                return false;
        }

        /// <summary>
        /// True when the disk file was written after the last recorded run of this test type.
        /// </summary>
        private bool LastRunUTCOlderThanFileModifiedDate(TestType TestType)
        {
            DateTime diskFileModified = File.GetLastWriteTime(_packagePath).ToUniversalTime();
            DateTime lastRunUTC = _dataLayer.GetLastRunUTC(_package.RowID, TestType);

            if (lastRunUTC < diskFileModified)
            {
                Logging.logger.Debug("Forcing testing " + TestType.ToString() + " as LastRunUTC and FileModified differ.");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares the current signature with the stored one ignoring case, so only a change in
        /// the test list forces a rerun.
        /// </summary>
        private bool LastRunSignatureDiffer(TestType TestType)
        {
            string runSignature = GenerateSignature(TestType);

            string dbSignature = _dataLayer.GetSignature(TestType, _package.RowID);

            if (!runSignature.Equals(dbSignature, StringComparison.InvariantCultureIgnoreCase))
            {
                Logging.logger.Debug("Forcing testing " + TestType.ToString() + " as Signatures differ.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Decides whether a type needs a run: no stored stats means yes; MSI packages then check
        /// the disk modified time, the import date and the last run time; every type then compares
        /// signatures. If nothing differs the flag equals _isFixPackage, so fix mode always
        /// retests.
        /// </summary>
        private void PopulateTestOptimizationData(TestType TestType)
        {
            if (!_dataLayer.TestStatsExist(TestType, _package.RowID))
            {
                _testingRequiredByType[TestType] = true;
                return;
            }

            if (_packageType == PackageType.eptMSI)
            {
                if (CheckFileModifiedDate())
                {
                    _testingRequiredByType[TestType] = true;
                    return;
                }
                if (IsImportDateNewerThanLastRunUTC(TestType))
                {
                    _testingRequiredByType[TestType] = true;
                    return;
                }
                if (LastRunUTCOlderThanFileModifiedDate(TestType))
                {
                    _testingRequiredByType[TestType] = true;
                    return;
                }
            }


            if (LastRunSignatureDiffer(TestType))
            {
                _testingRequiredByType[TestType] = true;
                return;
            }

            _testingRequiredByType[TestType] = _isFixPackage;

        }

        /// <summary>
        /// Types never processed by PopulateTestOptimizationData return true, so unknown types are
        /// always run.
        /// </summary>
        public bool NeedsTesting(TestType TestType)
        {
            if (!_testingRequiredByType.ContainsKey(TestType))
            {
                //Force Test to execute against a package that has not been tested since Optimization was enabled.
                return true;
            }
            else
            {
                return _testingRequiredByType[TestType];
            }
        }

        //Compile a list of test names, concat into string, MD5 the string.
        private string GenerateSignature(TestType testType)
        {
            // Joins the internal ids with "." in list order, so ids "A" and "B" hash "A.B", and a
            // reordered list changes the signature even with the same tests. The indexer throws if
            // the type is not queued; callers only pass keys of _testsToRun.
            List<string> lstTests = new List<string>();

            _testsToRun[testType].ForEach(t => { lstTests.Add(t.TestIdInternal); });

            return AdminStudio.Utilities.MD5Helper.GetMD5(String.Join(".", lstTests));
            
        }
        #endregion

        #region Platform Test Conditional

        /// <summary>
        /// These CanBe* predicates test the raw stored type flag, not PackageTypeFlag.
        /// </summary>
        public bool CanBeICETested()
        {
            return _packageType == PackageType.eptMSI;
        }

        public bool CanBeWebTested()
        {
            return _packageType == PackageType.eptWebApp || _packageType == PackageType.eptWebDeploy;
        }

        public bool CanBeVirtReadinessTested()
        {
            return _packageType == PackageType.eptMSI;
        }

        public bool CanBeAppVTested()
        {
            return _packageType == PackageType.eptAppV;
        }

        public bool CanBeIPATested()
        {
            return _packageType == PackageType.eptIOS || _packageType == PackageType.eptIOSDL;
        }

        public bool CanBeApkTested()
        {
            return _packageType == PackageType.eptAPK || _packageType == PackageType.eptAPKDL;
        }

        public bool CanBeConflictTested()
        {

            return _packageType == PackageType.eptMSI || _packageType == PackageType.eptAppV;
        }

        public bool CanBeWebDeployTested()
        {
            return _packageType == PackageType.eptWebDeploy;
        }

        public bool CanBeAPPXTested()
        {
            return _packageType == PackageType.eptAppx || _packageType == PackageType.eptAPPXDL || _packageType == PackageType.eptAPPXInCloud;
        }

        public bool CanBeSuiteTested()
        {
            return _packageType == PackageType.eptPackageView || _packageType == PackageType.eptMSIPackageView;
        }

        //Can Be Conversion Tested
        public bool CanBeConversionTested()
        {
            // Conversion testing is limited to MSI packages with no parent id.
            return (_packageType == PackageType.eptMSI && !(ParentUniqueId > 0));
        }

        /// <summary>
        /// Only Appx types are examined: reads the first package data entry whose key equals
        /// appType and parses it as a bool; a missing entry, a non-boolean value or an exception
        /// gives false.
        /// </summary>
        public bool IsAppxMobileOrDesktopType(string appType)
        {
            bool returnvalue = false;

            if (_packageType == PackageType.eptAppx || _packageType == PackageType.eptAPPXDL)
            {
                try
                {
                    var resultCollection = (from x in _package.ASCMPackageDatas
                                            where x.EntityKey == appType
                                            select x.EntityValue);
                    if (resultCollection != null)
                    {
                        if (resultCollection.Any())
                            bool.TryParse(resultCollection.First(), out returnvalue);
                    }
                }
                catch (Exception ex)
                {
                    Logging.logger.Error(ex.StackTrace);
                }
            }
            return returnvalue;
        }
        #endregion

        #region private props

        /// <summary>
        /// The path is fixed at construction; the setter only throws.
        /// </summary>
        public string ObjectPathOrUrl
        {
            get { return _packagePath; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// The setter replaces the list reference rather than copying its items.
        /// </summary>
        public List<string> Transforms
        {
            get { return _transforms; }
            set { _transforms = value; }
        }

        public int UniqueId
        {
            get { return _packageId; }
        }

        public int ParentUniqueId
        {
            get { return _parentPackageId; }
        }

        public bool IsParentPackageWrapped
        {
            get { return _package.IsParentPackageWrapped(); }
        }

        public string PackageCode
        {
            get { return _packageCode; }
        }

        /// <summary>
        /// True for the APK, iOS and XAP download types listed.
        /// </summary>
        public bool IsRemotePackageType
        {
            get
            {
                return _packageType == PackageType.eptAPK
                        || _packageType == PackageType.eptAPKDL
                        || _packageType == PackageType.eptIOS
                        || _packageType == PackageType.eptIOSDL
                        || _packageType == PackageType.eptXAPDL;
            }
        }

        /// <summary>
        /// Returns the live dictionary, so callers can change its contents even though assigning a
        /// new one throws.
        /// </summary>
        public Dictionary<TestType, List<IASTest>> TestsToRun
        {
            get { return _testsToRun; }
            set { throw new NotSupportedException(); }
        }

        public Dictionary<TestType, List<IASTest>> TestsToFix
        {
            get { return _testsTofix; }
            set { throw new NotSupportedException(); }
        }

        public Dictionary<TestType, int> DictTestTypeVsRuleSetId
        {
            get { return _ruleIdsByTestType; }
            set { throw new NotSupportedException(); }
        }

        public string DisplayText
        {
            get { return _displayText; }
        }


        public Dictionary<int, TestType> DictRuleSetIdVsTestType
        {
            get { return _testTypesByRuleId; }
            set { throw new NotSupportedException(); }
        }

        public string StartPage
        {
            get { return _detectedStartPage; }
        }

        public string User
        {
            get { return _user; }
        }

        public string Domain
        {
            get { return _domain; }
        }

        public string Password
        {
            get { return _password; }
        }

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public LastFixState LastFix
        {
            get { return _lastFixState; }
            set { _lastFixState = value; }
        }

        public string LastFixTransform
        {
            get { return _lastFixTransform; }
            set { _lastFixTransform = value; }
        }

        public string VDAUrl
        {
            get { return _vdaTestUrl; }
        }
        bool _IsFSGConfigured;
        public bool ISFSGConfigured
        {
            get
            {
                return _IsFSGConfigured;
            }
        }
        #endregion

        bool _revertCheckout;
        /// <summary>
        /// Clears the flag before reverting so repeated Dispose calls revert the checkout at most
        /// once.
        /// </summary>
        public void Dispose()
        {
            if (_revertCheckout)
            {
                _revertCheckout = false;
                _dataLayer.RevertCheckout(_packageId);
            }
        }

        public CustomTest LoadCustomTest(string testIdInternal)
        {
            return _dataLayer.GetCustomTestByInternalId(testIdInternal);
        }

        public IImportData CustomData
        {
            get { return _customData; }
            set { _customData = value; }
        }

        /// <summary>
        /// Runs the stored-procedure test for this package's own id, with the OS tag that
        /// GetOsVersion chooses for the test type.
        /// </summary>
        public KeyValuePair<TestMessageTypeEnum, List<string>> ExecuteSpTest(string testIdInternal, TestType testType)
        {
            return _dataLayer.GetTestResultsFromSProc(_packageId, testIdInternal, GetOsVersion(testIdInternal, testType));
        }

        /// <summary>
        /// Maps a test type to a fixed OS tag string. For ttW8, ttW864 and ttW2K12 the tag depends
        /// on whether the internal test id contains any of the three listed substrings; for
        /// example, under ttW8 an id containing "0659" gets "6.3D64" and any other id gets
        /// "6.2D64". Types not listed return an empty string.
        /// </summary>
        private string GetOsVersion(string testIdInternal, TestType testType)
        {
            switch (testType)
            {
                case TestType.ttW764:
                    return "6.1D64";
                case TestType.ttW7SP1:
                    return "6.1D64";
                case TestType.ttW8:
                    return testIdInternal.ContainsAny(new List<string>() { "0658", "0659", "0660" }, true) ? "6.3D64" : "6.2D64";
                case TestType.ttW864:
                    return testIdInternal.ContainsAny(new List<string>() { "0758", "0759", "0760" }, true) ? "6.3D64" : "6.2D64";
                case TestType.ttW170332:
                    return "10.0D32_1703";
                case TestType.ttW170932:
                    return "10.0D32_1709";
                case TestType.ttW180332:
                    return "10.0D32_1803";
                case TestType.ttW180932:
                    return "10.0D32_1809";
                case TestType.ttW190332:
                    return "10.0D32_1903";
                case TestType.ttW170364:
                    return "10.0D64_1703";
                case TestType.ttW170964:
                    return "10.0D64_1709";
                case TestType.ttW180364:
                    return "10.0D64_1803";
                case TestType.ttW180964:
                    return "10.0D64_1809";
                case TestType.ttW190364:
                    return "10.0D64_1903";
                case TestType.ttW2K12:
                    return testIdInternal.ContainsAny(new List<string>() { "0858", "0859", "0860" }, true) ? "6.3S64" : "6.2S64";
                case TestType.ttWR2:
                    return "6.1S64";
                case TestType.ttW2K16:
                    return "10.0S64";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Excludes MSI package views, allows packages with no parent, and otherwise allows only
        /// those whose parent the data layer does not report as wrapped.
        /// </summary>
        public bool CanBeRiskAssessmentTested()
        {
            if (PackageTypeFlag == PackageType.eptMSIPackageView)
                return false;

            if (ParentUniqueId <= 0)
                return true;

            return !_dataLayer.IsWrappedPackage(ParentUniqueId);
        }
    }
}
