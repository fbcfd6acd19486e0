/*
 * Chooses which transform files apply to a Windows Installer package. ValidateTransforms opens the
 * package read-only, orders the candidate files from oldest to newest by last write time, then
 * tests each one against the package and applies it when it is valid. Each later file is therefore
 * tested against the package as changed by the transforms applied before it. The accepted paths
 * come back joined by semicolons. MSICustomTables separately supplies a fixed list of table names.
 */
using Microsoft.Deployment.WindowsInstaller.Package;
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using AdminStudio.Logger;

namespace AdminStudio.Utilities.PluginHelpers
{
    public class WindowsInstallerPackageHelper
    {
        /// <summary>
        /// Builds a new list on every read, so a caller may add or remove entries without affecting
        /// other callers. Each name starts with cs, and the three cstblPE names come before the
        /// csmsi names.
        /// </summary>
        public static List<string> MSICustomTables
        {
            get
            {
                return new List<string>() 
            {
                  "cstblPEApplicationData", 
                  "cstblPEDriverData", 
                  "cstblPESummary", 
                  "csmsiActionText", 
                  "csmsiAdminExecuteSequence", 
                  "csmsiAdminUISequence", 
                  "csmsiAdvtExecuteSequence", 
                  "csmsiAdvtUISequence", 
                  "csmsiAppId", 
                  "csmsiAppSearch", 
                  "csmsiBBControl", 
                  "csmsiBillboard", 
                  "csmsiBinary", 
                  "csmsiBindImage", 
                  "csmsiCCPSearch", 
                  "csmsiCheckBox", 
                  "csmsiClass", 
                  "csmsiComboBox", 
                  "csmsiCompLocator", 
                  "csmsiComplus", 
                  "csmsiComponent", 
                  "csmsiCondition", 
                  "csmsiControl", 
                  "csmsiControlCondition", 
                  "csmsiControlEvent", 
                  "csmsiCreateFolder", 
                  "csmsiCustomAction", 
                  "csmsiDialog", 
                  "csmsiDirectory", 
                  "csmsiDrLocator", 
                  "csmsiDuplicateFile", 
                  "csmsiEnvironment", 
                  "csmsiError", 
                  "csmsiEventMapping", 
                  "csmsiExtension", 
                  "csmsiFeature", 
                  "csmsiFeatureComponents", 
                  "csmsiFile", 
                  "csmsiFileSFPCatalog", 
                  "csmsiFont", 
                  "csmsiIcon", 
                  "csmsiIniFile", 
                  "csmsiIniLocator", 
                  "csmsiInstallExecuteSequence", 
                  "csmsiInstallUISequence", 
                  "csmsiIsolatedComponent", 
                  "csmsiLaunchCondition", 
                  "csmsiListBox", 
                  "csmsiListView", 
                  "csmsiLockPermissions", 
                  "csmsiMIME", 
                  "csmsiMedia", 
                  "csmsiModuleComponents", 
                  "csmsiModuleDependency", 
                  "csmsiModuleExclusion", 
                  "csmsiModuleSignature", 
                  "csmsiMoveFile", 
                  "csmsiMsiAssembly", 
                  "csmsiMsiAssemblyName", 
                  "csmsiMsiDigitalCertificate", 
                  "csmsiMsiDigitalSignature", 
                  "csmsiMsiFileHash", 
                  "csmsiMsiPatchHeaders", 
                  "csmsiODBCAttribute", 
                  "csmsiODBCDataSource", 
                  "csmsiODBCDriver", 
                  "csmsiODBCSourceAttribute", 
                  "csmsiODBCTranslator", 
                  "csmsiPatch", 
                  "csmsiPatchPackage", 
                  "csmsiProgId", 
                  "csmsiProperty", 
                  "csmsiPublishComponent", 
                  "csmsiRadioButton", 
                  "csmsiRegLocator", 
                  "csmsiRegistry", 
                  "csmsiRemoveFile", 
                  "csmsiRemoveIniFile", 
                  "csmsiRemoveRegistry", 
                  "csmsiReserveCost", 
                  "csmsiSFPCatalog", 
                  "csmsiSelfReg", 
                  "csmsiServiceControl", 
                  "csmsiServiceInstall", 
                  "csmsiShortcut", 
                  "csmsiSignature", 
                  "csmsiTextStyle", 
                  "csmsiTypeLib", 
                  "csmsiUIText", 
                  "csmsiUpgrade", 
                  "csmsiVerb", 
                  "csmsisys_Columns", 
                  "csmsisys_Tables", 
                  "csmsisys_Validation" 
            };
            }
        }

        /// <summary>
        /// Returns the accepted paths in the order they were applied, joined by semicolons, or an
        /// empty string when none pass. Example: a.mst and b.mst give "a.mst;b.mst". Errors from
        /// opening the package or from sorting the files happen outside the per-file try and reach
        /// the caller.
        /// </summary>
        public static string ValidateTransforms(string fileName, string[] supportFiles)
        {
            var filesWhichSelected = new List<string>();
            using (InstallPackage package = new InstallPackage(fileName, DatabaseOpenMode.ReadOnly))
            {
                // The order is fixed before the loop. A transform that validates only after
                // another has been applied is accepted only if that other file is older.
                foreach (var filePath in OrderFilesByModifiedDate(supportFiles))
                {
                    // Any exception while opening, testing or applying one file is logged as an
                    // invalid transform and the loop moves on, so one bad file never stops the rest.
                    try
                    {
                        // false opens the summary information without write access. Disposing it
                        // after the test closes it before the next file is read.
                        using (var summaryInfo = new SummaryInfo(filePath, false))
                        {
                            if (package.IsTransformValid(summaryInfo))
                            {
                                package.ApplyTransform(filePath, TransformErrors.ViewTransform);
                                // Recorded only after ApplyTransform returns, so a file whose
                                // apply throws is logged by the catch and left out of the result.
                                filesWhichSelected.Add(filePath);

                                Logging.logger.Info($"{filePath} was auto-selected");
                            }
                            else
                            {
                                Logging.logger.Info($"{filePath} was not auto-elected because it is not a valid transform.");
                            }
                        }
                    }
                    catch
                    {
                        Logging.logger.Info($"{filePath} was not auto-elected because it is not a valid transform.");
                    }
                }
                return string.Join(";", filesWhichSelected);
            }
        }


        /// <summary>
        /// Sorts the given array in place and returns that same array, so the caller's supportFiles
        /// is reordered too. Array.Sort(keys, items) orders the times ascending and moves each path
        /// with its time; ties have no guaranteed order. FileInfo gives a missing file a fixed
        /// earliest file time, so such paths sort first and then fail inside the loop. A null array
        /// throws NullReferenceException at files.Length.
        /// </summary>
        private static string[] OrderFilesByModifiedDate(string[] files)
        {
            var fileWithDate = new DateTime[files.Length];

            for (int i = 0; i < files.Length; i++)
            {
                fileWithDate[i] = new FileInfo(files[i]).LastWriteTime;
            }

            Array.Sort(fileWithDate, files);
            return files;
        }
    }
}
