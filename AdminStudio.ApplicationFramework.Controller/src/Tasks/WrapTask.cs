/*
 * Wraps an already imported package with a plugin, imports the wrapped result as a new package and
 * links the two. ExecuteTasks resolves the target and template paths, then runs a first sequence.
 * That sequence gathers custom tables, loads the source package's data, calls the plugin's Wrap
 * and captures the output file name. A second sequence imports that file as a child task, which
 * sets WrappedPackageId, and then copies app modal data from the source package to the wrapped
 * one. WrapResult carries import data and the wrapped flag between steps, and optional follow-ups
 * update an uninstall command line and start an automatic test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.Shared.Enumerations;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider;
using PluginInfo;

using static AdminStudio.Logger.Instrumentation;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    public class WrapTask : WrapPackageBase
    {
        /// <summary>
        /// Paths that begin with this token have it replaced by the shared location from
        /// GeneralUtilities before use.
        /// </summary>
        private const string installLocation = "[InstallLocation]";

        public WrapTask(IClientAFInterface client, Receipt receipt) : base(client, receipt) { }

        private string TaskSucceededMessage { get; set; }
        

        /// <summary>
        /// Always ready: this override skips the base class's file share connection.
        /// </summary>
        public override bool ReadyTask()
        {
            return true;
        }

        public override Type GetActionSupportedInterface()
        {
            return typeof(ISupportWrapPackage);
        }

        public override void RecordHistory(string message)
        {
            // Unlike the base class, the entry goes to the catalog history rather than to a single
            // package.
            EventNexus.Raise(this, new CatalogHistoryEventArgs(Client.Connection, ActionType.Wrapped, message));
        }

        protected override string GetTaskFailedMessage() => $"Failed to wrap Package \"{Receipt.FileName}\". For more information see the logs.";

        protected override string GetTaskSucceededMessage() => $"Package \"{Receipt.FileName}\" wrapped successfully.";

        protected override bool ExecuteTasks(bool threadSafe = false, BasePlugin pluginInstance = null)
        {
            ReportMessage($"Wrapping started for {Receipt.FileName}");
            var genUty = new GeneralUtilities(Client.Connection.ToString());
            // Example: a target of "[InstallLocation]\Wrapped" becomes the shared location
            // followed by "\Wrapped"; paths not starting with the token are left as they are.
            Receipt.WrapData.TargetPath = Receipt.WrapData.TargetPath.StartsWith(installLocation, StringComparison.InvariantCultureIgnoreCase) ? Receipt.WrapData.TargetPath.Replace(installLocation, genUty.GetSharedLocation()) : Receipt.WrapData.TargetPath;
            Receipt.WrapData.TemplatePath = Receipt.WrapData.TemplatePath.StartsWith(installLocation, StringComparison.InvariantCultureIgnoreCase) ? Receipt.WrapData.TemplatePath.Replace(installLocation, genUty.GetSharedLocation()) : Receipt.WrapData.TemplatePath;
            var cdl = new CatalogDataLayer(Client.Connection);
            var sourcePackage = cdl.GetPackageByID(Receipt.WrapData.SourcePackageId);
            // Each wrap gets its own folder named after the source file and package ID: source
            // "App.msi" with ID 42 gives TargetPath\App_42. Repository packages take the name from
            // PackagePath instead.
            Receipt.WrapData.TargetPath = Path.Combine(Receipt.WrapData.TargetPath, Path.GetFileNameWithoutExtension(sourcePackage.InSoftwareRepository ? sourcePackage.PackagePath: sourcePackage.FileName) + "_" + Receipt.WrapData.SourcePackageId);
            // Built after the target folder is final, so the plugin writes into the per-package
            // folder.
            PackageWrapActionData actionData = new PackageWrapActionData(Receipt.FileName, Receipt.WrapData.TargetPath, Receipt.WrapData.TemplatePath, Receipt.ReceiptID, Receipt.CancelTokenSource.Token, Receipt.Progress, Receipt.CustomData);
            var plugin = (IWrapPackagePlugin)pluginInstance;

            // The first step starts a fresh chain and only supplies the extra tables the plugin
            // wants loaded.
            Func<WrapResult, WrapResult> retrieveCustomData = x =>
                    new WrapResult(previous: null, data: null, additionalTables: (pluginInstance as ISupportWrapPackage).CustomDataForWrap());

            // Keeps the previous result so the loaded data joins the chain; the tables to load
            // come from the step before.
            Func<WrapResult, WrapResult> loadImportData = x =>
                    new WrapResult(previous: x, data: LoadImportData(cdl, x.AdditionalTables));

            // The plugin's Wrap receives the loaded source data, and the data it returns becomes
            // the chain's import data.
            Func<WrapResult, WrapResult> wrap = x =>
                    new WrapResult(previous: null, data: ((ISupportWrapPackage)pluginInstance).Wrap(actionData, x.ImportData));

            // The wrapped file is expected in the target folder, under the name the plugin reports
            // after wrapping.
            Func<WrapResult, WrapResult> captureFileName = x =>
                    new WrapResult(previous: null, data: null, wrappedFileName: Path.Combine(Receipt.WrapData.TargetPath, plugin.WrappedFileName));

            var sequence = this.ExecuteSequence(retrieveCustomData, loadImportData, wrap, captureFileName);
            // A null sequence result counts as failure and ends the task before anything is
            // imported.
            if (sequence == null)
                return false;

            // Both remaining steps chain from the first sequence's result rather than from x; the
            // import reads the wrapped file name from it.
            Func<WrapResult, WrapResult> import = x =>
                    new WrapResult(previous: sequence, wrapped: ImportWrappedPackage(sequence.WrapFileName));

            // Must follow the import step, which sets WrappedPackageId; App Desktop targets copy
            // into a "Files" subfolder of the target directory.
            Func<WrapResult, WrapResult> copyAppModal = x =>
                    new WrapResult(previous: sequence,
                                data: null,
                                additionalTables: null,
                                wrappedFileName: null,
                                wrapped: CopyAppModalDataToPackage(cdl, Receipt.WrapData.SourcePackageId, Receipt.WrapData.WrappedPackageId, Receipt.WrapData.TargetType == TargetType.AppDesktop ? Path.Combine(actionData.TargetDirectory, "Files") : actionData.TargetDirectory, ReportMessage));

            // When wrapping is not part of an import, the wrapped file path is reported as a
            // package path message.
            if (!Receipt.WrapData.WrapOnImport)
                ReportMessageWithType(sequence.WrapFileName, TransactionMessageType.PackagePath);
            bool result = this.ExecuteSequence(import, copyAppModal) != null;

            // This runs whether or not the import succeeded: for wrapped file "App.exe" it looks
            // for "AppUninstall.exe" in the target folder.
            if (Receipt.WrapData.TargetType == TargetType.AppDeploymentOnDemand)
            {
                String uninstallExePath = Path.Combine(actionData.TargetDirectory, String.Format("{0}Uninstall.exe", Path.GetFileNameWithoutExtension(sequence.WrapFileName)));
                if (File.Exists(uninstallExePath))
                    UpdateUninstallCommandLineToPackage(cdl, Path.GetFileName(uninstallExePath), Receipt.WrapData.WrappedPackageId, ReportMessage);
            }

            // The automatic test starts only after a successful import, when test-after-import is
            // enabled and the wrapped package has no test run yet.
            if (result && GeneralUtilities.IsTestAfterImportIsEnabled() && !cdl.HasTestRun(Receipt.WrapData.WrappedPackageId))
            {
                KickOffAutoTest();
            }

            // The usage event is logged with the target type on every path that reaches here,
            // successful or not.
            LogCEIP(Category.Convert, Receipt.WrapData.TargetType.ToString(), "1", true);
            return result;
        }

        protected IImportData LoadImportData(CatalogDataLayer cdl, IEnumerable<string> additionalTables)
        {
            ReportMessage($"Loading package data for {Receipt.FileName}");

            // Note: Unlike the other conversions, the package is already imported
            var importData = cdl.LoadImportDataLite(additionalTables, Receipt.WrapData.SourcePackageId);
            // Marks the data as belonging to the source package, whose stored architecture is read
            // next.
            importData.ExistingPackageId = Receipt.WrapData.SourcePackageId;

            string sourcePackageArchitecture = cdl.GetPackageArchitecture(importData.ExistingPackageId);
            // An empty stored architecture is detected from the file and saved, so later wraps of
            // the same package find it.
            if (sourcePackageArchitecture.Length <= 0)
            {
                sourcePackageArchitecture = GetAndSetPackageArchitecture(cdl, importData);
            }

            // The plugin sees the architecture as the "Arch" import property.
            importData.SetImportProperty("Arch", sourcePackageArchitecture);

            return importData;
        }

        private string GetAndSetPackageArchitecture(CatalogDataLayer cdl, IImportData importData)
        {
            // X86 is the default, kept for package types other than EXE and MSI and for EXE files
            // whose PE header is not a valid executable image.
            String arch = "X86";

            if (importData.PkgType == (int)PackageType.eptEXE)
            {
                var reader = new PeHeaderReader(importData.FileName);

                if (reader.IsPEHeaderValid && reader.IsExecutableImage)
                {
                    arch = reader.Is64Bit ? "X64" : arch;
                }
            }
            else if (importData.PkgType == (int)PackageType.eptMSI)
            {
                arch = Utilities.Provider.MSI.MsiHelper.Is64Bit(importData.FileName) ? "X64" : arch;
            }

            Dictionary<string, object> dict = new Dictionary<string, object>
            {
                { "Architecture", arch },
            };

            // The detected value is saved in the csPackageInfo custom storage as a single
            // Architecture row for the package.
            var specification = new StorageSpecification("csPackageInfo", new List<Dictionary<string, object>> { dict }, true);

            cdl.AddCustomStorage(specification, importData.PackageId);

            return arch;
        }

        private bool ImportWrappedPackage(string file)
        {
            ReportMessage("Importing the wrapped package.");

            List<IImportItem> importItems = new List<IImportItem>();
            ImportItem item = new ImportItem();
            item.Path = file;
            // The metadata marks the import as a wrapped package and links it to its source
            // package.
            item.Metadata.Add("IsWrappedPackage", true);
            item.Metadata.Add("SourcePackageId", Receipt.WrapData.SourcePackageId);
            importItems.Add(item);

            // Runs the import as a child task and waits; autoAddChildReceipt adds the child
            // receipt that the next lines read.
            bool result = InvokeSubTaskAndWait(new ImportEventArgs(Client.Connection, importItems), autoAddChildReceipt: true);

            if (result)
            {
                // The wrapped package ID comes from the first child receipt, and both the app
                // modal copy and the auto test depend on it.
                Receipt.WrapData.WrappedPackageId = Receipt.ChildReceipts.First().PackageID;
                ReportMessage("Import of wrapped package is completed.");
                return true;
            }

            return false;
        }

        private bool CopyAppModalDataToPackage(CatalogDataLayer cdl, int sourcePackageId, int targetPackageId, string targetPath, Action<string> reportMessage)
        {
            ReportMessage("Copying AppModalData to wrapped package.");
            return cdl.CopyAppModalDataToPackage(sourcePackageId, targetPackageId, targetPath, reportMessage);
        }

        private void UpdateUninstallCommandLineToPackage(CatalogDataLayer cdl, string fileName, int targetPackageId, Action<string> reportMessage)
        {
            ReportMessage("Updating uninstall command line to wrapped package.");
            cdl.UpdateUninstallCommandLineToPackage(targetPackageId, fileName, reportMessage);
        }

        /// <summary>
        /// Result passed between sequence steps; each new result merges its own values over a
        /// previous one.
        /// </summary>
        private sealed class WrapResult : IDisposable
        {
            /// <summary>
            /// Seed used when no previous result is given, so the merge below always has a source.
            /// </summary>
            private WrapResult(IImportData data, bool wrapped)
            {
                this.ImportData = data;
                this.IsWrapped = wrapped;
            }

            public WrapResult(WrapResult previous, IImportData data = null, IEnumerable<string> additionalTables = null, string wrappedFileName = null, bool wrapped = false)
            {
                // Import data falls back to the previous value, and IsWrapped stays true once set;
                // AdditionalTables and WrapFileName are never carried over and hold only what this
                // step passes.
                previous = previous ?? new WrapResult(data, wrapped);
                this.ImportData = data ?? previous.ImportData;
                this.IsWrapped = wrapped || previous.IsWrapped;
                this.AdditionalTables = additionalTables;
                this.WrapFileName = wrappedFileName;
            }

            public IImportData ImportData { get; private set; }

            public bool IsWrapped { get; private set; }

            public string WrapFileName { get; private set; }

            public IEnumerable<String> AdditionalTables { get; private set; }

            public void Dispose()
            {
                ImportData.Dispose();
            }
        }

        private void KickOffAutoTest()
        {
            // No test starts until the import has set a positive wrapped package ID.
            if (Receipt.WrapData.WrappedPackageId > 0)
            {
                IFNConnectionInfo connection = Client.Connection;
                UserOptions userOptions = new UserOptions();
                userOptions.PackageID = Receipt.WrapData.WrappedPackageId;
                // The automatic test skips dynamic analysis and waits for the test sub-task to
                // finish.
                userOptions.RunDynamicAnalysis = false;
                userOptions.IsAutoTest = true;
                InvokeSubTaskAndWait(new TestEventArgs(connection, userOptions));
            }
        }
    }
}
