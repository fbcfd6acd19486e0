/*
 * Imports one package named by a receipt through a plugin, files the result in the catalog, and
 * then runs the follow-up steps. ReadyTask decides whether the task may start. ExecuteTasks builds
 * a PluginImport from the receipt's CustomData in PrepareImportData, wraps the plugin's Import
 * call as a step for ExecuteSequence, and then picks a catalog step by package type: the security
 * patch tables, feature extraction followed by the catalog queue, or the catalog queue with an
 * optional virtualization check. After that it may import suite children as one-item sub-tasks,
 * record history, add custom plugin rows, wrap the package, start a test and raise the completion
 * event. Steps hand state along in ImportResult. The catalog steps set Receipt.PackageID, and the
 * history, wrap, test and suite steps read it afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.Logger;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.ApplicationFramework.Shared.Enumerations;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using WrapPackageEventArgs = AdminStudio.ApplicationFramework.Events.PackageWrapEventArgs;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider.Catalog;
using AdminStudio.Utilities.Provider;
using AdminStudio.Platform.Core;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    /// <summary>
    /// BaseTask hooks: ReadyTask gates the start, GetActionSupportedInterface ties the task to
    /// ISupportImport plugins, and the three-argument ExecuteTasks does the actual work.
    /// </summary>
    public class ImportTask : BaseTask
    {
        // Constants for the package history message
        private const String TransformMessage = "Transforms: ";
        private const String LocationMessage = "Location: ";

        public ImportTask(IClientAFInterface client, Receipt receipt)
            : base(client, receipt)
        {
        }

        #region BaseTask Implementation

        public override bool ReadyTask()
        {
            // Starts false, so any exception below leaves the task not ready.
            bool result = false;

            try
            {
                // In eval mode, readiness depends only on the catalog's package count. The method
                // returns there, so the directory and file type checks are not applied; a count
                // one below MAX_EVAL_PACKAGES still passes.
                if (AdminStudioLicense.IsEvalMode())
                {
                    // How many packages are already in the catalog?  You can ony have a certain number in eval mode
                    var dl = new CatalogDataLayer(Client.Connection);
                    result = ((IASDataLayer)dl).Execute(session => (int)session.ExecuteScalar("Select count(*) from cstblPackage") < MAX_EVAL_PACKAGES);

                    return result;
                }

                // The file must exist to be supported (and it cannot be a directory)
                result = !Receipt.IsDirectory() && IsPackageSupported(Receipt.FileName);
            }
            catch (Exception ex)
            {
                // Errors are only logged. No path assigns true before a throw, so a caught
                // exception always yields false.
                Logging.logger.ErrorFormat("Ready Task: {0}", ex.Message);
            }

            return result;
        }

        public override bool IsPluginType()
        {
            return true;
        }

        private PluginInfo.PluginImport PrepareImportData(PluginInfo.BasePlugin pluginInstance)
        {
            // Every exception is rethrown, so callers never receive this initial null.
            PluginInfo.PluginImport importData = null;
            try
            {
                // An absent PackageFeedId is still stored, as an empty string, so the key is
                // always present afterwards. ExecuteTasks logs feature usage only when it is
                // non-empty.
                string pkgFeedID = Receipt.CustomData.ContainsKey("PackageFeedId") ? Receipt.CustomData["PackageFeedId"] : string.Empty;
                // Get the import data for the object.
                importData = Client.TaskData != null && Client.TaskDataType != null && Client.TaskDataType.IsAssignableFrom(typeof(PluginInfo.PluginImport))
                                 ? (PluginInfo.PluginImport)Client.TaskData
                                 : new PluginInfo.PluginImport(Receipt.FileName, false);
                // importData is either the client's TaskData, when its declared type is
                // PluginImport or a base of it, or a new PluginImport for the receipt's file. The
                // receipt's properties are layered onto either one.
                importData.ImportProperties.Add("PackageFeedId", pkgFeedID);
                importData.ImportProperties.Add("GenerateSoftwareTag", Receipt.GenerateSoftwareTag.ToString());
                // The receipt's id wins only when positive; otherwise any id already on reused
                // TaskData is kept. A value of 1 or more later makes BuildHistoryMessage say
                // Reimported and skips the custom plugin inserts.
                importData.ExistingPackageId = Receipt.ExistingPackageId > 0 ? Receipt.ExistingPackageId : importData.ExistingPackageId;
                importData.EnforceDuplicateDetection = Receipt.EnforceDuplicateDetection;

                // Append PackageFeed information to ImportProperties
                AddPackageFeedImportProperties(importData);

                // IsChildPackage must equal "true" exactly, case-sensitively. IsWrappedPackage
                // goes through Convert.ToBoolean, which accepts any casing of true or false and
                // throws FormatException on other text; that exception is logged and rethrown.
                importData.SuiteData.IsChildPackage = Receipt.CustomData.ContainsKey("IsChildPackage")
                    && Receipt.CustomData["IsChildPackage"] == "true";

                importData.WrapData.IsWrappedPackage = Receipt.CustomData.ContainsKey("IsWrappedPackage")
                    && Convert.ToBoolean(Receipt.CustomData["IsWrappedPackage"]);

                // A child package needs ParentPackageID and SuitePackageID in CustomData. A
                // missing key or non-numeric text throws here.
                if (importData.SuiteData.IsChildPackage)
                {
                    importData.SuiteData.ParentPackageID = Receipt.CustomData["ParentPackageID"]; //Parent package ID
                    importData.SuiteData.SuitPackageOID = int.Parse(Receipt.CustomData["SuitePackageID"]);

                    var cdl = new CatalogDataLayer(Client.Connection);

                    // The parent id stays a string on SuiteData and is converted only for this
                    // type lookup. Support files are gathered only when the parent is an EXE.
                    if (cdl.GetPackageTypeByID(Convert.ToInt32(importData.SuiteData.ParentPackageID)) == PackageType.eptEXE)
                        PluginInfo.PluginHelper.GetSupportFiles(importData.FileName, Receipt.CustomData);
                }

                if (importData.WrapData.IsWrappedPackage)
                {
                    // A wrapped package must carry a numeric SourcePackageId, or int.Parse throws.
                    importData.WrapData.SourcePackageID = int.Parse(Receipt.CustomData["SourcePackageId"]);
                }

                CatalogHelper catalogHelper = new CatalogHelper(Client.Connection.NoProviderConnectionString);
                // Only the keys of the ignore-table map are used. They are appended, so a reused
                // TaskData keeps any entries it already had.
                importData.TableExclusionList.AddRange(catalogHelper.GetIgnoreTableList().Keys.ToList());
                
                // Proxy servers are looked up only for plugins that implement ISupportWebImport.
                if (pluginInstance is PluginInfo.ISupportWebImport)
                {
                    importData.ProxyServers = catalogHelper.GetProxyServers();
                }
            }
            catch (Exception ex)
            {
                Logging.logger.Error(ex);
                // throw; keeps the original stack, so ExecuteTasks sees the failure instead of a
                // partly built object.
                throw;
            }

            return importData;
        }
        
        /// <summary>
        /// Set in ExecuteTasks before the import step runs. While it is still null, string.Format
        /// renders it as empty quotes in the messages.
        /// </summary>
        private string DisplayedProductName { get; set; }

        protected override string GetTaskFailedMessage()
        {
            return string.Format("Package \"{0}\" failed to import.", DisplayedProductName);
        }

        protected override string GetTaskSucceededMessage()
        {
            return string.Format("Package \"{0}\" was successfully imported.", DisplayedProductName);
        }
        
        /// <summary>
        /// This overload does no work and reports failure; the import happens in the overload that
        /// also takes AvailablePlugins.
        /// </summary>
        protected override bool ExecuteTasks(bool threadSafe = false, PluginInfo.BasePlugin pluginInstance = null)
        {
            return false;
        }
        
        protected override bool ExecuteTasks(bool threadSafe, PluginInfo.BasePlugin pluginInstance, AvailablePlugins ap = null)
        {
            bool result = false;
            bool isWrappedOnImportEnabled = false;

            try
            {
                string wrapOnImport = string.Empty;

                PluginInfo.PluginImport importData = PrepareImportData(pluginInstance);
                // The plugin's output becomes ImportData of a fresh ImportResult with DataImported
                // false, so it is the catalog step that marks the import done. The cast relies on
                // the plugin implementing the interface GetActionSupportedInterface names.
                Func<ImportResult, ImportResult> import = x => new ImportResult(null, ((PluginInfo.ISupportImport)pluginInstance).Import(
                                                        new PluginInfo.ImportActionData(Receipt.FileName, Receipt.ReceiptID,
                                                        Receipt.CancelTokenSource.Token,
                                                        Receipt.Progress,
                                                        Receipt.CustomData),
                                                        importData), false);
                
                // Falls back to the file name when the plugin gives no display name. It is set
                // before the sequence runs, so a failure message still names the package.
                DisplayedProductName = String.IsNullOrEmpty(importData.DisplayedProductName) ? importData.FileName : importData.DisplayedProductName;

                ImportResult finalResult = ExecuteSequence(import);

                // A null result ends the task early, but listeners still get the completion event
                // and the finally block still runs.
                if (finalResult == null)
                {
                    ImportCompleted(Receipt);
                    return false; //nothing to do.
                }

                var cdl = new CatalogDataLayer(Client.Connection);
                // The wrap-on-import type doubles as the option name whose value switches wrapping
                // on. DoWrapOnImport reuses it to choose PS or EXE locations.
                wrapOnImport = cdl.GetWrapOnImportType();
                string wrapDefaultProps = cdl.GetWrapperOptionValue(wrapOnImport);

                if (wrapDefaultProps == null)
                {
                    Logging.logger.Error("Unable to fetch wrap options from catalog. Skipping wrap on import.");
                }

                // null, empty and "false" all give false: null passes the first test, but
                // Convert.ToBoolean on a null string returns false. "True" gives true, and any
                // other text throws FormatException, which escapes this method.
                isWrappedOnImportEnabled = wrapDefaultProps != string.Empty
                                 && Convert.ToBoolean(wrapDefaultProps?.ToLowerInvariant());

                PackageType pkgType = (PackageType)importData.PkgType;
                // The package type picks the final step: MSU goes to the security patch tables,
                // deep-link types that support testing get their features extracted first, and all
                // other types go to the catalog queue.
                if (pkgType == PackageType.eptMSU)
                {
                    // Each catalog lambda passes finalResult as previous with null data. The new
                    // result therefore keeps the plugin's ImportData and takes DataImported from
                    // whether the package got an id.
                    Func<ImportResult, ImportResult> catalog = x =>new ImportResult(finalResult,null, AddToSecurityPatchTables(pluginInstance.ID, finalResult.ImportData, Receipt.GroupPath, Receipt.ReceiptID, Client.Connection));
                    finalResult = ExecuteSequence(catalog);
                }
                else if (pkgType.IsDeepLinkType() && pkgType.SupportsTest())
                {
                    // Runs before the catalog step, so extracted features and the extract path are
                    // already on ImportData when it is queued.
                    FetchFeaturesFromBinaryFile(pluginInstance, finalResult);
                    // Once done with features extraction we need to add import data to the catalog.
                    Func<ImportResult, ImportResult> catalog = _ => new ImportResult(finalResult, null, AddToCatalog(pluginInstance.ID, finalResult.ImportData, Receipt.GroupPath, Receipt.ReceiptID, Client.Connection));
                    finalResult = ExecuteSequence(catalog);
                }
                else
                {
                    Func<ImportResult, ImportResult> catalog = x =>
                        new ImportResult(finalResult,null, AddToCatalog(pluginInstance.ID, finalResult.ImportData, Receipt.GroupPath, Receipt.ReceiptID, Client.Connection));

                    // The virtualization step is added only for MSI packages that are not suite
                    // children while wrap-on-import is off.
                    if (pkgType == PackageType.eptMSI && !isWrappedOnImportEnabled && !importData.SuiteData.IsChildPackage)
                    {
                        // Reads transforms from the ImportResult handed to the step.
                        // RunVirtTestResults returns true, so this result's DataImported is always
                        // true.
                        Func<ImportResult,ImportResult> virtualization = x =>
                            new ImportResult(finalResult,null,RunVirtTestResults(x));

                        finalResult = ExecuteSequence(catalog, virtualization);
                    }
                    else
                    {
                        finalResult = ExecuteSequence(catalog);
                    }
                }

                // Log CEIP data
                if (importData.ImportProperties.Any())
                {
                    // Feature usage is logged only for package-feed imports. EXE packages are
                    // described by their catalog EXE type, as "Import: <type> (.exe)"; other
                    // packages use the plugin description.
                    if (importData.ImportProperties.ContainsKey("PackageFeedId") && !string.IsNullOrEmpty(importData.ImportProperties["PackageFeedId"]))
                    {
                        string instrumentImportDetails = importData.PkgType == (int)PackageType.eptEXE 
                                                                            ? "Import: " + cdl.GetExeType(importData.PackageId) + " (.exe)" : 
                                                                            "Import: " + pluginInstance.Description;
                        Instrumentation.LogCEIP(Instrumentation.Category.Feature, instrumentImportDetails, "1");
                    }
                }

                // Suite children are imported only for EXE, PS1 and PackageView parents that
                // listed suite packages, and only while some child row still has PackageId 0.
                if ((new List<int>() { (int)PackageType.eptEXE, (int)PackageType.eptPS1, (int)PackageType.eptPackageView })
                    .Contains(importData.PkgType) 
                    && importData.SuitePackages != null && importData.SuitePackages.Count > 0)
                {
                    var dl = new CatalogDataLayer(Client.Connection);
                    int remaining = dl.GetChildPackages(importData.PackageId).Where(p => p.PackageId == 0).Count();

                    if (remaining > 0)
                    {
                        InvokeSuitePackageImport(importData, dl);
                        // Java results are consolidated under Receipt.PackageID after every child
                        // sub-task call has returned.
                        dl.ConsolidateJavaResults(Receipt.PackageID);
                    }
                }

                // Here we want to do any post-import processing on the package.
                result = finalResult != null && finalResult.DataImported;

                //performance improvement history message is generated only when result is true
                if (result)
                {
                    // History is recorded only on success, after the catalog step has set
                    // Receipt.PackageID, which RecordHistory attaches to the event.
                    RecordHistory(BuildHistoryMessage(finalResult));
                    
                    // Adding custom data to catalog tables
                    // fetching the vendor plugins from where ISupportCustomPluginTables interface is inherited
                    // Adding custom properties to the tables of the corresponding vendor plugin
                    var implementingPlugins = ((AFController)pluginInstance.AFController).AvailablePlugins.Where(plugin => plugin.GetInstance((AFController)pluginInstance.AFController) is PluginInfo.ISupportCustomPluginTables);
                    // Custom rows are added only on a first import, not when replacing an existing
                    // package.
                    if (importData.ExistingPackageId <= 0 && implementingPlugins.Any())
                    {
                        foreach (AvailablePlugins implementingPlugin in implementingPlugins)
                        {
                            PluginInfo.ISupportCustomPluginTables implementedInterface = implementingPlugin.GetInstance((AFController)pluginInstance.AFController) as PluginInfo.ISupportCustomPluginTables;
                            List<string> pluginData;

                            if (implementedInterface != null)
                            {                                    
                                pluginData = implementedInterface.GenerateInsertsForCustomData(Receipt.PackageID,importData);
                                if (pluginData != null && pluginData.Count > 0)
                                {
                                    // result is overwritten by each plugin that returns
                                    // statements, so the last such plugin decides it. Within one
                                    // plugin, only the final statement's row count counts: inserts
                                    // affecting 1, 1 and 0 rows give false even though the first
                                    // two landed.
                                    result = ((IASDataLayer)new CatalogDataLayer(Client.Connection)).Execute(session =>
                                      {
                                          int noOfRowsAffected = 0;
                                          foreach (string insertStatement in pluginData)
                                          {
                                              noOfRowsAffected = session.ExecuteNonQuery(insertStatement);
                                          }
                                          if (noOfRowsAffected <= 0)
                                          {
                                              return false;
                                          }
                                          return true;
                                      });
                                }
                            }
                        }
                    }
                    // Reached only on the success path; it disposes the ImportData carried by
                    // finalResult.
                    finalResult.Dispose();
                }

                // Wrapping needs the option on and a top-level, unwrapped EXE or MSI with a
                // positive package id, as checked in IsValidatePackage.
                if (isWrappedOnImportEnabled && IsValidatePackage(importData, cdl))
                {
                    DoWrapOnImport(cdl, wrapOnImport);
                }

                // Kick off an automatic Test after import if user has selected it.
                if (CanRunTests(importData, isWrappedOnImportEnabled) && GeneralUtilities.IsTestAfterImportIsEnabled())
                {
                    // Reached only when CanRunTests allows the package and the general
                    // test-after-import option is on.
                    ReportMessage("Running Tests after import.");
                    KickOffAutoTest();
                }

                // Raised after the wrap and test sub-task calls have returned, since both are
                // awaited above.
                ImportCompleted(Receipt);

                //Log CEP data
                if (importData.PkgType == (int)PackageType.eptPS1 && importData.WrapData.IsWrappedPackage)
                {
                    // Wrapped PS1 packages are logged as "AS " plus the plugin description.
                    // Everything else uses the same EXE-type or description text as the feature
                    // log, without the "Import: " prefix.
                    Instrumentation.LogCEIP(Instrumentation.Category.Breadth, "AS " + pluginInstance.Description, "1");
                }
                else
                {
                    string instrumentImportDetails = importData.PkgType == (int)PackageType.eptEXE ? cdl.GetExeType(importData.PackageId) + " (.exe)" : pluginInstance.Description;
                    Instrumentation.LogCEIP(Instrumentation.Category.Breadth, instrumentImportDetails, "1");
                }
            }
            finally
            {
                // The finally runs on every exit, including the early return and exceptions, which
                // are not caught here and reach the caller.
                if (Receipt.CustomData != null)
                {
                    // Cleaning Temp Folder when this is not child package.
                    if (Receipt.CustomData.Where(x => x.Key.EqualsIgnoreCase("IsChildPackage") && x.Value.EqualsIgnoreCase("True")).Count() == 0)
                    {
                        // Marks the temp folder for cleaning unless CustomData has IsChildPackage
                        // set to True in any casing, so child imports never set the flag
                        // themselves.
                        ASTempDirectory.SetFolderCleanRequired(true);
                    }
                }
            }

            return result;
        }

        private bool IsValidatePackage(PluginInfo.PluginImport importData, CatalogDataLayer dataLayer)
        {
            // True only for an unwrapped EXE or MSI that has a package id, was not created as a
            // wrapped child, and whose catalog parent id is its own id. An MSI with id 42 and
            // parent 42 qualifies; a child with parent 17 does not.
            return importData.WrapData != null && !importData.WrapData.IsWrappedPackage
               && (new[] { (int)PackageType.eptEXE, (int)PackageType.eptMSI }).Contains(importData.PkgType)
               && Receipt.PackageID > 0 && !Receipt.CustomData.ContainsKey("IsWrappedChild")
               && dataLayer.GetParentPackageID(Receipt.PackageID) == Receipt.PackageID;
        }

        private bool CanRunTests(PluginInfo.PluginImport importData, bool isWrapOnImportEnabled)
        {
            // With wrap on, MSI and EXE give false (they are the wrap candidates) and other types
            // give true. With wrap off, anything but a suite child gives true. Wrapped PS1
            // packages and MSU patches are excluded either way.
            return ((isWrapOnImportEnabled && !(new[] { (int)PackageType.eptMSI, (int)PackageType.eptEXE }).Contains(importData.PkgType)) || (!isWrapOnImportEnabled && !importData.SuiteData.IsChildPackage))
            && !(importData.PkgType == (int)PackageType.eptPS1 && importData.WrapData.IsWrappedPackage)
            && !(importData.PkgType == (int)PackageType.eptMSU);
        }

        private bool DoWrapOnImport(CatalogDataLayer cdal, string wrapOnImport)
        {
            // Any option value other than "PSWrapOnImport" selects the EXE output and template
            // locations and an EXE target.
            string psWrapOnImport = "PSWrapOnImport";
            WrapData wrapData = new WrapData();

            wrapData.SourcePackageId = Receipt.PackageID;
            wrapData.TargetPath = cdal.GetWrapperOptionValue(wrapOnImport == psWrapOnImport ? "PSOutputLocation" : "EXEOutputLocation");
            wrapData.TemplatePath = cdal.GetWrapperOptionValue(wrapOnImport == psWrapOnImport ? "PSTemplateLocation" : "EXETemplateLocation");
            wrapData.TargetType = wrapOnImport == psWrapOnImport ? TargetType.WindowsAppx : TargetType.EXE;
            wrapData.WrappedPackageId = 0;
            wrapData.WrapOnImport = true;

            // The || short-circuits, so ChildReceipts is read only after the sub-task call
            // returned true. Its first entry is treated as the wrap's receipt, and Failed there
            // counts as failure.
            if (!InvokeSubTaskAndWait(new WrapPackageEventArgs(Client.Connection, wrapData), 150) || Receipt.ChildReceipts[0].State == TransactionState.Failed)
            {
                ReportMessage(string.Format("Failed to wrap the package on import:  {0}", Receipt.FileName));
                Logging.logger.ErrorFormat("Failed to wrap the package on import: {0}", Receipt.FileName);

                return false;
            }
            return true;
        }

        private void ImportCompleted(IReceipt receipt)
        {
            List<IReceipt> receipts = new List<IReceipt>();
            receipts.Add(receipt);
            // Listeners get a one-item list holding this task's receipt.
            Events.EventNexus.Raise(this, new ImportReceiptCompletedEventArgs(Client.Connection, receipts));
        }

        private void KickOffAutoTest()
        {
            // Without a positive catalog id, no test is started.
            if (Receipt.PackageID > 0)
            {
                IFNConnectionInfo connectionInfo = Client.Connection;
                UserOptions userOptions = new UserOptions();
                userOptions.PackageID = Receipt.PackageID;
                // Dynamic analysis is off and the run is flagged as automatic; the call waits on
                // the test sub-task.
                userOptions.RunDynamicAnalysis = false;
                userOptions.IsAutoTest = true;
                InvokeSubTaskAndWait(new TestEventArgs(connectionInfo, userOptions), 150);
            }
        }

        private void InvokeSuitePackageImport(PluginInfo.IImportData importData, CatalogDataLayer cdl)
        {
            //the project is the parent for the packages being dragged and dropped onto the studio.
            //get all the children for the project.
            List<PluginInfo.SuitePackage> childPackages = cdl.GetChildPackages(Receipt.PackageID);

            if (childPackages.Count > 0)
            {
                List<PluginInfo.IImportItem> importItems = new List<PluginInfo.IImportItem>();

                // Each InvokeSubTaskAndWait call returns before the next child is built, so
                // children are handled one at a time in list order.
                foreach (PluginInfo.SuitePackage suitePackage in childPackages)
                {
                    PluginInfo.ImportItem suiteImportItem = new PluginInfo.ImportItem()
                    {
                        Path = suitePackage.FileName,
                        GroupPath = importData.GroupPath,
                        Metadata = new Hashtable()
                    };

                    // Only PS1 parents pass transforms and patches on, matched by case-insensitive
                    // file name and joined with ';': ["a.mst","b.mst"] becomes "a.mst;b.mst".
                    if (importData.PkgType == (int)PackageType.eptPS1)
                    {
                        PluginInfo.SuitePackage matchingSuitePackage = importData.SuitePackages.Where(x => x.FileName.EqualsIgnoreCase(suitePackage.FileName)).FirstOrDefault();
                        if (matchingSuitePackage != null && matchingSuitePackage.Transforms != null && matchingSuitePackage.Transforms.Any())
                            suiteImportItem.Metadata["Transforms"] = string.Join(";", matchingSuitePackage.Transforms);

                        if (matchingSuitePackage != null && matchingSuitePackage.Patches != null && matchingSuitePackage.Patches.Any())
                            suiteImportItem.Metadata["Patches"] = string.Join(";", matchingSuitePackage.Patches);
                    }

                    // These metadata keys match the CustomData keys that PrepareImportData and
                    // IsValidatePackage read. IsChildPackage "true" turns on the suite branch, and
                    // IsWrappedChild keeps children of PS1 parents out of wrap-on-import.
                    suiteImportItem.Metadata.Add("IsWrappedChild", (importData.PkgType == (int)PackageType.eptPS1).ToString());
                    suiteImportItem.Metadata.Add("IsChildPackage", "true");
                    // The parent id comes from the catalog rather than from Receipt.PackageID
                    // directly; PrepareImportData later converts it to an integer.
                    var parentPackageID = cdl.GetParentPackageID(Receipt.PackageID);
                    suiteImportItem.Metadata.Add("ParentPackageID", parentPackageID);
                    suiteImportItem.Metadata.Add("SuitePackageID", suitePackage.Oid);

                    // importItems is renewed for each child, so each pass sends only the
                    // current child.
                    importItems = new List<PluginInfo.IImportItem> { suiteImportItem };

                    InvokeSubTaskAndWait(new ImportEventArgs(Client.Connection, importItems), 150, true);
                }

                // Runs once after all children, by importData.PackageId.
                cdl.UpdatePackageTestState(importData.PackageId);
            }
        }

        private void FetchFeaturesFromBinaryFile(PluginInfo.BasePlugin pluginInstance, ImportResult finalResult)
        {
            // A package whose version reads "Varies with device", in any casing, skips feature
            // extraction and the extra-info row entirely.
            if (!finalResult.ImportData.ProductVersion.EqualsIgnoreCase("Varies with device"))
            {
                var dataLayer = new CatalogDataLayer(Client.Connection);
                var pkgFlag = CatalogDataLayer.GetBinaryPkgFlag(finalResult.ImportData.PkgType);
                var appFeaturesList = dataLayer.GetApplicationFeatures(pkgFlag, finalResult.ImportData);

                // Features already stored for this package are reused: old ones are removed from
                // ImportData, and the list is queued for ASCMApplicationFeature. If no extract
                // path is set, the first row's PkgRowID_ becomes the path.
                if (appFeaturesList.NotNullAndAny())
                {
                    PluginInfo.DeepLinkPluginAppStoreInfo.RemoveExistingFeatures(finalResult.ImportData, appFeaturesList);
                    PluginInfo.ImportDataExtension.AddToCatalog(finalResult.ImportData, "ASCMApplicationFeature", appFeaturesList, true);

                    if (string.IsNullOrEmpty(finalResult.ImportData.DeepLinkFileExtractPath))
                    {
                        finalResult.ImportData.DeepLinkFileExtractPath = appFeaturesList.First()["PkgRowID_"].ToString();
                    }

                    ReportMessage("Extraction of Application Feature – Complete");
                }
                else
                {
                    //Find the path where the binaries are present
                    string binaryPath = dataLayer.GetPluginProperty("Options", "BinaryPath", dataLayer.GetPluginRowIdByPluginId(pluginInstance.ID));
                    // With no stored features, the plugin's BinaryPath option must name an
                    // existing directory; otherwise nothing is extracted.
                    if (!string.IsNullOrEmpty(binaryPath) && Directory.Exists(binaryPath))
                    {                        
                        List<KeyValuePair<string, bool>> binaryPathKeyValues = FindMatchingBinaryPath(dataLayer, finalResult.ImportData, pluginInstance.ID, pkgFlag, binaryPath);
                        if (binaryPathKeyValues.NotNullAndAny())
                        {
                            // Each pair is a file path plus a flag: true when it came from
                            // previously processed package paths, false when it came from a fresh
                            // scan.
                            InvokeSubTaskAndWait(new ExtractInfoEventArgs(binaryPathKeyValues, finalResult.ImportData, Receipt), 150, false);
                        }
                    }
                }

                // Only IOS and APK deep-link types have an extra-info table; every other type gets
                // an empty name and no row.
                string extraInfoTableName = finalResult.ImportData.PkgType == (int)PackageType.eptIOSDL ? "csIpaDeepLinkExtraInfo" :
                                            (finalResult.ImportData.PkgType == (int)PackageType.eptAPKDL ? "csApkDeepLinkExtraInfo" :
                                            string.Empty);
                // The path may come from stored features, from FindMatchingBinaryPath, or from the
                // import data itself. It is written as a single row.
                if (extraInfoTableName.Length > 0 && (!string.IsNullOrEmpty(finalResult.ImportData.DeepLinkFileExtractPath)))
                {
                    List<Dictionary<string, object>> extraInfoList = new List<Dictionary<string, object>> { new Dictionary<string, object> { { "DeepLinkFileExtractPath", finalResult.ImportData.DeepLinkFileExtractPath } } };
                    PluginInfo.ImportDataExtension.AddToCatalog(finalResult.ImportData, extraInfoTableName, extraInfoList, true);
                }
            }
        }

        private List<KeyValuePair<string, bool>> FindMatchingBinaryPath(CatalogDataLayer cdl, PluginInfo.IImportData finalImportData, Guid pluginId, int packageFlag, string binaryPath)
        {
            // First check whether the file was previously extracted by matching the product code
            var matchingFiles = cdl.GetMatchingFilesFromASPackagePath(finalImportData.ProductCode);
            // Reuse of a previous extraction is tried only when no extract path is set yet. Keys
            // are versions and values are file paths.
            if (string.IsNullOrEmpty(finalImportData.DeepLinkFileExtractPath) && matchingFiles.NotNullAndAny())
            {
                // Check if major version of file matches with major version of the product version of app being imported
                foreach (var existingPath in matchingFiles)
                {
                    // Major versions compare as the text before the first dot: "3.2.1" and "3.0"
                    // both give "3" and match, while "10.1" and "1.0" do not. A missing file is
                    // logged and the next match tried; the first existing match wins.
                    if (existingPath.Key.Split('.')[0].Equals(finalImportData.ProductVersion.Split('.')[0]))
                    {
                        if (!File.Exists(existingPath.Value))
                        {
                            Logging.logger.ErrorFormat("Either the file doesn't exist or file is not accessible: {0}", existingPath.Value);
                            continue;
                        }
                        
                        finalImportData.DeepLinkFileExtractPath = existingPath.Value;
                        break;
                    }
                }
            }

            List<KeyValuePair<string, bool>> binaryPathKeyValues = new List<KeyValuePair<string, bool>>();

            if (matchingFiles.NotNullAndAny())
            {
                //Filter out the matching files from AS Package Path
                foreach (var matchFile in matchingFiles)
                {
                    // Candidates flagged true need an existing folder and a path starting with
                    // binaryPath, compared case-sensitively. This runs even when a reused path was
                    // found above.
                    if (Directory.Exists(Directory.GetParent(matchFile.Value).FullName) && matchFile.Value.StartsWith(binaryPath))
                        binaryPathKeyValues.Add(new KeyValuePair<string, bool>(matchFile.Value, true));
                }
            }

            // A fresh scan happens only when no extract path was found.
            if (string.IsNullOrEmpty(finalImportData.DeepLinkFileExtractPath))
            {
                //Fetch out the ipa/apk file from binary path avoiding already processed matching files found from AS PACKAGE PATH collection.
                var fileNames = CatalogDataLayer.GetAllFilesByExtension(binaryPath, CatalogDataLayer.GetFileExtension(packageFlag));

                // A null listing returns null, dropping any true-flagged candidates gathered
                // above. The caller's NotNullAndAny treats null as nothing to extract.
                if (fileNames.IsNull())
                    return null;

                IEnumerable<string> processedPaths = cdl.GetASPackagePathCollection();
                // Except removes every path already recorded as processed, and also duplicate
                // names, using case-sensitive string equality.
                IEnumerable<string> result = fileNames.Except(processedPaths);

                foreach (string file in result)
                {
                    binaryPathKeyValues.Add(new KeyValuePair<string, bool>(file, false));
                }
            }
            return binaryPathKeyValues;
        }


        #region Driver Package Support

        /// <summary>
        /// Queues the imported package for insertion into the catalog and waits until it has a package id.
        /// </summary>
        /// <returns>True when the package id is non zero, PackageId is updated in Receipt object</returns>
        private bool AddToCatalog(Guid pluginID, PluginInfo.IImportData importData, string groupPath, Guid receiptID, IFNConnectionInfo connection)
        {
            Logging.logger.InfoFormat("AddToCatalog for thread {0}", Thread.CurrentThread.ManagedThreadId.ToString());
            Logging.logger.InfoFormat("--- {0} {1} {2}", importData.Manufacturer, importData.ProductVersion, importData.Comments);

            importData.GroupPath = groupPath;

            // The insert is not done here: the data goes to CatalogDataLayer.PackageQueue, and
            // this method only waits for importData.PackageId to become positive.
            CatalogDataLayer.PackageQueue.Enqueue(new DataImportQueue(pluginID, importData, connection, receiptID));

            bool lockTaken = false;
            // Polls by taking and releasing the lock on importData, with no sleep between passes.
            // The loop has no other exit, so it ends only once PackageId is positive, and added is
            // then always true.
            while (true)
            {
                Monitor.Enter(importData, ref lockTaken);
                if (lockTaken && importData.PackageId > 0)
                    break;

                // lockTaken must be false before the next Monitor.Enter, which throws when passed
                // true.
                lockTaken = false;
                Monitor.Exit(importData);
            }

            bool added = importData.PackageId > 0;
            // Still under the lock. A reimport reports the existing id: ExistingPackageId 12 with
            // a new PackageId 40 gives Receipt.PackageID 12.
            Receipt.PackageID = importData.ExistingPackageId > 0 ? importData.ExistingPackageId : importData.PackageId;
            Monitor.Exit(importData);

            return added;
        }

        /// <summary>
        /// Once a package is imported, this function is expected to insert it into the Security Patch related tables.
        /// </summary>
        /// <param name="pluginID"></param>
        /// <param name="importData"></param>
        /// <param name="groupPath"></param>
        /// <param name="receiptID"></param>
        /// <param name="connection"></param> 
        /// <returns>True when Package ID for Security Patch is non zero value and updated, PackageId is updated in Receipt object</returns>
        private bool AddToSecurityPatchTables(Guid pluginID, PluginInfo.IImportData importData, string groupPath,Guid receiptID, IFNConnectionInfo connection)
        {
            CatalogDataLayer cdl = new CatalogDataLayer(connection, receiptID);

            Logging.logger.InfoFormat("AddToCatalog for thread {0}", Thread.CurrentThread.ManagedThreadId.ToString());
            Logging.logger.InfoFormat("--- {0} {1} {2}", importData.Manufacturer, importData.ProductVersion, importData.Comments);

            importData.GroupPath = groupPath;
               
            // Unlike AddToCatalog, this inserts directly through a data layer built with the
            // receipt id. The returned id goes straight to the receipt, and a non-positive id
            // makes the step report no import.
            Receipt.PackageID = cdl.ImportSecurityPatch(pluginID, importData);

            return Receipt.PackageID > 0;
        }

        private bool RunVirtTestResults(ImportResult result)
        {
            // The transforms string goes to the readiness check together with the receipt's file
            // and Receipt.PackageID. The step returns true whatever the check finds.
            string transforms = string.Join(";", result.ImportData.Transforms);
            VirtualizationHelper virtualisation = new VirtualizationHelper();
            virtualisation.GetVirtualizationReadiness(Receipt.FileName, transforms, Client.Connection.ADOConnectionString, Receipt.PackageID);
            return true;
        }

        #endregion Driver Package Support

        #endregion BaseTask Implementation

        #region Helper Methods


        /// <summary>
        /// Records the provided history message to the shared connection.
        /// </summary>
        /// <param name="message"></param>
        public override void RecordHistory(string message)
        {
            // Uses Receipt.PackageID at the time of the call, so it must follow the step that sets
            // it.
            Events.EventNexus.Raise(this, new PackageHistoryEventArgs(Client.Connection, PackageLogAction.Imported, message, Receipt.PackageID));
        }

        private string BuildHistoryMessage(ImportResult finalResult)
        {
            // Returns null for a failed or missing result; ExecuteTasks calls this only on
            // success.
            if (finalResult == null || !finalResult.DataImported)
                return null;

            StringBuilder historyMessage = new StringBuilder();
            // Any ExistingPackageId of 1 or more counts as a reimport.
            string verb = finalResult.ImportData.ExistingPackageId >= 1 ? "Reimported" : "Imported";

            // With no group path, C:\pkg\a.msi and transforms t1.mst and t2.mst, the message is
            // "Imported into 'Applications'; ", a newline, "Location: C:\pkg\a.msi; Transforms:
            // \r\t\t't1.mst'\r\t\t,'t2.mst';".
            historyMessage.Append(string.Format("{0} into '{1}';",
                                                    verb,
                                                    string.IsNullOrEmpty(Receipt.GroupPath) ? "Applications" : Receipt.GroupPath));

            historyMessage.Append(string.Format(" {0}{1}{2}; ",
                                               Environment.NewLine,
                                               LocationMessage,
                                               finalResult.ImportData.OriginalPackageLocation));


            // Transforms must not be null. When it is empty, the Transforms part and its ';' are
            // left out.
            if (finalResult.ImportData.Transforms.Any())
            {
                StringBuilder transforms = new StringBuilder();
                finalResult.ImportData.Transforms.ForEach(x =>
                {
                    if (transforms.Length > 0)
                    {
                        transforms.Append(string.Format("\r\t\t,'{0}'", x));
                    }
                    else
                    {
                        transforms.Append(string.Format(TransformMessage + "\r\t\t'{0}'", x));
                    }
                });

                historyMessage.Append(transforms);
                historyMessage.Append(';');
            }

            return historyMessage.ToString();
        }

        private bool IsPackageSupported(string packageName)
        {
            // Web addresses are accepted before any extension check.
            if (IsWebSite(packageName))
                return true;

            // Get the plugin type from the extension
            string extension = Path.GetExtension(packageName).Remove(0, 1);

            // The extension without its dot, such as "msi" from setup.msi, is mapped to a package
            // type and accepted when that type's value is zero or more. A name with no extension
            // makes Remove throw, and ReadyTask turns that into not ready.
            return !String.IsNullOrEmpty(extension) && (int)GeneralUtilities.GetPackageTypeFromDescription(extension) >= 0;
        }

        private bool IsWebSite(string name)
        {
            Uri outUri;

            // Only absolute http or https URIs count. A local path such as C:\pkg\a.msi parses as
            // an absolute file URI and returns false.
            return Uri.TryCreate(name, UriKind.Absolute, out outUri) && (outUri.Scheme == Uri.UriSchemeHttp || outUri.Scheme == Uri.UriSchemeHttps);
        }

        #endregion Helper Methods

        #region Plugin Implementation

        public override PluginInfo.AFActionType GetTaskType()
        {
            return PluginInfo.AFActionType.Import;
        }

        public override Type GetActionSupportedInterface()
        {
            // ExecuteTasks casts the plugin instance to this interface to call Import.
            return typeof(PluginInfo.ISupportImport);
        }

        public override string TaskName
        {
            get { return "Import Package"; }
        }

        #region PackageFeed Specific Code

        /// <summary>
        /// Append PackageFeed information to ImportProperties
        /// </summary>
        /// <param name="importData"></param>
        private void AddPackageFeedImportProperties(PluginInfo.PluginImport importData)
        {
            // this information would exist as custom data in receipt as this information is queued to import receipt only for Cloud Feed
            if (Receipt.CustomData.ContainsKey("PackageFeedFileName"))
            {
                // Each package-feed key is copied only when present in CustomData, unlike
                // PackageFeedId, which PrepareImportData always adds.
                importData.ImportProperties.Add("PackageFeedFileName", Receipt.CustomData["PackageFeedFileName"]);
            }
            if (Receipt.CustomData.ContainsKey("PackageFeedFileVersion"))
            {
                importData.ImportProperties.Add("PackageFeedFileVersion", Receipt.CustomData["PackageFeedFileVersion"]);
            }
            if (Receipt.CustomData.ContainsKey("PackageFeedInstallationPath"))
            {
                importData.ImportProperties.Add("PackageFeedInstallationPath", Receipt.CustomData["PackageFeedInstallationPath"]);
            }
            if (Receipt.CustomData.ContainsKey("PackageFeedPlatform"))
            {
                importData.ImportProperties.Add("PackageFeedPlatform", Receipt.CustomData["PackageFeedPlatform"]);
            }
        }

        #endregion PackageFeed Specific Code

        #endregion Plugin Implementation

        #region Result Class

        /// <summary>
        /// This class is passed from one step of the sequence to the next. Since the sub-tasks run in different
        /// threads, we can't use a local variable to pass the state along.
        /// </summary>
        sealed private class ImportResult : IDisposable
        {
            /// <summary>
            /// Hide the PDC because we don't actually want an empty one,
            /// just one that is properly filled out.
            /// </summary>
            private ImportResult(PluginInfo.IImportData data, bool imported)
            {
                // Called only from the public constructor when no previous result is given.
                ImportData = data;
                DataImported = imported;
            }

            /// <summary>
            /// This is the typical way to create a sequence. If any data is provided by "previous", as seen
            /// in the second parameter, we use that other wise we fall back on PDC. The result is expected
            /// to be passed along the next step in the sequence.
            /// </summary>
            public ImportResult(ImportResult previous, PluginInfo.IImportData data = null, bool imported = false)
            {
                // With no previous result, one is built from the same arguments, so the merge
                // below returns them unchanged.
                previous = previous ?? new ImportResult(data, imported);

                // New data replaces the previous ImportData, and DataImported stays true once set.
                // For example, the import step gives (pluginData, false); the catalog step passes
                // that with null data and true, giving (pluginData, true).
                ImportData = data ?? previous.ImportData;
                DataImported = imported || previous.DataImported;
            }

            public PluginInfo.IImportData ImportData { get; private set; }

            public bool DataImported { get; private set; }

            #region IDisposable Members

            public void Dispose()
            {
                // Results in a chain carry the same ImportData forward, so after this no step may
                // use it.
                ImportData.Dispose();
            }

            #endregion
        }
        #endregion Result Class
    }
}
