/*
 * Client-side gateway that sends catalog, test-center and deployment requests to a separate
 * AdminStudioHost process, creating a new service proxy for each call and disposing it when the
 * call ends. The static constructor, each instance constructor and GetClientRequests first check
 * that the host answers a ping. When it does not, they start the host executable from its registry
 * folder and ping once a second. Instance calls build their connection info from the stored
 * connection string and most unwrap the reply packet through Data, which turns a fault into a
 * FaultException. Import, build, test, fix and publish calls return ClientRequest lists rebuilt by
 * DynamicConverter, and the receipt methods poll, release or cancel work by Receipt.
 */
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Logger;
using AdminStudio.SCCM.Model.Disconnected;
using AdminStudio.SCCM.Model.MobileTestingDataModelCode;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using SharedClasses = AdminStudio.ApplicationFramework.Shared.Classes;

namespace AdminStudio.Services.Client
{
    /// <summary>
    /// Each instance holds one connection string. The static members (host checks, proxy accessors,
    /// PollReceipt and ReleaseRequest) are shared and need no connection.
    /// </summary>
    public class ApplicationFrameworkInterface
    {
        /// <summary>
        /// Number of pings after starting the host during type initialization. At one second each,
        /// this gives the host about 30 seconds to come up.
        /// </summary>
        private const int NUM_RETRIES_START_HOST_DEFAULT = 30;
        /// <summary>
        /// Single retry used by the instance constructor and GetClientRequests, so those paths wait
        /// about one second beyond the first ping.
        /// </summary>
        private const int NUM_RETRIES_START_HOST_QUICK = 1;
        /// <summary>
        /// Created on first read of the Compliance property and kept for the life of this instance.
        /// </summary>
        private Compliance _compliance = null;

        #region ctor

        /// <summary>
        /// Runs once before the first use of the type, including static calls such as PollReceipt
        /// or GetCatalogServiceProxy. If the host cannot be reached, the error is logged and
        /// rethrown. The runtime then reports a TypeInitializationException, and the type stays
        /// unusable afterwards.
        /// </summary>
        static ApplicationFrameworkInterface()
        {
            //*****
            // Monitor the AdminStudioHost process and log error if the connection fails
            //***********
            try
            {
                if (!EnsureHostProcessConnection(NUM_RETRIES_START_HOST_DEFAULT))
                {
                    // The same message is logged here and then logged again as an exception by the
                    // catch block below.
                    string msg = "Failed to establish connection with AdminStudio Host Process.";
                    AdminStudio.Logger.Logging.logger.Error(msg);
                    throw new Exception(msg);
                }
            }
            catch (Exception ex)
            {
                AdminStudio.Logger.Logging.logger.Error(ex);
                // A bare throw keeps the original stack trace while still letting the catch block
                // log the error first.
                throw;
            }
        }

        /// <summary>
        /// Stays empty when the constructor's host check fails. Connection then parses an empty
        /// string.
        /// </summary>
        private readonly string _connectionString = string.Empty;

        /// <summary>
        /// Unlike the static constructor, this swallows failures and logs only the stack trace and
        /// inner exception at Info. The caller gets an instance even when the host is unreachable.
        /// </summary>
        public ApplicationFrameworkInterface(string ConnectionString)
        {
            try
            {
                //*****
                // Monitor the AdminStudioHost process and log error if the connection fails
                //***********
                if (!EnsureHostProcessConnection(NUM_RETRIES_START_HOST_QUICK))
                {
                    string msg = "Failed to establish connection with AdminStudio Host Process.";
                    AdminStudio.Logger.Logging.logger.Error(msg);
                    throw new Exception(msg);
                }

                // Runs before the connection string is stored. If the host check throws, neither
                // the registration nor the assignment happens.
                AFRequestStatusCollector.RequestStartTask();
                _connectionString = ConnectionString;
            }
            catch (Exception ex)
            {
                // Only the stack trace and inner exception are logged, not the message itself. The
                // exception goes no further.
                AdminStudio.Logger.Logging.logger.Info(ex.StackTrace);
                AdminStudio.Logger.Logging.logger.Info(ex.InnerException);
            }
        }


        #endregion ctor
        #region Helpers

        /// <summary>
        /// Compares the names of all running processes with the candidate list, ignoring case.
        /// Process names from Process.GetProcesses carry no .exe extension, so the bare names
        /// match.
        /// </summary>
        private static bool IsHostProcessRunning()
        {
            List<string> candidateHosts = new List<string>()
            {
                "AdminStudioHost",
            };
            // The .vshost name is added only when GeneralUtilities reports that this is not a dev
            // or build environment.
            if (!GeneralUtilities.IsDevOrBuildEnvironment())
            {
                candidateHosts.Add("AdminStudioHost.vshost");
            }
            // The join yields one element for each matching process, so Any() is true for one or
            // more matches of any candidate.
            return Process.GetProcesses().Join(
                    candidateHosts,
                                proc => proc.ProcessName,
                                host => host,
                                (proc, host) => host,
                                StringComparer.OrdinalIgnoreCase).Any();
        }

        /// <summary>
        /// Pings first and returns true at once when the host answers. Otherwise it finds or starts
        /// the host and pings once a second, up to AttemptsToTry times. Example: with 30, a host
        /// that answers on the fourth ping gives true after about four seconds, and one that never
        /// answers gives false after about 30. With zero or less, no ping follows the start.
        /// </summary>
        public static bool EnsureHostProcessConnection(int AttemptsToTry)
        {
            //Check to see if it is already running
            if (PingServer())
            {
                return true;
            }

            //ping it a few times to see if we get a new connection
            if (StartHostProcess("AdminStudioHost"))
            {
                // Only reached when StartHostProcess reports a running or newly started process. A
                // failed launch returns false without waiting.
                while (AttemptsToTry > 0)
                {
                    // Joining the current thread with a timeout just blocks it for one second.
                    // This gives the host time to open its endpoint before the next ping.
                    Thread.CurrentThread.Join(1000);
                    if (PingServer())
                    {
                        return true;
                    }
                    AttemptsToTry--;
                }
            }
            return false;
        }

        /// <summary>
        /// True means only that the process exists or was launched, not that its service answers.
        /// That is why EnsureHostProcessConnection keeps pinging afterwards.
        /// </summary>
        private static bool StartHostProcess(string HostProcess)
        {
            // If our host process is up... return true.
            if (IsHostProcessRunning())
            {
                return true;
            }

            // The executable is looked up in the folder read from the registry, and the same
            // folder becomes the working directory. Example: folder F and name AdminStudioHost
            // give F\AdminStudioHost.exe.
            string workingFolder = RegistryHelper.GetConflictSolverLocation();
            string hostProcessFile = Path.Combine(workingFolder, HostProcess + ".exe");

            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = hostProcessFile,
                WorkingDirectory = workingFolder
            };

