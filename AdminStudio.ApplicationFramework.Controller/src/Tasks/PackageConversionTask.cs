using System;
using System.Collections.Generic;
using System.Linq;
using AdminStudio.ApplicationFramework.Controller;
using AdminStudio.ApplicationFramework.SharedObjects;

using AdminStudio.ApplicationFramework.Events;
using AdminStudio.SCCM.Model.Disconnected;
using AdminStudio.Utilities;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.SCCM.Model;
using PluginInfo;
using WelrotecIntegration;
using System.IO;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.ApplicationFramework.Shared.Classes;
using AdminStudio.ApplicationFramework.Shared.Enumerations;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    /// <summary>
    /// Converts a catalog package to a target deployment type through a plugin, then imports the
    /// result as a child receipt and updates its details.
    /// </summary>
    public class PackageConversionTask : PackageConversionBase
    {
        #region Constructors/Initialization

        public PackageConversionTask(IClientAFInterface client, Receipt receipt) : 
            base(client, receipt, true)
        {
 
        }

        #endregion Constructors/Initialization

        #region Properties

        private string TaskSucceededMessage { get; set; }

        #endregion Properties

        // We don't have any requirements - we can always convert
        public override bool ReadyTask()
        {
            return true;
        }

        public override Type GetActionSupportedInterface()
        {
            return typeof(ISupportDeploymentTypeConversion);
        }

        protected override string GetTaskSucceededMessage()
        {
            return TaskSucceededMessage;
        }

        #region ExecuteTasks

        protected override bool ExecuteTasks(bool threadSafe = false, BasePlugin pluginInstance = null)
        {
            // cast this to its actual type
            GenericReceipt<DeploymentTypeConversionRequest> pkgConversionReceipt = Receipt as GenericReceipt<DeploymentTypeConversionRequest>;
            // Only a DeploymentTypeConversionRequest receipt carries the conversion data this task
            // needs.
            if (pkgConversionReceipt == null)
            {
                this.ReportMessage(string.Format("Unexpected GenericReceipt type in execute task: {0}", typeof(Receipt).Name), TransactionMessageType.Error);
                return false;
            }

            // get the data from the cast REceipt; the plug-in's messages belong to this receipt
            pkgConversionReceipt.Data.TransactionID = Receipt.ReceiptID;
            IDeploymentTypeConversionRequest pluginData = pkgConversionReceipt.Data;

            // Package IDs start at 1; zero or a negative ID is rejected here.
            if (pluginData.PackageID < 1)
            {
                this.ReportMessage("Unable to convert package.  Package conversion requires a valid package ID.", TransactionMessageType.Error);
                return false;
            }

            CatalogDataLayer cdl = new CatalogDataLayer(Receipt.Connection);


            // Check to see if the package contains the target package type already, and report an error if so.
            Int32 appId = cdl.GetApplicationIDForPackage(pluginData.PackageID);
            // Test conversions skip the duplicate check because they import nothing.
            if (pluginData.Target.TargetType != TargetType.Testing && cdl.ApplicationHasPackageType(appId, pluginData.Target))
            {
                this.ReportMessage("Conversion request could not be completed. Application already contains a target package type.", TransactionMessageType.Error);
                return false;
            }

            // Create the sequence of function calls that we need to execute
            // then pass them into our execute sequence handler
            /* This function calls the conversion plugin CovertPackage action, passing the data,
             * and returning the result.  Prior to this, it pre-loads the data using existing reporting
             * plugins registered with the application */
            Func<IDeploymentTypeConversionRequestResult, IDeploymentTypeConversionRequestResult> ConvertpackageAction =
                
                (x) =>
                { 
                    if (pluginData.PackageID <= 0)
                        return null;

                    // Get the InstalledASCMPackages with the information for package to convert
                    var pkg = GetPackage(pluginData.PackageID);
                    if (pkg == null)
                    {
                        this.ReportMessage(
                                    string.Format("Unable to located package id {0} in catalog.", pluginData.PackageID),
                                    TransactionMessageType.Error);
                        return null;
                    }

                    // Add the package path and transform data to the plugin's conversion data
                    pluginData.Target.PackagePath = pkg.PackagePath;
                    pluginData.Target.SupportFiles = pkg.Transforms;
                         
                    // Compound packages (SUITEs)
                    if ((int)pkg.Flags == 0x2000000)
                    {
                        var childPkg = this.GetChildPackage(pluginData.PackageID);
                        pluginData.ChildPackagePath = childPkg.FileName;
                    }

                    // load the data into the plugin
                    this.LoadPackageData(pluginInstance.ID, Client.Connection, pluginData, Receipt.Progress);

                    // finally, convert the package
                        return (pluginInstance as ISupportDeploymentTypeConversion).ConvertPackage(pluginData);
                };

            // A single-step sequence is used so that cancellation and error reporting go through
            // ExecuteSequence. Its result is null on failure.
            var ret = this.ExecuteSequence<IDeploymentTypeConversionRequestResult>(ConvertpackageAction);

            #region Error Handling

            // If we are conducting a Test Conversion, we are done...
            if (pluginData.Target.TargetType == TargetType.Testing)
            {
                this.TaskSucceededMessage = "Test process finished.";
                return true;
            }

            // If we needed to convert the package but failed - Bail
            if (ret == null || !ret.PackageConverted)
            {
                this.ReportMessage("Package failed to convert!", TransactionMessageType.Error);
                return false;
            }
			// The group path is set before import so that the imported package lands in the
			// correct group.
			ret.GroupPath = GetTargetASGroupPath(pluginData.PackageID, Client.Connection, Receipt.Progress);

            // A missing output file still counts as success; the user is told to import the file
            // manually.
            if (!File.Exists(ret.ConvertedPackagePath))
            {
                this.ReportMessage(
                    $"Conversion succeeded, but the converted file path {ret.ConvertedPackagePath} was not found in the project file." +
                    $"Please check the project file for the converted file and import it manually.",
                    TransactionMessageType.Normal);

                return true;
            }
            #endregion Error Handling

            // Package was converted... Now import back into Welrotec Package Manager ...
            ret.PackageImported = this.ImportConvertedPackage(ret, pkgConversionReceipt.Connection) != null ? true : false;

            // Failed to import the converted package
            if (ret == null || !ret.PackageImported)
            {
                this.ReportMessage("Converted package failed to import!", TransactionMessageType.Normal);
                return false;
            }

            string targetPkgName;
            // The first child receipt's PackageID is the ID of the newly imported package.
            if (!this.UpdateConvertedPackageDetails(Client.Connection, Receipt.ChildReceipts.First().PackageID, out targetPkgName, pluginData, Receipt.Progress))
            {
                throw new Exception($"Package was converted and imported, however, there was an error updating the package details for package {Receipt.PackageConversionData.TargetPackageName}.");
            }

            TaskSucceededMessage = $"Converted Package \"{targetPkgName}\" was successfully imported.";

            this.ReportMessage(
                $"Successfully converted package {pluginData.PackageID} and imported as packageID {Receipt.ChildReceipts.First().PackageID}",
                TransactionMessageType.Normal);

            return true;
        }
        #endregion ExecuteTasks

        /// <summary>
        /// Generic ReportERROR message
        /// </summary>
        protected void ReportMessage(string message, TransactionMessageType messageType = TransactionMessageType.Normal)
        {
            this.ReportMessageWithType(message, messageType);
        }

        // Retrieves the package object from datalayer
        protected ASCMPackageDisconnected GetPackage(int rowid)
        {
            var cdl = new CatalogDataLayer(Receipt.Connection);
            return cdl.GetPackageByID(rowid);
        }

        // This will get the Child package for a SUITE... its messy!
        protected SuitePackage GetChildPackage(int rowid)
        {
            var cdl = new CatalogDataLayer(Receipt.Connection);
            return cdl.GetChildPackages(rowid).FirstOrDefault();
        }

        protected Receipt ImportConvertedPackage(IDeploymentTypeConversionRequestResult results, FNConnectionInfo connection)
        {
            this.ReportMessage(string.Format("Importing converted package: {0}", results.ConvertedPackagePath), TransactionMessageType.Normal);

            List<IImportItem> import = new List<IImportItem>();
            import.Add(new ImportItem() { Path = results.ConvertedPackagePath, GroupPath = results.GroupPath });
            if (!this.InvokeSubTaskAndWait(new ImportEventArgs(connection, import), autoAddChildReceipt: true))
                return null;

            // The first child is returned, which matches the one just added only when the list was
            // empty before.
            return Receipt.ChildReceipts.First();
        }
    }
}
