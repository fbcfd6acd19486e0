/*
 * Imports a Windows Installer package into the host's catalog and checks candidate transforms and
 * patches for it. The import first reads transforms, patches and command lines from custom data,
 * and falls back to the TRANSFORMS and PATCH values in the install command line. It then copies
 * the package's folder to a temp directory, patches that copy through msi.dll, opens it read-only
 * and applies transforms. Finally it records summary values, properties and table rows, then setup
 * and doc files. ValidateSupportFiles marks each candidate file as applicable (=1) or not (=0).
 * UpgradePackage re-reads only the File table when IsPluginUpgradeRequired finds an older catalog
 * version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.Logger;
using AdminStudio.Utilities;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Deployment.WindowsInstaller.Package;
using PluginInfo;

namespace MsiPlugin
{
    public class MsiPlugin : BaseMsiImportPlugin, ISupportSupportFileValidation, ISupportFileImport, ISupportImport, ISupportPluginUpgrade, ISupportPackageFeedImport 
    {
        /// <summary>
        /// Used both for registration and as the key into upgradeSequence, so the two must stay the
        /// same string.
        /// </summary>
        private const string PLUGINVERSION = "5.0";
        /// <summary>
        /// Maps a plugin version to the kind of catalog upgrade it needs; IsPluginUpgradeRequired
        /// only ever looks up the current version.
        /// </summary>
        private Dictionary<string, PluginUpgradeType> upgradeSequence = new Dictionary<string, PluginUpgradeType>
        {
            {PLUGINVERSION, PluginUpgradeType.CompressedFilePathsStored}
        };

        #region Constructor

        public MsiPlugin() :
            base("Microsoft Windows Installer Import Plugin", "Microsoft Windows installer package (.msi)",
                 new Guid("{D0CC83B7-2B04-438f-8F8F-0C57D6B3AB1B}"), PLUGINVERSION, AFActionType.CustomAction)
        { }

        #endregion Constructor

        #region Overridden Methods

        #region Initialize
        /// <summary>
        /// Registers .msi as the main type, with .msp and .mst as extra supported file types.
        /// </summary>
        public override RegisteredPlugin Initialize()
        {
            var extraSupport = new List<PluginExtraSupport>
            {
                new PluginExtraSupport(@".msp", "Windows Installer patch file", true),
                new PluginExtraSupport(@".mst", "Windows Installer transform file", true)
            };

            return new RegisteredPlugin(ID, Name, Description, @"MsiPlugin.dll", "msi", GetTypeIcon(), PLUGINVERSION, extraSupport, true, this.PluginAction);
        }
        #endregion Initialize

        #region Catalog Tables
        /// <summary>
        /// Catalog table names returned to the host for this plugin's import data; the package,
        /// transform, patch and setup-file tables filled during Import are among them.
        /// </summary>
        public override IEnumerable<string> CustomDataForImport()
        {
            return new List<string>
            {
                @"cstblPackage",
                @"cstblTransformFile",
                @"cstblPatchFile",
                @"cstblSetupFiles",
                @"cstblPEApplicationData",
                @"cstblPEDriverData",
                "cstblPESummary",
                @"csmsiActionText",
                @"csmsiAdminExecuteSequence",
                @"csmsiAdminUISequence",
                @"csmsiAdvtExecuteSequence",
                @"csmsiAdvtUISequence",
                @"csmsiAppId",
                @"csmsiAppSearch",
                @"csmsiBBControl",
                @"csmsiBillboard",
                @"csmsiBinary",
                @"csmsiBindImage",
                @"csmsiCCPSearch",
                @"csmsiCheckBox",
                @"csmsiClass",
                @"csmsiComboBox",
                @"csmsiCompLocator",
                @"csmsiComplus",
                @"csmsiComponent",
                @"csmsiCondition",
                @"csmsiControl",
                @"csmsiControlCondition",
                @"csmsiControlEvent",
                @"csmsiCreateFolder",
                @"csmsiCustomAction",
                @"csmsiDialog",
                @"csmsiDirectory",
                @"csmsiDrLocator",
                @"csmsiDuplicateFile",
                @"csmsiEnvironment",
                @"csmsiError",
                @"csmsiEventMapping",
                @"csmsiExtension",
                @"csmsiFeature",
                @"csmsiFeatureComponents",
                @"csmsiFile",
                @"csmsiFileSFPCatalog",
                @"csmsiFont",
                @"csmsiIcon",
                @"csmsiIniFile",
                @"csmsiIniLocator",
                @"csmsiInstallExecuteSequence",
                @"csmsiInstallUISequence",
                @"csmsiIsolatedComponent",
                @"csmsiLaunchCondition",
                @"csmsiListBox",
                @"csmsiListView",
                @"csmsiLockPermissions",
                @"csmsiMIME",
                @"csmsiMedia",
                @"csmsiModuleComponents",
                @"csmsiModuleDependency",
                @"csmsiModuleExclusion",
                @"csmsiModuleSignature",
                @"csmsiMoveFile",
                @"csmsiMsiAssembly",
                @"csmsiMsiAssemblyName",
                @"csmsiMsiDigitalCertificate",
                @"csmsiMsiDigitalSignature",
                @"csmsiMsiFileHash",
                @"csmsiMsiPatchHeaders",
                @"csmsiODBCAttribute",
                @"csmsiODBCDataSource",
                @"csmsiODBCDriver",
                @"csmsiODBCSourceAttribute",
                @"csmsiODBCTranslator",
                @"csmsiPatch",
                @"csmsiPatchPackage",
                @"csmsiProgId",
                @"csmsiProperty",
                @"csmsiPublishComponent",
                @"csmsiRadioButton",
                @"csmsiRegLocator",
                @"csmsiRegistry",
                @"csmsiRemoveFile",
                @"csmsiRemoveIniFile",
                @"csmsiRemoveRegistry",
                @"csmsiReserveCost",
                @"csmsiSFPCatalog",
                @"csmsiSelfReg",
                @"csmsiServiceControl",
                @"csmsiServiceInstall",
                @"csmsiShortcut",
                @"csmsiSignature",
                @"csmsiTextStyle",
                @"csmsiTypeLib",
                @"csmsiUIText",
                @"csmsiUpgrade",
                @"csmsiVerb",
                @"csmsisys_Columns",
                @"csmsisys_Tables",
                @"csmsisys_Validation",
                @"ASCMPackageJavaSummary"
            };
         }
        #endregion Catalog Tables

        #region GetTypeIcon

        /// <summary>
        /// Loads the icon from an embedded resource; on any failure it logs a message and returns
        /// null, so registration goes ahead without an icon.
        /// </summary>
        private byte[] GetTypeIcon()
        {
            try
            {
                return GetTypeIcon("MsiPlugin.Msi16.png", Assembly.GetExecutingAssembly());
            }
            catch
            {
                ReportMessage("Error extracting Msi icon!");
            }
            return null;
        }
        #endregion GetTypeIcon

        #region ValidateTarget
        /// <summary>
        /// Accepts only a .msi extension, ignoring case, so "Setup.MSI" passes; null or whitespace
        /// is rejected before Path is called.
        /// </summary>
        public override bool ValidateTarget(string target)
        {
            return (!string.IsNullOrWhiteSpace(target)) && Path.GetExtension(target).Equals(".msi", StringComparison.OrdinalIgnoreCase);
        }
        #endregion ValidateTarget
        #endregion Overridden Methods
        #region Private Methods
        /// <summary>
        /// Returns the value of the first match with its quotes removed. For example, `/i x.msi
        /// TRANSFORMS="a.mst;b.mst"` matches ` TRANSFORMS="a.mst;b.mst"`; cutting before the first
        /// quote and trimming quotes leaves `a.mst;b.mst`. With no match the result is an empty
        /// string. The callers' patterns need a leading space, so a token at the very start is not
        /// found.
        /// </summary>
        private static string ExtractMsiCommandLineValue(string sourceString, string token)
        {
            MatchCollection matches = Regex.Matches(sourceString, token, RegexOptions.IgnoreCase);

            if (matches.Count > 0)
            {
                string matchedText = matches[0].Value;
                return matchedText.Remove(0, matchedText.IndexOf('"')).Trim(new char[] { '"' });
            }

            return string.Empty;
        }

        #endregion Private Methods
        #region ISupportImport Members
        /// <summary>
        /// Runs the full import: resolve transforms and patches, get the icon, read the package,
        /// then register setup and doc files; any exception from a step ends the import.
        /// </summary>
        IImportData ISupportImport.Import(IActionData actionData, IImportData importData)
        {
            // Called before CustomData and FileName are read below.
            InitAction(actionData);
            InitProgressReporting();
            ReportMessage(string.Format("Importing {0}", FileName));
            ((PluginImport)importData).PkgType = (int)PackageType.eptMSI;

            //  A zero-length file is not a valid MSI installer so raise an exception
            if (new FileInfo(importData.FileName).Length == 0)
                throw new Exception("File is not a valid MSI installer");
            Dictionary<string, TableMapping> tableMappingsByMsiName = LoadKnownTableMappings();

            // Each TryGetValue here leaves null when the key is missing, and null counts as "not
            // supplied" in the checks that follow.
            string transformList;
            transformList = CustomData.TryGetValue("Transforms", out transformList) ? transformList : null;

            string patchList;
            patchList = CustomData.TryGetValue("Patches", out patchList) ? patchList : null;

            string installCommandLine;
            installCommandLine = CustomData.TryGetValue("InstallCommandLine", out installCommandLine) ? installCommandLine : null;

            // Values from custom data replace any command line already stored on importData;
            // otherwise the stored one stays.
            if (!string.IsNullOrEmpty(installCommandLine))
                importData.SetImportProperty("InstallCommandLine", installCommandLine, false);

            string uninstallCommandLine;
            uninstallCommandLine = CustomData.TryGetValue("UninstallCommandLine", out uninstallCommandLine) ? uninstallCommandLine : null;

            if (!string.IsNullOrEmpty(uninstallCommandLine))
                importData.SetImportProperty("UninstallCommandLine", uninstallCommandLine, false);

            // Read back from importData, so the command-line fallback works whether the value came
            // from custom data or was already set.
            string msiProperty = importData.GetImportProperty("InstallCommandLine");
            // Used only when no explicit transform list was given. Names found in the package
            // folder get that folder as a prefix; others are kept as written.
            if (!string.IsNullOrEmpty(msiProperty) && string.IsNullOrEmpty(transformList))
                transformList = ValidateTransformFiles(Path.GetDirectoryName(importData.FileName),ExtractMsiCommandLineValue(msiProperty, " TRANSFORMS\\s*=\\s*\"[^\"]*\""));
            
            // Patch names from the command line are taken as written, with no folder lookup.
            if (!string.IsNullOrEmpty(msiProperty) && string.IsNullOrEmpty(patchList))
                patchList = ExtractMsiCommandLineValue(msiProperty, " PATCH\\s*=\\s*\"[^\"]*\"");

            #region Extract Icon

            ReportMessage("\tExtracting Application Icon");
            importData.Icon = GetFileIcon(FileName);
            ReportMessage(string.Format("\tIcon Extraction {0}", importData.Icon != null ? "Complete" : "Failed"));

            #endregion Extract Icon

            ReportMessage("\tOpening MSI for data extraction");

            // Must run before setup-file registration because importData.Icon and the package
            // fields are already set by then; it also throws if a patch or transform fails.
            ImportPackage(importData, tableMappingsByMsiName, transformList, patchList);

            //  Enumerate setup files
            ReportMessage("\tEnumerating setup files...");
            var sourcePath = Path.GetDirectoryName(FileName);
            // sourcePath.Length + 1 is the index just past the folder and its separator: 7 for
            // C:\pkg, where a relative name such as data\a.cab begins.
            RegisterSetupFiles(importData, sourcePath, "*.*", sourcePath.Length + 1, true);

            ImportDocFiles(importData);

            ReportMessage(string.Format("{0} => Data Extraction Complete", DateTime.Now));
            return importData;
        }

        /// <summary>
        /// Works only on a temp copy. Patches are applied to the file on disk before it is opened,
        /// so the opened package sees the patched tables. Transforms are applied to the open
        /// package, then fields and tables are read from the result.
        /// </summary>
        private void ImportPackage(IImportData importData, Dictionary<string, TableMapping> tableMappingsByMsiName, string transformList, string patchList)
        {
            var MsiTemporaryDirectory = CopyAllOriginalFilesToTemp(importData.FileName, transformList, patchList);
            // The file opened is named from OriginalMSIFileName inside the temp copy of the
            // package folder.
            string filePath = Path.Combine(MsiTemporaryDirectory, importData.OriginalMSIFileName);

            if (!string.IsNullOrEmpty(patchList))
                ApplyPatches(importData, patchList, MsiTemporaryDirectory);

            using (var package = new InstallPackage(filePath, DatabaseOpenMode.ReadOnly))
            {
                package.DeleteOnClose(MsiTemporaryDirectory);
                package.Message += delegate(string s, object[] args)
                {
                    ReportMessage("\t" + s, args);
                };
                // Transforms are applied before any field is read, so every value below reflects
                // them.
                if (!string.IsNullOrEmpty(transformList))
                    ApplyTransforms(importData, package, transformList, MsiTemporaryDirectory);
                var directoryParser = new MsiDirectoryParser();
                #region Import MSI Package Fields

                ReportMessage("\tPopulating base MSI properties");
                importData.PackageCode = package.GetPackageCode();
                importData.ProductCode = package.GetProperty("ProductCode");
                importData.UpgradeCode = package.GetProperty("UpgradeCode");
                importData.Manufacturer = package.GetProperty("Manufacturer");
                importData.Comments = package.GetComments();
                // Stored as the strings "True" or "False" from bool.ToString.
                importData.ImportProperties.Add("Is64Bit", package.Is64Bit().ToString());
                importData.ProductName = package.GetProperty("ProductName");
                importData.DisplayedProductName = importData.ProductName;
                importData.ProductVersion = package.GetProperty("ProductVersion");
                importData.ProductLanguage = package.GetProductLanguage();
                var rowdata = new Dictionary<string, object>
                {
                    {"Architecture", package.Is64Bit() ? "X64" : "X86"},
                };
                importData.AddToCatalog("csPackageInfo", rowdata, true);
                AddPackagePropertiesTable(importData);
                // Any failure here is ignored, for example when the table does not exist.
                try
                {
                    //ProductConfiguration table is import in the Process Package Table method and seems to
                    //Exist after import.  There is no reason to keep this table and product packager doesn't know
                    //What to do with it either.
                    package.Execute("DROP TABLE ISProductConfigurationInstanceProperty");
                }
                catch
                {
                }

                #endregion Import MSI Package Fields

                // Copies the package's tables into the catalog using the known MSI-to-catalog
                // mappings, with directoryParser passed along.
                ProcessPackageTables(importData, tableMappingsByMsiName, package, directoryParser);
            }
            // Runs after the using block has closed the package.
            MsiTemporaryDirectory.Dispose();
        }

        /// <summary>
        /// Puts sourcePath before each ;-separated name that exists there and keeps the rest
        /// unchanged. For example, with C:\pkg and "a.mst;x.mst" where only a.mst exists, the
        /// result is "C:\pkg\a.mst;x.mst". An empty input becomes "" again, because Split yields
        /// one empty name.
        /// </summary>
        private string ValidateTransformFiles(string sourcePath, string transformfiles)
        {
            var fileNamesWithFullPaths = new StringBuilder();
            foreach (var file in transformfiles.Split(new char[] { ';' }))
            {
                if (File.Exists(string.Format(@"{0}\{1}", sourcePath, file)))
                    fileNamesWithFullPaths.AppendFormat(@"{0}\{1};", sourcePath, file);
                else
                    fileNamesWithFullPaths.AppendFormat(@"{0};", file);
            }

            // Drops the separator that was appended after the last name.
            if (fileNamesWithFullPaths.Length > 0)
                return fileNamesWithFullPaths.Remove(fileNamesWithFullPaths.Length - 1, 1).ToString();
            return transformfiles;
        }

        #region Patch

        /// <summary>
        /// Patches run with the installer UI suppressed, and the previous UI level comes back when
        /// MsiUIHelper is disposed. Patches are applied in list order to the temp copy of the
        /// package.
        /// </summary>
        private void ApplyPatches(IImportData importData, string patchList, ASTempDirectory MsiTemporaryDirectory)
        {
            using (new MsiUIHelper())
            {
                var patches = patchList.Split(new char[] { ';' });
                for (var i = 0; i < patches.Length; i++)
                {
                    var patch = patches[i];
                    try
                    {
                        // The patch is taken from the temp directory by file name only;
                        // CopyRelatedFiles put the copies there.
                        string filePath = !string.IsNullOrEmpty(patch) ? Path.Combine(MsiTemporaryDirectory, Path.GetFileName(patch)) : patch;
                        string msiFilePath = !string.IsNullOrEmpty(FileName) ? Path.Combine(MsiTemporaryDirectory, Path.GetFileName(FileName)) : FileName;
                        ReportMessage("\tApplying patch file {0}", Path.GetFileNameWithoutExtension(patch));
                        // The install type value 1 means the patch is applied to the package file
                        // at msiFilePath, not to an installed product.
                        uint result = NativeMethods.MsiApplyPatch(filePath, msiFilePath, NativeMethods.INSTALLTYPE_NETWORK_IMAGE, string.Empty);
                        // A nonzero result is a Windows Installer error code. It becomes an
                        // exception, which the catch logs and rethrows, so the first failing patch
                        // stops the import while earlier patches stay applied and catalogued.
                        if (result != 0)
                            throw new Exception(@"Failed to apply patch: " + result);
                        // The row records the patch's original path and that file's UTC
                        // modification time, not the temp copy's.
                        var rowdata = new Dictionary<string, object>
                                        {
                                            {"PkgRowID_", null},    //  We don't need to provide a row key since this is null and the table will always be the primary key
                                            {"PatchFile", patch},
                                            {"OriginalPatchLocation", patch},
                                            {"FileModifiedDate",  File.GetLastWriteTimeUtc(patch)}
                                        };
                        importData.AddToCatalog("cstblPatchFile", rowdata, true);
                        ReportMessage("\tSuccessfully applied patch [{0}]",
                                      Path.GetFileNameWithoutExtension(patch));
                    }
                    catch (Exception ex)
                    {
                        ReportMessage("\tFailed to apply patch {0} {1}",
                                      Path.GetFileNameWithoutExtension(patch), ex.Message);
                        throw;
                    }
                }
            }
        }
        #endregion Patch

        #region Temp

        /// <summary>
        /// Copies the package folder and all its subfolders into a new temp directory, keeping
        /// relative paths and clearing read-only flags. Transforms and patches are then added to
        /// the temp root by name.
        /// </summary>
        private ASTempDirectory CopyAllOriginalFilesToTemp(string filePath, string transformList, string patchList)
        {
            var dirInfo = new ASTempDirectory();
            string directoryName = Path.GetDirectoryName(filePath);
            string[] files = Directory.GetFiles(directoryName, "*", SearchOption.AllDirectories);
            foreach (var file in files)
            {
                // For example, C:\pkg\sub\a.cab under C:\pkg gives sub\a.cab.
                string dest = file.Substring(directoryName.Length + 1); // The extra plus one is due to the split \
                string tempFile = Path.Combine(dirInfo, dest);
                string tempDir = Path.GetDirectoryName(tempFile);
                if (!Directory.Exists(tempDir))
                    Directory.CreateDirectory(tempDir);
                // No overwrite is needed because the temp directory starts empty and each relative
                // path occurs once.
                File.Copy(file, tempFile, false);
                var attributes = File.GetAttributes(tempFile);
                // The read-only flag is cleared so that patching can write to the copy.
                if (attributes.HasFlag(FileAttributes.ReadOnly))
                    File.SetAttributes(tempFile, attributes & ~FileAttributes.ReadOnly);
            }
            CopyRelatedFiles(transformList, dirInfo);
            CopyRelatedFiles(patchList, dirInfo);
            return dirInfo;
        }

        /// <summary>
        /// Places each listed file in the temp root under its file name. A name that is already
        /// there, such as one copied with the package folder, is skipped, so the first file with a
        /// given name wins. A file that fails to copy is logged and the rest continue.
        /// </summary>
        private void CopyRelatedFiles(string files, string tempDirFullName)
        {
            if (string.IsNullOrEmpty(files))
                return;
            var separators = new[] { ';' };
            var filePath = files.Split(separators);
            foreach (var file in filePath)
            {
                var fileName = Path.GetFileName(file);
                try
                {
                    var dest = Path.Combine(tempDirFullName, fileName);
                    if (File.Exists(dest))
                        continue;
                    File.Copy(file, dest, true);
                    var attributes = File.GetAttributes(dest);
                    if (attributes.HasFlag(FileAttributes.ReadOnly))
                        File.SetAttributes(dest, attributes & ~FileAttributes.ReadOnly);
                }
                catch (Exception ex)
                {
                    ReportMessage((ex.InnerException ?? ex).ToString());
                }
            }
        }

        #endregion Temp

        #region Transforms

        /// <summary>
        /// For each ;-separated path, a missing file is logged and skipped. Otherwise the
        /// transform's own error-suppression flags are read and the temp copy with the same file
        /// name is applied to the open package. The original path is then recorded in the catalog
        /// and on importData.
        /// </summary>
        private void ApplyTransforms(IImportData importData, InstallPackage package, string transformList, ASTempDirectory MsiTemporaryDirectory)
        {
            foreach (string transformPath in transformList.Split(new char[] { ';' }))
            {
                if (!File.Exists(transformPath))
                {
                    ReportMessage(@"	Could not locate transform file as specified." +
                            @"Failed to apply [{0}] ", Path.GetFileNameWithoutExtension(transformPath));
                    continue;
                }
                try
                {
                    var supressErrors = GetSupressKeysFromTransform(transformPath);
                    string originalTransformPath = transformPath;
                    ReportMessage(@"	Applying transform file {0}",
                                    Path.GetFileNameWithoutExtension(originalTransformPath));
                    if (!File.Exists(originalTransformPath))
                    {
                        originalTransformPath = Path.Combine(Path.GetDirectoryName(FileName), originalTransformPath);
                        ReportMessage(@"	Could not locate file as specified, searching in source location");
                    }

                    // The transform actually applied is the copy in the temp directory, found by
                    // file name.
                    string filePath = !string.IsNullOrEmpty(transformPath) ? Path.Combine(MsiTemporaryDirectory, Path.GetFileName(transformPath)) : transformPath;
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        package.ApplyTransform(filePath, supressErrors);
                        var rowdata = new Dictionary<string, object>
                        {
                            {"PkgRowID_", null},    //  We don't need to provide a row key since this is null and the table will always be the primary key
                            {"OriginalTransformLocation", transformPath},
                            {"TransformFile", transformPath},
                            {"ProductLanguage", package.GetProductLanguage()},
                            {"FileModifiedDate",  File.GetLastWriteTimeUtc(transformPath)}
                        };
                        importData.AddToCatalog("cstblTransformFile", rowdata, true);
                        importData.AddTransform(transformPath);

                        ReportMessage(@"	Successfully applied transform [{0}]", Path.GetFileNameWithoutExtension(transformPath));
                    }
                }
                catch (Exception)
                {
                    // Any failure becomes a new exception carrying only this message; the original
                    // exception is not kept, and the import stops.
                    string msg = string.Format(@"	Failed to apply the transform [{0}]", Path.GetFileNameWithoutExtension(transformPath));
                    ReportMessage(msg);
                    throw new Exception(msg);
                }
            }
        }

        /// <summary>
        /// In a transform's summary information, the low 16 bits of Character Count hold the error
        /// conditions to suppress when it is applied. For example, 0x001F0003 gives 0x0003, and
        /// adding the code-page flag (0x20) makes 0x0023. The code-page flag is added in every
        /// case.
        /// </summary>
        private static TransformErrors GetSupressKeysFromTransform(string transformFile)
        {
            TransformErrors supressErrors;
            using (var summaryInfo = new SummaryInfo(transformFile, false))
            {
                supressErrors = (TransformErrors)(summaryInfo.CharacterCount & 0xffff);
            }
            if ((supressErrors & TransformErrors.ChangeCodePage) != TransformErrors.ChangeCodePage)
                supressErrors |= TransformErrors.ChangeCodePage;
            return supressErrors;
        }

        #endregion Transforms

        #region Progress Events

        /// <summary>
        /// Sets a step size of 10 and posts the first progress update before any work starts.
        /// </summary>
        private void InitProgressReporting()
        {
            ProgressReport.StepSize = 10;
            ProgressReport.UpdateProgress();
            PostProgressEvent(ProgressReport);
        }

        #endregion Progress Events

        #endregion ISupportImport Members

        #region Catalog Scripts

        /// <summary>
        /// Gets the catalog creation scrpit.
        /// </summary>
        /// <returns></returns>
        private string GetCatalogCreationScrpit()
        {
            // On any failure the error is logged and an empty script is returned.
            try
            {
                using (var scriptStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("MsiPlugin.Msi.sql"))
                using (var scriptStreamReader = new StreamReader(scriptStream))
                {
                    return scriptStreamReader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                ReportMessage("Error extracting Msi custom table creation script: {0}", ex.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// Upgrade and creation return the same embedded script.
        /// </summary>
        public override string CatalogUpgradeScript()
        {
            return GetCatalogCreationScrpit();
        }

        public override string CatalogCreationScript()
        {
            return GetCatalogCreationScrpit();
        }
        #endregion

        /// <summary>
        /// Reads the ;-separated SupportFiles list and reports each file as `path=1` or `path=0`
        /// through ReportDataMessage, with the trailing semicolon removed. "a-ok" is returned on
        /// success; an empty string is returned after any exception, which is logged.
        /// </summary>
        public string ValidateSupportFiles(IActionData actionData)
        {
            try
            {
                InitAction(actionData);
                string supportFileList;
                supportFileList = CustomData.TryGetValue("SupportFiles", out supportFileList) ? supportFileList : null;

                if (string.IsNullOrEmpty(supportFileList))
                {
                    ReportMessage("ValidateSupportFiles: No support files to validate");
                }
                else
                {
                    var resultString = new StringBuilder();
                    var supportFiles = supportFileList.Split(new char[] { ';' });
                    // The first file's extension decides how the whole list is checked; for
                    // example, "a.mst;b.msp" is checked entirely as transforms.
                    var ext = (new FileInfo(supportFiles.First())).Extension;
                    if (ext.EqualsIgnoreCase(".mst"))
                    {
                        resultString.Append(ValidateTransforms(supportFiles));
                    }
                    else if (ext.EqualsIgnoreCase(".msp"))
                        resultString.Append(ValidatePatches(supportFiles));
                    else
                    {
                        // Files of any other type are all marked as not applicable.
                        foreach (var fileName in supportFiles)
                            resultString.Append(fileName + @"=0;");
                    }
                    if (resultString[resultString.Length - 1] == ';')
                        resultString.Remove(resultString.Length - 1, 1);
                    ReportDataMessage("ValidateSupportFiles: " + resultString);
                }
                return "a-ok";
            }
            catch (Exception ex)
            {
                ReportMessage("ValidateSupportFiles Error: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// A patch counts as applicable when its summary Template, which for a patch lists target
        /// product codes, contains this package's ProductCode. Files are checked oldest first, and
        /// any error marks the patch not applicable.
        /// </summary>
        private string ValidatePatches(string[] supportFiles)
        {
            using (var package = new InstallPackage(FileName, DatabaseOpenMode.ReadOnly))
            {
                var validPatches = new List<string>();
                var invalidPatches = new List<string>();
                foreach (var patch in OrderFilesByModifiedDate(supportFiles))
                {
                    try
                    {
                        using (var summaryInfo = new SummaryInfo(patch, false))
                        {
                            if (summaryInfo.Template.Contains(package.GetProperty("ProductCode")))
                            {
                                Logging.logger.Info(patch + " was auto-selected");
                                validPatches.Add(patch);
                            }
                            else
                            {
                                Logging.logger.Info(patch + " was not auto-elected because property ProductCode was not found.");
                                invalidPatches.Add(patch);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        Logging.logger.Info(patch + " was not auto-elected because" + ex.Message);
                        invalidPatches.Add(patch);
                    }
                }
                var resultString = new StringBuilder();
                AppendResults(validPatches, invalidPatches, resultString);
                
                return resultString.ToString();
            }
        }

        /// <summary>
        /// A transform must pass two checks: IsTransformValid against the package, and a trial
        /// apply with the ViewTransform flag. The package at FileName is opened once, read-only,
        /// and that same open package is used for every file in date order.
        /// </summary>
        private string ValidateTransforms(string[] supportFiles){
            var validTransforms = new List<string>();
            var invalidTransforms = new List<string>();
            using (var package = new InstallPackage(FileName, DatabaseOpenMode.ReadOnly))
            {
                foreach (var transform in OrderFilesByModifiedDate(supportFiles))
                {
                    try
                    {
                        using (var summaryInfo = new SummaryInfo(transform, false))
                        {
                            if (package.IsTransformValid(summaryInfo))
                            {
                                try
                                {
                                    package.ApplyTransform(transform, TransformErrors.ViewTransform);
                                    validTransforms.Add(transform);
                                    Logging.logger.Info(transform + " was auto-selected");
                                }
                                catch (Exception ex)
                                {
                                    Logging.logger.Info(transform + " was not auto-elected because" + ex.Message);
                                    invalidTransforms.Add(transform);
                                }
                            }
                            else
                            {
                                Logging.logger.Info(transform + " was not auto-elected because it is not a valid transform.");
                                invalidTransforms.Add(transform);
                                //Transform is invalid for this file.
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.logger.Info(transform + " was not auto-elected because" + ex.Message);
                        invalidTransforms.Add(transform);
                    }
                }
                var resultString = new StringBuilder();
                AppendResults(validTransforms, invalidTransforms, resultString);
                
                return resultString.ToString();
            }
        }

        /// <summary>
        /// Writes valid entries first as "=1;" and then invalid ones as "=0;", so the output
        /// follows the grouping, not the input order. For example, valid [b.mst] and invalid
        /// [a.mst] give "b.mst=1;a.mst=0;".
        /// </summary>
        private static void AppendResults(IEnumerable<string> valid, IEnumerable<string> invalid, StringBuilder result)
        {
            foreach (var transform in valid)
            {
                result.Append(transform + @"=1;");
            }

            foreach (var invalidTransform in invalid)
            {
                result.Append(invalidTransform + @"=0;");
            }
        }

        /// <summary>
        /// Sorts the given array in place by last write time, oldest first, and returns that same
        /// array. A file that does not exist gets the default time of 1601 and sorts first.
        /// </summary>
        private static string[] OrderFilesByModifiedDate(string[] files)
        {
            var dates = new DateTime[files.Length];

            for (var i = 0; i < files.Length; i++)
            {
                var fi = new FileInfo(files[i]);
                dates[i] = fi.LastWriteTime;
            }
            Array.Sort(dates, files);
            return files;
        }

        #region ISupportFileImport Members

        /// <summary>
        /// Only these catalog tables are refreshed by UpgradePackage.
        /// </summary>
        public IEnumerable<string> GetCustomTablesForUpgrade()
        {
            return new List<string>
            {
                @"csmsiFile",
                @"ASCMPackageJavaSummary"
            };
        }

        #endregion

        #region ISupportPluginUpgrade Members

        /// <summary>
        /// For example, "4.2" is less than "5.0" and gives CompressedFilePathsStored, while "5.0"
        /// gives None. A string with a single part, such as "5", makes the Version constructor
        /// throw.
        /// </summary>
        public PluginUpgradeType IsPluginUpgradeRequired(string version)
        {
            var currentVer = new Version(version);
            var newVer = new Version(PluginVersion);
            if (currentVer < newVer)
                return upgradeSequence[PLUGINVERSION];
            else
                return PluginUpgradeType.None;
        }

        /// <summary>
        /// Copies the package into a fresh temp directory and opens the copy read-only to re-import
        /// only its File table. Any exception is logged and null is returned instead of importData.
        /// </summary>
        public IImportData UpgradePackage(IActionData actionData, IImportData importData, string updateType)
        {
            InitAction(actionData);
            ((PluginImport)importData).PkgType = (int)PackageType.eptMSI;
            try
            {
                using (var tempDirInfo = new ASTempDirectory())
                {
                    string path = Path.Combine(tempDirInfo, Path.GetFileName(FileName));
                    File.Copy(FileName, path);
                    using (var package = new InstallPackage(path, DatabaseOpenMode.ReadOnly))
                    {
                        ProcessFileTable(importData, package);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.logger.Error(FileName + " was not auto extracted because" + ex.Message);
                //Return null handles case where msi installer does not contain a file table.
                return null;
            }
            return importData;
        }

        #endregion
       
    }
}
