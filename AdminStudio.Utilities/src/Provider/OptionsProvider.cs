/*
 * Loads and saves groups of application options, each as a Get/Set pair that maps one model object
 * onto registry values (per-user and per-machine keys exposed by RegHelper), keys in a shared INI
 * file, or catalog database tables reached through CatalogHelper. The constructor builds
 * GeneralUtilities first because the INI file path comes from it, and the catalog connection
 * string given there or later through SetAppCatalogConnectionString is shared by the catalog
 * helper and GeneralUtilities. No option values are cached: every Get reads storage again, so a
 * Set followed by a Get reads back what was written. Beyond options, the class tests connections
 * to a SQL Server, a WMI site namespace and an integration service, and runs integration
 * operations by loading an integration assembly through reflection. Most of these tests and
 * integration calls catch every exception, log it and return false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Data.SqlClient;
using System.Net;
using Microsoft.Win32;

using AdminStudio.Logger;
using AdminStudio.Utilities.Model;
using AdminStudio.Utilities.Provider.INI;
using AdminStudio.Utilities.Provider.Reg;
using AdminStudio.Utilities.Provider.Catalog;


namespace AdminStudio.Utilities.Provider
{
    /// <summary>
    /// Every Get builds a new model object on each call and every Set writes straight through to
    /// its store, so two instances stay consistent only through the registry, INI file and catalog
    /// they share.
    /// </summary>
    public class OptionsProvider
    {
        /// <summary>
        /// Bound to the shared INI path resolved once in the constructor; later changes to the
        /// catalog connection string do not move it to another file.
        /// </summary>
        private readonly INIHelper _iniHelper;
        private readonly GeneralUtilities _generalUtils;
        /// <summary>
        /// Its ConnectionString is also the value passed to the reflective integration calls in
        /// SyncFNMP, SyncAppPortal and GetLatestValuesFromAppPortal.
        /// </summary>
        private readonly CatalogHelper _catalogHelper;
        private readonly AdminStudioSharedLib.EncryptionUtilClass _encrypt;

        /// <summary>
        /// Win32 import that fills remoteName with the network name behind a local device name such
        /// as "Z:"; length is passed by reference as the buffer size in characters, and GetUNCPath
        /// treats its integer return as a status code.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int WNetGetConnection (
            [MarshalAs(UnmanagedType.LPTStr)] string localName,
            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
            ref int length);

        /// <summary>
        /// Order matters: _iniHelper needs the shared INI path from _generalUtils, so _generalUtils
        /// is created first; when no argument is given, the catalog helpers receive an empty
        /// connection string.
        /// </summary>
        public OptionsProvider(string appCatalogConnectionString = "")
        {
            _generalUtils = new GeneralUtilities(appCatalogConnectionString);
            _iniHelper = new INIHelper(_generalUtils.GetSharedINIFile());
            _catalogHelper = new CatalogHelper(appCatalogConnectionString);
            _encrypt = new AdminStudioSharedLib.EncryptionUtilClass();
        }

        /// <summary>
        /// Both helpers get the same string so catalog reads and GeneralUtilities lookups target
        /// one catalog; the INI helper is not rebuilt and keeps its original file.
        /// </summary>
        public void SetAppCatalogConnectionString(string appCatalogConnectionString)
        {
            _catalogHelper.ConnectionString = appCatalogConnectionString;
            _generalUtils.SetAppCatalogConnectionString(appCatalogConnectionString);
        }

        /// <summary>
        /// Returns the string set by the constructor or by the latest SetAppCatalogConnectionString
        /// call.
        /// </summary>
        public string GetAppCatalogConnectionString()
        {
            if (_catalogHelper != null)
            {
                return _catalogHelper.ConnectionString;
            }
            return string.Empty;
        }


        /// <summary>
        /// Reading has a side effect: when custom rules exist locally but the catalog holds none,
        /// this call seeds the catalog with them before returning.
        /// </summary>
        public ConflictOptions GetConflictOptions()
        {    
            var conflictOptions = new ConflictOptions
                                     {
                                         ACERules = _generalUtils.GetAllACEs(),
                                         CustomACERules = _generalUtils.GetCustomRules(),
                                         CustomACEFile = _generalUtils.GetCustomConflictFile()
                                     };

            // Example: three custom rules come back from GeneralUtilities and the catalog count is
            // 0, so all three and the custom file name are written to the catalog; if the catalog
            // already has any custom rules, nothing is written.
            if (conflictOptions.CustomACERules.Count() > 0 && _catalogHelper.GetCustomAceRulesCountFromCatalog() == 0)        
            {
                _catalogHelper.SetCustomACERules(conflictOptions.CustomACERules, conflictOptions.CustomACEFile);
            }

            return conflictOptions;
        }

        /// <summary>
        /// Steps run in order: the custom file path goes to the machine registry, the catalog
        /// custom rules are rewritten only when validation says they differ, and then test statuses
        /// are saved for the standard list and then the custom list.
        /// </summary>
        public void SetConflictOptions(ConflictOptions conflictOption)
        {
            RegHelper.regMachineSftISASCSConflict.SetValue("CustomACEFile", conflictOption.CustomACEFile, RegistryValueKind.String);
            // Validation guards the rewrite, so saving unchanged custom rules leaves the catalog
            // rows as they are and only their statuses are updated below.
            if (!_catalogHelper.ValidateCustomAceRulesInCatalog(conflictOption.CustomACERules))
            {
                _catalogHelper.SetCustomACERules(conflictOption.CustomACERules, conflictOption.CustomACEFile);
            }

            // Both lists go through the same status call; this one runs after the custom rules are
            // synced above.
            _catalogHelper.SetACEsTestStatus(conflictOption.ACERules);

            _catalogHelper.SetACEsTestStatus(conflictOption.CustomACERules);
        }

        /// <summary>
        /// Exposes the catalog check used by SetConflictOptions so callers can find out whether a
        /// rule list already matches the catalog.
        /// </summary>
        public bool ValidateCustomAceRulesInCatalog(List<AceInfo> aceLst)
        {
            return _catalogHelper.ValidateCustomAceRulesInCatalog(aceLst);
        }

        /// <summary>
        /// Writes the rule list and file name to the catalog unconditionally, without the
        /// validation step SetConflictOptions applies.
        /// </summary>
        public void SetCustomACERules(List<AceInfo> aceList, string CustomACEFile)
        {
            _catalogHelper.SetCustomACERules(aceList, CustomACEFile);
        }

        /// <summary>
        /// Passes the supported test types straight to CatalogHelper and returns its result keyed
        /// by string.
        /// </summary>
        public Dictionary<string, List<MobileTestInfo>> GetMobileTests(List<TestType> supportTestTypes)
        {
            return _catalogHelper.GetMobileTests(supportTestTypes);
        }

        /// <summary>
        /// testIDS is handed to the catalog unchanged; any parsing of its format happens in
        /// CatalogHelper.
        /// </summary>
        public void SaveTestStatusChange(string testIDS, bool status)
        {
            _catalogHelper.SaveTestStatusChange(testIDS, status);
        }

        /// <summary>
        /// Returns whatever string the catalog helper produces for the new test.
        /// </summary>
        public string SaveNewCustomMobileTest(Dictionary<MobileTestInfo, List<ASCustomTests>> tests)
        {
            return _catalogHelper.NewMobileTest(tests);
        }

        public void UpdateCustomMobileTest(Dictionary<MobileTestInfo, List<ASCustomTests>> tests)
        {
            _catalogHelper.EditMobileTest(tests);
        }

        public void DeleteCustomMobileTest(Dictionary<MobileTestInfo, List<ASCustomTests>> tests)
        {
           _catalogHelper.DeleteCustomMobileTest(tests);
        }

        /// <summary>
        /// Looks up a single test group by its identifier string in the catalog.
        /// </summary>
        public KeyValuePair<MobileTestInfo, List<ASCustomTests>> FetchMobileTestDetails(string groupID)
        {
            return _catalogHelper.FetchMobileTestDetails(groupID);
        }

        /// <summary>
        /// Delegates to CatalogHelper.FetchGroupID and returns its string unchanged.
        /// </summary>
        public string FetchMobileTestMaxGroupIDByTestType()
        {
            return _catalogHelper.FetchGroupID();
        }


        /*DUPLICATE PACKAGE*/
        public DuplicatePackageOptions GetDuplicatePackageOptions()
        {
            // The name syntax comes from the per-user registry with a token-pattern default; the
            // flags come from the INI "Duplicate Package" section, where ProductCode,
            // ProductLanguage, ProductVersion and PackageGUID default to true and PackageCode,
            // TransformList and VersionGUID default to false when the key is absent.
            var options = new DuplicatePackageOptions
            {
                DuplicateNameSyntax = RegHelper.regUserSftISASCSConflict.GetValue("Duplicate Name Syntax", "[Manufacturer]_[ProductName]").ToString(),

                CheckPackageCode = _iniHelper.IniReadValue("Duplicate Package", "PackageCode", false),
                CheckProductCode = _iniHelper.IniReadValue("Duplicate Package", "ProductCode", true),
                CheckProductLanguage = _iniHelper.IniReadValue("Duplicate Package", "ProductLanguage", true),
                CheckProductVersion = _iniHelper.IniReadValue("Duplicate Package", "ProductVersion", true),
                CheckTransformList = _iniHelper.IniReadValue("Duplicate Package", "TransformList", false),
                CheckVirtPackageGUID = _iniHelper.IniReadValue("Duplicate Package", "PackageGUID", true),
                CheckVirtVersionGUID = _iniHelper.IniReadValue("Duplicate Package", "VersionGUID", false)
            };


            return options;
        }

        /// <summary>
        /// Uses exactly the registry value name and INI keys read by GetDuplicatePackageOptions;
        /// renaming a key on one side only would make the Get side fall back to its default.
        /// </summary>
        public void SetDuplicatePackageOptions(DuplicatePackageOptions duplicatePackageOptions)
        {
            // Stored as a string in the per-user key, mirroring the read that calls ToString on
            // it.
            RegHelper.regUserSftISASCSConflict.SetValue("Duplicate Name Syntax", duplicatePackageOptions.DuplicateNameSyntax, RegistryValueKind.String);

            _iniHelper.IniWriteValue("Duplicate Package", "PackageCode", duplicatePackageOptions.CheckPackageCode);
            _iniHelper.IniWriteValue("Duplicate Package", "ProductCode", duplicatePackageOptions.CheckProductCode);
            _iniHelper.IniWriteValue("Duplicate Package", "ProductLanguage", duplicatePackageOptions.CheckProductLanguage);
            _iniHelper.IniWriteValue("Duplicate Package", "ProductVersion", duplicatePackageOptions.CheckProductVersion);
            _iniHelper.IniWriteValue("Duplicate Package", "TransformList", duplicatePackageOptions.CheckTransformList);
            _iniHelper.IniWriteValue("Duplicate Package", "PackageGUID", duplicatePackageOptions.CheckVirtPackageGUID);
            _iniHelper.IniWriteValue("Duplicate Package", "VersionGUID", duplicatePackageOptions.CheckVirtVersionGUID);
        }

        /*END DUPLICATE PACKAGE*/

        /*EXTENDED ATTRIBUTES OPTIONS*/

        public ExtendedAttributeOptions GetExtendedAttributesOptions()
        {
            // CompareTo returns 0 only for an exact match, and negating Convert.ToBoolean(0) gives
            // true, so only "TRUE" enables integration; a missing key reads as "" and a lowercase
            // "true" compares as non-zero, so both give false.
            var extendedAttributeOption = new ExtendedAttributeOptions
                                         {
                                             IntegrateExtendedAttributeWithAMS = !Convert.ToBoolean(_iniHelper.IniReadValue("Integration", "EA_IntegrateWithAMS", "").CompareTo("TRUE")),
                                             ExtendedAttributeDescriptionFile = _generalUtils.GetExtendedAttributesDataFile()
                                         };

            return extendedAttributeOption;
        }


        public void SetExtendedAttributeOptions(ExtendedAttributeOptions extendedAttributeOptions)
        {

            // Writes uppercase "TRUE"/"FALSE" to match the exact comparison used by
            // GetExtendedAttributesOptions.
            _iniHelper.IniWriteValue("Integration", "EA_IntegrateWithAMS", (extendedAttributeOptions.IntegrateExtendedAttributeWithAMS ? "TRUE" : "FALSE"));

            // The description file path is stored through GeneralUtilities, the same helper that
            // reads it in the Get method.
            _generalUtils.SetExtendedAttributesDataFile(extendedAttributeOptions.ExtendedAttributeDescriptionFile);
        }

        /*END EXTENDED ATTRIBUTES OPTIONS*/

        /*GENERAL OPTIONS*/
        public GeneralOptions GetGeneralOptions()

            
        {
            // DWORD values come back as integers and Convert.ToBoolean maps any non-zero value to
            // true; when a value is absent the defaults are DragPrompt false,
            // DisplayBrokenFileLinks true and ViewDisplay false.
            var generalOptions = new GeneralOptions
                                    {
                                        PromptForDrag = Convert.ToBoolean(RegHelper.regUserSftISASCSMain.GetValue("DragPrompt", false)),
                                        DisplayBrokenFileLinks = Convert.ToBoolean(RegHelper.regUserSftISASCSMain.GetValue("DisplayBrokenFileLinks", true)),
                                        DisplayNodesOnlyWithData = Convert.ToBoolean(RegHelper.regUserSftISASCSMain.GetValue("ViewDisplay", false))
                                    };

            return generalOptions;
        }

        public void SetGeneralOptions(GeneralOptions generalOptions)
        {
            // A bool written with RegistryValueKind.DWord is stored as 1 or 0, which
            // Convert.ToBoolean in GetGeneralOptions reads back as the same flag.
            RegHelper.regUserSftISASCSMain.SetValue("DragPrompt", generalOptions.PromptForDrag, RegistryValueKind.DWord);
            RegHelper.regUserSftISASCSMain.SetValue("DisplayBrokenFileLinks", generalOptions.DisplayBrokenFileLinks, RegistryValueKind.DWord);
            RegHelper.regUserSftISASCSMain.SetValue("ViewDisplay", generalOptions.DisplayNodesOnlyWithData, RegistryValueKind.DWord);
        }

        /*END GENERAL OPTIONS*/

        /*HISTORY OPTIONS*/

        public HistoryOptions GetHistoryOptions()
        {
            // LogOptions holds the bits for logging that is performed and LogDisplayOptions the
            // bits for logging that is displayed; an absent value reads as 0, which turns every
            // flag off.
            long logOptions = Convert.ToUInt32(RegHelper.regUserSftISASCSMain.GetValue("LogOptions", 0));
            long logDisplayOptions = Convert.ToUInt32(RegHelper.regUserSftISASCSMain.GetValue("LogDisplayOptions", 0));
            // Each flag is its mask ANDed with one LoggingOptionType bit, true when the result is
            // non-zero; example: if LogOptions holds only the LOGGING_IMPORT bit, DoImportLogging
            // is true and every other Do flag is false. The record limit defaults to 100.
            var historyOptions = new HistoryOptions
                                        {
                                            MaxHistoryLogCount = Convert.ToUInt32(RegHelper.regUserSftISASCSMain.GetValue("LogRecordLimit", 100)),
                                            DisplayConflictDetectionLogging = (Convert.ToBoolean(logDisplayOptions & Convert.ToUInt32(LoggingOptionType.LOGGING_CONFLICT))),
                                            DoConflictDetectionLogging = Convert.ToBoolean(logOptions & Convert.ToUInt32(LoggingOptionType.LOGGING_CONFLICT)),
                                            DisplayExtendedAttributeModificationLogging = Convert.ToBoolean(logDisplayOptions & Convert.ToUInt32((LoggingOptionType.LOGGING_EA_MODS))),
                                            DoExtendedAttributeModificationLogging = Convert.ToBoolean(logOptions & Convert.ToUInt32((LoggingOptionType.LOGGING_EA_MODS))),
                                            DisplayImportLogging = Convert.ToBoolean(logDisplayOptions & Convert.ToUInt32((LoggingOptionType.LOGGING_IMPORT))),
                                            DoImportLogging = Convert.ToBoolean(logOptions & Convert.ToUInt32((LoggingOptionType.LOGGING_IMPORT))),
                                            DisplayPatchAnalysisLogging = Convert.ToBoolean(logDisplayOptions & Convert.ToUInt32((LoggingOptionType.LOGGING_PATCHANALYSIS))),
                                            DoPatchAnalysisLogging = Convert.ToBoolean(logOptions & Convert.ToUInt32((LoggingOptionType.LOGGING_PATCHANALYSIS))),
                                            DisplayPkgDescModificationLogging = Convert.ToBoolean(logDisplayOptions & Convert.ToUInt32(LoggingOptionType.LOGGING_DESCRIPTION)),
                                            DoPkgDescModificationLogging = Convert.ToBoolean(logOptions & Convert.ToUInt32(LoggingOptionType.LOGGING_DESCRIPTION)),
                                            DisplayPkgMoveCopyLogging = Convert.ToBoolean(logDisplayOptions & Convert.ToUInt32(LoggingOptionType.LOGGING_MOVECOPY)),
                                            DoPkgMoveCopyLogging = Convert.ToBoolean(logOptions & Convert.ToUInt32(LoggingOptionType.LOGGING_MOVECOPY)),
                                            DisplayResolutionLogging = Convert.ToBoolean(logDisplayOptions & Convert.ToUInt32(LoggingOptionType.LOGGING_RESOLUTION)),
                                            DoResolutionLogging = Convert.ToBoolean(logOptions & Convert.ToUInt32(LoggingOptionType.LOGGING_RESOLUTION)),
                                            DisplayValidationLogging = Convert.ToBoolean(logDisplayOptions & Convert.ToUInt32(LoggingOptionType.LOGGING_VALIDATION)),
                                            DoValidationLogging = Convert.ToBoolean(logOptions & Convert.ToUInt32(LoggingOptionType.LOGGING_VALIDATION)),
                                        };

            return historyOptions;
        }


        public void SetHistoryOptions(HistoryOptions historyOptions)
        {
            // The record limit is written first and on its own; the two masks are built below and
            // written at the end.
            RegHelper.regUserSftISASCSMain.SetValue("LogRecordLimit", historyOptions.MaxHistoryLogCount, RegistryValueKind.DWord);
            // Both masks start at zero so that only the options enabled in historyOptions end up
            // set; bits stored earlier are not kept.
            long logDisplayOptions = 0;
            long logOptions = 0;

            // Each line ORs in the option's LoggingOptionType bit when the flag is true and 0
            // otherwise; example: with only DisplayImportLogging and DisplayValidationLogging
            // true, LogDisplayOptions ends as LOGGING_IMPORT | LOGGING_VALIDATION.
            logDisplayOptions |= Convert.ToUInt32(historyOptions.DisplayConflictDetectionLogging ? Convert.ToUInt32(LoggingOptionType.LOGGING_CONFLICT) : 0);
            logDisplayOptions |= Convert.ToUInt32(historyOptions.DisplayPkgDescModificationLogging ? Convert.ToUInt32(LoggingOptionType.LOGGING_DESCRIPTION) : 0);
            logDisplayOptions |= Convert.ToUInt32(historyOptions.DisplayExtendedAttributeModificationLogging ? Convert.ToUInt32(LoggingOptionType.LOGGING_EA_MODS) : 0);
            logDisplayOptions |= Convert.ToUInt32(historyOptions.DisplayImportLogging ? Convert.ToUInt32(LoggingOptionType.LOGGING_IMPORT) : 0);
            logDisplayOptions |= Convert.ToUInt32(historyOptions.DisplayPkgMoveCopyLogging ? Convert.ToUInt32(LoggingOptionType.LOGGING_MOVECOPY) : 0);
            logDisplayOptions |= Convert.ToUInt32(historyOptions.DisplayPatchAnalysisLogging ? Convert.ToUInt32(LoggingOptionType.LOGGING_PATCHANALYSIS) : 0);
            logDisplayOptions |= Convert.ToUInt32(historyOptions.DisplayResolutionLogging ? Convert.ToUInt32(LoggingOptionType.LOGGING_RESOLUTION) : 0);
            logDisplayOptions |= Convert.ToUInt32(historyOptions.DisplayValidationLogging ? Convert.ToUInt32(LoggingOptionType.LOGGING_VALIDATION) : 0);

            // Same pattern for the performed-logging mask, using the same bit for each category so
            // GetHistoryOptions can decode both masks with one set of constants.
            logOptions |= Convert.ToUInt32(historyOptions.DoConflictDetectionLogging ? Convert.ToUInt32(LoggingOptionType.LOGGING_CONFLICT) : 0);
            logOptions |= Convert.ToUInt32(historyOptions.DoPkgDescModificationLogging ? Convert.ToUInt32(LoggingOptionType.LOGGING_DESCRIPTION) : 0);
            logOptions |= Convert.ToUInt32(historyOptions.DoExtendedAttributeModificationLogging ? Convert.ToUInt32(LoggingOptionType.LOGGING_EA_MODS) : 0);
            logOptions |= Convert.ToUInt32(historyOptions.DoImportLogging ? Convert.ToUInt32(LoggingOptionType.LOGGING_IMPORT) : 0);
            logOptions |= Convert.ToUInt32(historyOptions.DoPkgMoveCopyLogging ? Convert.ToUInt32(LoggingOptionType.LOGGING_MOVECOPY) : 0);
            logOptions |= Convert.ToUInt32(historyOptions.DoPatchAnalysisLogging ? Convert.ToUInt32(LoggingOptionType.LOGGING_PATCHANALYSIS) : 0);
            logOptions |= Convert.ToUInt32(historyOptions.DoResolutionLogging ? Convert.ToUInt32(LoggingOptionType.LOGGING_RESOLUTION) : 0);
            logOptions |= Convert.ToUInt32(historyOptions.DoValidationLogging ? Convert.ToUInt32(LoggingOptionType.LOGGING_VALIDATION) : 0);
           
            // Written under the value names GetHistoryOptions reads, as DWORDs.
            RegHelper.regUserSftISASCSMain.SetValue("LogDisplayOptions", logDisplayOptions, RegistryValueKind.DWord);
            RegHelper.regUserSftISASCSMain.SetValue("LogOptions", logOptions, RegistryValueKind.DWord);

        }
        /*END HISTORY OPTION*/

        /*IMPORT OPTIONS*/
        public ImportOptions GetImportOptions()
        {
            // Starts empty so that a failed catalog read still leaves a usable, empty list in the
            // result.
            Dictionary<string,string> ignoreTableList = new Dictionary<string, string>();

            // A catalog failure, such as an unreachable database, is swallowed so the
            // registry-based import options are still returned.
            try
            {
                ignoreTableList = _catalogHelper.GetIgnoreTableList();
            }
            catch (Exception)
            {
            }
            // Test-related switches (AbortOnFatalError, DetectConflict, AutoTest, Validate) come
            // from the per-user key and extraction switches from the per-machine key; AutoTest,
            // BinaryData and CustomTables default to true and the rest to false.
            var importOptions = new ImportOptions
                                     {
                                         AbortOnFatalError = Convert.ToBoolean(RegHelper.regUserSftISASCSImport.GetValue("AbortOnFatalError", false)),
                                         RunConflictTest = Convert.ToBoolean(RegHelper.regUserSftISASCSImport.GetValue("DetectConflict", false)),
                                         RunPackageExpertTest = Convert.ToBoolean(RegHelper.regUserSftISASCSImport.GetValue("AutoTest", true)),
                                         RunValidationTest = Convert.ToBoolean(RegHelper.regUserSftISASCSImport.GetValue("Validate", false)),
                                         ExtractFileDependencies = Convert.ToBoolean(RegHelper.regMachineSftISASCSImport.GetValue("PEData", false)),
                                         ExtractInstallScriptHeaderInfo = Convert.ToBoolean(RegHelper.regMachineSftISASCSImport.GetValue("IScriptHeaders", false)),
                                         ImportBinaryData = Convert.ToBoolean(RegHelper.regMachineSftISASCSImport.GetValue("BinaryData", true)),
                                         ImportCustomTables = Convert.ToBoolean(RegHelper.regMachineSftISASCSImport.GetValue("CustomTables", true)),
                                         IgnoreTableList = ignoreTableList
                                     };

            return importOptions;
        }

        public void SetImportOptions(ImportOptions importOptions)
        {
            // Writes the same user/machine split as GetImportOptions, one DWORD per flag.
            RegHelper.regUserSftISASCSImport.SetValue("AbortOnFatalError", importOptions.AbortOnFatalError, RegistryValueKind.DWord);
            RegHelper.regUserSftISASCSImport.SetValue("DetectConflict", importOptions.RunConflictTest, RegistryValueKind.DWord);
            RegHelper.regUserSftISASCSImport.SetValue("AutoTest", importOptions.RunPackageExpertTest, RegistryValueKind.DWord);
            RegHelper.regUserSftISASCSImport.SetValue("Validate", importOptions.RunValidationTest, RegistryValueKind.DWord);
            RegHelper.regMachineSftISASCSImport.SetValue("PEData", importOptions.ExtractFileDependencies, RegistryValueKind.DWord);
            RegHelper.regMachineSftISASCSImport.SetValue("IScriptHeaders", importOptions.ExtractInstallScriptHeaderInfo, RegistryValueKind.DWord);
            RegHelper.regMachineSftISASCSImport.SetValue("BinaryData", importOptions.ImportBinaryData, RegistryValueKind.DWord);
            RegHelper.regMachineSftISASCSImport.SetValue("CustomTables", importOptions.ImportCustomTables, RegistryValueKind.DWord);
            // The registry writes above persist even when this catalog write fails, and the caller
            // is not told of the failure.
            try
            {
                _catalogHelper.SetIgnoreTableList(importOptions.IgnoreTableList);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Automatic import settings live only in the catalog and are read as a single object.
        /// </summary>
        public AutoImportOption GetAutoImportOptions()
        {
            return _catalogHelper.GetAutoImportOptions();
        }

        /// <summary>
        /// Saved to the catalog as a whole; no registry or INI copy is made.
        /// </summary>
        public void SetAutoImportOptions(AutoImportOption option)
        {
            _catalogHelper.SetAutoImportOptions(option);
        }

        /*END IMPORT OPTIONS*/

        public Dictionary<string, string> GetGroups()
        {
            // Returns the catalog's groups as string pairs, unchanged from CatalogHelper.
            return _catalogHelper.GetGroups();
        }

        public string GetGroup()
        {
            return _catalogHelper.GetGroup();
        }

        /*RESOLUTION OPTIONS*/

        public ResolutionOptions GetResolutionOptions()
        {
            // All three options read from the per-user main key and default to true when absent.
            var resolutionOptions = new ResolutionOptions
                                      {
                                          MaximizeUserFlex = Convert.ToBoolean(RegHelper.regUserSftISASCSMain.GetValue("ResolutionMaxUserFlex", true)),
                                          ResolveAgainstTransformFile = Convert.ToBoolean(RegHelper.regUserSftISASCSMain.GetValue("CreateTransforms", true)),
                                          PreviewResolution = Convert.ToBoolean(RegHelper.regUserSftISASCSMain.GetValue("ResolutionPreview", true))
                                      };

            return resolutionOptions;
        }

        public void SetResolutionOptions(ResolutionOptions resolutionOptions)
        {
            // Value names match those read in GetResolutionOptions; each bool is stored as a DWORD
            // 1 or 0.
            RegHelper.regUserSftISASCSMain.SetValue("ResolutionMaxUserFlex", resolutionOptions.MaximizeUserFlex, RegistryValueKind.DWord);
            RegHelper.regUserSftISASCSMain.SetValue("CreateTransforms", resolutionOptions.ResolveAgainstTransformFile, RegistryValueKind.DWord);
            RegHelper.regUserSftISASCSMain.SetValue("ResolutionPreview", resolutionOptions.PreviewResolution, RegistryValueKind.DWord);
        }

        /*END RESOLUTION OPTIONS*/

        /*VALIDATE OPTIONS*/

        public ValidateOptions GetValidateOptions()
        {
            // Default paths are fetched first because they serve both as registry defaults and as
            // fallbacks when a stored path no longer exists.
            string msiFile = _generalUtils.GetMsiValidatationFile();
            string msmFile = _generalUtils.GetMsmValidatationFile();

            // The merge-module file comes from the per-user key and the MSI file from the
            // per-machine key under the name "CUBFile".
            var validateOptions = new ValidateOptions
                                     {
                                         MsmCubFile = RegHelper.regUserSftISASCSValidation.GetValue("MsmCubFile", msmFile).ToString(),
                                         MsiCubFile = RegHelper.regMachineSftISASCSValidation.GetValue("CUBFile", msiFile).ToString()
                                     };

            // A stored path that no longer exists is replaced by the default; example: if the
            // registry points at a deleted file, the default from GeneralUtilities is returned
            // instead. The default itself is not checked for existence.
            validateOptions.MsiCubFile = File.Exists(validateOptions.MsiCubFile) ? validateOptions.MsiCubFile : msiFile;
            validateOptions.MsmCubFile = File.Exists(validateOptions.MsmCubFile) ? validateOptions.MsmCubFile : msmFile;

            return validateOptions;
        }

        public void SetValidateOptions(ValidateOptions validateOptions)
        {
            // Paths are written as given without an existence check; GetValidateOptions applies
            // the fallback when they are read.
            RegHelper.regUserSftISASCSValidation.SetValue("MsmCubFile", validateOptions.MsmCubFile, RegistryValueKind.String);
            RegHelper.regMachineSftISASCSValidation.SetValue("CUBFile", validateOptions.MsiCubFile, RegistryValueKind.String);
        }

        /*END VALIDATE OPTIONS*/


        /*APPLICATION CATALOG OPTIONS*/
        public ApplicationCatalogOptions GetApplicationCatalogOptions()
        {
            // Stays empty unless the licence checks below allow a default catalog to be reported.
            string defaultCatalog = string.Empty;
            if (!AdminStudioLicense.IsLimitedVersion() && !AdminStudioLicense.IsCYVIVIAEval())
            {
                defaultCatalog = _iniHelper.IniReadValue("Database Settings", "DefaultDatabase", "");
                // Connection strings beginning with either of these two provider prefixes are
                // cleared, so only other kinds of connection string are reported as the default
                // catalog.
                if (defaultCatalog.StartsWith("Microsoft Access Driver") || defaultCatalog.StartsWith("PROVIDER=ORAOLEDB.ORACLE.1"))
                {
                    defaultCatalog = string.Empty;
                }
            }

            // The server URL comes from GeneralUtilities rather than directly from the registry or
            // INI file.
            string enterpriseServicesUri = _generalUtils.GetASESUrl();

            // Returned exactly as stored in the INI file; nothing here decrypts or interprets it.
            string compDbString = _iniHelper.IniReadValue("Compatibility Solver Database Settings", "SecuredDatabaseKey", "");
            
            // AllowAutomaticAuthentication converts the registry value to Int32 before
            // Convert.ToBoolean, so a stored 0 or an absent value gives false and any non-zero
            // value gives true.
            var applicationCatalogOptions = new ApplicationCatalogOptions
                                     {
                                         DefaultApplicationCatalog = defaultCatalog,
                                         AdminStudioEnterpriseServerURL = enterpriseServicesUri,
                                         CompatibilitySolverDatabase = compDbString,
                                         AllowAutomaticAuthentication = Convert.ToBoolean(Convert.ToInt32(RegHelper.regMachineSftISASASES.GetValue("EnableAutomaticAuthentication", 0)))
                                     };

            return applicationCatalogOptions;
        }

        public void SetApplicationCatalogOptions()
        {   
        }
        /*END APPLICATION CATALOG OPTIONS*/

        /*LOCATION OPTIONS*/
        public LocationOptions GetLocationOptions()
        {
            // The shared and help locations come through GeneralUtilities, while the web console
            // URL is read from the INI "SMS" section and defaults to an empty string.
            var location = new LocationOptions
                             {
                                 AdminStudioSharedLocation = _generalUtils.GetSharedLocation(),
                                 TaskHelpPageLocation = _generalUtils.GetHelpLocation(),
                                 ConfigurationManagerWebConsoleURL = _iniHelper.IniReadValue("SMS", "SMSURL", "")
                             };
            return location;
        }

        public void SetLocationOptions(LocationOptions locationOptions)
        {
            // Writes directly to the per-machine key under "Shared Location" and "Help Location",
            // while the URL goes to the INI file.
            RegHelper.regMachineSftISASxx.SetValue("Shared Location", locationOptions.AdminStudioSharedLocation, RegistryValueKind.String);
            RegHelper.regMachineSftISASxx.SetValue("Help Location", locationOptions.TaskHelpPageLocation, RegistryValueKind.String);
            _iniHelper.IniWriteValue("SMS", "SMSURL", locationOptions.ConfigurationManagerWebConsoleURL);
        }

        /*END LOCATION OPTIONS*/


        /*SOFTWARETAG OPTIONS*/
        public SoftwareTagOptions GetSoftwareTagOptions()
        {

            // AutoCreateSoftwareTags is false only when the value is exactly "0"; any other value,
            // including an empty string from a missing key, makes CompareTo return non-zero and so
            // gives true. Example: "1" compares as 1, giving true.
            var softwareTagOption = new SoftwareTagOptions
                                       {
                                           AutoCreateSoftwareTags = Convert.ToBoolean(_iniHelper.IniReadValue("Software ID Tag Settings", "EnableTagCreation", "").ToUpper().CompareTo("0")),
                                           TagCreator = _iniHelper.IniReadValue("Software ID Tag Settings", "TagCreatorName", "Welrotec"),
                                           TagCreatorRegID = _iniHelper.IniReadValue("Software ID Tag Settings", "TagCreatorRegID", "regid.2009-06.com.cytetro,AdminStudio")
                                       };

            return softwareTagOption;
        }

        public void SetSoftwareTagOptions(SoftwareTagOptions softwareTagOptions)
        {
            // Maps the flag to "1" or "0", the form GetSoftwareTagOptions compares against "0".
            string autoCreateSoftwareTagValue = "0";

            if (softwareTagOptions.AutoCreateSoftwareTags)
            {
                autoCreateSoftwareTagValue = "1";
            }
            _iniHelper.IniWriteValue("Software ID Tag Settings", "EnableTagCreation", autoCreateSoftwareTagValue);
            _iniHelper.IniWriteValue("Software ID Tag Settings", "TagCreatorName", softwareTagOptions.TagCreator);
            _iniHelper.IniWriteValue("Software ID Tag Settings", "TagCreatorRegID", softwareTagOptions.TagCreatorRegID);
        }

        /*END SOFTWARETAG OPTIONS*/

        /*UPDATE OPTIONS*/
        public UpdateOptions GetUpdateOptions()
        {
            return new UpdateOptions();
        }

        public void SetUpdateOptions(UpdateOptions updateOptions)
        {
        }

        /*END UPDATE OPTIONS*/

        /*CEIP OPTIONS*/
        public CEIPOptions GetCEIPOptions()
        {
            // The stored value defaults to the string "-1" and is converted to Int16, so -1 means
            // no choice has been recorded.
            var ceipOptions = new CEIPOptions
                                     {
                                         ParticipateInCEIP = Convert.ToInt16(RegHelper.regMachineSftISASUS.GetValue("MemberCEIP", "-1"))
                                     };

            return ceipOptions;
        }

        public void SetCEIPOptions(CEIPOptions ceipOptions)
        {
            // With -1 only a first-run timestamp (current UTC time formatted with the current
            // culture) is written and MemberCEIP keeps its previous value, so a later Get returns
            // whatever was stored before.
            if (-1 == ceipOptions.ParticipateInCEIP)
            {
                RegHelper.regMachineSftISASUS.SetValue("1stRunCEIP", DateTime.UtcNow.ToString(), RegistryValueKind.String);
            }
            else
            {
                // A real choice is written to both the machine key and a per-user project settings
                // key, and RemindCEIP is cleared (stored as 0).
                RegHelper.regMachineSftISASUS.SetValue("MemberCEIP", ceipOptions.ParticipateInCEIP, RegistryValueKind.DWord);
                RegHelper.regUserSftISxxProfProjectSettings.SetValue("MemberCEIP", ceipOptions.ParticipateInCEIP, RegistryValueKind.DWord);
                RegHelper.regMachineSftISASUS.SetValue("RemindCEIP", false, RegistryValueKind.DWord);
            }
        }

        /*END CEIP OPTIONS*/

        /*VIRTUALPACKAGE OPTIONS*/

        public VirtualPackageOptions GetVirtualPackageOptions()
        {
            // All four switches live in the per-machine key and default to true when absent.
            var virtualPackageOption = new VirtualPackageOptions
                                          {
                                              ShowAppV = Convert.ToBoolean(RegHelper.regMachineSftISASxx.GetValue("EnableAppV", true)),
                                              ShowThinApp = Convert.ToBoolean(RegHelper.regMachineSftISASxx.GetValue("EnableThinInstall", true)),
                                              ShowXENApp = Convert.ToBoolean(RegHelper.regMachineSftISASxx.GetValue("EnableCitrix", true)),
                                              CreateAppVLauncer = Convert.ToBoolean(RegHelper.regMachineSftISASxx.GetValue("EnableAppVLauncher", true))
                                          };

            return virtualPackageOption;
        }

        public void SetVirtualPackageOptions(VirtualPackageOptions virtualPackageOptions)
        {
            // Uses the same value names as GetVirtualPackageOptions; each bool is stored as a
            // DWORD 1 or 0.
            RegHelper.regMachineSftISASxx.SetValue("EnableAppV", virtualPackageOptions.ShowAppV, RegistryValueKind.DWord);
            RegHelper.regMachineSftISASxx.SetValue("EnableThinInstall", virtualPackageOptions.ShowThinApp, RegistryValueKind.DWord);
            RegHelper.regMachineSftISASxx.SetValue("EnableCitrix", virtualPackageOptions.ShowXENApp, RegistryValueKind.DWord);
            RegHelper.regMachineSftISASxx.SetValue("EnableAppVLauncher", virtualPackageOptions.CreateAppVLauncer, RegistryValueKind.DWord);
        }

        /*END VIRTUALPACKAGE OPTIONS*/

        /*NOTIFICATION OPTIONS*/

        public NotificationOptions GetNotificationOptions()
        {
            // Every value comes from one per-machine key with empty or false defaults; the
            // password is decrypted through GeneralUtilities, and the port default "25" is a
            // string converted to the number 25.
            var notificationOption = new NotificationOptions
                                        {
                                            SMTPServer = RegHelper.regMachineSftISASUSServersExchange.GetValue("SMTPServer", "").ToString(),
                                            UseAnonymousAuthentication = Convert.ToBoolean(RegHelper.regMachineSftISASUSServersExchange.GetValue("UseAnonymousAuthentication", false)),
                                            Domain = RegHelper.regMachineSftISASUSServersExchange.GetValue("Domain", "").ToString(),
                                            Username = RegHelper.regMachineSftISASUSServersExchange.GetValue("Username", "").ToString(),
                                            Password = _generalUtils.DecryptString(RegHelper.regMachineSftISASUSServersExchange.GetValue("Password", "").ToString()),
                                            FromEMailID = RegHelper.regMachineSftISASUSServersExchange.GetValue("FromMailId", "").ToString(),
                                            ToEMailID = RegHelper.regMachineSftISASUSServersExchange.GetValue("ToMailIds", "").ToString(),
                                            SMTPPort = Convert.ToUInt32(RegHelper.regMachineSftISASUSServersExchange.GetValue("SMTPServerPort", "25")),
                                            UseSSL = Convert.ToBoolean(RegHelper.regMachineSftISASUSServersExchange.GetValue("UseSSL", false))
                                        };

            return notificationOption;
        }

        public void SetNotificationOptions(NotificationOptions notificationOptions)
        {
            // Value names must match GetNotificationOptions exactly, including "FromMailId" and
            // "ToMailIds" behind the FromEMailID and ToEMailID properties.
            RegHelper.regMachineSftISASUSServersExchange.SetValue("SMTPServer", notificationOptions.SMTPServer, RegistryValueKind.String);
            RegHelper.regMachineSftISASUSServersExchange.SetValue("UseAnonymousAuthentication", notificationOptions.UseAnonymousAuthentication, RegistryValueKind.DWord);
            RegHelper.regMachineSftISASUSServersExchange.SetValue("Domain", notificationOptions.Domain, RegistryValueKind.String);
            RegHelper.regMachineSftISASUSServersExchange.SetValue("Username", notificationOptions.Username, RegistryValueKind.String);
            // The password is stored encrypted under the machine key; GetNotificationOptions
            // decrypts it.
            RegHelper.regMachineSftISASUSServersExchange.SetValue("Password", _generalUtils.EncryptString(notificationOptions.Password), RegistryValueKind.String);
            RegHelper.regMachineSftISASUSServersExchange.SetValue("FromMailId", notificationOptions.FromEMailID, RegistryValueKind.String);
            RegHelper.regMachineSftISASUSServersExchange.SetValue("ToMailIds", notificationOptions.ToEMailID, RegistryValueKind.String);
            RegHelper.regMachineSftISASUSServersExchange.SetValue("SMTPServerPort", notificationOptions.SMTPPort, RegistryValueKind.DWord);
            RegHelper.regMachineSftISASUSServersExchange.SetValue("UseSSL", notificationOptions.UseSSL, RegistryValueKind.DWord);
        }

        /*END NOTIFICATION OPTIONS*/

        /*SERVEROPTIONS (SCCMOPTIONS)*/

        public List<ServerConnectionInfo> GetServerOptions(string serverType = null)
        {
            // A null serverType is passed through unchanged; how it filters the list is decided in
            // GeneralUtilities.
            return _generalUtils.GetServerOptions(serverType);
        }

        public void SetServerOptions(ServerConnectionInfo connectionInfo)
        {
           // Saving goes through GeneralUtilities while deletion below goes straight to
           // CatalogHelper, so the two paths use different helpers.
           _generalUtils.SetServerConnectionInfo(connectionInfo);
        }

        public void DeleteServerConnectionInfo(ServerConnectionInfo connectionInfo)
        {
            _catalogHelper.DeleteServerConnectionInfo(connectionInfo);
        }

        public void SetServerDeploymentOption(ServerConnectionInfo connectionInfo, Guid pluginID)
        {
            // Links the connection to the plugin identified by pluginID in the catalog.
            _catalogHelper.SetConnectionPlugin(connectionInfo, pluginID);
        }

        /// <summary>
        /// Reports whether the catalog's plugin types have been initialized.
        /// </summary>
        public bool CheckSupportedPackageTypes()
        {
            return _catalogHelper.ArePluginTypesInitialized();
        }
        /*END SERVEROPTIONS (SCCMOPTIONS)*/

        /*SOFTWARE REPOSITORY OPTIONS*/
        public SoftwareRepositoryInfo GetSoftwareRepositoryOptions()
        {
            return _generalUtils.GetSoftwareRepositoryOptions();
        }

        public void SetSoftwareRepositoryOptions(SoftwareRepositoryInfo softwareRepositoryOptions)
        {
            _generalUtils.SetSoftwareRepositoryOptions(softwareRepositoryOptions);
        }

        /*END SOFTWARE REPOSITORY OPTIONS*/

        /*Application Model Options*/

        public ApplicationModelOptions GetApplicationModelOptions()
        {
            // Application model options are stored only in the catalog; there is no registry
            // fallback.
            return _catalogHelper.GetApplicationModelOptions();
        }

        /// <summary>
        /// Returns the enumeration value groups the catalog defines for the application model
        /// options.
        /// </summary>
        public List<ASCMPropertyValueGroupType> GetApplicationModelOptionsEnumValues()
        {
            return _catalogHelper.GetApplicationModelEnumValues();
        }

        public void SetApplicationModelOptions(ApplicationModelOptions applicationModelOptions)
        {
            _catalogHelper.SetApplicationModelOptions(applicationModelOptions);
        }

        /*End Application Model Options*/

        /*CONNECTION TEST START*/

        public bool TestACTConnection(string server, string username, string password, string catalog, bool isWindowsAuth, out string message)
        {
            // Stays empty on success; on failure it carries the exception text for the caller to
            // show.
            message = string.Empty;
            string sqlConnectionString = string.Empty;

            // The builder composes the connection string from separate parts, and null arguments
            // become empty strings before they are set.
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = server ?? string.Empty,
                InitialCatalog = catalog ?? string.Empty
            };
            // With Windows authentication, integrated security is used and username and password
            // are ignored.
            if (isWindowsAuth)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = username ?? string.Empty;
                builder.Password = password ?? string.Empty;
            }
            sqlConnectionString = builder.ConnectionString;
            try
            {
                // Opening and then closing the connection is the whole test: success proves the
                // server is reachable and the credentials and catalog are accepted.
                var cn = new SqlConnection(sqlConnectionString);
                cn.Open();
                cn.Close();
                return true;
            }
            catch (Exception ex)
            {
                // The same message is both returned through the out parameter and logged at debug
                // level.
                message = ex.Message;
                Logging.logger.Debug(ex.Message);
                return false;
            }
        }

        public bool TestWelrotecBusConnection(string url, string userName, string password, bool isWindowsAuth)
        {
            try
            {
                // The integration assembly is loaded from the product location returned by
                // GeneralUtilities, so the test fails when the DLL is not in that folder.
                var appMgrInstallLocation = _generalUtils.GetAppMgrProductLocation();

                var assembly = Assembly.LoadFrom(string.Format("{0}\\AdminStudio.ESB.Integration.dll", appMgrInstallLocation));
                var type = assembly.GetType("AdminStudio.ESB.Integration.WelrotecServiceGateway");
                // Requires a public static Authenticate method; a missing type or method leads to
                // an exception inside the try, which is logged and turns into false.
                var method = type.GetMethod("Authenticate", BindingFlags.Static | BindingFlags.Public);
                // The three arguments are passed positionally and the returned object is converted
                // with Convert.ToBoolean.
                return Convert.ToBoolean(method.Invoke(null, new object[] { url, userName, password }));
            }
            catch (Exception ex)
            {
                Logging.logger.Error(string.Format("{0}\n{1}", ex.Message, ex.StackTrace));
                return false;
            }
        }

        public bool TestSCCMConnection(string server, string username, string password, string sitecode, bool isWindowsAuth)
        {
            // Replaced in every branch below; the final result is its IsConnected state after
            // Connect.
            var oManagementScope = new ManagementScope();
            // A null or empty site code returns false before any network work is done.
            if (string.IsNullOrEmpty(sitecode)) 
                return false;
            try
            {
                // The explicit credentials are used only when Windows authentication is off;
                // otherwise the scope connects as the current process identity.
                var options = new ConnectionOptions { Username = username, Password = password, Authentication = AuthenticationLevel.PacketPrivacy, Impersonation = ImpersonationLevel.Impersonate };
                // A null or empty server name, or one that resolves to a local or loopback
                // address, counts as the local machine.
                if (IsLocalMacchine(server))
                {
                    if (isWindowsAuth)
                    {
                        // Local connections use a path with no server prefix; example: site code
                        // "ABC" gives \root\Sms\site_ABC.
                        oManagementScope = new ManagementScope("\\root\\Sms\\site_" + sitecode);
                    }
                    else
                    {
                        oManagementScope = new ManagementScope("\\root\\Sms\\site_" + sitecode, options);
                    }
                }
                else
                {
                    if (isWindowsAuth)
                    {
                        // Remote connections prefix the server; example: server "srv01" and site
                        // code "ABC" give \\srv01\root\Sms\site_ABC.
                        oManagementScope = new ManagementScope(string.Format("\\\\{0}\\root\\Sms\\site_{1}", server, sitecode));
                    }
                    else
                    {
                        oManagementScope = new ManagementScope(string.Format("\\\\{0}\\root\\Sms\\site_{1}", server, sitecode), options);
                    }
                }
                // Connect throws when the namespace cannot be reached or the credentials are
                // refused, which the catch turns into false.
                oManagementScope.Connect();
            }
            catch (Exception exception)
            {
                Logging.logger.Error("Failed to connect to SCCM Server", exception);
                return false;
            }
            return oManagementScope.IsConnected;
        }



        #region TestSCCMConnection - Supporting Methods

        bool IsLocalIpAddress(string host)
        {
            try
            { // get host IP addresses
                IPAddress[] hostIPs = Dns.GetHostAddresses(host);
                // get local IP addresses
                IPAddress[] localIPs = Dns.GetHostAddresses(Dns.GetHostName());

                // test if any host IP equals to any local IP or to localhost
                foreach (IPAddress hostIP in hostIPs)
                {
                    // is localhost
                    if (IPAddress.IsLoopback(hostIP)) return true;
                    // is local address
                    foreach (IPAddress localIP in localIPs)
                    {
                        // Equality covers both address family and bytes, so an IPv4 and an IPv6
                        // address for the same machine only match if both appear in the two lists.
                        if (hostIP.Equals(localIP)) return true;
                    }
                }
            }
            catch
            {
            }
            // Reached when no address matched or name resolution threw.
            return false;
        }

        /// <summary>
        /// Treats a missing server name as local, so TestSCCMConnection builds a local namespace
        /// path for it.
        /// </summary>
        private bool IsLocalMacchine(string Server)
        {
            if (string.IsNullOrEmpty(Server))
                return true;
            return IsLocalIpAddress(Server);
        }


        /// <summary>
        /// Example: with Z: mapped to \\server\share, "Z:\apps\setup.msi" becomes
        /// "\\server\share\apps\setup.msi"; a path not in drive-letter form, or one whose drive
        /// lookup returns another status, gives an empty string. originalPath must not be null.
        /// </summary>
        public static string GetUNCPath(string originalPath)
        {
            // The buffer holds 512 characters and its capacity is passed as the size
            // WNetGetConnection may fill.
            StringBuilder sb = new StringBuilder(512);
            int size = sb.Capacity;

            // look for the {LETTER}: combination 
            if (originalPath.Length > 2 && originalPath[1] == ':')
            {
                // don't use char.IsLetter here as it can also return true for unicode chars
                char c = originalPath[0];
                // Only ASCII letters are accepted as drive letters, and the Length > 2 check above
                // means a bare "Z:" returns an empty string.
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
                {
                    // map the drive to its network path
                    int error = WNetGetConnection(originalPath.Substring(0, 2), sb, ref size);
                    // Both status 0 and 1201 are treated as the drive having a usable remote name.
                    if (error == 0 || error == 1201)
                    {
                        DirectoryInfo remotePath = new DirectoryInfo(originalPath);

                        // Drops the root from the full path; example: full path
                        // "Z:\apps\setup.msi" with root "Z:\" (length 3) leaves "apps\setup.msi".
                        string retVal = Path.GetFullPath(originalPath)
                            .Substring(Path.GetPathRoot(originalPath).Length);
                        // TrimEnd strips trailing whitespace from the remote name before the
                        // relative part is joined to it.
                        return Path.Combine(sb.ToString().TrimEnd(), retVal);
                    }
                }
            }
            // path didn't start with a drive: or wasn't mapped to a UNC path 
            return string.Empty;
        }

        #endregion

        /*CONNECTION TEST END*/

        /*Conflict Solver*/
        public List<AceInfo> GetAllACEs()
        {
            // Returns the standard rule list from GeneralUtilities without touching the catalog,
            // unlike GetConflictOptions.
            return _generalUtils.GetAllACEs();
        }

        /*End Conflict Solver*/

        /*FNMP*/

        public bool SyncFNMP(int groupId = 1)
        {
            try
            {
                Logging.logger.Debug("AdminStudio.Utilities.Provider.OptionsProvider.SyncFNMP: Loading ESG assembly...");
                // A separate GeneralUtilities with an empty connection string is used only to find
                // the install folder; the catalog connection still comes from _catalogHelper.
                var generalUtilities = new GeneralUtilities(string.Empty);
                var appMgrInstallLocation = generalUtilities.GetAppMgrProductLocation();

                var assembly = Assembly.LoadFrom(string.Format("{0}\\AdminStudio.ESB.Integration.dll", appMgrInstallLocation));
                var type = assembly.GetType("AdminStudio.ESB.Integration.IntegrationService");
                var obj = Activator.CreateInstance(type);
                // Binds to the overload taking (string, int); a missing overload leaves method
                // null and the Invoke below throws, which becomes false.
                var method = type.GetMethod("ImportWelrotecID", new Type[] { typeof(string), typeof(int) });
                Logging.logger.DebugFormat("AdminStudio.Utilities.Provider.OptionsProvider.SyncFNMP: Invoking ImportWelrotecID method for group: {0}", groupId);
                // Arguments are the catalog connection string and the group, which defaults to 1.
                var retVal = method.Invoke(obj, new object[] { _catalogHelper.ConnectionString, groupId });
                Logging.logger.Debug("AdminStudio.Utilities.Provider.OptionsProvider.SyncFNMP: ImportWelrotecID method complete");
                // The result's string form must be "True" or "False" (any casing) for
                // Boolean.Parse; a null result or other text throws and leads to false.
                return Boolean.Parse(retVal.ToString());
            }
            catch (Exception ex)
            {
                Logging.logger.Error(string.Format("{0}\n{1}", ex.Message, ex.StackTrace));
                return false;
            }
        }
        /*END FNMP*/
        /*APPPORTAL*/
        public bool SyncAppPortal(string deploymentConnectionName, int groupId = 1)
        {
            // Logs the arguments before anything can fail so a failed sync still leaves them in
            // the log.
            Logging.logger.DebugFormat("SyncAppPortal:params {0}, {1}", deploymentConnectionName, groupId);

            try
            {
                Logging.logger.Debug("AdminStudio.Utilities.Provider.OptionsProvider.SyncAppPortal: Loading ESG assembly...");
                var generalUtilities = new GeneralUtilities(string.Empty);
                var appMgrInstallLocation = generalUtilities.GetAppMgrProductLocation();

                var assembly = Assembly.LoadFrom(string.Format("{0}\\AdminStudio.ESB.Integration.dll", appMgrInstallLocation));
                var type = assembly.GetType("AdminStudio.ESB.Integration.IntegrationService");
                var obj = Activator.CreateInstance(type);
                // Binds to the overload taking (string, string, int): catalog connection string,
                // deployment connection name, group.
                var method = type.GetMethod("NotifyPublish", new Type[] { typeof (string), typeof (string), typeof (int) });
                Logging.logger.DebugFormat("AdminStudio.Utilities.Provider.OptionsProvider.SyncAppPortal: Invoking NotifyPublish method for group {0}", groupId);
                var retVal = method.Invoke(obj, new object[] { _catalogHelper.ConnectionString, deploymentConnectionName, groupId });
                Logging.logger.Debug("AdminStudio.Utilities.Provider.OptionsProvider.SyncAppPortal: NotifyPublish method complete");

                // Same parsing rule as SyncFNMP: the returned value's text must parse as a
                // boolean, otherwise the catch returns false.
                return Boolean.Parse(retVal.ToString());
            }
            catch (Exception ex)
            {
                Logging.logger.Error(string.Format("{0}\n{1}", ex.Message, ex.StackTrace));

                return false;
            }
        }

        /// <summary>
        /// methodName selects a public instance method that takes a single string; any name without
        /// such an overload makes GetMethod return null and the call ends in the catch with false.
        /// </summary>
        public bool GetLatestValuesFromAppPortal(string methodName)
        {
            Logging.logger.DebugFormat("GetLatestValuesFromAppPortal method");

            try
            {
                Logging.logger.Debug("AdminStudio.Utilities.Provider.OptionsProvider.GetLatestValuesFromAppPortal: Loading ESB assembly...");
                var generalUtilities = new GeneralUtilities(string.Empty);
                var appMgrInstallLocation = generalUtilities.GetAppMgrProductLocation();

                var assembly = Assembly.LoadFrom(string.Format("{0}\\AdminStudio.ESB.Integration.dll", appMgrInstallLocation));
                var type = assembly.GetType("AdminStudio.ESB.Integration.IntegrationService");
                var obj = Activator.CreateInstance(type);
                var method = type.GetMethod(methodName, new Type[] { typeof(string) });
                Logging.logger.DebugFormat("AdminStudio.Utilities.Provider.OptionsProvider.GetLatestValuesFromAppPortal: Invoking {0} method", methodName);
                // The only argument passed is the catalog connection string of this instance.
                var retVal = method.Invoke(obj, new object[] { _catalogHelper.ConnectionString });
                Logging.logger.DebugFormat("AdminStudio.Utilities.Provider.OptionsProvider.GetLatestValuesFromAppPortal: {0} method complete", methodName);
                return Boolean.Parse(retVal.ToString());
            }
            catch (Exception ex)
            {
                Logging.logger.Error(string.Format("{0}\n{1}", ex.Message, ex.StackTrace));

                return false;
            }
        }
        public List<SupportedPluginLite> GetSupportedOPluginsList()
        {
            return null;
        }
        /*END APPPORTAL*/
    }

}
