/*
 * Refreshes the feature data of packages already in the catalog by handing each one to a plugin
 * that implements ISupportUpdatePackageFeatures. ExecuteTasks takes one of two paths. For
 * deep-link plugins it builds bare imports with LoadPackages, checks each URL and runs the plugin;
 * for package types that support testing it also pulls features from a matching local binary
 * through FetchFeaturesFromBinaryFile and FindMatchingBinaryPath. For other plugins it builds
 * imports that carry stored custom and feature data with LoadApplicationFeatures, and runs the
 * plugin on files that exist on disk. Both paths end by saving the storage details of the whole
 * import list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.Logger;
using PluginInfo;
using AdminStudio.Utilities;
using AdminStudio.SCCM.Model;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    /// <summary>
    /// Task run against a single plugin instance, which must implement the interface returned by
    /// GetActionSupportedInterface.
    /// </summary>
    public class UpdatePackageFeaturesTask : BaseTask
    {
        public UpdatePackageFeaturesTask(IClientAFInterface client,Receipt receipt)
            : base(client, receipt)
        { }

        public override bool ReadyTask()
        {
            return true;
        }

        public override bool IsPluginType()
        { return true; }

        #region RecordHistory()

        public override void RecordHistory(string message)
        {
            EventNexus.Raise(this, new CatalogHistoryEventArgs(Client.Connection, 0, message));
        }

        #endregion

        public override Type GetActionSupportedInterface()
        {
            // ExecuteTasks casts the plugin to this interface without checking, so a plugin that
            // lacks it fails at the cast.
            return typeof(ISupportUpdatePackageFeatures);
        }

        public override AFActionType GetTaskType()
        {
            return AFActionType.Import;
        }

        public override string TaskName
        {
            get { return "Updation of Package Features"; }
        }

        protected override bool ExecuteTasks(bool threadSafe = false, BasePlugin pluginInstance = null)
        {
            // Data layer bound to the client connection with an empty Guid, shared by both
            // branches and by the final save.
            var cdl = new CatalogDataLayer(Client.Connection, default(Guid), true);

            //Update the Storage location
            Receipt.Connection = new FNConnectionInfo(Client.Connection.ConnectionString);

            List<IImportData> imports = null;

            // Deep-link plugins work from URLs stored as file names, not files on disk.
            if (pluginInstance is ISupportDeepLinkImport)
            {
                //Update the deeplink package here
                imports = LoadPackages(cdl, pluginInstance.ID);

                foreach (var importData in imports)
                {
                    // Imports whose URL check fails are skipped but stay in the list, so they are
                    // still passed to SaveStorageDetails at the end.
                    if (DeepLinkPluginAppStoreInfo.CheckURLExist(importData.FileName))
                    {
                        var finalImportData = importData;

                        // The lambda ignores its argument x and acts only on the captured import,
                        // building fresh action data from the receipt's id, cancel token, progress
                        // and custom data.
                        Func<IImportData, IImportData> primaryAction = x =>
                             ((ISupportUpdatePackageFeatures)pluginInstance).UpdatePackageFeatures(
                             new ImportActionData(finalImportData.FileName,
                             Receipt.ReceiptID, Receipt.CancelTokenSource.Token, Receipt.Progress, Receipt.CustomData),
                             finalImportData);

                        ExecuteSequence(primaryAction);

                        // Binary feature extraction runs only when the package type reports
                        // SupportsTest.
                        if (cdl.GetPackageTypeByID(importData.PackageId).SupportsTest())
                        {
                            FetchFeaturesFromBinaryFile(pluginInstance, importData);
                        }

                        // Custom data for the import is deleted after its update and extraction
                        // steps have run.
                        cdl.DeleteCustomData(importData);
                    }
                }


            }
            else
            {
                imports = LoadApplicationFeatures(cdl, pluginInstance.ID);

                foreach (var importData in imports)
                {
                    // Missing files are skipped without logging, yet remain in the list that gets
                    // saved.
                    if (File.Exists(importData.FileName))
                    {

                        var finalImportData = importData;

                        Func<IImportData, IImportData> primaryAction = x =>
                           ((ISupportUpdatePackageFeatures)pluginInstance).UpdatePackageFeatures(
                           new ImportActionData(finalImportData.FileName,
                           Receipt.ReceiptID, Receipt.CancelTokenSource.Token, Receipt.Progress, Receipt.CustomData),
                           finalImportData);

                        ExecuteSequence(primaryAction);
                    }
                }
            }

            // Saves every loaded import, processed or skipped.
            cdl.SaveStorageDetails(imports);
            return true;
        }

        void FetchFeaturesFromBinaryFile(BasePlugin pluginInstance, IImportData importData)
        {
            // A version of "Varies with device" cannot be matched to one binary by major version,
            // so extraction stops here.
            if (importData.ProductVersion.EqualsIgnoreCase("Varies with device"))
            {
                return;
            }
            var cdl = new CatalogDataLayer(Client.Connection, default(Guid), true);

            // The flag chosen from the package type selects both the feature query and the file
            // extension used in the directory search.
            var pkgFlag = CatalogDataLayer.GetBinaryPkgFlag(importData.PkgType);
            var appFeatures = cdl.GetApplicationFeatures(pkgFlag, importData);

            // When features are already stored, stale ones are removed and the rest re-added, and
            // no extraction sub-task is started.
            if (appFeatures.Count>0)
            {
                //If user corrects the version, we still have the old one so delete it
                DeepLinkPluginAppStoreInfo.RemoveExistingFeatures(importData, appFeatures);

                importData.AddToCatalog("ASCMApplicationFeature", appFeatures, true);

                this.ReportMessage("Extraction of Application Features Complete");
                return;
            }


            //Start finding the path where the matching file exist
            var finalMatchingList = FindMatchingBinaryPath(cdl, importData, pluginInstance.ID, pkgFlag);

            // The candidate list may be null when an extract path was already resolved or no
            // binary folder is configured.
            var eventArgs = new ExtractInfoEventArgs(finalMatchingList, importData, Receipt);

            this.InvokeSubTaskAndWait(eventArgs, 150, false);
        }

        /// <summary>
        /// Returns path/flag pairs: false for files found in the binary folder that are not yet in
        /// the catalog, true for stored package paths. As a side effect it may set
        /// DeepLinkFileExtractPath, and then returns null.
        /// </summary>
        List<KeyValuePair<string, bool>> FindMatchingBinaryPath(CatalogDataLayer cdl, IImportData finalImportData, Guid pluginId, int packageFlag)
        {
            //First check if file exists in the previously stored MSI/MSIX settings/options (it is in the same format so doesn't matter)
            var matchingPackageExist = cdl.GetMatchingFilesFromASPackagePath(finalImportData.ProductCode);

            // Stored paths are searched only when no extract path has been set yet.
            if (String.IsNullOrEmpty(finalImportData.DeepLinkFileExtractPath) && matchingPackageExist.NotNullAndAny())
            {
                // Keys are ordered as strings, so "9.1" sorts before "10.2"; the first existing
                // file whose major version matches wins.
                matchingPackageExist = matchingPackageExist.OrderByDescending(x => x.Key).ToList();

                foreach (var match in matchingPackageExist)
                {
                    // Only the text before the first dot is compared: key "12.3.1" matches product
                    // version "12.0" because both give "12".
                    if (match.Key.Split('.')[0].Equals(finalImportData.ProductVersion.Split('.')[0]))
                    {
                        // An unreadable or missing match is logged and the next candidate is
                        // tried.
                        if (!File.Exists(match.Value))
                        {
                            Logging.logger.ErrorFormat("Either the file doesn't exist or file is not accessible: {0}", match.Value);
                            continue;
                        }

                        finalImportData.DeepLinkFileExtractPath = match.Value;
                        break;
                    }
                }
            }

            // Fallback when no stored path worked: search the folder set in the plugin's
            // Options/BinaryPath property.
            if (String.IsNullOrEmpty(finalImportData.DeepLinkFileExtractPath))
            {
                //Find the binary file by searching whole directory
                var rowId = cdl.GetPluginRowIdByPluginId(pluginId);
                var binarySearchFolderPath = cdl.GetPluginProperty("Options", "BinaryPath", rowId);

                if (String.IsNullOrEmpty(binarySearchFolderPath))
                {
                    return null;
                }

                var binaryListFound = CatalogDataLayer.GetAllFilesByExtension(binarySearchFolderPath, CatalogDataLayer.GetFileExtension(packageFlag));

                if (binaryListFound.IsNull())
                {
                    return null;
                }

                var existingPaths = cdl.GetASPackagePathCollection();

                //New items are found in the binaryListFound
                var itemsLeft = binaryListFound.Except(existingPaths);

                var finalMatchingList = new List<KeyValuePair<string, bool>>();

                foreach (var newItem in itemsLeft)
                {
                    finalMatchingList.Add(new KeyValuePair<string, bool>(newItem, false));
                }

                // All stored matches are appended, not only those whose major version matched.
                if (matchingPackageExist.NotNullAndAny())
                {
                    foreach (var oldItem in matchingPackageExist)
                    {
                        finalMatchingList.Add(new KeyValuePair<string, bool>(oldItem.Value, true));
                    }
                }

                return finalMatchingList;
            }

            // Reached when an extract path was already set or was just found among the stored
            // paths.
            return null;
        }

        /// <summary>
        /// Builds imports with storage attached: custom data grouped by storage name, then the
        /// package's ASCMApplicationFeature data.
        /// </summary>
        List<IImportData> LoadApplicationFeatures(CatalogDataLayer cdl, Guid pluginGuid)
        {
            dynamic items = cdl.GetPluginSupportedPackages(pluginGuid);
            var imports = new List<IImportData>();

            foreach (var package in items)
            {
                this.RecordHistory(string.Format("Invoking Package Feature update for the package ID {0}", package.RowID));
                var pluginImport = new PluginImport(package.FileName) { PackageId = package.RowID };

                //#1 - Loading the External storage details and assigning to the AIP i.e. plugin import. This can be used to update the External database (if required) or copy files in the storage even before the processing is done if required
                //Then this assigned to storage destination in the catalog to the final place this data can be readily used without going through the external resources again.
                var packageData = cdl.LoadCustomData(pluginImport.PackageId);

                // Rows (A,k1), (A,k2), (B,k3) give spec A with two rows and spec B with one, each
                // row a single key/value dictionary.
                foreach (var storageName in packageData.Select(pData => pData.StorageName).Distinct())
                {
                    var storageSpec = new StorageSpecification(storageName);

                    foreach (var pData in packageData.Where(pData => pData.StorageName == storageSpec.StorageName))
                    {
                        storageSpec.Rows.Add(new Dictionary<string, object> { { pData.EntityKey, pData.EntityValue } });
                    }

                    pluginImport.Storage.Add(storageSpec.StorageName, storageSpec);
                }


                //#2 - Loading and assigning ASCMApplicationFeature storage data to the plugin import.
                var appFeatureStorageSpec = new StorageSpecification("ASCMApplicationFeature",
                    cdl.LoadApplicationFeatureData(pluginImport.PackageId), true);

                pluginImport.Storage.Add(appFeatureStorageSpec.StorageName, appFeatureStorageSpec);

                imports.Add(pluginImport);
            }

            return imports;
        }

        /// <summary>
        /// Deep-link imports carry only file name and package id; their features come from the
        /// plugin and binary extraction instead.
        /// </summary>
        List<IImportData> LoadPackages(CatalogDataLayer cdl, Guid pluginGuid)
        {
            dynamic items = cdl.GetPluginSupportedPackages(pluginGuid);
            var imports = new List<IImportData>();

            foreach (var package in items)
            {
                this.RecordHistory(string.Format("Invoking Package Feature update for the package ID {0}", package.RowID));
                var pluginImport = new PluginImport(package.FileName) { PackageId = package.RowID };
               
                imports.Add(pluginImport);
            }

            return imports;
        }
    }
}
