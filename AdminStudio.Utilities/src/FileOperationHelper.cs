using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Permissions;
using AdminStudio.Logger;

namespace AdminStudio.Utilities
{
    public static class FileOperationHelper
    {
        /// <summary>
        /// Recursively copies sourcePath into targetPath, overwriting files with the same name depending on overwrite parameter value.
        /// </summary>
        /// <param name="sourcePath">Path to folder with source files</param>
        /// <param name="targetPath">Path to folder to where files should be copied</param>
        /// <param name="overwrite">Specify whether to over-write existing files willy-nilly</param>
        public static void RecursiveCopy(string sourcePath, string targetPath, bool overwrite)
        {
            try
            {
                //Now Create all of the directories
                Directory.CreateDirectory(targetPath);
                // Entries cover both files and folders, so the attribute test below decides which
                // path to take.
                foreach (string dirNewPath in Directory.GetFileSystemEntries(sourcePath))
                {
                    if ((File.GetAttributes(dirNewPath) & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        //Copy sub-directory
                        RecursiveCopy(dirNewPath, Path.Combine(targetPath, Path.GetFileName(dirNewPath)), overwrite);
                    }
                    else
                    {
                        //Copy file
                        File.Copy(dirNewPath, Path.Combine(targetPath, Path.GetFileName(dirNewPath)), overwrite);
                    }
                }
            }
            catch (Exception exception)
            {
                Logging.logger.Error(string.Format("Unable to copy files due to {0}", exception));
            }
        }

        /// <summary>
        /// Recursively delete the child files and directories of a directory
        /// </summary>
        public static void RecursiveDelete(string sourcePath)
        {
            try
            {
                if(!Directory.Exists(sourcePath))
                {
                    Logging.logger.Debug(string.Format("Unable to delete {0}. Directory doesn't exists.", sourcePath));
                    return;
                }
                
                // DeleteSubDirectories
                foreach (string dirOldPath in Directory.EnumerateFileSystemEntries(sourcePath))
                {
                    if ((File.GetAttributes(dirOldPath) & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        //recursively delete sub-directory
                        RecursiveDelete(dirOldPath);
                        Directory.Delete(dirOldPath);
                    }
                    else
                    {
                        // normalize file
                        File.SetAttributes(dirOldPath, FileAttributes.Normal);
                        File.Delete(dirOldPath);
                    }
                }
            }
            catch (Exception exception)
            {
                Logging.logger.Error(string.Format("Unable to delete files due to {0}", exception));
            }
        }

        /// <summary>
        /// Copy a list of files from source directory to destination directory while preserving the directory structure
        /// </summary>
        /// <param name="source">Source directory to copy files from</param>
        /// <param name="target">Destination directory to copy files to</param>
        /// <param name="files">List of files to copy from source directory. File paths can be relative or absolute</param>
        /// <returns>true if file copy succeeded, false otherwise</returns>
        public static bool CopyFiles(string source, string target, List<string> files)
        {
            try
            {
                // No need to copy anything when no files are specified
                if (files.Count == 0)
                    return true;

                // The path is relative if the source argument is defined
                bool relative = !string.IsNullOrEmpty(source);

                // Create destination folder if it doesn't exist yet
                Logging.logger.InfoFormat("Validate destination folder => '{0}'", target);
                Directory.CreateDirectory(target);

                // Create a permission group for all files instead of individually demanding for each single file
                // this is the right way to handle this according to MS: http://support.microsoft.com/kb/327590
                FileIOPermission fileIOPermission = new FileIOPermission(
                    FileIOPermissionAccess.Read,
                    files.Select(file => Path.Combine(source, file.TrimStart("\\".ToCharArray()))).ToArray());

                fileIOPermission.AddPathList(
                    FileIOPermissionAccess.Read | FileIOPermissionAccess.Write,
                    target);

                Logging.logger.Info("Testing access permissions before copy");
                fileIOPermission.Demand();

                // Now do the actual file copy operations
                string filePath;
                foreach (var file in files)
                {
                    // Check file existance to avoid exceptions
                    filePath = Path.Combine(source, file.TrimStart("\\".ToCharArray()));
                    if (!File.Exists(filePath))
                    {
                        Logging.logger.ErrorFormat("Skipping missing file: '{0}'", filePath);

                        // Ignore missing files if there are more files to process
                        if (files.Count != 1)
                            continue;

                        return false;
                    }

                    // Create a sub-folder for the new file if the file is preserved with its path
                    if (relative)
                    {
                        // Keeps the relative folder of the entry, so "sub\a.dll" goes into
                        // target\sub.
                        string newDir = Path.GetDirectoryName(file.TrimStart("\\".ToCharArray()));
                        if (!string.IsNullOrEmpty(newDir))
                        {
                            Logging.logger.InfoFormat("Create destination sub-folder => '{0}'", newDir);
                            Directory.CreateDirectory(Path.Combine(target, newDir));
                        }
                    }

                    // Check if the destination file exists to avoid unnecessary file overwrites
                    var newFilePath = Path.Combine(target, relative ? file.TrimStart("\\".ToCharArray()) : Path.GetFileName(file));
                    if (File.Exists(newFilePath))
                    {
                        var sourceFileInfo = new FileInfo(filePath);
                        var targetFileInfo = new FileInfo(newFilePath);
                        
                        // Skip copy when both files have equal size and time stamp
                        if (sourceFileInfo.Length == targetFileInfo.Length
                            && sourceFileInfo.LastWriteTimeUtc == targetFileInfo.LastWriteTimeUtc)
                        {
                            Logging.logger.InfoFormat("Skipping unchanged file '{0}'", file);
                            continue;
                        }

                        // Remove the read-only attribute
                        if (targetFileInfo.IsReadOnly)
                        {
                            Logging.logger.InfoFormat("Removing read-only file attribute => '{0}'", newFilePath);
                            targetFileInfo.IsReadOnly = false;
                        }

                        File.Delete(newFilePath);
                    }

                    // Now copy the file
                    Logging.logger.InfoFormat("Copy '{0}' => '{1}'", filePath, newFilePath);
                    File.Copy(filePath, newFilePath, true);
                }
            }
            catch (Exception e)
            {
                Logging.logger.Error(string.Format("Copy failed: {0}", e));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false when the file is missing or the delete fails; never throws for those.
        /// </summary>
        public static bool DeleteFile(string sourceFilePath)
        {
            // Check if the file to delete exists           
            if (!File.Exists(sourceFilePath))
            {
                Logging.logger.ErrorFormat("Skipping missing file: '{0}'", sourceFilePath);
                return false;
            }

            try
            {
                // Remove the read-only attribute if present
                File.SetAttributes(sourceFilePath, FileAttributes.Normal);

                // Delete the file
                File.Delete(sourceFilePath);
                return true;
            }
            catch (Exception e)
            {
                Logging.logger.Error("Delete failed", e);
                return false;
            }
        }
    }
}
