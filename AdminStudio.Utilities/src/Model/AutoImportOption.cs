/*
 * Describes one folder watched for automatic imports and creates the FileSystemWatcher for it. The
 * full constructor passes the password through GeneralUtilities.EncryptString2. The Password
 * setter stores whatever it is given, so a value set after the parameterless constructor does not
 * go through that call.
 */
using AdminStudio.Utilities.Provider;
using System;
using System.IO;
using AdminStudio.Logger;

namespace AdminStudio.Utilities.Model
{
    public class AutoImportOption
    {
        public int RowID { get; protected set; }
        public string Folder { get; set; }
        public bool IncludeSubDirectories { get; protected set; }
        public int GroupRowID { get; protected set; }
        public string GroupName { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string WatcherExtensions { get; set; }

        public AutoImportOption()
        {
        }

        /// <summary>
        /// Parameter order differs from property order: groupID becomes GroupRowID and rowID
        /// becomes RowID.
        /// </summary>
        public AutoImportOption(string folder, bool include, int groupID, int rowID, string user, string password, string watcherExtensions)
        {
            Folder = folder;
            IncludeSubDirectories = include;
            GroupRowID = groupID;
            RowID = rowID;
            User = user;
            Password = GeneralUtilities.EncryptString2(password);
            WatcherExtensions = watcherExtensions;
        }

        /// <summary>
        /// Returns a live watcher, or null when the folder is missing or creation throws. Callers
        /// must check for null, since the exception is only logged.
        /// </summary>
        public FileSystemWatcher CreateWatcher(string filter = null)
        {
            try
            {
                Logging.logger.InfoFormat("Creating file watcher on {0} files with {1} extension", Folder, filter);

                if (Directory.Exists(Folder))
                {
                    // Subdirectories are watched only when IncludeSubDirectories is set.
                    // A null filter leaves the watcher's default filter in place.
                    return new FileSystemWatcher(Folder)
                    {
                        EnableRaisingEvents = true,
                        IncludeSubdirectories = IncludeSubDirectories,
                        Filter = filter
                    };
                }
                else
                {
                    Logging.logger.InfoFormat("{0} does not exist.  The path cannot be monitored for automatic imports", Folder);
                }

                // Reached when Directory.Exists is false, which also covers a null or empty
                // Folder.
                return null;
            }
            catch (Exception e)
            {
                Logging.logger.ErrorFormat("Unable to create a watch on file {0}.  Exception : {1}", Folder, e);
                return null;
            }
        }
    }
}