            // Logs the folder and file before the launch, so a failed start can be traced to the
            // path that was used.
            Logging.logger.Info($@"{psi.WorkingDirectory}::{psi.FileName}");

            try
            {
                // Process.Start can return null when no new process resource was started. That
                // case and any launch exception both give false.
                Process proc = Process.Start(psi);

                if (proc != null)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Each ping uses a fresh catalog proxy. An AdminStudioPollException counts as no answer
        /// and gives false. Exceptions of other types are not caught here.
        /// </summary>
        private static bool PingServer()
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                try
                {
                    return proxy.Ping();
                }
                catch (AdminStudioPollException asPollEx)
                {
                    // GetType().Equals matches only the exact EndpointNotFoundException type, not
                    // subclasses. That exception is what WCF raises when nothing listens at the
                    // address, and only then is the poll failure logged.
                    if (asPollEx.InnerException.GetType().Equals(typeof(EndpointNotFoundException)))
                    {
                        Logging.logger.ErrorFormat("Poll failed: {0}\n{1}", asPollEx.Message, asPollEx.InnerException);
                    }

                    return false;
                }
            }
        }

        #endregion Helpers

        #region Services Proxy Utility functions

        /// <summary>
        /// Public so other client code can reach the catalog service directly. Each call returns a
        /// new proxy, which callers dispose with using.
        /// </summary>
        public static CatalogServiceProxy GetCatalogServiceProxy()
        {
            return GetServiceProxy<CatalogServiceProxy>();
        }

        private static DeploymentServiceProxy GetDeploymentServiceProxy()
        {
            return GetServiceProxy<DeploymentServiceProxy>();
        }

        /// <summary>
        /// Internal, so only this assembly gets test-center proxies this way.
        /// </summary>
        internal static TestCenterServiceProxy GetTestCenterServiceProxy()
        {
            return GetServiceProxy<TestCenterServiceProxy>();
        }

        // For operating on clientproxies when a non default connection is to be used
        private static T GetServiceProxy<T>() where T : new()
        {
            // Any exception from the proxy constructor is caught, and default(T) is returned
            // instead. That is null when T is a reference type.
            var proxy = default(T);

            try
            {
                proxy = new T();
            }
            catch (Exception ex)
            {
                proxy = default(T);
            }

            return proxy;
        }

        #endregion Service Proxy Utility Functions

        #region Catalog Service Methods

        //**************************************
        /// <summary>
        /// Gets ASTreeData for a given Application ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IEnumerable<IASTestCenterTree> GetItems(int id)
        {
            // Data throws a FaultException on a fault reply, so a failed lookup surfaces as an
            // exception rather than an empty list.
            using (var proxy = GetCatalogServiceProxy())
            {
                return Data(proxy.GetItems(Connection, id));
            }
        }

