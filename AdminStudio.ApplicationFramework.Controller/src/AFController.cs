/*
 * Routes client requests from a request queue to task objects and to the MEF-loaded plug-ins that
 * carry them out, and keeps the catalog's plug-in tables in step with the loaded plug-ins. The
 * constructor loads plug-ins from the Plugins folder, registers them in a static list and ranks
 * them from a priority XML file. It then subscribes to catalog and connection events and starts
 * two polling loops: one takes requests from RequestQueue, and one runs queued MSI and App-V
 * imports one at a time. Each request gets a task from CreateTask, and StartTasks picks a plug-in
 * by priority, target validation and licence, then runs the task on the controller's scheduler.
 * The plug-in list, the cached supported-type lists, the custom view cache and the import queue
 * are static, so every instance shares them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using DevExpress.Xpo.Exceptions;

using AdminStudio.ApplicationFramework.Controller.Tasks;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.Licensing;
using AdminStudio.ApplicationFramework.MessageManager;
using PluginInfo;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;
using DevExpress.Xpo;
using System.Security.Principal;
using log4net;
using System.Data.SqlClient;
using AdminStudio.Utilities.Provider;

using static AdminStudio.Logger.Logging;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using Microsoft.Win32;

using ExtensionMethods = AdminStudio.Utilities.ExtensionMethods;

using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace AdminStudio.ApplicationFramework.Controller
{
    /// <summary>
    /// The constructor starts the background loops and stores the instance in _afInstance, which
    /// the static custom-view lookup uses to create plug-in instances.
    /// </summary>
    public class AFController : IAFController
    {
        public static ConcurrentQueue<DataImportQueue> PackageQueue = new ConcurrentQueue<DataImportQueue>();
        /// <summary>
        /// Holds the MSI and App-V imports that StartTasks defers; ProcessMsiAppvRequests dequeues
        /// them one at a time.
        /// </summary>
        private static ConcurrentQueue<QueuedImport> MSIAppvImportQueue = new ConcurrentQueue<QueuedImport>();
        /// <summary>
        /// True while a dequeued MSI or App-V import is running; the queue loop sets it, and the
        /// completion handler subscribed there clears it, so the next queued import waits until
        /// then.
        /// </summary>
        public static bool msi_appv_running = false;

        /// <summary>
        /// File name looked up in _pluginDirectory by SetPriorities.
        /// </summary>
        private const string STR_PluginPriorityFile = "PluginPriority.xml";
        /// <summary>
        /// Registered plug-ins, shared by all instances; RegisterPlugins appends to it, and
        /// SetPriorities replaces it with a filtered copy.
        /// </summary>
        private static List<AvailablePlugins> _availablePlugins = new List<AvailablePlugins>();
        /// <summary>
        /// Assigned to RequestQueue.Throttle when the controller starts.
        /// </summary>
        private const int _requestThrottleLevel = 0;
        /// <summary>
        /// Poll interval in milliseconds for both background loops, waited after each queue check.
        /// </summary>
        private const int REQUEST_DELAY = 150;
        /// <summary>
        /// Folder SetPriorities reads the priority file from, resolved when the instance is
        /// created.
        /// </summary>
        private readonly string _pluginDirectory = Utilities.Provider.GeneralUtilities.GetAFPluginDirectory();
        /// <summary>
        /// Static, so every controller and the Manager property share one transaction manager.
        /// </summary>
        private static readonly TransactionManager _transactionManager = new TransactionManager();
        /// <summary>
        /// Long-running tasks are started on a ControllerScheduler, which StartLongRunningTask
        /// signals before queuing a child receipt's task.
        /// </summary>
        private readonly TaskFactory _controllerTasks = new TaskFactory(new ControllerScheduler());
        /// <summary>
        /// Cache of custom UI views keyed by plug-in ID text, filled by AskForCustomViewer and read
        /// by GetCustomView.
        /// </summary>
        private static Dictionary<string, string> _pluginViewers = new Dictionary<string, string>();
        /// <summary>
        /// Read only by the request loop, which ends after its current pass once this is set.
        /// </summary>
        private bool _stopController;
        /// <summary>
        /// Per-action lists of licensed plug-ins built in StartController; GetSupportedPlugin
        /// searches them by plug-in ID.
        /// </summary>
        private static List<SupportedPlugin> _supportedImportTypes;
        private static List<SupportedPlugin> _supportedDistributionTypes;
        private static List<SupportedPlugin> _supportedPackageConversionTypes;
        private static List<SupportedPlugin> _supportedPackageWrapTypes;
        /// <summary>
        /// Built once by SetAFInstanceID from a network address and the Windows account name.
        /// </summary>
        private static string _afInstanceId;
        private static AFController _afInstance;

        /// <summary>
        /// Filled by MEF when LoadPluginsOneAtATime composes this object.
        /// </summary>
        [ImportMany(typeof(ITransactionMessage))]
        public IEnumerable<ITransactionMessage> LstTransactionMessage { get; set; }

        /// <summary>
        /// Every exported BasePlugin found in the loaded assemblies; RegisterPlugins copies those
        /// with new IDs into _availablePlugins.
        /// </summary>
        [ImportMany(typeof(BasePlugin))]
        public IEnumerable<BasePlugin> LoadedPlugins { get; set; }

        public static string AFInstanceID
        {
            get { return _afInstanceId; }
        }

        public static TransactionManager Manager
        {
            get { return _transactionManager; }
        }

        /// <summary>
        /// The order matters: plug-ins must be registered and ranked before StartController builds
        /// the supported-type lists from them. _afInstance is set last, so static callers see it
        /// only once construction has finished.
        /// </summary>
        public AFController()
        {
            MessageHandler.Create();
            InitPlugins();
            InitEventListening();
            StartController();
            SetAFInstanceID();
            _afInstance = this;
        }

        /// <summary>
        /// The ID has the form '&lt;physical address&gt;_&lt;account&gt;', using the first network
        /// interface that is up. If none is up, FirstOrDefault yields null, which string.Format
        /// writes as empty text, so the ID starts with '_'.
        /// </summary>
        private static void SetAFInstanceID()
        {
            var result= from nic in NetworkInterface.GetAllNetworkInterfaces() where nic.OperationalStatus == OperationalStatus.Up select nic.GetPhysicalAddress().ToString();
            _afInstanceId = string.Format("{0}_{1}", result.FirstOrDefault(), WindowsIdentity.GetCurrent().Name);
        }

        /// <summary>
        /// Only the request loop stops; the MSI/App-V loop and tasks already started keep running.
        /// </summary>
        public void StopController()
        {
            _stopController = true;
        }
        /// <summary>
        /// Checks the licence, starts the request loop, the MSI/App-V loop and the catalog import
        /// thread, then caches the licensed plug-ins for import, deploy, convert and wrap. The
        /// caches reflect _availablePlugins as it stands now, so plug-ins registered by a later
        /// CatalogChangedEvent reload appear in them only if this runs again.
        /// </summary>
        public void StartController()
        {
            logger.InfoFormat(string.Format("{0} => Controller Started", DateTime.Now));
            var license = new Licensing.Licensing();
            license.CheckLicense();
            RequestQueue.Throttle = _requestThrottleLevel;
            StartRequestThread();
            StartPluginThread();
            // The catalog import thread is started here, and again by the MSI/App-V loop when that
            // loop fails.
            CatalogDataLayer.StartImportTaskThread();
            _supportedImportTypes = GatherSupportedTypes(_availablePlugins, AFActionType.Import);
            _supportedDistributionTypes = GatherSupportedTypes(_availablePlugins, AFActionType.Deploy);
            _supportedPackageConversionTypes = GatherSupportedTypes(_availablePlugins, AFActionType.Convert);
            _supportedPackageWrapTypes = GatherSupportedTypes(_availablePlugins, AFActionType.Wrap);
        }

        public void StartPluginThread()
        {
            // Runs the MSI/App-V queue loop on its own task; the loop has no exit condition and
            // ends only by throwing.
            new Task(ProcessMsiAppvRequests).Start();
        }

        /// <summary>
        /// Serialises MSI and App-V imports: a queued import starts only when none is running, and
        /// the flag is cleared when an ImportReceiptCompletedEventArgs lists the current receipt.
        /// The loop polls every REQUEST_DELAY milliseconds.
        /// </summary>
        private void ProcessMsiAppvRequests()
        {
            IReceipt currentReceipt = null;
            EventNexus.Subscribe<ImportReceiptCompletedEventArgs>((sender, completedEvent) =>
            {
                // The handler captures the variable currentReceipt, so it always compares against
                // the receipt started most recently.
                if (completedEvent.Items.Contains(currentReceipt)) msi_appv_running = false;
            });
            msi_appv_running = false;
            while (true)
            {
                try
                {
                    QueuedImport nextTask;
                    // The running flag is tested before dequeuing, so a waiting import stays in
                    // the queue instead of being taken out and dropped.
                    if (!msi_appv_running && MSIAppvImportQueue.TryDequeue(out nextTask))
                    {
                        msi_appv_running = true;
                        // Stored before the task starts, so a completion event for this receipt is
                        // recognised.
                        currentReceipt = nextTask.Receipt;
                        StartLongRunningTask(nextTask.Task, nextTask.Instance, nextTask.Plugin, nextTask.Receipt);
                    }
                    // Joining the running thread with a timeout waits out the interval, since the
                    // thread cannot end while it waits on itself.
                    Thread.CurrentThread.Join(REQUEST_DELAY);
                }
                catch (Exception e)
                {
                    // Logs, restarts the catalog import thread and rethrows, which ends this loop
                    // and faults its task.
                    logger.Error("AdminStudio encountered an error on import processing thread - restarting the task executing thread!", e);
                    CatalogDataLayer.StartImportTaskThread();
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds SupportedPlugin entries for licensed plug-ins. With actionType null every
        /// licensed plug-in is listed; otherwise only plug-ins whose SupportedAction equals it, and
        /// for Import, Convert and Deploy only those that also list the matching interface name.
        /// </summary>
        internal List<SupportedPlugin> GatherSupportedTypes(List<AvailablePlugins> plugins, AFActionType? actionType = null)
        {
            var supported = new List<SupportedPlugin>();
            var license = new Licensing.Licensing();
            plugins.ForEach(x =>
            {
                // For a null actionType the lifted equality is false but !HasValue is true, so
                // every plug-in passes this test.
                if (x.SupportedAction == actionType || !actionType.HasValue)
                    if (license.ValidPluginLicense(x))
                    {
                        if (actionType != null)
                        {
                            switch (actionType.Value)
                            {
                                case AFActionType.Import:
                                    // return leaves the lambda for this plug-in only, acting as
                                    // continue inside ForEach.
                                    if (!x.SupportedInterfaces.Contains(typeof (ISupportImport).Name)) return;
                                    supported.Add(new SupportedPlugin(x.PluginName, x.Description, x.FileExtensions, x.Icon, x.PluginVersion, x.SupportData, x.SupportedAction, x.ID, x.SupportedInterfaces));
                                    break;
                                case AFActionType.Convert:
                                    if (!x.SupportedInterfaces.Contains(typeof (ISupportDeploymentTypeConversion).Name)) return;
                                    List<IConversionInfo> convInfo = x.ConversionInfoList;
                                    // Conversion entries carry only the conversion info the
                                    // licence allows; the list is passed by ref so the licence
                                    // check can filter or replace it.
                                    license.LicenseFilterConversionInfo(ref convInfo);
                                    supported.Add(new SupportedConversionPlugin(x.PluginName, x.Description, x.FileExtensions, x.Icon, x.PluginVersion, x.SupportData, x.SupportedAction, x.ID, x.SupportedInterfaces, convInfo));
                                    break;
                                case AFActionType.Deploy:
                                    if (!x.SupportedInterfaces.Contains(typeof (ISupportPublish).Name)) return;
                                    supported.Add(new SupportedPlugin(x.PluginName, x.Description, x.FileExtensions, x.Icon, x.PluginVersion, x.SupportData, x.SupportedAction, x.ID, x.SupportedInterfaces));
                                    break;
                            }
                        }
                        else
                            supported.Add(new SupportedPlugin(x.PluginName, x.Description, x.FileExtensions, x.Icon, x.PluginVersion, x.SupportData, x.SupportedAction, x.ID, x.SupportedInterfaces));
                    }
            }
                );
            return supported;
        }

        /// <summary>
        /// Returns a plug-in's custom view by plug-in ID text. On a cache miss it asks every
        /// custom-viewer plug-in, which fills the cache, then looks again; null means no plug-in
        /// supplied a non-empty view for that ID.
        /// </summary>
        public static string GetCustomView(IFNConnectionInfo connection, string id)
        {
            if (_pluginViewers.TryGetValue(id, out var viewerStr))
                return viewerStr;
            AskForCustomViewer(connection);
            if (_pluginViewers.TryGetValue(id, out viewerStr)) return viewerStr;
            return null;
        }

        /// <summary>
        /// Lists licensed plug-ins that implement at least one of the named types. Names are
        /// resolved with Type.GetType, and a name it cannot resolve is skipped, so a plug-in that
        /// matches none of the resolvable names is left out.
        /// </summary>
        public static List<SupportedPlugin> GetSupportedPluginsByType(IEnumerable<string> supportedTypes)
        {
            var supported = new List<SupportedPlugin>();
            var license = new Licensing.Licensing();
            _availablePlugins.ForEach(plugin =>
            {
                bool isSupported = false;
                if (license.ValidPluginLicense(plugin))
                {
                    // The names are copied and resolved again for each plug-in.
                    supportedTypes.ToList().ForEach(element =>
                    {
                        var supportedType = Type.GetType(element);
                        if (supportedType != null)
                            isSupported |= plugin.SupportsInterface(supportedType);
                    });
                    if (isSupported)
                        supported.Add(new SupportedPlugin(plugin.PluginName, plugin.Description, plugin.FileExtensions, plugin.Icon, plugin.PluginVersion, plugin.SupportData, plugin.SupportedAction, plugin.ID, plugin.SupportedInterfaces));
                }
            });
            return supported;
        }

        /// <summary>
        /// Each matching DLL gets its own AssemblyCatalog. Reading Parts forces its types to load,
        /// so a ReflectionTypeLoadException is thrown before that catalog is added, and only that
        /// assembly is dropped. Composition then fills LoadedPlugins and LstTransactionMessage from
        /// every assembly that loaded.
        /// </summary>
        private void LoadPluginsOneAtATime()
        {
            var dirInfo = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins"));
            // Matches file names ending in 'plugin.dll' directly in the Plugins folder under the
            // application base directory.
            var pluginDirs = dirInfo.GetFileSystemInfos("*plugin.dll");
            var catalog = new AggregateCatalog();
            foreach (var pluginDir in pluginDirs)
            {
                try
                {
                    var asmCat = new AssemblyCatalog(Assembly.LoadFrom(pluginDir.FullName));
                    var parts = asmCat.Parts.ToArray();
                    catalog.Catalogs.Add(asmCat);
                }
                catch (System.Reflection.ReflectionTypeLoadException cException)
                {
                    Console.WriteLine(cException.Message);
                    logger.Error(cException.Message);
                }
            }
            // A CompositionException raised while composing reaches the handler in InitPlugins.
            var container = new CompositionContainer(catalog);
            container.ComposeParts(this);
        }
        private void InitEventListening()
        {
            BeginEventListening();
        }

        /// <summary>
        /// Loads, registers and ranks plug-ins. Load and composition failures are written to the
        /// console and the log and are not rethrown, leaving whatever was registered so far; other
        /// exceptions propagate to the constructor or to the event handler that called this.
        /// </summary>
        private void InitPlugins()
        {
            try
            {
                LoadPluginsOneAtATime();
                RegisterPlugins();
                SetPriorities();
            }
            catch (System.Reflection.ReflectionTypeLoadException loadExp)
            {
                var builder = new System.Text.StringBuilder();
                // For each loader failure the message is listed, followed by the fusion log when a
                // missing-file exception supplied one.
                foreach (var le in loadExp.LoaderExceptions)
                {
                    builder.AppendLine(le.Message);
                    if (le is FileNotFoundException)
                    {
                        var fnfe = le as FileNotFoundException;
                        if (!string.IsNullOrEmpty(fnfe.FusionLog))
                        {
                            builder.AppendLine("Fusion Log:");
                            builder.AppendLine(fnfe.FusionLog);
                        }
                    }
                    builder.AppendLine();
                }
                Console.WriteLine(builder.ToString());
                logger.Error(builder.ToString());
            }
            catch (System.ComponentModel.Composition.CompositionException compException)
            {
                Console.WriteLine(compException.Message);
                logger.Error(compException.Message);
            }
        }

        /// <summary>
        /// A catalog change reloads plug-ins and resyncs the catalog's plug-in tables, posting
        /// messages to the first client request's receipt. A new connection resyncs without a
        /// receipt. A details request is answered with every licensed plug-in, since no action type
        /// is given.
        /// </summary>
        private void BeginEventListening()
        {
            EventNexus.Subscribe<CatalogChangedEvent>((sender, changedEvent) =>
            {
                InitPlugins();
                UpdatePluginType(changedEvent.ConnectionInfo, changedEvent.ClientRequest.FirstOrDefault().Receipt);
            });
            EventNexus.Subscribe<ConnectionEvent>((sender, connectionEvent) => UpdatePluginType(connectionEvent.Connection));
            EventNexus.Subscribe<RegisteredPluginDetailsRequestEvent>((sender, pluginDetails) =>
                pluginDetails.SupportedPlugins = GatherSupportedTypes(AvailablePlugins));
        }

        private void StartRequestThread()
        {
            // The loop it starts polls until StopController sets the flag.
            new Task(ProcessRequest).Start();
        }

        /// <summary>
        /// Takes one request at a time from RequestQueue, starts it, then waits REQUEST_DELAY
        /// milliseconds. On an error it logs, starts a new request loop and rethrows, so the new
        /// loop replaces this one.
        /// </summary>
        private void ProcessRequest()
        {
            while (!_stopController)
            {
                try
                {
                    var request = RequestQueue.GetRequest();
                    // A null request is skipped and the loop just waits.
                    if (request != null)
                        StartClientRequests(request, request.Request.Receipt);
                    Thread.CurrentThread.Join(REQUEST_DELAY);
                }
                catch (Exception e)
                {
                    logger.Error("AF Controller encountered an error on message processing thread - restarting the task executing thread!", e);
                    StartRequestThread();
                    throw;
                }
            }
        }

        private void StartClientRequests(IClientAFInterface client, Receipt receipt)
        {
            // A directory receipt, or one grouping the items of a request, is never run itself.
            // Each child is started on its own, recursively, so errors are marked per leaf receipt.
            if (receipt != null && (receipt.IsDirectory() || ClientAFInterface.IsGroup(receipt)))
            {
                receipt.ChildReceipts.ForEach(child => StartClientRequests(client, child));
            }
            else
            {
                var result = StartTasks(client, receipt);
                // Only leaf receipts reach here; a false result puts that receipt into Error
                // through the transaction manager.
                if (!result)
                {
                    Manager.UpdateReceipt(receipt, r => r.ChangeState(TransactionState.Error));
                }
            }
        }

        /// <summary>
        /// Creates and readies the task, then routes it. Plug-in tasks are dispatched by action
        /// type to a dedicated starter, or to the first plug-in in priority order that validates
        /// the target; other tasks run without a plug-in. Returns false when no task, plug-in or
        /// licence fits, and the caller then marks the receipt Error.
        /// </summary>
        private bool StartTasks(IClientAFInterface client, Receipt receipt)
        {
            var task = CreateTask(client, receipt);
            if (task == null)
            {
                // A RequestType CreateTask does not map yields no task; the message goes both to
                // the receipt and to the log.
                string errorMessage = string.Format("There is no registered task type that can handle the RequestType {0}", client.RequestedAction);

                PostMessageEvent(receipt.ReceiptID, errorMessage);
                logger.Error(errorMessage);

                return false;
            }

            logger.Debug(string.Format("Task {0} identified for use with RequestType {1}", task, client.RequestedAction));
            // ReadyTask runs before any plug-in is chosen; if it fails, nothing is started.
            if (!task.ReadyTask())
            {
                string errorMessage = string.Format("Task {0} could not be prepared for execution of request", client.RequestedAction);
                
                PostMessageEvent(receipt.ReceiptID, errorMessage);
                logger.Error(errorMessage);
                
                return false;
            }

            // The direct cast throws InvalidCastException for a task that does not derive from
            // BaseTask.
            var taskType = ((BaseTask)task).GetTaskType();
            if (task.IsPluginType())
            {
                if (taskType == AFActionType.Deploy)
                {
                    return StartDistributionTask(task, receipt);
                }

                if (taskType == AFActionType.ValidateSupportFiles)
                {
                    // When no PluginGUID is set, the receipt's FileName holds the plugin ID as
                    // text, or the package whose support files are checked (the host's request):
                    // then the plugin is the validating one that takes that file.
                    AvailablePlugins avPlugins = receipt.PluginGUID == Guid.Empty ? AvailablePlugins.FirstOrDefault(x => x.ID.ToString() == receipt.FileName
                        || (x.SupportsInterface(task.GetActionSupportedInterface()) && x.GetInstance(this).ValidateTarget(receipt.FileName))) :
                        AvailablePlugins.First(x => x.ID == receipt.PluginGUID);
                    // avPlugins can be null only on the FirstOrDefault branch; when the GUID is
                    // set but unregistered, First throws instead.
                    BasePlugin plugin;

                    if (avPlugins != null)
                    {
                        plugin = avPlugins.GetInstance(this);
                        // A plug-in found by ID that lacks the task's interface is rejected, and
                        // false is returned.
                        if (avPlugins.SupportsInterface(task.GetActionSupportedInterface()))
                        {
                            StartLongRunningTask(task, plugin, avPlugins, receipt);
                            return true;
                        }
                    }

                    return false;
                }

                // Feature extraction is an Import task, but it uses the plug-in named by the
                // receipt's PluginGUID instead of searching by target.
                if (taskType == AFActionType.Import && client.RequestedAction == RequestType.ExtractPackageFeatures)
                {
                    return StartUpdatePackageFeaturesTask(task, receipt);
                }

                if (taskType == AFActionType.PluginOptions)
                {
                    return StartPluginOptionsTask(task, receipt, client.RequestedAction);
                }

                if (taskType == AFActionType.PluginUpgrade)
                {
                    return StartPluginUpgradeTask(task, receipt, client.RequestedAction);
                }

                // Candidates are ordered by ascending Priority, so the plug-in listed first in the
                // priority file is tried first. Unlisted ones share the highest value and keep
                // registration order, since OrderBy is stable.
                var plugins = AvailablePlugins.Where(x => task.SupportedPlugin(x)).OrderBy(x => x.Priority);
                if (plugins == null || !plugins.Any())
                {
                    logger.Error(string.Format("No plugin registered to handle the RequestType {0}", client.RequestedAction));
                    return false;
                }

                var license = new Licensing.Licensing();
                // The first plug-in whose instance accepts the file wins. A plug-in that declines
                // is skipped, and if none accepts, false is returned.
                foreach (var availablePlugin in plugins)
                {
                    var instance = availablePlugin.GetInstance(this);
                    if (instance != null && instance.ValidateTarget(receipt.FileName))
                    {
                        if (taskType == AFActionType.Convert)
                        {
                            // This plug-in is skipped only when both PackageConversionRequiredData
                            // and the typed request data are missing.
                            if (receipt.PackageConversionRequiredData == null && ((IGenericReceipt<IDeploymentTypeConversionRequest>)receipt).Data == null)
                            {
                                logger.Warn("Unexpected empty or null PackageConversionData in ConvertPackage action");
                                continue;
                            }

                            var conversionPlugin = instance as ISupportDeploymentTypeConversion;
                            // A plug-in that is not a conversion plug-in, or that rejects the
                            // typed request, lets the next candidate try.
                            if (conversionPlugin == null || (receipt is IGenericReceipt<IDeploymentTypeConversionRequest> && !conversionPlugin.ValidateConversionTarget(((IGenericReceipt<IDeploymentTypeConversionRequest>)receipt).Data)))
                            {
                                continue;
                            }
                        }

                        if (taskType == AFActionType.Wrap)
                        {
                            if (receipt.WrapData == null)
                            {
                                logger.Warn("Unexpected empty or null PackageConversionData in ConvertPackage action");
                                continue;
                            }

                            // Wrap candidates must implement ISupportWrapPackage and accept the
                            // requested target type.
                            if (!(instance is ISupportWrapPackage wrapPackagePlugin) || !wrapPackagePlugin.ValidateTargetType(receipt.WrapData.TargetType))
                            {
                                continue;
                            }
                        }

                        // The licence is checked only after a plug-in accepts the target, and a
                        // failure ends the search instead of trying the next plug-in.
                        if (!license.ValidPluginLicense(availablePlugin))
                        {
                            string errorMsg = $"\r\nYour license doesn't support the {client.RequestedAction} request for the package specified.  A license supporting the {availablePlugin.PluginName} is required. \r\n";
                            logger.Error(errorMsg);
                            PostMessageEvent(receipt.ReceiptID, errorMsg, TransactionMessageType.Warning);
                            return false;
                        }

                        // Queueing the initial import for MSI and APPV task to shift the import task to a queue because we don't want more that one import at a time
                        if (client.RequestedAction == RequestType.Import)
                        {
                            // Judged by the plug-in's own extension list ending in msi or appv.
                            // The queued import is reported as started, and the queue loop runs it
                            // later.
                            if (availablePlugin.FileExtensions.EndsWithIgnoreCase("msi") ||
                                availablePlugin.FileExtensions.EndsWithIgnoreCase("appv"))
                            {
                                MSIAppvImportQueue.Enqueue(new QueuedImport(task, instance, availablePlugin, receipt));
                                return true;
                            }
                        }

                        // Any other match starts at once on the controller scheduler.
                        StartLongRunningTask(task, instance, availablePlugin, receipt);
                        return true;
                    }
                }

                return false;
            }

            // Wrap and Fix go to the controller scheduler with no plug-in. Every other non-plug-in
            // type runs synchronously on the request loop, so the next request waits until it
            // returns.
            if (client.RequestedAction.In(RequestType.Wrap, RequestType.Fix))
            {
                StartLongRunningTask(task, null, null, receipt);
            }
            else
                task.RunTask(null, null);
            return true;
        }

        /// <summary>
        /// Finds the first plug-in, in registration order rather than priority order, that
        /// implements the task's interface and accepts the receipt's file. requestedAction is not
        /// read.
        /// </summary>
        private bool StartPluginUpgradeTask(ITask task, Receipt receipt, RequestType requestedAction)
        {
            var plugins = AvailablePlugins
                    .Where(x => x.SupportsInterface(task.GetActionSupportedInterface()));

            if (plugins == null || !plugins.Any())
                return false;

            foreach (var availablePlugin in plugins)
            {
                var instance = availablePlugin.GetInstance(this);
                if (instance != null &&
                    instance.ValidateTarget(receipt.FileName))
                {
                    StartLongRunningTask(task, instance, availablePlugin, receipt);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the plug-in named by PluginGUID, and First throws if no plug-in has that ID.
        /// Returns false when that plug-in lacks the task's interface.
        /// </summary>
        private bool StartUpdatePackageFeaturesTask(ITask task, Receipt receipt)
        {
            var plugin = AvailablePlugins.First(x => x.ID == receipt.PluginGUID);
            var instance = plugin.GetInstance(this);
            if (plugin.SupportsInterface(task.GetActionSupportedInterface()))
            {
                StartLongRunningTask(task, instance, plugin, receipt);
                return true;
            }

            return false;
        }

        /// <summary>
        /// An options request names its plug-in by id, as the receipt's file name; that plug-in
        /// answers it, when it offers options and its licence allows it.
        /// </summary>
        private bool StartPluginOptionsTask(ITask task, Receipt receipt, RequestType requestedAction)
        {
            // The ID is compared as text, ignoring case, so the file name must hold the GUID in
            // Guid.ToString's default hyphenated form, in either case.
            var plugin = AvailablePlugins.FirstOrDefault(x => x.ID.ToString().Equals(receipt.FileName, StringComparison.OrdinalIgnoreCase) && x.SupportsInterface(task.GetActionSupportedInterface()));
            if (plugin == null)
            {
                logger.Error(string.Format("No plugin registered to handle the RequestType {0}", requestedAction));
                return false;
            }
            if (!new Licensing.Licensing().ValidPluginLicense(plugin))
            {
                string errorMsg = $"\r\nYour license doesn't support the {requestedAction} request for the package specified.  A license supporting the {plugin.PluginName} is required. \r\n";
                logger.Error(errorMsg);
                PostMessageEvent(receipt.ReceiptID, errorMsg, TransactionMessageType.Warning);
                return false;
            }
            StartLongRunningTask(task, plugin.GetInstance(this), plugin, receipt);
            return true;
        }

        /// <summary>
        /// Asks the catalog which plug-in, and which of its connections, is stored for the
        /// deployment's connection name. Item1 is the plug-in ID and Item2 the plug-in connection
        /// ID handed to the instance.
        /// </summary>
        private bool StartDistributionTask(ITask task, Receipt receipt)
        {
            //looking for the right plugin id
            var dal = new CatalogDataLayer(receipt.Connection, default(Guid), true);
            var pluginInfo = dal.GetPluginIDForConnection(receipt.DeploymentData.ConnectionName);
            // An empty plug-in ID means the catalog does not know the connection name.
            if (pluginInfo.Item1 != Guid.Empty)
            {
                var license = new Licensing.Licensing();
                var availablePlugin = AvailablePlugins.First(x => x.ID == pluginInfo.Item1);
                if (availablePlugin != null)
                {
                    // The task must support the plug-in and the licence must be valid; otherwise a
                    // message goes to the receipt, and the error is also logged below.
                    if (task.SupportedPlugin(availablePlugin) && license.ValidPluginLicense(availablePlugin))
                    {
                        var instance = availablePlugin.GetInstance(this);
                        // The connection ID is set on the instance before the task starts, so the
                        // task runs against that connection.
                        instance.PluginConnectionID = pluginInfo.Item2;
                        StartLongRunningTask(task, instance, availablePlugin, receipt);
                        return true;
                    }
                    PostMessageEvent(receipt.ReceiptID, string.Format("Distribution System {0} does not support {1} request or the license is invalid", availablePlugin.PluginName, task.GetActionSupportedInterface()));

                }
                logger.ErrorFormat("Attempted to locate plugin {0} failed during StartDistributionTask process", pluginInfo.Item1);
            }
            else
            {
                PostMessageEvent(receipt.ReceiptID, string.Format("Could not identify a plugin associated with the connection {0}", receipt.DeploymentData.ConnectionName));
            }
            return false;
        }

        /// <summary>
        /// Starts the task on the controller scheduler as long-running. A failure inside the task,
        /// or in starting it, is reported to the receipt and puts the receipt into Error; the
        /// caller is not told.
        /// </summary>
        private void StartLongRunningTask(ITask task, BasePlugin instance, AvailablePlugins plugin, Receipt receipt)
        {
            logger.Debug(string.Format("Starting task {0} type {1}", task.TaskName, task));

            try
            {
                if (receipt.ParentReceipt != null)
                {
                    // notify the scheduler that it's OK to service a child task below the limit
                    // this doesn't call the task, just solely posts the notification MRE to the scheduler
                    if (_controllerTasks.Scheduler is ControllerScheduler scheduler) scheduler.SignalChildTask();
                }

                // The lambda captures task, instance, plugin and receipt; instance and plugin are
                // null for the Wrap and Fix tasks started without a plug-in.
                _controllerTasks.StartNew(() =>
                {
                    try
                    {
                        task.RunTask(instance, plugin);
                    }
                    catch (Exception ex)
                    {
                        PostMessageEvent(receipt.ReceiptID, string.Format("Task execution fatal error {0}", ex.Message));
                        logger.Error(ex);
                        _transactionManager.UpdateReceipt(receipt, r => r.ChangeState(TransactionState.Error));
                    }
                }, TaskCreationOptions.LongRunning);

            }
            catch (Exception ex)
            {
                logger.Error("Error in StartLongRunning task", ex);
                PostMessageEvent(receipt.ReceiptID, string.Format("Error in long running task {0}", ex.Message));
                _transactionManager.UpdateReceipt(receipt, r => r.ChangeState(TransactionState.Error));
            }
        }

        /// <summary>
        /// Maps each RequestType to its task class; an unmapped type returns null, which StartTasks
        /// reports.
        /// </summary>
        private static ITask CreateTask(IClientAFInterface client, Receipt receipt)
        {
            switch (client.RequestedAction)
            {
                case RequestType.Import:
                    return new ImportTask(client, receipt);
                case RequestType.Test:
                    // Test and Fix tasks take the package ID from the request's own receipt, not
                    // from the receipt passed in, which may be a child of it.
                    return new TestTask(client, receipt, client.Request.Receipt.PackageID);
                case RequestType.TestProject:
                    return new CatalogTask(client, receipt);
                case RequestType.TestSuite:
                    return new CatalogTask(client, receipt);
                case RequestType.Fix:
                    return new FixTask(client, receipt, client.Request.Receipt.PackageID);
                case RequestType.FixTestResults:
                    return new FixTask(client, receipt, client.Request.Receipt.PackageID, client.Request.Receipt.TestIDs);
                case RequestType.Deploy:
                    return new DistributeTask(client, receipt);
                case RequestType.TestDistribution:
                    return new DistributionTreeTask(client, receipt);
                case RequestType.GetApplicationInformation:
                    return new ApplicationInformationTask(client, receipt);
                case RequestType.ImportDistributionPoint:
                    return new DistributionImportTask(client, receipt);
                case RequestType.TestConnection:
                    return new DistributionConnectionTestTask(client, receipt);
                case RequestType.UpdateAppPortalApplication:
                    return new AppPortalSyncTask(client, receipt);
                case RequestType.UpdateAppPortalApplicationFromFNMP:
                    return new FNMPSyncTask(client, receipt);
                case RequestType.ValidateSupportFiles:
                    return new ValidateSupportFilesTask(client, receipt);
                case RequestType.ExtractPackageInfo:
                    return new ExtractPackageInfoTask(client, receipt);
                case RequestType.ConvertPackage:
                    return new PackageConversionTask(client, receipt);
                case RequestType.OpenPluginUI:
                    return new PluginOptionsUITask(client, receipt);
                case RequestType.TestPluginInfo:
                    return new TestPluginInformationTask(client, receipt, client.Request.Receipt.TestIDs);
                case RequestType.ExtractPackageFeatures:
                    return new UpdatePackageFeaturesTask(client, receipt);
                case RequestType.ApplicationCustomDataRequest:
                    return new DeploymentCustomDataTask(client, receipt);
                case RequestType.CheckForPluginUpgrade:
                    return new PluginUpgradeTask(client, receipt);
                case RequestType.Wrap:
                    // The PowerShell wrap needs no plug-in: it fills the template's deploy script.
                    if (receipt.WrapData != null && receipt.WrapData.TargetType.In(Shared.Enumerations.TargetType.Ps1, Shared.Enumerations.TargetType.Ps1_Silent))
                        return new PowershellWrapTask(client, receipt);
                    return new WrapTask(client, receipt);
                case RequestType.PackageRequestFeed:
                    // The feed task is built by a factory method on its own class.
                    return NonPluginPackageFeedTask.CreatePackageFeedTask(client, receipt);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Adds each composed plug-in whose ID is not yet registered. Because _availablePlugins is
        /// static and InitPlugins runs again on catalog changes, the ID check keeps reloads from
        /// adding duplicates. One fixed plug-in ID is always excluded.
        /// </summary>
        private void RegisterPlugins()
        {
            var license = new Licensing.Licensing();

            foreach (var plugin in LoadedPlugins)
            {
                if (AvailablePlugins.Find(x => x.ID == plugin.ID) == null &&
                    !plugin.ID.In(new Guid("ef5748e4-a940-4385-8680-a6bcb1b2b4de")))// disables plugin - watchfolder
                {
                    var registeredPlugin = new AvailablePlugins();
                    registeredPlugin.Register(plugin, this);
                    _availablePlugins.Add(registeredPlugin);
                }
            }
        }

        /// <summary>
        /// For every plug-in offering custom startup data, first hands it the catalog objects it
        /// requires, then caches its non-empty custom UI view under its ID. Plug-in instances are
        /// created through _afInstance, which is set at the end of the constructor.
        /// </summary>
        private static void AskForCustomViewer(IFNConnectionInfo connection)
        {
            var cdl = new CatalogDataLayer(connection, default(Guid), false);

            var customViewers = 
                _availablePlugins
                .Where(x => x.SupportsInterface(typeof(ISupportCustomStartupData)));

            foreach (var availablePlugin in customViewers)
            {
                var requiredObjects = availablePlugin.GetRequiredObjects();
                // Plug-ins with no required objects skip the data load but can still supply a
                // view.
                if (requiredObjects != null && requiredObjects.Count > 0)
                {
                    var loadedCatalogObjects = LoadRequiredObjects(cdl, requiredObjects);
                    var bPlugin = availablePlugin.GetInstance(_afInstance) as ISupportCustomStartupData;
                    bPlugin.SetInitialRequiredData(loadedCatalogObjects);
                }

                var plugin = availablePlugin.GetInstance(_afInstance);
                if (plugin == null) continue;
                // An ID already cached is not asked again; the attempt is only logged.
                if (!_pluginViewers.TryGetValue(plugin.ID.ToString(), out var customUIView))
                {
                    customUIView = (plugin as ISupportCustomStartupData).GetCustomUIView();
                    if (!string.IsNullOrEmpty(customUIView))
                        _pluginViewers.Add(plugin.ID.ToString(), customUIView);
                }
                else
                    logger.InfoFormat("AFController: attempted to add duplicate custom UI view for plugin {0} to dictionary", plugin.ID.ToString());
            }
        }

        /// <summary>
        /// Ranks plug-ins from the priority XML. Every plug-in starts at the list's count, and each
        /// Plugin element whose Dll attribute matches a registered plug-in, ignoring case, takes
        /// the next index from 0. With five plug-ins and elements A, X, B, where X matches none, A
        /// gets 0, B gets 1, and the other three keep 5.
        /// </summary>
        private void SetPriorities()
        {
            var pluginPriorityFilePath = System.IO.Path.Combine(_pluginDirectory, STR_PluginPriorityFile);
            // A missing file is only logged, and no priorities are set.
            if (!File.Exists(pluginPriorityFilePath))
            {
                logger.Info("Plugin priority file does not exist. Plugins could not be loaded.");
                return;
            }

            var prio = new Dictionary<Tuple<AFActionType, string>, int>();
            var settings = new XmlReaderSettings
            {
                IgnoreComments = true,
                IgnoreWhitespace = true,
                CloseInput = true
            };
            using (var reader = XmlReader.Create(pluginPriorityFilePath, settings))
            {
                var i = 0;
                // Resetting every plug-in to Count first puts unlisted plug-ins after all listed
                // ones.
                foreach (var aPlugin in _availablePlugins) aPlugin.Priority = _availablePlugins.Count;
                var plugElem = XDocument.Load(reader).Descendants("Plugin");
                foreach (var plugin in plugElem)
                {
                    var dllName = plugin.Attribute(XName.Get("Dll", string.Empty)).Value;
                    var findPlugin = _availablePlugins.Find(x => x.Dll.Equals(dllName, StringComparison.OrdinalIgnoreCase));
                    if (findPlugin != null)
                    {
                        // i advances only on a match, so unmatched elements leave no gaps in the
                        // ranking.
                        findPlugin.Priority = i++;
                        logger.InfoFormat("Loaded plugin {0} of type {1} priority is {2}",findPlugin.Dll, findPlugin.SupportedAction, findPlugin.Priority);
                    }
                }
                // Plug-ins whose SupportedAction has value 0 are dropped; this happens only when
                // the priority file exists.
                _availablePlugins = _availablePlugins.Where(x => x.SupportedAction != 0).ToList();
            }
        }

        public void PostProgressEvent(IProgressReport progress)
        {
            EventNexus.Raise(this, new ProviderProgressEventArgs(progress));
        }

        /// <summary>
        /// Posts a single Info message tied to the receipt with this ID.
        /// </summary>
        public void PostMessageEvent(Guid id, string text)
        {
            EventNexus.Raise(this, new ProviderMessageListEventArgs(new List<ITransactionMessage> { new TransactionMessage(text, id, TransactionMessageType.Info) }));
        }
        /// <summary>
        /// Same as above with a chosen message type; licence failures use Warning.
        /// </summary>
        public void PostMessageEvent(Guid id, string text, TransactionMessageType msgType)
        {
            EventNexus.Raise(this, new ProviderMessageListEventArgs(new List<ITransactionMessage> { new TransactionMessage(text, id, msgType) }));
        }

        /// <summary>
        /// Returns the static list itself, not a copy, so each call sees whatever list the field
        /// holds at that moment.
        /// </summary>
        public List<AvailablePlugins> AvailablePlugins { get { return _availablePlugins; } }
        public static List<SupportedPlugin> SupportedImportTypes { get { return _supportedImportTypes; } }
        public static List<SupportedPlugin> SupportedDeploymentTypes { get { return _supportedDistributionTypes; } }
        public static List<SupportedPlugin> SupportedPackageConversionTypes { get { return _supportedPackageConversionTypes; } }

        private string GetCustomerViewer()
        {
            return string.Empty;
        }

        /// <summary>
        /// Collects each plug-in's catalog script, install or upgrade as isUpgrade selects, keyed
        /// by plug-in name. Empty scripts are skipped, the first plug-in with a given name wins,
        /// and a plug-in that throws is logged and skipped.
        /// </summary>
        private Dictionary<string, string> GetPluginCatalogScripts(bool isUpgrade)
        {
            var result = new Dictionary<string, string>();
            foreach (var plugin in _availablePlugins)
            {
                try
                {
                    var script = plugin.GetScript(isUpgrade);
                    if (!string.IsNullOrEmpty(script) && !result.ContainsKey(plugin.PluginName))
                    {
                        result.Add(plugin.PluginName, script);
                        logger.Debug(string.Format("Adding plugin : {0} - {1}", plugin.PluginName, plugin.ID));
                    }
                }
                catch (Exception e)
                {
                    logger.Error(string.Format("Error in GetPluginCatalogScripts : {0}", e));
                }


            }
            return result;
        }

        /// <summary>
        /// Syncs the catalog's plug-in tables with the registered plug-ins. Does nothing for a null
        /// connection, the master database, or a catalog without the plug-in table.
        /// UpdatePackageTypes gets the plug-ins in priority order and returns the package-type rows
        /// that changed; each row then gets default options, an upgrade mark when its plug-in asks
        /// for one, and its scripts and required objects.
        /// </summary>
        public void UpdatePluginType(IFNConnectionInfo connection, Receipt receipt = null)
        {
            if (connection == null || connection.Database == "master") return;
            var dl = new CatalogDataLayer(connection, default(Guid), false);
            if (!dl.DoesPluginTableExist()) return;

            var orderedPlugins = AvailablePlugins.OrderBy(x => x.Priority).ToList<IRegisteredPlugin>();
            var versionUpdates = dl.UpdatePackageTypes(orderedPlugins);
            versionUpdates.ForEach(x =>
            {
                // A plug-in's stored options start from the values of its options page.
                var optionsPlugin = AvailablePlugins.Find(a => a.ID == x.PluginID && a.SupportsInterface(typeof(ISupportPluginOptions)));
                // When no plug-in with this ID offers options, null is stored as the options view.
                dl.AddPluginOptions(x.Oid, (optionsPlugin?.GetInstance(this) as ISupportPluginOptions)?.GetPluginOptionsView(new Shared.Classes.BaseActionData()));
                SupportedPlugin plugin = null;
                // Only plug-ins in the cached supported list for their type go on to the upgrade
                // check and DoPluginUpdates.
                plugin = GetSupportedPlugin(x);
                if (plugin != null)
                {
                    var ap = AvailablePlugins.Find(a => a.ID == plugin.PluginID);
                    if (ap != null)
                    {
                        var pluginInstance = ap.GetInstance(this);
                        if (pluginInstance is ISupportPluginUpgrade) {
                            var result = ((ISupportPluginUpgrade) pluginInstance).IsPluginUpgradeRequired(x.OlderPluginVersion);
                            // Upgradeable and OneTimeUpdate both flag the older version on the
                            // supported types; other results leave them unchanged.
                            if(result == PluginUpgradeType.Upgradeable || result == PluginUpgradeType.OneTimeUpdate)
                                dl.SetPluginUpgradesOnSupportedTypes(x.PluginID, x.OlderPluginVersion);
                        }
                        DoPluginUpdates(dl, connection, receipt, x, ap);
                    }
                }
            });
        }

        /// <summary>
        /// Runs the plug-in's SQL when its package type changed, refreshes package features on an
        /// update, and always refreshes the required plug-in objects.
        /// </summary>
        private void DoPluginUpdates(CatalogDataLayer cdl, IFNConnectionInfo connection, Receipt receipt, ASCMSupportedPackageTypes packageType, AvailablePlugins ap)
        {
            // Version change indicates need to run custom queries
            if (packageType.ChangeType > PluginChangeType.Nothing)
            {
                // The script fetched here, like the one in the success log below, matches the
                // actual change type.
                var commands = CatalogDataLayer.ParseSqlCommandsString(ap.GetScript(packageType.ChangeType == PluginChangeType.Update), cdl.IsSubscriberCatalog());
                // No commands means no transaction is opened.
                if (commands.Any())
                {
                    // Appends SET QUOTED_IDENTIFIER ON to the end of the parsed command list.
                    SetSQLSettings(commands);
                    cdl.ExecuteInTransaction((uow) =>
                    {
                        // The lambda's boolean result goes back to ExecuteInTransaction and
                        // reports whether all the commands succeeded.
                        var execResult = CatalogDataLayer.ExecuteSqlCommands(uow, commands, null, true);
#region Receipt messages
                        if (receipt != null)
                        {
                            if (execResult.ExecutionResult != CatalogConstructionResults.Success)
                            {
                                // Only the last failed command is named in the message.
                                PostMessageEvent(receipt.ReceiptID, string.Format("Plugin {0} failed executing sql : {1}", ap.PluginName, execResult.FailedSqlCommands.Last()));
                                return false;
                            }
                            else
                            {
                                logger.Debug(string.Format("Plugin {0} successfully executed sql : {1}", ap.PluginName, ap.GetScript(packageType.ChangeType == PluginChangeType.Update)));
                                PostMessageEvent(receipt.ReceiptID, string.Format("Plugin {0} successfully executed custom sql.", ap.PluginName));
                            }
                        }
#endregion
                        // Without a receipt no messages are posted, but the result is still
                        // returned.
                        return execResult.ExecutionResult == CatalogConstructionResults.Success;
                    });
                }

                // Package features are refreshed only on an update, and only when catalog packages
                // belong to this plug-in.
                if (packageType.ChangeType == PluginChangeType.Update && cdl.GetPluginSupportedPackages(ap.ID).NotNullAndAny())
                {
                    UpdatePackageFeatures(cdl, ap.GetInstance(this), receipt);
                }
            }

            // Runs for every change type, including Nothing, so required objects are updated on
            // each sync.
            var requiredObjectList = ap.GetRequiredObjects();
            cdl.UpdateRequiredPluginObjects(requiredObjectList, packageType.Oid, packageType.ChangeType);
        }

        /// <summary>
        /// Changes the list in place, so the caller's list gains the command.
        /// </summary>
        private void SetSQLSettings(List<string> sqlCommands)
        {
            sqlCommands.Add("SET QUOTED_IDENTIFIER ON");
        }

        /// <summary>
        /// Maps the row's PluginType text to an AFActionType by its description, then finds the
        /// plug-in's entry in that type's cached list. Unhandled types, or a plug-in missing from
        /// the list, give null.
        /// </summary>
        private static SupportedPlugin GetSupportedPlugin(ASCMSupportedPackageTypes packageTypes)
        {
            SupportedPlugin result = null;
            var actionType = Utilities.Provider.GeneralUtilities.GetEnumFromDescription<AFActionType>(packageTypes.PluginType);
            switch (actionType)
            {
                case AFActionType.Import:
                    result = SupportedImportTypes.Find(p => p.PluginID.Equals(packageTypes.PluginID));
                    break;
                case AFActionType.Deploy:
                    result = SupportedDeploymentTypes.Find(p => p.PluginID.Equals(packageTypes.PluginID));
                    break;
                case AFActionType.Convert:
                    result = SupportedPackageConversionTypes.Find(p => p.PluginID.Equals(packageTypes.PluginID));
                    break;
                case AFActionType.Wrap:
                    result = _supportedPackageWrapTypes.Find(p => p.PluginID.Equals(packageTypes.PluginID));
                    break;
                default:
                    logger.Info($"GetSupportedPlugin called with an ASCMSupportedPackageTypes not supported yet: {actionType}");
                    break;
            }

            return result;
        }

        /// <summary>
        /// For each required object name, finds a loaded class with that simple name, loads its
        /// rows through CatalogDataLayer.LoadRequiredObject by reflection, and turns each row into
        /// a property dictionary with trimmed keys and trimmed string values. A value ' App '
        /// becomes 'App'; a number is kept as it is. Names that match no class are skipped.
        /// </summary>
        private static List<StorageSpecification> LoadRequiredObjects(CatalogDataLayer dl, List<string> requiredObjects)
        {
            var storageSpec = new List<StorageSpecification>();
            Type dataLayerType = typeof (CatalogDataLayer);
            // GetMethod without binding flags finds only a public method.
            MethodInfo mi = dataLayerType.GetMethod("LoadRequiredObject");
            requiredObjects.ForEach(reqObj =>
            {
                // Every type of every loaded assembly is scanned for each name; when several
                // classes share the name, the first one found is used.
                IEnumerable<Type> types = AppDomain.CurrentDomain.GetAssemblies().
                    SelectMany(asm => asm.GetTypes(), (asm, type) => new { asm, type }).
                    Where(a => a.type.IsClass && a.type.Name == reqObj).Select(a => a.type);

                if (types.Any())
                {
                    var rows = new List<Dictionary<string, object>>();
                    var oType = types.First();
                    // The list it returns is not used here.
                    BuildObjectList(oType);
                    var methodInfo = mi.MakeGenericMethod(oType);
                    // The generic method receives the type itself as its single argument.
                    var parameters = new object[] { oType };
                    var objList = methodInfo.Invoke(dl, parameters);
                    // The result must implement IList for this cast to succeed.
                    foreach (var obj in (IList) objList)
                    {
                        var trimData = new Dictionary<string, object>();
                        foreach (var property in obj.ToPropertyAsKeyDictionary())
                        {
                            if (property.Value != null && property.Value.GetType() == typeof (string))
                            {
                                trimData.Add(property.Key.Trim(), property.Value.ToString().Trim());
                            }
                            else
                            {
                                trimData.Add(property.Key.Trim(), property.Value);
                            }
                        }
                        rows.Add(trimData);
                    }
                    // The third argument is false for every entry built here.
                    storageSpec.Add(new StorageSpecification(reqObj, rows, false));
                }

            });

            return storageSpec;
        }

        /// <summary>
        /// Returns, for each declared instance field of any visibility, the name of the first
        /// public property whose name occurs inside the field's name, otherwise the field's own
        /// name. The match is case-sensitive: a field 'fName' next to a property 'Name' gives
        /// 'Name', while '_name' gives '_name'.
        /// </summary>
        private static List<string> BuildObjectList(Type oType)
        {
            var declaredFields = oType.GetFields(BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).ToList();
            var declaredProperties = oType.GetProperties().ToList();
            var result = new List<string>();
            foreach (var declaredField in declaredFields)
            {
                var findPropertyField = declaredProperties.Find(x => declaredField.Name.Contains(x.Name));
                if (findPropertyField != null)
                    result.Add(findPropertyField.Name);
                else
                    result.Add(declaredField.Name);
            }
            return result;
        }

        /// <summary>
        /// Re-extracts features for every catalog package of a plug-in that implements
        /// ISupportUpdatePackageFeatures. Without a receipt, one found by the transaction manager
        /// is used; if that is also null, an empty ID and a fresh, uncancelled token are passed.
        /// Deep-link plug-ins process packages whose URL exists, and other plug-ins those whose
        /// file exists.
        /// </summary>
        private void UpdatePackageFeatures(CatalogDataLayer cdl, BasePlugin pluginInstance, Receipt receipt)
        {
            List<IImportData> pkgList = null;
            // The fallback lookup runs before the interface check, even when the plug-in is then
            // skipped.
            receipt = receipt ?? _transactionManager.FindReceipt();
            if (!(pluginInstance is ISupportUpdatePackageFeatures)) return;

            if (pluginInstance is ISupportDeepLinkImport)
            {
                pkgList = LoadPackages(cdl, pluginInstance.ID);

                foreach (var efd in pkgList.Where(efd =>
                    DeepLinkPluginAppStoreInfo.CheckURLExist(efd.FileName)))
                {
                    ((ISupportUpdatePackageFeatures)pluginInstance).UpdatePackageFeatures(new ImportActionData(efd.FileName,
                            receipt != null? receipt.ReceiptID : Guid.Empty,
                            receipt != null? receipt.CancelTokenSource.Token : new CancellationTokenSource().Token,
                            receipt != null? receipt.Progress : null,
                            receipt != null? receipt.CustomData : null), efd);

                    // Package types that support testing also get features read from a matching
                    // binary.
                    if (cdl.GetPackageTypeByID(efd.PackageId).SupportsTest())
                    {
                        FetchFeaturesFromBinaryFile(pluginInstance, efd, cdl);
                    }
                    cdl.DeleteCustomData(efd); //remove temporary values we might stored
                }
            }
            else
            {
                pkgList = LoadPackages(cdl, pluginInstance.ID);
                foreach (var efd in pkgList.Where(efd =>
                    File.Exists(efd.FileName)))
                {
                    ((ISupportUpdatePackageFeatures)pluginInstance).UpdatePackageFeatures(new ImportActionData(efd.FileName,
                            receipt != null ? receipt.ReceiptID : Guid.Empty,
                            receipt != null ? receipt.CancelTokenSource.Token : new CancellationTokenSource().Token,
                            receipt != null ? receipt.Progress : null,
                            receipt != null ? receipt.CustomData : null), efd);
                    cdl.DeleteCustomData(efd); //remove temporary values we might stored
                }
            }
            // Storage details are saved for every loaded package, including those skipped for a
            // missing URL or file.
            cdl.SaveStorageDetails(pkgList);
        }

        /// <summary>
        /// Builds one PluginImport per catalog package of the plug-in, reading each row's FileName
        /// and RowID dynamically.
        /// </summary>
        private List<IImportData> LoadPackages(CatalogDataLayer cdl, Guid pluginGuid)
        {
            List<IImportData> packages = new List<IImportData>();
            var supportedPackages = cdl.GetPluginSupportedPackages(pluginGuid);
            foreach (dynamic supportedPackage in supportedPackages)
            {
                var p = new PluginImport(supportedPackage.FileName)
                {
                    PackageId = supportedPackage.RowID
                };
                packages.Add(p);
            }

            return packages;
        }

        /// <summary>
        /// Skips packages whose version reads 'Varies with device'. If the catalog already holds
        /// features, they are handed back to the import data and nothing is extracted. Otherwise it
        /// looks for a local binary and lets every licensed extra-info plug-in that accepts that
        /// path add features, in priority order.
        /// </summary>
        private void FetchFeaturesFromBinaryFile(BasePlugin pluginInstance, IImportData importData, CatalogDataLayer cdl)
        {
            if (importData.ProductVersion.EqualsIgnoreCase("Varies with device"))
                return; // we can't find features for this package

            var packageFlag = CatalogDataLayer.GetBinaryPkgFlag(importData.PkgType);
            var existingFeatures = cdl.GetApplicationFeatures(packageFlag, importData);
            if (existingFeatures.Count > 0)
            {
                // RemoveExistingFeatures runs before AddToCatalog writes the same feature list to
                // ASCMApplicationFeature.
                DeepLinkPluginAppStoreInfo.RemoveExistingFeatures(importData, existingFeatures);
                importData.AddToCatalog("ASCMApplicationFeature", existingFeatures, true);
                return;
            }

            // May set DeepLinkFileExtractPath, which the plug-ins below validate.
            FindMatchingBinaryPath(cdl, importData, pluginInstance.ID, packageFlag); //let's see if we find the binary ourselves
            var extraInfoPlugins = AvailablePlugins
                .Where(x => x.SupportedInterfaces.Contains(typeof(ISupportDeepLinkExtraInfo).Name))
                .OrderBy(x => x.Priority);

            var license = new Licensing.Licensing();
            foreach (var availablePlugin in extraInfoPlugins)
            {
                var instance = availablePlugin.GetInstance(this);
                if (instance != null &&
                    instance.ValidateTarget(importData.DeepLinkFileExtractPath) &&
                    license.ValidPluginLicense(availablePlugin))
                {
                    ((ISupportDeepLinkExtraInfo)instance).ExtractApplicationFeatures(importData);
                    // we don't break to give the chance for other plugin to extract further information as well
                }
            }
        }

        /// <summary>
        /// Sets DeepLinkFileExtractPath to a local binary. First it tries files already recorded
        /// for the product code, keyed by version and taken in descending key order, and accepts
        /// the first whose major version matches and which still exists. Failing that, it gathers
        /// files from the plug-in's BinaryPath option and passes them to extraction plug-ins.
        /// </summary>
        private void FindMatchingBinaryPath(CatalogDataLayer cdl, IImportData finalImportData,
            Guid pluginId, int packageFlag)
        {
            if (!string.IsNullOrEmpty(finalImportData.DeepLinkFileExtractPath))
                return; //already found

            //check deployment Path
            var matchingFiles = cdl.GetMatchingFilesFromASPackagePath(finalImportData.ProductCode);
            if (matchingFiles.NotNullAndAny())
            {
                matchingFiles = matchingFiles.OrderByDescending(x => x.Key).ToList();

                foreach (var file in matchingFiles)
                {
                    // Major versions are compared as the text before the first dot: key '5.0.3'
                    // matches product version '5.2.1', while '15.0' does not.
                    if (file.Key.Split('.')[0].Equals(finalImportData.ProductVersion.Split('.')[0])) //major version should match
                    {
                        if (File.Exists(file.Value)) //needed, because we don't lock the file and it can easily go deleted
                        {
                            finalImportData.DeepLinkFileExtractPath = file.Value;
                            break;
                        }
                        else
                            logger.ErrorFormat(
                                "Either the file doesn't exist or file is not accessible: {0}", file.Value);
                    }
                }
            }

            if (!string.IsNullOrEmpty(finalImportData.DeepLinkFileExtractPath))
                return; //found it
            //else search through package feed and extract apps from that package
            var rowIdForPlugin = cdl.GetPluginRowIdByPluginId(pluginId);
            // The BinaryPath value is read from the plug-in's Options properties in the catalog;
            // without it the search stops.
            var binaryPath = cdl.GetPluginProperty("Options", "BinaryPath", rowIdForPlugin);
            if (string.IsNullOrEmpty(binaryPath))
                return;

            var files = CatalogDataLayer.GetAllFilesByExtension(binaryPath, CatalogDataLayer.GetFileExtension(packageFlag));
            // No files found for the package's extension ends the search.
            if (ExtensionMethods.IsNull(files))
                return;

            var unsearchedMsiFiles = cdl.GetASPackagePathCollection();
            //remove all msi that's been extracted - without deleting
            var csList = files.Except(unsearchedMsiFiles);
            var filterForExtraction = new List<KeyValuePair<string, bool>>();
            foreach (var s in csList) //adding msi to extract
                filterForExtraction.Add(new KeyValuePair<string, bool>(s, false));

            if (matchingFiles.NotNullAndAny()) //msi we have already extracted
            {
                // Files matched earlier by product code are added with the flag true.
                foreach (var file in matchingFiles) filterForExtraction.Add(new KeyValuePair<string, bool>(file.Value, true));
            }
            //now we have list of files that needs extraction, so let's find a plugin that's registered with support for extraction and send it off to that
            if (filterForExtraction.NotNullAndAny())
            {
                var extractionPlugins = AvailablePlugins
                    .Where(x => x.SupportedInterfaces.Contains(typeof(ISupportUniqueIdExtraction).Name))
                    .OrderBy(x => x.Priority);

                var license = new Licensing.Licensing();
                foreach (var availablePlugin in extractionPlugins)
                {
                    var instance = availablePlugin.GetInstance(this);
                    if (instance != null)
                    {
                        // Each licensed extraction plug-in is asked only if it accepts the first
                        // file in the list; every plug-in that does is called, in priority order.
                        if (instance.ValidateTarget(filterForExtraction.First().Key) &&
                            license.ValidPluginLicense(availablePlugin))
                        {
                            ((ISupportUniqueIdExtraction)instance).FindUniqueIdMatch(filterForExtraction,
                                finalImportData);
                            // we don't break to give the chance for other plugin to extract further information as well
                        }
                    }
                }
            }
        }
    }
}
