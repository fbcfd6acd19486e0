using System;
using PluginInfo;
using System.Text;
using System.Collections.Generic;
using AdminStudio.ApplicationFramework.SharedObjects;

using AdminStudio.ApplicationFramework.DataAccessLayer;
using System.Linq;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.Shared.Classes;
using System.Data.SqlClient;
using System.IO;
using AdminStudio.Utilities;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    /// <summary>
    /// Upgrades an existing catalog package through a plugin. For suite upgrades it also imports
    /// new child packages and upgrades the existing ones.
    /// </summary>
    internal class PluginUpgradeTask : BaseTask
    {
        public PluginUpgradeTask(IClientAFInterface client, Receipt receipt) : base(client, receipt)
        {
        }

        protected override string GetTaskFailedMessage()
        {
            return string.Format("Command for Package \"{0}\" failed. For more information see the logs.", Receipt.FileName);
        }

        protected override string GetTaskSucceededMessage()
        {
            return string.Format("Command for package \"{0}\" executed successfully. For more information see the logs.", Receipt.FileName);
        }

        protected override bool ExecuteTasks(bool threadSafe, BasePlugin pluginInstance)
        {
            #region UpgradeANSPackage
            var cdl = new CatalogDataLayer(Client.Connection);
            IImportData importData = new PluginImport(Receipt.FileName, false);
            // The upgrade works on the existing package, so both IDs point to it.
            importData.PackageId = importData.ExistingPackageId = Receipt.UpdatePackageData.PackageId;

            Func<IImportData, IImportData> LoadData = (IImportData x) => { return cdl.LoadIImportCustomData(importData.PackageId, ((ISupportPluginUpgrade)pluginInstance).GetCustomTablesForUpgrade(), importData); };
            Func<IImportData, IImportData> UpgradeData = (IImportData x) => { return ((ISupportPluginUpgrade)pluginInstance).UpgradePackage(new ImportActionData(importData.FileName, Receipt.ReceiptID, Receipt.CancelTokenSource.Token, Receipt.Progress, Receipt.CustomData), importData, Receipt.UpdatePackageData.UpgradeType); };

            // A full Upgrade stores the package and its suite children. Any other type only
            // rewrites the package command lines.
            if (Receipt.UpdatePackageData.UpgradeType == ASPackageUpdateType.Upgrade.ToString())
            {
                Func<IImportData, IImportData> StoreUpgrade = (IImportData x) => { return cdl.UpdatePackageToCatalog(importData); };
                Func<IImportData, IImportData> StoreChildPackage = (IImportData x) => { return ImportChildPackagesAndUpdateRequest(cdl, importData); };

                // Load the data from the database into the plugin
                var r = ExecuteSequence<IImportData>(LoadData, UpgradeData, StoreUpgrade, StoreChildPackage);
                // Any step that returns null, or any step that throws, makes the task fail.
                return r != null;
            }
            else
            {
                Func<IImportData, IImportData> UpdatePackageDetails = (IImportData x) => cdl.UpdatePackageCommandLines(importData);

                // Load the data from the database into the plugin
                var r = ExecuteSequence<IImportData>(LoadData, UpgradeData, UpdatePackageDetails);
                return r != null;
            }
        #endregion
        }

        /// <summary>
        /// ImportChildPackagesAndUpdateRequest will look for SUITE packages and try to import the child packages and upgrade them
        /// using the same upgrade setting as the upgrade receipt
        /// </summary>
        private IImportData ImportChildPackagesAndUpdateRequest(CatalogDataLayer cdl, IImportData importData)
        {
            // An EXE package with suite packages triggers child handling. Other packages go straight to
            // marking the request as succeeded.
            if (importData.PkgType == (int)PackageType.eptEXE && importData.SuitePackages != null && importData.SuitePackages.Count > 0)
            {
                var childPackages = cdl.GetChildPackages(importData.PackageId);
                if (childPackages.Count > 0)
                {
                    List<IImportItem> importItems = new List<IImportItem>();

                    foreach (SuitePackage suitePackage in childPackages)
                    {
                        // PackageId 0 means the child is not yet in the catalog, so it is imported
                        // rather than upgraded.
                        if (suitePackage.PackageId == 0)
                        {
                            // This is a new package for the SUITE
                            ImportItem imp = new ImportItem { Path = suitePackage.FileName, GroupPath = importData.GroupPath };
                            imp.Metadata.Add("IsChildPackage", "true");
                            imp.Metadata.Add("ParentPackageID", importData.PackageId);
                            imp.Metadata.Add("SuitePackageID", suitePackage.Oid);
                            importItems = new List<IImportItem> { imp };

                            // importItems is renewed for each child, so each invoke carries
                            // only the current item.
                            InvokeSubTaskAndWait(new ImportEventArgs(Client.Connection, importItems), autoAddChildReceipt: true);

                        }
                        else
                        {
                            // This is a child package that we need to import and KEEP the upgrade settings
                            // We will use the child packages to track the conversion state
                            string tempPath = Path.Combine((string)importData.SuiteData.TempPath, suitePackage.FileName.TrimStart("\\\\".ToCharArray()));
                            if (!File.Exists(tempPath))
                            {
                                // Could not find package.. time to search....
                                tempPath = Directory.GetFiles((string)importData.SuiteData.TempPath, "*" + Path.GetExtension(suitePackage.FileName), SearchOption.AllDirectories).Where(x => Path.GetFileName(x).Equals(suitePackage.FileName.TrimStart("\\\\".ToCharArray())))?.First();
                            }
                            UpgradeData ud = new UpgradeData() { PackageId = suitePackage.PackageId, Path = tempPath };
                            

                            InvokeSubTaskAndWait(new PluginUpgradeEventArgs(Client.Connection, ud), autoAddChildReceipt: true);
                        }
                    }
                    // An error in any child receipt fails the whole upgrade, and the request is
                    // then not marked as succeeded.
                    if (Receipt.ChildReceipts?.Count(x => x.State == TransactionState.Error) > 0)
                    {
                        Logger.Logging.logger.Error("Unable to complete package update. One or more Tasks failed.");
                        return null;
                    }

                    // Need to set the state of the SUITEs including this SUITE test state
                    cdl.UpdatePackageTestState(importData.PackageId);
                }
                // Need to consolidate the results of java tests since they are on the child packages
                cdl.ConsolidateJavaResults(importData.PackageId);
            }
            cdl.UpdatePluginUpgradeRequest(importData.PackageId, AutoImportStatus.Updated);
            return importData;
        }


        public override AFActionType GetTaskType()
        {
            return AFActionType.PluginUpgrade;
        }

        public override bool IsPluginType() { return true; }

        public override void RecordHistory(string message)
        {
        }
        public override bool ReadyTask() { return true;}

        public override Type GetActionSupportedInterface()
        {
            return typeof(ISupportPluginUpgrade);
        }

        #region History
        private string BuildHistoryMessage(IImportData finalResult)
        {
            if (finalResult == null) return null;
            StringBuilder sb = new StringBuilder();

                sb.Append("Plugin upgraded successfully ");


            return sb.ToString();
            
        }
        #endregion

    }
}