        //**************************************
        /// <summary>
        /// Returns the catalog information
        /// </summary>
        /// <returns>CSSysSchemaInfoDisconnected object </returns>
        public CSSysSchemaInfoDisconnected GetCatalogInformation()
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // FirstOrDefault gives null when the service returns no schema row, rather than
                // throwing.
                return Data(proxy.GetCatalogInformation(Connection)).FirstOrDefault<CSSysSchemaInfoDisconnected>();
            }
        }

        public List<ASCMGroupsDisconnected> GetGroup(int id)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // The returned items are rebuilt into ASCMGroupsDisconnected objects by
                // DynamicConverter before being copied into a new list.
                return DynamicConverter.Reconstitute<ASCMGroupsDisconnected>(Data(proxy.GetGroup(Connection, id))).ToList();
            }
        }

        //**************************************
        /// <summary>
        /// Returns pkg object based on AppID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ASCMApplicationDisconnected GetApplicationByID(int id)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // An id no application has gives null; First throws only on an empty reply.
                return Data(proxy.GetApplicationByID(Connection, id)).First<ASCMApplicationDisconnected>();
            }
        }

        //**************************************
        /// <summary>
        /// Returns the given app grp element
        /// </summary>
        /// <param name="id"></param>
        /// <returns>List<ASCMGroupsDisconnected></returns>
        public List<ASCMGroupsDisconnected> GetApplication(int id)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // Same reconstitution as GetGroup, but fed from the GetApplication call, so the
                // application comes back as group elements.
                return DynamicConverter.Reconstitute<ASCMGroupsDisconnected>(Data(proxy.GetApplication(Connection, id))).ToList();
            }
        }

        //**************************************
        /// <summary>
        /// Returns the given pkg element
        /// </summary>
        /// <param name="id"></param>
        /// <returns>pkg object</returns>
        public List<ASCMPackageDisconnected> GetPackage(int id)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // ToList copies the unwrapped data into a new list, so the caller does not hold
                // the packet's own list.
                return Data(proxy.GetPackage(Connection, id)).ToList();
            }
        }

        //**************************************
        /// <summary>
        /// Delete an element based on its object
        /// </summary>
        /// <param name="objectType"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DeleteResults DeleteItem(DeleteType objectType, int id, int? parentID = null)
        {
            // Does not go through Data, so a fault reply yields DeleteResults.Failed instead of an
            // exception.
            using (var proxy = GetCatalogServiceProxy())
            {
                var genericResult = proxy.DeleteItem(Connection, objectType, id, parentID);
                // The first returned value is taken first. It is replaced by Failed when the reply
                // is faulted, has null data or has no items.
                var result = genericResult.response.data.FirstOrDefault();
                if (genericResult.response.data == null || genericResult.response.data.Count <= 0 || genericResult.response.HasFault)
                    result = DeleteResults.Failed;
                return result;
            }
        }

        //**************************************

        /// <summary>
        /// Gets the Root AppGroup ID
        /// </summary>
        /// <returns></returns>
        public int GetApplicationRootID()
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // FirstOrDefault<int> gives 0 when no id comes back, so an empty reply reads as 0
                // rather than throwing.
                return Data(proxy.GetApplicationRootID(Connection)).FirstOrDefault<int>();
            }
        }

        //**************************************
        /// <summary>
        /// Determines whether or not the catalog is publisher or subscriber
        /// </summary>
        /// <returns>true if subscriber.  false if publisher</returns>
        public bool IsSubscriberCatalog()
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // First throws InvalidOperationException on an empty reply, so there is no default
                // for the subscriber flag.
                return Data(proxy.IsSubscriberCatalog(Connection)).First<bool>();
            }
        }

        public bool DoesCatalogRequireUpgrade()
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // The packet is held as dynamic, so Data's type argument and the bool cast are
                // resolved at run time. An empty reply makes the [0] index throw
                // ArgumentOutOfRangeException.
                dynamic genericResult = proxy.DoesCatalogRequireUpgrade(Connection);
                return (bool)Data(genericResult)[0];
            }
        }

        //**************************************
        /// <summary>
        /// Checks to see if the given catalog name exists
        /// </summary>
        /// <param name="catalogName"></param>
        /// <returns></returns>
        public bool DoesCatalogExist(string catalogName)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // The check runs against a new connection with the database replaced by
                // catalogName, keeping server, user, password and connection type. The name being
                // probed therefore need not be the configured catalog.
                var builderConnection = Connection;
                builderConnection = new FNConnectionInfo(builderConnection.Server, catalogName, builderConnection.UserId, builderConnection.Password, builderConnection.ConnectionType);

                dynamic genericResult = proxy.DoesCatalogExist(builderConnection, catalogName);
                return (bool)Data(genericResult)[0];
            }
        }

        //**************************************
        /// <summary>
        /// Builds the catalog with the given data.
        /// </summary>
        /// <param name="data"></param>
        public List<ClientRequest> BuildCatalog(ICatalogBuilderData data)
        {
            var results = new List<ClientRequest>();
            using (var proxy = GetCatalogServiceProxy())
            {
                var fnconn = Connection;

                // A new catalog with a name is built under that name on the same server. Upgrades,
                // and builds with no name, use the configured connection unchanged.
                if (!data.IsUpgrade && !string.IsNullOrEmpty(data.CatalogName))
                    fnconn = new FNConnectionInfo(fnconn.Server, data.CatalogName, fnconn.UserId, fnconn.Password, fnconn.ConnectionType);

                // GetClientRequests makes one quick host reconnection attempt if the conversion
                // comes back empty, then converts again.
                results = GetClientRequests(Data(proxy.BuildCatalog(fnconn, data)), true);
            }
            return results;
        }

        public List<ClientRequest> DoExtractFID()
        {
            var results = new List<ClientRequest>();
            using (var proxy = GetCatalogServiceProxy())
            {
                // Extraction is queued like a build, and its reply is rebuilt into ClientRequest
                // objects the same way.
                results = GetClientRequests(Data(proxy.ExtractFID(Connection)), true);
            }
            return results;
        }

        public List<ClientRequest> DeploymentTestConnection(DeploymentData data)
        {
            var results = new List<ClientRequest>();
            using (var proxy = GetDeploymentServiceProxy())
            {
                // The only call here that goes through the deployment service proxy. Its data is
                // returned without ClientRequest reconstitution.
                results = Data(proxy.TestConnection(Connection, data));
            }

            return results;
        }
        #endregion Catalog Service Related Methods

        #region Test Center Service Related Methods

        /// <summary>
        /// The operation flag and the state value are passed through unchanged. The proxy returns a
        /// bool directly, so there is no packet to unwrap and no FaultException from Data.
        /// </summary>
        public bool GetSetTestState(string TestId, bool IsGetOperation, bool TestStateOn)
        {
            bool state = false;
            using (var proxy = GetTestCenterServiceProxy())
            {
                state = proxy.GetSetTestState(Connection, TestId, IsGetOperation, TestStateOn);
            }
            return state;
        }

        public List<ASTestCenterResultDisconnected> GetTestResults(int PackageId)
        {
            var data = new List<ASTestCenterResultDisconnected>();

            using (var proxy = GetTestCenterServiceProxy())
            {
                // Only user-defined test results are requested, because the test type is fixed
                // here.
                data = Data(proxy.GetTestCenterResults(Connection, PackageId, TestType.UserDefined));
            }

            return data;
        }

        /// <summary>
        /// Mobile tests go to the service's SaveExTestsState operation. The overload below sends
        /// ordinary tests to SaveTestsState.
        /// </summary>
        public bool SaveTestsState(IEnumerable<ASMobileTestDisconnected> tests)
        {
            using (var proxy = GetTestCenterServiceProxy())
            {
                return proxy.SaveExTestsState(Connection, tests);
            }
        }

        public bool SaveTestsState(IEnumerable<ASTestDisconnected> tests)
        {
            using (var proxy = GetTestCenterServiceProxy())
            {
                return proxy.SaveTestsState(Connection, tests);
            }
        }

        /// <summary>
        /// The single state value is sent as is, and the proxy's bool is returned without
        /// unwrapping.
        /// </summary>
        public bool ResetTestsState(bool state)
        {
            using (var proxy = GetTestCenterServiceProxy())
            {
                return proxy.ResetTestsState(Connection, state);
            }
        }

        /// <summary>
        /// Options come from the registry settings through the Options property. The target id and
        /// the dynamic-analysis flag are set on that object before it is sent to the test call.
        /// </summary>
        public List<ClientRequest> DoTest(int PackageOrGroupId, bool bDynamicWebTest = false)
        {
            var results = new List<ClientRequest>();
            // Read once into a local, so the values set below and the object sent are the same
            // one.
            var options = Options;
            options.PackageID = PackageOrGroupId;
            options.RunDynamicAnalysis = bDynamicWebTest;

            using (var proxy = GetTestCenterServiceProxy())
            {
                results = Data(proxy.Test(Connection, options));
            }

            return results;
        }

        //**************************************
        /// <summary>
        /// Fixes the given pkg
        /// </summary>
        /// <param name="PackageOrGroupId"></param>
        /// <returns></returns>
        public List<ClientRequest> DoFixes(int PackageOrGroupId, bool isReimportRequired = false)
        {
            var results = new List<ClientRequest>();
            using (var proxy = GetTestCenterServiceProxy())
            {
                // IsReimportRequired travels in the same options object as the package id, not as
                // a separate argument.
                var options = Options;
                options.PackageID = PackageOrGroupId;
                options.IsReimportRequired = isReimportRequired;
                results = Data(proxy.Fix(Connection, options));
            }

            return results;
        }

        //**************************************
        /// <summary>
        /// Fixes the given pkg
        /// </summary>
        /// <param name="PackageOrGroupId"></param>
        /// <returns></returns>
        public List<ClientRequest> DoSelectiveFixes(int PackageOrGroupId, string TestIDs)
        {
            var results = new List<ClientRequest>();
            using (var proxy = GetTestCenterServiceProxy())
            {   
                var options = Options;
                options.PackageID = PackageOrGroupId;
                // The tests to fix go as the single TestIDs string, separate from the options
                // object.
                results = Data(proxy.SelectiveFix(Connection, TestIDs, options));
            }

            return results;
        }

        public List<ASPackageTestSummaryDisconnected> GetDeploymentTypeTestSummary(int PackageId)
        {
            using (var proxy = GetTestCenterServiceProxy())
            {
                // Data returns the packet's list itself here, without a ToList copy.
                return Data(proxy.GetDeploymentTypeTestAssessment(Connection, PackageId));
            }
        }

        public List<ASGroupTestSummaryDisconnected> GetApplicationTestSummary(int applicationID)
        {
            using (var proxy = GetTestCenterServiceProxy())
            {
                return Data(proxy.GetApplicationTestAssessment(Connection, applicationID));
            }
        }
        #endregion Test Center Service Related Methods

        #region Distribution and Import Methods

        public bool CreateDistributionConnection(string name, int pluginID, string serverAddress, string siteCode, string sharePath, AuthenticationDetail distributionSystem, AuthenticationDetail shareSystem)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // An empty reply gives false, otherwise the first value. Data is called twice on
                // the same packet, and a fault throws at the first call.
                var r = proxy.CreateDistributionConnection(Connection, name, pluginID, serverAddress, siteCode, sharePath, distributionSystem, shareSystem);

                if (Data(r).Count == 0)
                    return false;

                return Data(r).FirstOrDefault();
            }
        }

        public List<ClientRequest> DoPublish(int applicationGroupID, string targetGroup, string connectionName)
        {
            // The numeric application group id is sent as a string in the deployment data, and a
            // one-item list is distributed.
            IDeploymentData data = new DeploymentData
            {
                ApplicationID = applicationGroupID.ToString(),
                TargetGroup = targetGroup,
                ConnectionName = connectionName
            };

            var results = new List<ClientRequest>();
            using (var proxy = GetCatalogServiceProxy())
            {
                results = GetClientRequests(Data(proxy.Distribute(Connection, new List<IDeploymentData> { data })), true);
            }
            return results;
        }

        public List<ClientRequest> DoImportPackages(IEnumerable<string> filesToImport, string groupPath)
        {
            // One import item per file, all under the same group path with empty metadata. An
            // empty file list sends an empty import list.
            var importItems = new List<PluginInfo.IImportItem>();
            foreach (var file in filesToImport)
            {
                importItems.Add(new PluginInfo.ImportItem
                {
                    GroupPath = groupPath,
                    Path = file,
                    Metadata = new Hashtable()
                });
            }

            var results = new List<ClientRequest>();
            using (var proxy = GetCatalogServiceProxy())
            {
                results = GetClientRequests(Data(proxy.Import(Connection, importItems)), true);
            }
            return results;
        }

        public List<ClientRequest> DoImportPackageFromWebSite(string URL, string groupPath, string username = null, string password = null)
        {
            var values = new Hashtable();

            // Credentials are added only when non-empty, so a download without credentials sends
            // an empty metadata table.
            if (!string.IsNullOrEmpty(username))
                values["WebUserName"] = username;

            if (!string.IsNullOrEmpty(password))
                values["WebPassword"] = new GeneralUtilities("").EncryptString(password);

            PluginInfo.IImportItem importItem = new PluginInfo.ImportItem
            {
                GroupPath = groupPath,
                Path = URL,
                Metadata = values
            };

            var results = new List<ClientRequest>();
            using (var proxy = GetCatalogServiceProxy())
            {
                results = GetClientRequests(Data(proxy.Import(Connection, new List<PluginInfo.IImportItem> { importItem })), true);
            }
            return results;
        }

        public List<ClientRequest> DoReimport(string filePath, string groupPath, int existingPackageId, IEnumerable<string> transforms = null, IEnumerable<string> patches = null, string installCommandLine = null, string unInstallCommandLine = null, bool generateSoftwareTag = false)
        {
            // Metadata keys are set only for values that were supplied, so the service sees only
            // the options the caller gave.
            var values = new Hashtable();

            if (transforms != null && transforms.Any())
                values["Transforms"] = PluginInfo.PluginHelper.SortTransformsFiles(filePath, transforms.ToList());

            if (patches != null && patches.Any())
                values["Patches"] = string.Join(";", patches);

            if (!string.IsNullOrEmpty(installCommandLine))
                values["InstallCommandLine"] = installCommandLine;

            if (!string.IsNullOrEmpty(unInstallCommandLine))
                values["UninstallCommandLine"] = unInstallCommandLine;

            // The existing package id and the software tag flag travel on the import item itself,
            // not in the metadata table.
            PluginInfo.IImportItem importItem = new PluginInfo.ImportItem
            {
                GroupPath = groupPath,
                Path = filePath,
                Metadata = values,
                ExistingPackageId = existingPackageId,
                GenerateSoftwareTag = generateSoftwareTag
            };

            var results = new List<ClientRequest>();
            using (var proxy = GetCatalogServiceProxy())
            {
                results = GetClientRequests(Data(proxy.Import(Connection, new List<PluginInfo.IImportItem> { importItem })), true);
            }
            return results;
        }

        public List<ClientRequest> DoImportPackageFromFile(string filePath, string groupPath, IEnumerable<string> transforms = null, IEnumerable<string> patches = null, string installCommandLine = null, bool EnforceDupeDetection = true, Hashtable additionalImportData = null)
        {
            var values = new Hashtable();

            // Transforms are joined in the caller's order with ';', without the sorting DoReimport
            // applies.
            if (transforms != null && transforms.Any())
                values["Transforms"] = string.Join(";", transforms);

            if (patches != null && patches.Any())
                values["Patches"] = string.Join(";", patches);

            if (!string.IsNullOrEmpty(installCommandLine))
                values["InstallCommandLine"] = installCommandLine;

            // Extra entries are copied last, so a key such as Patches in additionalImportData
            // replaces the value built above.
            if (additionalImportData != null)
            {
                foreach (DictionaryEntry entry in additionalImportData)
                {
                    values[entry.Key] = entry.Value;
                }
            }

            // EnforceDuplicateDetection defaults to true, so callers must pass false explicitly to
            // import a package the service would treat as a duplicate.
            PluginInfo.IImportItem importItem = new PluginInfo.ImportItem
            {
                GroupPath = groupPath,
                Path = filePath,
                Metadata = values,
                EnforceDuplicateDetection = EnforceDupeDetection
            };

            var results = new List<ClientRequest>();
            using (var proxy = GetCatalogServiceProxy())
            {
                results = GetClientRequests(Data(proxy.Import(Connection, new List<PluginInfo.IImportItem> { importItem })), true);
            }
            return results;
        }

        public List<ClientRequest> DoImportFromDistribution(string applicationGroupID, string targetASGroup, string connectionName)
        {
            var results = new List<ClientRequest>();
            // The application id stays a string here, whereas DoPublish takes an int and converts
            // it.
            IDeploymentImport importItem = new DeploymentImportItem
            {
                ApplicationID = applicationGroupID,
                TargetASGroupPath = targetASGroup,
                ConnectionName = connectionName
            };

            using (var proxy = GetCatalogServiceProxy())
            {
                results = GetClientRequests(Data(proxy.ImportFromDistribution(Connection, new List<IDeploymentImport> { importItem })), true);
            }
            return results;
        }

        public List<IClientRequest> GetApplicationInformation(string url)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                return Data(proxy.GetApplicationInformation(Connection, url));
            }
        }

        public List<IClientRequest> GetDeploymentTree(string connectionName)
        {
            // Only the connection name is filled in on the deployment data used to ask for the
            // distribution tree.
            var data = new DeploymentData
            {
                ConnectionName = connectionName
            };

            using (var proxy = GetCatalogServiceProxy())
            {
                return Data(proxy.GetDistributionTree(Connection, data));
            }
        }

        public List<IClientRequest> DoPackageUpdate(int packageId, string updateType)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // Builds the upgrade request from the package id and update type. It then sends it
                // through the same InvokePluginUpgrade service call as the method below.
                IUpgradeData data = new UpgradeData
                {
                    PackageId = packageId,
                    UpgradeType = updateType
                };
                return Data(proxy.InvokePluginUpgrade(Connection, data));
            }
        }

        public List<IClientRequest> InvokePluginUpgrade(string connectionName, IUpgradeData data)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // The caller's upgrade data is sent as is, with this instance's Connection.
                return Data(proxy.InvokePluginUpgrade(Connection, data));
            }
        }

        public List<IClientRequest> WrapPackage(string connectionName, IWrapData data)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                return Data(proxy.WrapPackage(Connection, data));
            }
        }

        public List<IClientRequest> ProcessPackageFeedRequests(string connectionName, PackageFeedRequestData packageFeedRequestData)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                return Data(proxy.ProcessPackageFeedRequests(Connection, packageFeedRequestData));
            }
        }

        public List<IClientRequest> NonPluginTestConnection(INonPluginTestConnectionData data)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                return Data(proxy.NonPluginTestConnection(Connection, data));
            }
        }

        #endregion Distribution and Import Methods

        #region Accessors

        /// <summary>
        /// Each read parses the stored connection string into a new FNConnectionInfo. Methods that
        /// build a changed connection, such as DoesCatalogExist, therefore start from their own
        /// object.
        /// </summary>
        public FNConnectionInfo Connection
        {
            get
            {
                return new FNConnectionInfo(_connectionString);
            }
        }

        /// <summary>
        /// Each read calls GetUserOptions, which asks UserOptions for the options held in the
        /// registry.
        /// </summary>
        public UserOptions Options
        {
            get
            {
                return GetUserOptions();
            }
        }

        #endregion Accessors

        #region Distribution

        public List<string> GetConnectionNamesByPluginId(Guid pluginID)
        {
            var supported = new List<string>();
            // Builds the proxy with new rather than GetServiceProxy, so a construction error
            // propagates. A fault reply is not thrown: it leaves the returned list empty.
            using (var proxy = new CatalogServiceProxy())
            {
                var r = proxy.GetConnectionNamesByPluginId(Connection, pluginID);
                if (!r.response.HasFault)
                {
                    r.response.data.ForEach(x =>
                    {
                        supported.Add(x);
                    });
                }
            }
            return supported;
        }

        #endregion

        #region AdminStudio Configuration

        private static UserOptions GetUserOptions()
        {
            return UserOptions.GetUserOptionsFromRegistry();
        }

        #endregion AdminStudio Configuration

        #region Utility functions

        public List<SupportedPlugin> GetImportPluginsSupported()
        {
            var supported = new List<SupportedPlugin>();
            using (var proxy = GetCatalogServiceProxy())
            {
                // Each data element is itself a list of plugins, and the elements are cast and
                // flattened into one list. An element of any other type makes the cast throw
                // InvalidCastException.
                Data(proxy.GetSupportedImportTypes()).ForEach(x =>
                {
                    ((List<SupportedPlugin>)x).ForEach(p =>
                    {
                        supported.Add(p);
                    });
                });
            }
            return supported;
        }

        public List<SupportedPlugin> GetDeploymentPluginsSupported()
        {
            var supported = new List<SupportedPlugin>();
            // Same flattening as GetImportPluginsSupported, but the proxy is created with new, so
            // construction errors propagate instead of becoming null.
            using (var proxy = new CatalogServiceProxy())
            {
                Data(proxy.GetDeploymentPluginsSupported()).ForEach(x =>
                {
                    ((List<SupportedPlugin>)x).ForEach(p =>
                    {
                        supported.Add(p);
                    });
                });
            }
            return supported;
        }

        public List<SupportedPlugin> GetPackageConversionPluginsSupported()
        {
            var supported = new List<SupportedPlugin>();
            // Same flattening and direct proxy construction as GetDeploymentPluginsSupported, for
            // conversion plugins.
            using (var proxy = new CatalogServiceProxy())
            {
                Data(proxy.GetPackageConversionPluginsSupported()).ForEach(x =>
                {
                    ((List<SupportedPlugin>)x).ForEach(p =>
                    {
                        supported.Add(p);
                    });
                });
            }
            return supported;
        }

        //**************************************
        /// <summary>
        /// Gets the Receipt Out of a return type
        /// </summary>
        /// <param name="instance"></param>
        /// <returns>Receipt object</returns>
        private static Receipt GetReceipt(dynamic instance)
        {
            // We need to re-create the receipt object here
            return ((List<Receipt>)DynamicConverter.Reconstitute<Receipt>(instance)).FirstOrDefault();
        }

        //**************************************
        /// <summary>
        /// Converts List<object> each of type ClientRequest
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        private static List<ClientRequest> GetClientRequests(dynamic d, bool recurse = true)
        {
            // We need to re-create the ClientRequest objects here
            var converted = DynamicConverter.Reconstitute<ClientRequest>(d);

            // Returns whenever the conversion produced items, or on the second pass. With recurse
            // true and nothing converted, it tries the host once more and converts the same packet
            // data again, without repeating the service call.
            if (converted.Count > 0 || !recurse)
                return converted;

            // The quick retry keeps this to about one extra second. Its boolean result is ignored,
            // and the second pass runs either way.
            EnsureHostProcessConnection(NUM_RETRIES_START_HOST_QUICK);
            return GetClientRequests(d, false);
        }

        #endregion Utility functions

        #region Releases/Cancel Request Methods

        //**************************************
        /// <summary>
        /// Grabs a receipt out of the ReturnPacket type
        /// </summary>
        /// <param name="oldReceipt"></param>
        /// <returns></returns>
        public static Receipt PollReceipt(Receipt oldReceipt)
        {
            // Returns null when the response has no receipts or its first item is null. A fault
            // packet is thrown as a FaultException carrying the fault's reason.
            dynamic genericResult = null;
            Receipt r = null;
            // The receipt is polled through the test-center proxy, while ReleaseRequest and
            // CancelRequest use the catalog proxy.
            using (var proxy = GetTestCenterServiceProxy())
            {
                genericResult = proxy.PollReceipt(oldReceipt);

                // The as cast gives null when the data is not a List<Receipt>. That case takes the
                // same null return as an empty list.
                List<Receipt> items = Data(genericResult) as List<Receipt>;

                // Return null if we have no items
                if (items == null || !items.Any())
                    return null;

                r = items.FirstOrDefault();

                // Return null if we don't have a receipt
                if (r == null)
                {
                    return null;
                }
            }
            return r;
        }

        /// <summary>
        /// The data of a host answer. A fault packet holds no data, only the reason under the
        /// fault key: it is thrown as a FaultException carrying that reason.
        /// </summary>
        private static List<T> Data<T>(AdminStudioServices.DataLayer.ReturnPacket<T> packet)
        {
            // Convert.ToString renders whatever header value is stored under the fault key as the
            // exception message.
            if (packet.response.HasFault)
                throw new FaultException(Convert.ToString(packet.response.headers[packet.response.GetFaultKey()]));
            return packet.response.data;
        }

        public int ResolveGroupPath(string groupPath)
        {
            int groupID;

            using (var proxy = GetCatalogServiceProxy())
            {
                dynamic genericResult = proxy.ResolveGroupPath(Connection, groupPath);
                // An empty reply makes the [0] index throw ArgumentOutOfRangeException. Otherwise
                // the first value is cast to the group id at run time.
                groupID = (int)Data(genericResult)[0];
            }

            return groupID;
        }

        //**************************************
        /// <summary>
        /// Releases a client request
        /// </summary>
        /// <param name="receipt"></param>
        /// <returns></returns>
        public static bool ReleaseRequest(Receipt receipt)
        {
            // Static, so a request can be released without an instance or connection. Only the
            // receipt is sent.
            using (var proxy = GetCatalogServiceProxy())
            {
                var r = proxy.ReleaseRequest(receipt);

                // Nothing should cause this to happen, but it could.  We should let the
                // developer know if that happens.

                if (Data(r).Count == 0)
                {
                    return false;
                }

                // A fault throws from Data before this point. Otherwise the first value is cast to
                // bool.
                return (bool)Data(r).First();
            }
        }

        //**************************************
        /// <summary>
        /// Cancels a client request
        /// </summary>
        /// <param name="receipt"></param>
        /// <returns></returns>
        public bool CancelRequest(Receipt receipt)
        {
            // Like ReleaseRequest, only the receipt is sent, although this is an instance method.
            using (var proxy = GetCatalogServiceProxy())
            {
                var r = proxy.CancelRequest(receipt);

                // Nothing should cause this to happen, but it could.  We should let the
                // developer know if that happens.

                if (Data(r).Count == 0)
                {
                    return false;
                }

                return (bool)Data(r).First();
            }
        }

        #endregion Releases/Cancel Request Methods

        #region CatalogServiceMethods

        //**************************************
        /// <summary>
        /// Determines whether or not the system connection is defined, by type form the plugin registry
        /// </summary>
        /// <returns></returns>
        public bool IsSysConnectionDefined(Guid pluginID)
        {
            // Reads the packet directly instead of through Data, so a faulted reply and an empty
            // one both give false rather than throwing.
            bool defined = false;
            using (var proxy = GetCatalogServiceProxy())
            {
                var r = proxy.IsSysConnectionDefined(Connection, pluginID);

                // Gracefully handle exceptions
                if (!r.response.HasFault)
                {
                    // Nothing should cause this to happen, but it could.  We should let the
                    // developer know if that happens.
                    if (r.response.data.Count == 0)
                        return defined;
                    else
                        // Somebody somewhere in the cs is pushing things into this list that
                        // really don't belong there.
                        defined = r.response.data.First<bool>();
                }
            }
            return defined;
        }

        //**************************************
        /// <summary>
        /// Gets the deployable attribute of a pkg element
        /// </summary>
        /// <returns>true if yes, false if no</returns>
        public bool IsPackageDeployable(IFNConnectionInfo connection, int PkgRowID)
        {
            // Uses the connection the caller passes, not this instance's Connection. A fault and
            // an empty reply both give false.
            bool deployable = false;
            using (var proxy = GetCatalogServiceProxy())
            {
                var r = proxy.IsPackageDeployable(connection, PkgRowID);

                // Gracefully handle exceptions
                if (!r.response.HasFault)
                {
                    // Nothing should cause this to happen, but it could.  We should let the
                    // developer know if that happens.
                    if (r.response.data.Count == 0)
                        return deployable;
                    else
                        // Somebody somewhere in the cs is pushing things into this list that
                        // really don't belong there.
                        deployable = r.response.data.First<bool>();
                }
            }
            return deployable;
        }

        public bool IsGroupDeployable(IFNConnectionInfo connection, int GrpRowID)
        {
            // Same handling as IsPackageDeployable, for a group row: caller's connection, and
            // false on a fault or no data.
            bool deployable = false;
            using (var proxy = GetCatalogServiceProxy())
            {
                var r = proxy.IsGroupDeployable(connection, GrpRowID);

                // Gracefully handle exceptions
                if (!r.response.HasFault)
                {
                    // Nothing should cause this to happen, but it could.  We should let the
                    // developer know if that happens.
                    if (r.response.data.Count == 0)
                        return deployable;
                    else
                        // Somebody somewhere in the cs is pushing things into this list that
                        // really don't belong there.
                        deployable = r.response.data.First<bool>();
                }
            }
            return deployable;
        }

        //**************************************
        /// <summary>
        /// Determines if the pkg has fixes
        /// </summary>
        /// <param name="PkgRowID"></param>
        /// <returns>true if yes. false if no</returns>
        public bool DoesPackageHaveFixes(IFNConnectionInfo connection, int PkgRowID)
        {
            // Caller's connection again; only a non-faulted reply with data can give true.
            bool hasFixes = false;
            using (var proxy = GetCatalogServiceProxy())
            {
                var r = proxy.DoesPackageHaveFixes(connection, PkgRowID);

                // Gracefully handle exceptions
                if (!r.response.HasFault)
                {
                    // Nothing should cause this to happen, but it could.  We should let the
                    // developer know if that happens.
                    if (r.response.data.Count == 0)
                        return hasFixes;
                    else
                        // Somebody somewhere in the cs is pushing things into this list that
                        // really don't belong there.
                        hasFixes = r.response.data.First<bool>();
                }
            }
            return hasFixes;
        }

        //**************************************
        /// <summary>
        /// Determines if there are any fixes for a given group
        /// </summary>
        /// <param name="GrpRowID"></param>
        /// <returns></returns>
        public bool DoesGroupHaveFixes(IFNConnectionInfo connection, int GrpRowID)
        {
            // Mirrors DoesPackageHaveFixes for a group row, with the same false result on a fault
            // or an empty reply.
            bool hasFixes = false;
            using (var proxy = GetCatalogServiceProxy())
            {
                var r = proxy.DoesGroupHaveFixes(connection, GrpRowID);

                // Gracefully handle exceptions
                if (!r.response.HasFault)
                {
                    // Nothing should cause this to happen, but it could.  We should let the
                    // developer know if that happens.
                    if (r.response.data.Count == 0)
                        return hasFixes;
                    else
                        // Somebody somewhere in the cs is pushing things into this list that
                        // really don't belong there.
                        hasFixes = r.response.data.First<bool>();
                }
            }
            return hasFixes;
        }

        /// <summary>
        /// Sets up repository to watch auto import drop folder for future conversion
        /// </summary>
        /// <returns></returns>
        public bool WatchAutoImportPath()
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // Returns true for any non-empty reply, whatever its values. An empty reply gives
                // false, and a fault throws from Data.
                var r = proxy.WatchAutoImportPath(Connection);

                if (Data(r).Count == 0)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Query the auto import state setting
        /// </summary>
        /// <returns></returns>
        public bool QueryAutoImportState()
        {
            dynamic queryResult;
            using (var proxy = GetCatalogServiceProxy())
            {
                // The packet is kept in a local, so its data can still be read after the proxy is
                // disposed. The first value is then tested as a bool at run time through dynamic.
                queryResult = proxy.QueryAutoImportState(Connection);

                if (Data(queryResult).Count == 0)
                    return false;
            }
            if (Data(queryResult)[0])
                return true;

            return false;
        }

        /// <summary>
        /// Do an actionN on auto import drop folder for future conversion
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public bool ManageAutoImportWatcher(AutoImportActions action = AutoImportActions.Start)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // The action defaults to Start. As with WatchAutoImportPath, success means only
                // that the reply carried data.
                var r = proxy.ManageAutoImportWatcher(Connection, action);

                if (Data(r).Count == 0)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Sets up repository to stop watching auto import drop folder for future conversion
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public bool StopWatchingAutoImportPath(AutoImportActions action = AutoImportActions.Stop)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // The action defaults to Stop. True again only reflects a non-empty reply.
                var r = proxy.StopWatchingAutoImportPath(Connection, action);

                if (Data(r).Count == 0)
                    return false;
                else
                    return true;
            }
        }

        //**************************************
        public bool AdjustPackageDataForNewVersion(int NewPackageId, int ExistingPackageId)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // Returns the proxy's bool directly, with no packet and no fault unwrapping.
                return proxy.AdjustPackageDataForNewVersion(Connection, NewPackageId, ExistingPackageId);
            }
        }

        //**************************************
        /// <summary>
        /// This method is used to return a collection of "ApplicationDeploymentInfo" objects generically
        /// so that they can be read by the UI even though they don't know the AdminStudio types.
        /// </summary>
        /// <returns></returns>
        public List<ApplicationDeploymentInfo> GetApplicationDeploymentInfo(string connectionName)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // The service objects are rebuilt as ApplicationDeploymentInfo by DynamicConverter
                // and copied into a new list.
                return DynamicConverter.Reconstitute<ApplicationDeploymentInfo>(Data(proxy.GetApplicationDeploymentInfo(Connection, connectionName))).ToList();
            }
        }

        public bool GetShouldRunAceBestPractices(int packageId)
        {
            using (var proxy = GetTestCenterServiceProxy())
            {
                var options = Options;

                // The package id is set on the registry options before the query, so the answer is
                // for this package under the current settings.
                options.PackageID = packageId;
                // First throws on an empty reply rather than defaulting to false.
                return Data(proxy.GetShouldRunAceBestPractices(Connection, options)).First();
            }
        }

        public List<ClientRequest> ValidateSupportFiles(string importPackage, IEnumerable<string> supportFiles)
        {
            var values = new Hashtable();

            // Support files are joined with ';' into one metadata value. The item carries no group
            // path.
            if (supportFiles != null && supportFiles.Any())
                values["SupportFiles"] = string.Join(";", supportFiles);

            var importItem = new PluginInfo.ImportItem
            {
                Path = importPackage,
                Metadata = values
            };

            var results = new List<ClientRequest>();
            using (var proxy = GetCatalogServiceProxy())
            {
                // Only the first returned item is cast to ClientRequest and kept, so the result
                // holds one request. An empty reply throws from First.
                var cr = proxy.ValidateSupportFiles(Connection, new List<PluginInfo.IImportItem> { importItem });

                // Return the request ID to the UI
                results.Add((ClientRequest)Data(cr).First());
            }
            return results;
        }

        #endregion CatalogServices

        #region DeploymentService methods

        public List<ClientRequest> DoSyncToAppPortal(string connectionName)
        {
            var results = new List<ClientRequest>();
            var o = new DeploymentData
            {
                ConnectionName = connectionName
            };

            using (var proxy = GetCatalogServiceProxy())
            {
                // recurse takes its default of true, so an empty conversion triggers one quick
                // host reconnection before the second pass.
                results = GetClientRequests(Data(proxy.SyncToAppPortal(Connection, o)));
            }

            return results;
        }

        #endregion

        #region TestService methods

        public List<ASCMMobileOperatingSystem> GetMobileOperatingSystems(int id)
        {
            using (var proxy = GetTestCenterServiceProxy())
            {
                // These mobile lookups use the test-center proxy and copy the unwrapped data into
                // a new list with ToList.
                return Data(proxy.GetMobileOperatingSystems(Connection, id)).ToList();
            }
        }

        public List<ASCMMobileEnterprisePolicy> GetMobileEnterprisePolicies(int id)
        {
            using (var proxy = GetTestCenterServiceProxy())
            {
                return Data(proxy.GetMobileEnterprisePolicies(Connection, id)).ToList();
            }
        }

        public List<ASCMMobileDevice> GetMobileDevices(int id)
        {
            using (var proxy = GetTestCenterServiceProxy())
            {
                return Data(proxy.GetMobileDevices(Connection, id)).ToList();
            }
        }

        public List<ASCMMobileTestCategory> GetMobileTestCategories()
        {
            using (var proxy = GetTestCenterServiceProxy())
            {
                return Data(proxy.GetMobileTestCategories(Connection)).ToList();
            }
        }

        public List<ASMobileTestDisconnected> GetMobileTestsByParentCategoryID(int parentCategoryID)
        {
            using (var proxy = GetTestCenterServiceProxy())
            {
                return Data(proxy.GetMobileTestsByParentCategoryID(Connection, parentCategoryID)).ToList();
            }
        }

        #endregion

        #region Compliance

        public Compliance Compliance
        {
            get
            {
                // Created on first access with a fresh Connection and reused for later reads on
                // the same instance.
                if (_compliance == null)
                    _compliance = new Compliance(Connection);

                return _compliance;
            }
        }

        #endregion

        #region Catalog Methods For Repository

        public List<ASCMPackageDisconnected> GetSnapshots()
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // Snapshot data comes from the catalog proxy and is returned as the packet's own
                // list.
                return Data(proxy.GetSnapshots(Connection));
            }
        }

        public List<ASTestDisconnected> GetSnapshotTests(int pkgID)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                return Data(proxy.GetSnapshotTests(Connection, pkgID));
            }
        }

        public int CheckInRepository(int pkgID)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // First<int> throws on an empty reply instead of returning a default id.
                return Data(proxy.RepositoryCheckIn(Connection, pkgID)).First<int>();
            }
        }

        public int CheckOutRepository(int pkgID, string productName, string username)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // The product name and user name are passed along with the package id, and
                // First<int> throws on an empty reply.
                return Data(proxy.RepositoryCheckOut(Connection, pkgID, productName, username)).First<int>();
            }
        }

        public long UndoCheckOutRepository(int pkgID, string productName, bool deleteLocal)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // The result is a long, unlike the int from check-in and check-out. deleteLocal is
                // passed through to the service.
                return Data(proxy.RepositoryUndoCheckOut(Connection, pkgID, deleteLocal)).First<long>();
            }
        }

        #endregion Catalog Methods For Repository

        #region Plugin and Package Property Methods

        public string GetCustomView(string PluginID)
        {
            string view;
            using (var proxy = GetCatalogServiceProxy())
            {
                // First<string> throws InvalidOperationException when the service returns no view.
                view = Data(proxy.GetCustomViewer(Connection, PluginID)).First<string>();
            }
            return view;
        }

        public List<IClientRequest> GetPluginOptionsView(string PluginID)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                return Data(proxy.GetPluginOptionsViewer(Connection, PluginID));
            }
        }

        public List<IClientRequest> DoConvertPackage(SharedClasses.DeploymentTypeConversionRequest options)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                return Data(proxy.DeploymentTypeConversion(Connection, options));
            }
        }

        public List<SupportedPlugin> GetSupportedPluginsByType(IEnumerable<string> supportedTypes)
        {
            var supported = new List<SupportedPlugin>();
            using (var proxy = GetCatalogServiceProxy())
            {
                // Same flattening as the other plugin lists, with the wanted types sent without a
                // connection.
                Data(proxy.GetSupportedPluginsByType(supportedTypes)).ForEach(x =>
                {
                    ((List<SupportedPlugin>)x).ForEach(p =>
                    {
                        supported.Add(p);
                    });
                });
            }
            return supported;
        }

        public List<IClientRequest> GetTestPluginInformation(string testId)
        {
            using (var proxy = GetTestCenterServiceProxy())
            {
                var r = proxy.GetTestPluginInformation(Connection, testId);
                // Null, not an empty list, is returned when the packet is null or carries no data.
                // A fault still throws from Data.
                if (r != null && Data(r).Count > 0)
                    return Data(r);
            }
            return null;
        }

        public bool SetExtendedAttribute(int packageId, string attributeName, string attributeValue)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                return Data(proxy.SetExtendedAttribute(Connection, packageId, attributeName, attributeValue)).First<bool>();
            }
        }

        public List<IClientRequest> GetDeploymentCustomData(IDeploymentData data, Dictionary<string, string> customData)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                var r = proxy.GetDeploymentCustomData(Connection, data, customData);
                // Same null-on-empty rule as GetTestPluginInformation, with the custom data passed
                // through unchanged.
                if (r != null && Data(r).Count > 0)
                    return Data(r);
            }
            return null;
        }

        public string GetDistributionProperty(string distributionName, int packageId, string propertyName)
        {
            string value;
            using (var proxy = GetCatalogServiceProxy())
            {
                // First<string> throws on an empty reply, so a missing property is reported as an
                // exception.
                value = Data(proxy.GetDistributionProperty(Connection, distributionName, packageId, propertyName)).First<string>();
            }
            return value;
        }

        public bool SetDistributionProperty(string distributionName, int packageId, string propertyName, string propertyValue)
        {
            bool result;
            using (var proxy = GetCatalogServiceProxy())
            {
                // First<bool> throws on an empty reply rather than reporting false.
                result = Data(proxy.SetDistributionProperty(Connection, distributionName, packageId, propertyName, propertyValue)).First<bool>();
            }
            return result;
        }

        public bool CreateSoftwareTag(int packageId)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                var data = Data(proxy.CreateSoftwareTag(Connection, packageId));
                // HasElement guards First, so an empty reply gives false instead of an exception.
                if (ExtensionMethods.HasElement(data))
                    return data.First<bool>();
            }
            return false;
        }

        public bool SetSoftwareTagProperties(int packageId, Dictionary<string, object> parameters)
        {
            using (var proxy = GetCatalogServiceProxy())
            {
                // A key whose value is null maps to null, and any other value to its string form.
                // A key missing from parameters makes the dictionary indexer throw
                // KeyNotFoundException.
                Func<string, string> getValue = key => parameters[key] != null ? Convert.ToString(parameters[key]) : null;

                // RequireSoftwareEntitlement must be present. Convert.ToInt32 turns a null value
                // into 0, and a value such as "1" or true into 1.
                var tagData = new SoftwareTagData
                {
                    PackageId = packageId,
                    RequireSoftwareEntitlement = Convert.ToInt32(parameters["RequireSoftwareEntitlement"]),
                    SoftwareCreatorRegId = getValue("SoftwareCreatorRegId"),
                    TagCreatorRegId = getValue("TagCreatorRegId"),
                    TagCreatorName = getValue("TagCreatorName"),
                    SoftwareLicensorRegId = getValue("SoftwareLicensorRegId"),
                    SoftwareCreatorName = getValue("SoftwareCreatorName"),
                    SoftwareLicensorName = getValue("SoftwareLicensorName")
                };

                var data = Data(proxy.SetSoftwareTagProperties(Connection, tagData));
                // Same guard as CreateSoftwareTag: false when the reply carries no value.
                if (ExtensionMethods.HasElement(data))
                    return data.First<bool>();
            }
            return false;
        }

        #endregion Plugin and Package Property Methods
    }
}
