/*
 * Sets up auto import for one subscribed directory. The constructor loads the directory record,
 * resolves its application group and creates a file watcher for each allowed extension. It also
 * queues any files already present that the catalog does not hold unchanged. Watch then hooks the
 * watchers so that new files become auto import requests in the catalog, and StopWatching undoes
 * this. Files are not imported here directly: QueueImport only writes request rows, which the
 * state machine in the other part of this class picks up later.
 */
namespace AdminStudio.ApplicationFramework.Controller
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using AdminStudio.ApplicationFramework.DataAccessLayer;
    using AdminStudio.ApplicationFramework.Events;
    using AdminStudio.ApplicationFramework.Shared;
    using AdminStudio.ApplicationFramework.SharedObjects;
    using AdminStudio.Logger;
    using AdminStudio.SCCM.Model;
    using AdminStudio.Utilities;
    using AdminStudio.Utilities.Model;
    using AdminStudio.Utilities.Provider;

    using StringExtensions = AdminStudio.Utilities.StringExtensions;

    /// <summary>
    /// This class will manage the file watching for the auto import functionality
    /// </summary>
    public partial class AutoImport : IDisposable
    {
        #region fields
        private List<AutoImportWatcher> _watchers;
        private List<ImportEventArgs> _autoImportList;
        private CatalogDataLayer cdl;
        /// <summary>
        /// Its active receipt count keeps the state machine from starting a new import while others
        /// are running.
        /// </summary>
        private TransactionManager _TM;
        private StateMachineState _CurrentState;
        /// <summary>
        /// Serializes catalog request writes from watcher events, the timer thread and the
        /// constructor's initial scan.
        /// </summary>
        private object objLock = new object();
        #endregion

        #region Properties

        /// <summary>
        /// Gets the list of auto import options that are configured for the currect catalog
        /// </summary>
        public List<AutoImportOption> AutoImportOptions { get; protected set; }
        /// <summary>
        /// Gets the auto import connection information
        /// </summary>
        public IFNConnectionInfo Connection { get; private set; }
        /// <summary>
        /// Gets the current subscribed directory
        /// </summary>
        public SubscribedDirectory CurrentOption { get; private set; }       

        /// <summary>
        /// Gets whether or not auto import watchers have been configured
        /// </summary>
        public bool Active { get; private set; }
        /// <summary>
        /// Gets whether or not this object was created successfully
        /// </summary>
        public bool IsCreated { get; private set; }
        #endregion

        #region Constructor        

        /// <summary>
        /// Leaves every field unset, including the watcher list, so StopWatching and Dispose do
        /// nothing on such an instance.
        /// </summary>
        public AutoImport() { }

        /// <summary>
        /// When no subscribed directory has the given ID, the constructor returns with IsCreated
        /// false and nothing set up. IsCreated becomes true whenever no exception is thrown,
        /// including when the group path does not resolve and no watchers are made. Watch must
        /// still be called before file events are received.
        /// </summary>
        public AutoImport(IFNConnectionInfo connection, TransactionManager tm, int subscribedId = 0)
        {
            _autoImportList = new List<ImportEventArgs>();
            _watchers = new List<AutoImportWatcher>();
            Connection = connection;
            _TM = tm;
            CatalogDataLayer dl = GetCatalogDataLayer();
            CurrentOption = dl.GetSubscribedDirectoryById(subscribedId);
            if (CurrentOption == null)
                return;
           
            string grouppath = GeneralUtilities.NormalizeApplicationGroupPath(CurrentOption.GroupPath);
            try
            {
                ASCMGroups group;
                if (TryResolveGroupPath(grouppath, out group))
                {
                    this.CreateAutoImportRule(group);
                    if (CurrentOption.Status)
                    {
                        // The state machine starts on a separate task only for an enabled
                        // directory, that is, when Status is true.
                        new System.Threading.Tasks.Task(() => { this.InstantiateStateMachine(); }).Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.logger.ErrorFormat("Unable to add watcher for new auto import directory {0}.  Error: {1} for auto import ",
                    CurrentOption.Directory, ex.Message);
                IsCreated = false;
                return;
            }
            IsCreated = true;
        }
        #endregion

        /// <summary>
        /// Existing packages are fetched once for the directory and shared by every extension's
        /// scan.
        /// </summary>
        private void CreateAutoImportRule(ASCMGroups group)
        {
            AutoImportOption aiRule = new AutoImportOption(CurrentOption.Directory, true, CurrentOption.GroupRowID_,  CurrentOption.RowID,
                                                    CurrentOption.ShareUsername, CurrentOption.SharePassword, CurrentOption.WatcherExtensions);
            IEnumerable<string> extensions = GetUniqueExtensions(CurrentOption.WatcherExtensions);
            List<ASCMPackage> packages = (List<ASCMPackage>)GetCatalogDataLayer().GetPackages(CurrentOption.Directory);
            DirectoryInfo dirInfo = new DirectoryInfo(aiRule.Folder);
            extensions.ToList().ForEach(extension =>
            {
                Create(group.GroupName, aiRule, extension, CurrentOption.RowID);
                ImportExistingPackages(extension, dirInfo, packages);
            });
        }

        /// <summary>
        /// Extensions come from the comma-separated FileExtensions of every supported import type,
        /// with duplicates removed. A setting containing all keeps them all. Otherwise they are
        /// intersected with the subscribed list by exact string match: for types msi,msp and appv
        /// with setting msi,exe, the result is msi.
        /// </summary>
        private IEnumerable<string> GetUniqueExtensions(string supportedExtensions)
        {
            List<string> filters = new List<string> ();
            List<string> allFilters = AFController.SupportedImportTypes.Select(o => o.FileExtensions).ToList();
            allFilters.ForEach(x => filters.AddRange(x.Split(',').ToList()));
            IEnumerable<string> uniqueExtensions = filters.Select(x => x).Distinct();
            if (supportedExtensions.Contains("all"))
                return uniqueExtensions;

            List<string> subscribedExtens = supportedExtensions.Split(',').ToList();
            return uniqueExtensions.Intersect(subscribedExtens);
        }

        private void Create(string groupName, AutoImportOption aiRule, string extension, int subscriberDirectory)
        {
            // A watcher whose CreateWatcher result is null is dropped, so that extension gets no
            // live watching, though its existing files are still scanned.
            AutoImportWatcher watcher = new AutoImportWatcher(aiRule.CreateWatcher(string.Concat("*.", extension)), aiRule.GroupRowID,
                                            groupName, subscriberDirectory);
            if (watcher.FileWatcher != null)
                _watchers.Add(watcher);
        }

        #region Packages

        /// <summary>
        /// Scans the folder and all subfolders for the extension. A file is queued unless a catalog
        /// package has the same file name and folder and HasBeenImported finds its modified time
        /// equal to the file's, so both new and changed files are queued.
        /// </summary>
        private void ImportExistingPackages(string extension, DirectoryInfo dirInfo, List<ASCMPackage> packages)
        {
            if (!dirInfo.Exists)
                return;

            FileInfo[] files = dirInfo.GetFiles(string.Format("*.{0}", extension), SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
            {
                FileInfo fileInfo = files[i];
                string path = fileInfo.FullName;

                ASCMPackage selectedPackage = packages.FirstOrDefault(x => x.OriginalMsiFileName.Equals(fileInfo.Name)
                                                                        && x.OriginalPackageLocation.Equals(fileInfo.Directory.FullName));
                if (selectedPackage == null)
                    QueueImport(path, CurrentOption.RowID);

                if (selectedPackage != null && !HasBeenImported(fileInfo, selectedPackage))
                    QueueImport(path, CurrentOption.RowID);
            }
        }

        /// <summary>
        /// Compares the stored modified date with the file's UTC last write time by calendar date
        /// and by long time string, so differences finer than that string shows do not count.
        /// </summary>
        private static bool HasBeenImported(FileInfo file, ASCMPackage pkg)
        {
            if (pkg.OriginalMsiFileName.Equals(file.Name) && pkg.OriginalPackageLocation.Equals(file.Directory.FullName))
                if (pkg.FileModifiedDate.Date.Equals(File.GetLastWriteTimeUtc(file.FullName).Date))
                    if (pkg.FileModifiedDate.ToLongTimeString().Equals(File.GetLastWriteTimeUtc(file.FullName).ToLongTimeString()))
                        return true;
            return false;
        }
        #endregion

        #region File Watcher

        /// <summary>
        /// Active becomes true only if at least one watcher exists, and failures are logged rather
        /// than thrown.
        /// </summary>
        public void Watch()
        {
            try
            {
                _watchers.ForEach(x =>
                {
                    x.FileWatcher.Created += new FileSystemEventHandler(OnCreated);
                    Logging.logger.InfoFormat("*** Watching {0} for auto import of {1}", x.FileWatcher.Path, x.FileWatcher.Filter);
                });
                if (_watchers.Any())
                    Active = true;
            }
            catch (Exception ex)
            {
                Logging.logger.ErrorFormat("*** Unable to watch for new auto imports.  Error: {0} for auto import ", ex.InnerException);
            }
        }

        /// <summary>
        /// Unhooks, disposes and forgets every watcher, so a later Watch has nothing to hook.
        /// </summary>
        public void StopWatching()
        {
            if (_watchers != null)
            {
                _watchers.ForEach(x =>
                {
                    x.FileWatcher.Created -= OnCreated;
                    Logging.logger.InfoFormat("Stopped watching {0} for auto import ", x.FileWatcher.Path);
                    x.FileWatcher.Dispose();
                });
                _watchers.Clear();
                Active = false;
            }
        }

        // when the watcher found a new file this event is fires
        private void OnCreated(object sender, FileSystemEventArgs e)
        {
            var watcher = (FileSystemWatcher)sender;
            // Nothing is queued if no watcher with this filter has a path that prefixes the file's
            // folder.
            var foundWatcher = _watchers.Where(x => x.FileWatcher.Filter == watcher.Filter)
                                        .Select(w => w)
                                        .FirstOrDefault(x => Path.GetDirectoryName(e.FullPath).StartsWith(x.FileWatcher.Path.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase));     
            if (foundWatcher == null)
                return;
  
            // The request is tied to the matched watcher's subscribed directory ID.
            QueueImport(e.FullPath, foundWatcher.SubscriberDirectory);
        }

        /// <summary>
        /// Only a catalog request row is written, and the import itself waits for the state
        /// machine.
        /// </summary>
        private void QueueImport(string packagePath, int subscribedDirectory)
        {
            lock (objLock)
            {
                GetCatalogDataLayer().CreateAutoImportRequest(packagePath, subscribedDirectory, AFController.AFInstanceID);
            }
        }

        /// <summary>
        /// Strips the watcher path from the full path, then BuildFolderPath keeps the folder part.
        /// For watcher path C:\Pkgs and C:\Pkgs\App\setup.msi, the remainder is \App\setup.msi and
        /// the result is \App.
        /// </summary>
        public string GetFolderPath(AutoImportWatcher oneWatcher, string fullPath)
        {
            string newPath = fullPath.Remove(0, oneWatcher.FileWatcher.Path.Length);
            return BuildFolderPath(oneWatcher.TargetGroupName, newPath);
        }

        /// <summary>
        /// With no backslash in targetStructure, the given folderPath is returned. A single leading
        /// backslash is removed, so \setup.msi yields setup.msi. Otherwise everything from the last
        /// backslash on is cut, so \App\setup.msi yields \App.
        /// </summary>
        private static string BuildFolderPath(string folderPath, string targetStructure)
        {
            if (targetStructure.Contains(@"\"))
            {
                if (targetStructure.LastIndexOf(@"\") == 0)
                    folderPath = targetStructure.Remove(0, 1);
                else
                    folderPath = targetStructure.Remove(targetStructure.LastIndexOf(@"\"), targetStructure.Length - targetStructure.LastIndexOf(@"\"));
            }
            return folderPath;
        }   
        #endregion
    }
}
