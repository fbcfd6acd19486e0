using AdminStudio.Logger;
using AdminStudio.Utilities;
using DevExpress.Xpo;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web.SessionState;
using System.Windows.Forms;

namespace AdminStudio.Utilities
{
    ///<summary>
    ///  Contains static AdminStudio product-related methods.
    ///</summary>
    public class AdminStudioLicense
    {
        /// <summary>
        /// Native edition lookup from a serial key; the result is an int edition code whose meaning
        /// is defined by the native helper.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdminHelper.dll")]
        private static extern int GetEditionFromSerial(string serialKey);

        /// <summary>
        /// Cache of feature id to native result, filled lazily by IsFeatureAvailableHelper. It is a
        /// plain Dictionary with no locking, so concurrent first lookups of the same feature can
        /// race on Add.
        /// </summary>
        private static Dictionary<long, int> _FeatureCollection = new Dictionary<long, int>();

        /// <summary>
        /// The native exports use Cdecl, so the calling convention must stay in step with the
        /// native library or the stack is unbalanced after each call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AdminUIFramework9.dll", EntryPoint = "IsFeatureAvailable", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int IsFeatureAvailable(long lFeature);

        [System.Runtime.InteropServices.DllImport("AdminUIFramework9.dll", EntryPoint = "IsLimitedVersion", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern bool IsLimitedVersion();

        [System.Runtime.InteropServices.DllImport("AdminUIFramework9.dll", EntryPoint = "IsCYVIVIAEval", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern bool IsCYVIVIAEval();

        [System.Runtime.InteropServices.DllImport("AdminUIFramework9.dll", EntryPoint = "IsEval", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern bool IsEval(long lFeature);

        [System.Runtime.InteropServices.DllImport("AdminHelper9.dll", EntryPoint = "GetProductEdition", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int GetProductEdition();

        /// <summary>
        /// Determines for a helper module whether the given feature is
        /// available based on the serial key.
        /// </summary>
        /// <param name="lFeature">Current feature.</param>
        /// <returns>A value indicating whether the current feature is available.</returns>
        private static bool IsFeatureAvailableHelper(long lFeature)
        {
            // Stays 0 if the native call or the cache insert throws, so any failure reads as
            // "feature not available".
            int licenseValue = 0;
            try
            {
                // Only the first query per feature reaches native code; later calls return the
                // cached value for the life of the process, so a licence change is not seen until
                // restart.
                if (!_FeatureCollection.TryGetValue(lFeature, out licenseValue))
                {
                    licenseValue = IsFeatureAvailable(lFeature);
                    // If another thread added the same key first, Add throws. The catch below
                    // swallows it, and licenseValue already holds the native result, so the answer
                    // is still correct.
                    _FeatureCollection.Add(lFeature, licenseValue);
                }
            }
            catch (Exception)
            {
            }

            // Any non-zero native result counts as available. For example, 1 or -1 gives true and
            // 0 gives false.
            return licenseValue != 0;
        }

        /// <summary>
        /// Allows the AdminStudio product to generate reports.
        /// </summary>
        /// <returns>A value indicating whether the AdminStudio product can report.</returns>
        public static bool AllowReporting()
        {
            return IsFeatureAvailableHelper(Convert.ToInt64(EFlexFeature.effEnterpriseReports));
        }

        /// <summary>
        /// Allows the AdminStudio product to use the Enterprise Server services.
        /// </summary>
        /// <returns>A value indicating whether the AdminStudio product characteristics.</returns>
        public static bool IsEnterpriseOrHigher()
        {
            // Checks the same feature as HasWebService, so the two always agree.
            return IsFeatureAvailableHelper(Convert.ToInt64(EFlexFeature.effAES));
        }

        /// <summary>
        /// Allows the AdminStudio product to use the AppV Integration
        /// </summary>
        /// <returns>A value indicating whether the AdminStudio has AppVIntegration pack.</returns>
        public static bool HasVirtualizationPack()
        {
            // Checks the same feature as HasAccessToAppVViews.
            return IsFeatureAvailableHelper(Convert.ToInt64(EFlexFeature.effMsi2vp));
        }

        /// <summary>
        /// Allows the AdminStudio product to use Mobile pack
        /// </summary>
        /// <returns>A value indicating whether the AdminStudio has Mobile pack.</returns>
        public static bool HasMobilePack()
        {
            return IsFeatureAvailableHelper(Convert.ToInt64(EFlexFeature.effMobile));
        }

        /// <summary>
        /// Allows the AdminStudio product to use the Enterprise Server services.
        /// </summary>
        /// <returns>A value indicating whether the AdminStudio product characteristics.</returns>
        public static bool HasWebService()
        {
            return IsFeatureAvailableHelper(Convert.ToInt64(EFlexFeature.effAES));
        }

        public static bool HasConflictSolverPack()
        {
            return IsFeatureAvailableHelper(Convert.ToInt64(EFlexFeature.effConflictSolver));
        }
       
        /// <summary>
        /// Allows the AdminStudio product to use the AppV Integration
        /// </summary>
        /// <returns>A value indicating whether the AdminStudio has AppVIntegration pack.</returns>
        public static bool HasAccessToAppVViews()
        {
            return IsFeatureAvailableHelper(Convert.ToInt64(EFlexFeature.effMsi2vp));
        }

        /// <summary>
        /// Determines whether AdminStudio runs in evaluation mode.
        /// </summary>
        /// <returns>A value indicating whether the AdminStudio product is an evaluation.</returns>
        public static bool IsEvalMode()
        {
            // Calls the native evaluation check directly rather than through the cache, so every
            // call crosses into native code and exceptions are not caught here.
            return IsEval(Convert.ToInt64(EFlexFeature.effASIDE));
        }  

        /// <summary>
        /// Determines whether AdminStudio supports web compatibility testing.
        /// </summary>
        /// <returns>A value indicating whether the AdminStudio product supports web compatibility testing.</returns>
        public static bool HasWebCompatibilityTesting()
        {
            return IsFeatureAvailableHelper(Convert.ToInt64(EFlexFeature.effAppCompatEntDesktop));
        }

        /// <summary>
        /// Determines whether AdminStudio supports Virtual Compatibility testing.
        /// </summary>
        /// <returns>A value indicating whether the AdminStudio product supports AppCompat testing.</returns>
        public static bool HasAppCompatTesting()
        {
            // True if either the Pro or the Enterprise Desktop compatibility feature is licensed.
            return (IsFeatureAvailableHelper(Convert.ToInt64(EFlexFeature.effAppCompatPro))) || (IsFeatureAvailableHelper(Convert.ToInt64(EFlexFeature.effAppCompatEntDesktop)));
        }

        public static bool HasAppCompatBatchTesting()
        {
            return IsFeatureAvailableHelper(Convert.ToInt64(EFlexFeature.effAppCompatEntDesktop));
        }

        public static bool RestrictAppCompatResults()
        {
            // True only for Pro without Enterprise Desktop; having both, or having neither,
            // returns false.
            return (IsFeatureAvailableHelper(Convert.ToInt64(EFlexFeature.effAppCompatPro))) && (!IsFeatureAvailableHelper(Convert.ToInt64(EFlexFeature.effAppCompatEntDesktop)));
        }

        public static bool HasMacPack()
        {
            // Checks the same feature as HasMobilePack.
            return IsFeatureAvailableHelper(Convert.ToInt64(EFlexFeature.effMobile));
        }

        public static bool HasPackageFeedModule()
        {
            // The evaluation check comes first, so in evaluation mode the package-feed licence is
            // never queried.
            return !IsEvalMode() && IsFeatureAvailableHelper(Convert.ToInt64(EFlexFeature.effPackageFeed));
        }

        /// <summary>
        /// True in evaluation mode, or when the package-feed feature is absent. This is always the
        /// negation of HasPackageFeedModule.
        /// </summary>
        public static Boolean IsPackageFeedEvalMode()
        {
            //check eval mode
            if (IsEvalMode())
                return true;

            //check package feed not present
            if (!IsEvalMode() && !IsFeatureAvailableHelper(Convert.ToInt64(EFlexFeature.effPackageFeed)))
                return true;

            //not an eval
            return false;
        }
    }

    /// <summary>
    /// Utility class to store appv environment information.
    /// </summary>
    public class AppVEnvHelper
    {
        public int CatalogID { get; set; }
        public string GroupName { get; set; }
        public string Description { get; set; }
        public IList<AppVEnvGroupHelper> AppVEnvironment { get; set; }
        public string ScopeID { get; set; }
        public string AppVEnvID { get; set; }

        /// <summary>
        /// Throws if AppVEnvironment is null. An empty list counts as published, because no
        /// sub-group fails the check.
        /// </summary>
        public bool IsAppvEnvGroupPublished => !AppVEnvironment.Where(x => !x.IsAppvEnvSubGroupPublished).Any();
    }

    /// <summary>
    /// Utility class to store appv environment sub group information
    /// </summary>
    public class AppVEnvGroupHelper
    {
        public string GroupName { get; set; }

        public int Order { get; set; }

        public IList<AppVEnvGroupObjectHelper> AppVDeploymentTypes { get; set; }

        /// <summary>
        /// Throws if AppVDeploymentTypes is null; an empty list counts as published.
        /// </summary>
        public bool IsAppvEnvSubGroupPublished => !AppVDeploymentTypes.Where(x => !x.IsAppvEnvDTPublished).Any();

    }

    /// <summary>
    /// Utility class to store appv environment object information
    /// </summary>
    public class AppVEnvGroupObjectHelper
    {
        public int Order { get; set; }

        public int ApplicationGroupID { get; set; }

        public int CatalogDeploymentID { get; set; }

        public string ApplicationID { get; set; }

        public string DeploymentID { get; set; }

        public string ScopeID { get; set; }

        // Is the Application Published
        public bool IsAppvEnvDTPublished => !string.IsNullOrEmpty(ApplicationID) && !string.IsNullOrEmpty(ScopeID) ? true : false;
    }

    class AppVServerHelper
    {
        public AppVServerHelper()
        {

        }
    }

    public class AppVServerConnectionGroupHelper
    {
        public int GroupID { get; set; }
        public bool IsServerPublished { get; set; }
        public string ADAccess { get; set; }
        public bool AddPackageToGroupAccess { get; set; }
        public string GroupName { get; set; }
        public string GroupGUID { get; set; }
        public string VersionGUID { get; set; }
        public string Description { get; set; }
        public IList<AppVConnectioPackageHelper> AppVDeploymentTypes { get; set; }
        /// <summary>
        /// Throws if AppVDeploymentTypes is null; an empty list counts as published.
        /// </summary>
        public bool IsAppvGroupPackagePublished => !AppVDeploymentTypes.Where(x => !x.IsPackagePublished).Any();
    }

    public class AppVConnectioPackageHelper
    {
        public string DepApplicationID { get; set; }
        public string Name { get; set; }
        public int ApplicationGroupID { get; set; }
        public int PkgId { get; set; }
        public int Order { get; set; }
        public string DepPackageID { get; set; }
        public int ConGroupID { get; set; }
        /// <summary>
        /// Only DepPackageID decides the published state; the other fields are ignored.
        /// </summary>
        public bool IsPackagePublished => !string.IsNullOrEmpty(DepPackageID);
    }

    /// <summary>
    /// Folder Queue is used to queue up a list of normalized temp folders.
    /// By default they are not cleaned up until an attempt is made to queue
    /// up more requests.
    /// </summary>
    public class FolderQueue
    {
        #region Private

        /// <summary>
        /// Folders returned by EnqueueFolder, waiting to be reused by a later DequeueFolder.
        /// </summary>
        private ConcurrentQueue<string> _tempFolders;
        /// <summary>
        /// This is static but is reassigned by every constructor, so creating a second FolderQueue
        /// drops the record of folders created through the first. Access is guarded by _pathsLock.
        /// </summary>
        private static List<string> _paths;
        private static readonly object _pathsLock = new object();
        /// <summary>
        /// Folders returned through EnqueueFolder that were not put back in the queue.
        /// </summary>
        private static readonly HashSet<string> _released = new HashSet<string>();

        #endregion      
        #region Public

        /// <summary>
        /// Static and shared by every queue. While false, EnqueueFolder stops re-queuing folders,
        /// so returned folders stay on disk and are not reused.
        /// </summary>
        public static bool IsCleanRequired = true;

        #endregion

        /// <summary>
        /// Represents a shared pool of temp folders to be used for files that are
        /// being unsealed.
        /// </summary>
        public FolderQueue()
        {
            _tempFolders = new ConcurrentQueue<string>();
            _paths = new List<string>();
        }

        /// <summary>
        /// Finalizer to reset temp folders before death.
        /// </summary>
        ~FolderQueue()
        {
            // The finalizer runs on the finalizer thread and deletes every queued folder,
            // including its root.
            if (_tempFolders != null && _tempFolders.Count > 0)
            {
                Reset(_tempFolders.ToArray());
            }
        }

        /// <summary>
        /// Reads the folder from the queue and if a directory is found 
        /// normalize and return it, else create a new randon directory
        /// for the unsealing process.
        /// </summary>
        /// <returns>A normalized and existing temp directory.</returns>
        public string DequeueFolder()
        {
            string folder = string.Empty;
            try
            {
                // The temp root is read on each call, so a change of temp location makes every
                // already-queued folder stale.
                string tempPath = RegistryHelper.GetTempLocation(true);

                // If the dequeued folder is not under the current temp root, the whole queue is
                // treated as stale. Every queued folder is deleted and a fresh folder is created
                // below.
                if (_tempFolders.TryDequeue(out folder) && !folder.StartsWith(tempPath))
                {
                    // The lock only keeps concurrent DequeueFolder calls from draining the queue
                    // at the same time; EnqueueFolder does not take it.
                    lock (_tempFolders)
                    {
                        var remainingTemps = new List<string>() { folder };
                        string path;
                        while (this._tempFolders.TryDequeue(out path))
                        {
                            remainingTemps.Add(path);
                        }

                        this.Reset(remainingTemps);
                        // Cleared so the check below creates a new folder under the current temp
                        // root.
                        folder = string.Empty;
                    }
                }

                // A queued folder that was deleted externally is replaced rather than returned.
                if (string.IsNullOrEmpty(folder) || !System.IO.Directory.Exists(folder))
                {
                    // GetRandomFileName gives a name like "x3kq1z0a.b2c", so each new folder gets
                    // a unique, unpredictable path under the temp root.
                    folder = Path.Combine(tempPath, Path.GetRandomFileName());
                    System.IO.Directory.CreateDirectory(folder);
                    var filepermission = new System.Security.Permissions.FileIOPermission(System.Security.Permissions.FileIOPermissionAccess.Read | System.Security.Permissions.FileIOPermissionAccess.Write, folder);
                    Logging.logger.Info("Testing access permissions before copy");
                    // Demand throws if the code-access policy does not grant read and write. The
                    // catch then logs the error, and the just-created path is returned without
                    // being recorded in _paths.
                    filepermission.Demand();
                    // Recorded so that CleanTemp can later find and recycle every folder this
                    // process created.
                    lock (_pathsLock)
                    {
                        _paths.Add(folder);
                    }
                }
            }
            catch (Exception e)
            {
                Logging.logger.Error(e.Message);
                Logging.logger.Error(e.StackTrace);
            }

            // Can return an empty string if creating the folder fails before the path is assigned;
            // callers must handle an empty path.
            return folder;
        }

        /// <summary>
        /// Cleans the given folder and returns it to the queue
        /// so that it can be reused.
        /// </summary>
        /// <param name="path">Temp folder to return to the queue.</param>
        public void EnqueueFolder(string path)
        {
            if (!string.IsNullOrEmpty(path) && System.IO.Directory.Exists(path))
            {
                // When IsCleanRequired is false, CleanFolder is short-circuited and the folder is
                // not queued. It still falls into the error log below, even though no clean was
                // attempted.
                if (FolderQueue.IsCleanRequired && this.CleanFolder(path))
                {
                    this._tempFolders.Enqueue(path);
                }
                else
                {
                    lock (_pathsLock)
                    {
                        _released.Add(path);
                    }
                    Logging.logger.ErrorFormat("Could not clean temp folder '{0}'", path);
                }
            }
        }

        /// <summary>
        /// Recurses folders and cleans all files and folders under the given directory.
        /// </summary>
        /// <param name="path"></param>
        private bool CleanFolder(string path)
        {
            try
            {
                var directory = new System.IO.DirectoryInfo(path);
                if (!directory.Exists)
                {
                    return true;
                }

                // Files directly in this folder go first; if any of them cannot be deleted, the
                // folder is not reused.
                if (!DeleteFiles(directory))
                {
                    return false;
                }

                var folders = directory.GetDirectories("*", System.IO.SearchOption.TopDirectoryOnly);
                foreach (System.IO.DirectoryInfo folder in folders)
                {
                    try
                    {
                        // A recursive delete is tried first. If it fails, for example because a
                        // read-only file is inside, the folder is cleaned file by file and then
                        // deleted again.
                        folder.Delete(true);
                    }
                    catch (Exception e)
                    {
                        Logging.logger.Error(e.Message);
                        Logging.logger.Error(e.StackTrace);
                        if (!this.CleanFolder(folder.FullName))
                        {
                            return false;
                        }
                        // This retry is not guarded, so a second failure is caught by the outer
                        // handler and makes the whole clean return false.
                        folder.Delete(true);
                    }
                }
            }
            catch (Exception e)
            {
                Logging.logger.Error(e.Message);
                Logging.logger.Error(e.StackTrace);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes folder contents without removing the root folder.
        /// </summary>
        /// <param name="directory">Directory to remove contents of.</param>
        private bool DeleteFiles(System.IO.DirectoryInfo directory)
        {
            var files = directory.GetFiles();
            foreach (System.IO.FileInfo file in files)
            {
                try
                {
                    // The read-only flag is cleared first, because FileInfo.Delete throws on
                    // read-only files.
                    System.IO.File.SetAttributes(file.FullName, System.IO.File.GetAttributes(file.FullName) & ~System.IO.FileAttributes.ReadOnly);
                    file.Delete();
                }
                catch (Exception e)
                {
                    Logging.logger.Error(e.Message);
                    Logging.logger.Error(e.StackTrace);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Resets the temp directories.
        /// </summary>
        /// <param name="paths"></param>
        public bool Reset(IEnumerable<string> paths)
        {
            // Stops at the first folder that fails and returns false; the remaining paths are left
            // on disk.
            foreach (string tempDir in paths)
            {
                try
                {
                    // The result is ignored, because Directory.Delete below throws, and is caught,
                    // if anything is left behind.
                    CleanFolder(tempDir);
                    // Remove the folder now that all the files have been removed
                    System.IO.Directory.Delete(tempDir, true);
                }
                catch (Exception e)
                {
                    Logging.logger.Error(e.Message);
                    Logging.logger.Error(e.StackTrace);
                    return false;
                }
            }

            return true;
        }

        //Retried through the list of temp folder created by the current process and cleans up shared TEMP folder.
        public void CleanTemp()
        {
            // Put folders created by this process back into the pool if they are not already
            // queued. Cleaning failures are ignored here, unlike in EnqueueFolder.
            lock (_pathsLock)
            {
                foreach (var path in _paths)
                {
                    // Contains is a linear scan of the queue for each path, so this loop is O(n²) in
                    // the number of folders.
                    if (!this._tempFolders.Contains(path))
                    {
                        if (_released.Remove(path) && System.IO.Directory.Exists(path))
                        {
                            CleanFolder(path);
                            // Only folders already returned by their ASTempDirectory are queued, so
                            // a folder still in use is not handed out again.
                            this._tempFolders.Enqueue(path);
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// This class wraps the work of getting a temp folder for cabinet 
    /// extraction and batching up tasks made by a single client.
    /// </summary>
    public class ASTempDirectory : IDisposable
    {
        #region Private

        private string _path = string.Empty;
        private bool disposed = false;

        #endregion

        #region Public

        // Queued temp folders
        public static FolderQueue Folders;

        /// <summary>
        /// Merely a wrapper around the path if Path is needed. ASTempDirectory can be 
        /// used where paths are usually declared.
        /// </summary>
        public static implicit operator string(ASTempDirectory d)
        {
            // A null ASTempDirectory converts to an empty string, not null, so it can be passed
            // straight to path code.
            if (d == null)
            {
                return string.Empty;
            }

            return d._path;
        }

        #endregion


        /// <summary>
        /// Intended for "using" scope. When temp directory goes out of scope, 
        /// the queue of temp directories is restocked and returned to the managed pool.
        /// </summary>
        public ASTempDirectory()
        {
            // The pool is created lazily by the first instance. The null check is not atomic, so
            // concurrent first constructions can each create a FolderQueue, and each one resets
            // the static _paths.
            ASTempDirectory.Folders = ASTempDirectory.Folders ?? new FolderQueue();
            _path = ASTempDirectory.Folders.DequeueFolder();
        }

        /// <summary>
        /// Creates a sub folder within the path of this Temp Directory
        /// </summary>
        /// <param name="subPath">Desired folder to create within this temp directory</param>
        /// <returns></returns>
        public string CreateAndReturnSubFolder(string subPath)
        {
            // If subPath is rooted, Path.Combine returns subPath unchanged, and the folder is
            // created outside this temp directory.
            subPath = Path.Combine(_path, subPath);
            if (!System.IO.Directory.Exists(subPath))
            {
                System.IO.Directory.CreateDirectory(subPath);
            }

            return subPath;
        }

        /// <summary>
        /// There are cases in which there is not
        /// point in keeping a log of the content of a temp folder.
        /// It offers some performance benefit to bypass this cleanup.
        /// </summary>
        /// <param name="value"></param>
        public static void SetFolderCleanRequired(bool value = true)
        {
            // Turning cleaning on first recycles every folder this process created; turning it off
            // skips this.
            if (value && ASTempDirectory.Folders != null)
            {
                ASTempDirectory.Folders.CleanTemp();                
            }
            // Affects every FolderQueue, because the flag is static.
            FolderQueue.IsCleanRequired = value;
        }

        /// <summary>
        /// If name space goes out of scope, return this directory to the Folder Queue.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // Use SupressFinalize in case a subclass of this type implements a finalizer.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
                return;

            if (!string.IsNullOrEmpty(_path))
            {
                // This also runs from the finalizer, where the queue may already have been
                // finalized. A folder whose clean fails is left on disk and not reused.
                ASTempDirectory.Folders.EnqueueFolder(_path);
                // Cleared so a later Dispose or finalizer does not return the same folder twice.
                _path = string.Empty;
            }

            disposed = true;
        }

        /// <summary>
        /// For consistency
        /// </summary>
        ~ASTempDirectory()
        {
            // Returns the folder even when the caller forgot to dispose, but later and from the
            // finalizer thread.
            Dispose(false);
        }
    }

    /// <summary>
    /// These are some extension methods to make it easier to work with concurrent directories
    /// in a consistent way.
    /// </summary>
    public static class ConcurrentExtensionMethods
    {
        /// <summary>
        /// Should remove or update a value under a AS Concurrent Dictionary
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dictionary">Dictionary to update</param>
        /// <param name="key">Key of record to update</param>
        /// <param name="updateValueProc">If criteria is met calls update procedure</param>
        public static bool UpdateOrRemoveValue<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key,
            Func<TValue, bool> removeComparisonProc, Func<TValue, TValue> updateValueProc)
        {
            // Optimistic retry loop. It re-reads and retries when another thread changes the value
            // between the read and the write, and returns false only once the key is gone.
            TValue item;
            while (dictionary.TryGetValue(key, out item))
            {
                // A true result means remove the entry; otherwise the value is replaced with
                // updateValueProc(item).
                if (removeComparisonProc(item))
                {
                    if (dictionary.TryRemove(key, out item))
                    {
                        return true;
                    }
                }
                else
                {
                    // TryUpdate compares against the value just read. updateValueProc may run
                    // several times under contention, so it should have no side effects.
                    if (dictionary.TryUpdate(key, updateValueProc(item), item))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Attempts to update key in dictionary
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dictionary">Dictionary to update</param>
        /// <param name="key">Key of value to update</param>
        /// <param name="updateProc">procedure to run when value has been pulled from dictionary</param>
        public static bool DoUpdateValue<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key, Func<TValue, TValue> updateValueProc)
        {
            TValue item;
            // Returns false if the key is missing. It retries without a pause while other threads
            // keep changing the value.
            while (dictionary.TryGetValue(key, out item))
            {
                if (dictionary.TryUpdate(key, updateValueProc(item), item))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Attempts to remove the value form the dictionary.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dictionary">Dictionary to remove value from</param>
        /// <param name="key">Key of value to remove</param>
        /// <returns>True if value was removed</returns>
        public static bool DoRemoveValue<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue removed;
            // Spin lock
            while (!dictionary.TryRemove(key, out removed) && dictionary.ContainsKey(key))
            {
                // Join on the current thread with a timeout acts as a one-millisecond sleep.
                System.Threading.Thread.CurrentThread.Join(1);
            }

            return true;
        }

        /// <summary>
        /// Attempts to update value and return the updated state of the value
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dictionary">Dictionary to update</param>
        /// <param name="key">Key of value to update</param>
        /// <param name="updateValueProc">procedure to run when value has been pulled from dictionary</param>
        /// <returns>The new value.</returns>
        public static TValue TryUpdateGetNewValue<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key, Func<TValue, TValue> updateValueProc)
        {
            TValue item;
            while (dictionary.TryGetValue(key, out item))
            {
                if (dictionary.TryUpdate(key, updateValueProc(item), item))
                {
                    // Reads the key again, so a change by another thread after the update can be
                    // returned instead. It throws KeyNotFoundException if the key was removed in
                    // between.
                    return dictionary[key];
                }

                System.Threading.Thread.CurrentThread.Join(1);
            }

            // Returns default(TValue) when the key is missing, which cannot be told apart from a
            // stored default value.
            return default(TValue);
        }

        /// <summary>
        /// Attempts to add a new value when the key is not yet present
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dictionary">Dictionary to update</param>
        /// <param name="key">Key of value to add</param>
        /// <param name="updateValueProc">procedure that creates the value from the default value</param>
        /// <returns>True if the value was added.</returns>
        public static bool TryGetAddNewValue<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key, Func<TValue, TValue> updateValueProc)
        {
            TValue item;

            if (!dictionary.TryGetValue(key, out item))
            {
                // The factory always receives default(TValue); for example, 0 for int or null for
                // reference types.
                item = default(TValue);
                if (dictionary.TryAdd(key, updateValueProc(item)))
                {
                    return true;
                }
                // The pause after losing a race has no effect on the result, which is false
                // whether the key existed or another thread added it first.
                System.Threading.Thread.CurrentThread.Join(1);
            }
            return false;
        }
    }
}
