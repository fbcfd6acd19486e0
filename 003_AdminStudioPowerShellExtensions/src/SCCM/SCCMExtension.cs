using System;
using System.Linq;
using System.Management;

using PluginInfo;

namespace AdminStudio.SCCM.Extension
{
    /// <summary>
    /// Where and as whom the SCCM site's SMS provider is reached: the server, the site code and the
    /// account of a stored distribution connection.
    /// </summary>
    public class SccmExtensionBase
    {
        public SccmExtensionBase(string server, string siteCode, string userName, string password)
        {
            Server = server;
            SiteCode = siteCode;
            UserName = userName;
            Password = password;
        }

        public string Server { get; private set; }
        public string SiteCode { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
    }

    /// <summary>
    /// Reads and publishes SCCM applications through the site's SMS provider (WMI namespace
    /// root\SMS\site_&lt;code&gt;): the application definition is the SDMPackageXML of an
    /// SMS_Application, addressed by its model name "ScopeId_&lt;site id&gt;/&lt;name&gt;".
    /// </summary>
    public class SCCMExtension
    {
        /// <summary>SMS_ObjectContainerNode object type of application folders.</summary>
        internal const int ApplicationObjectType = 6000;

        private readonly SccmExtensionBase _base;

        public SCCMExtension(SccmExtensionBase extensionBase)
        {
            _base = extensionBase;
        }

        internal ManagementScope Scope { get; private set; }

        /// <summary>
        /// Connects to the SMS provider; false when the site cannot be reached (including where WMI
        /// is not available).
        /// </summary>
        public bool Connect()
        {
            try
            {
                var options = new ConnectionOptions();
                if (!string.IsNullOrEmpty(_base.UserName))
                {
                    options.Username = _base.UserName;
                    options.Password = _base.Password;
                }

                var scope = new ManagementScope(string.Format(@"\\{0}\root\SMS\site_{1}", _base.Server, _base.SiteCode), options);
                scope.Connect();
                Scope = scope;
                return scope.IsConnected;
            }
            catch (Exception ex)
            {
                AdminStudio.Logger.Logging.logger.Error(string.Format("Unable to connect to the SMS provider on {0}: {1}", _base.Server, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// The site's id without braces, as used in "ScopeId_" model names; empty on failure.
        /// </summary>
        public string GetSCCMScopeID()
        {
            try
            {
                using (var identification = new ManagementClass(Scope, new ManagementPath("SMS_Identification"), null))
                {
                    ManagementBaseObject result = identification.InvokeMethod("GetSiteID", null, null);
                    string siteId = result?["SiteID"] as string;
                    return string.IsNullOrEmpty(siteId) ? string.Empty : siteId.Trim('{', '}');
                }
            }
            catch (Exception ex)
            {
                AdminStudio.Logger.Logging.logger.Error("Unable to read the SCCM site id: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// The SDMPackageXML of the latest revision of the application whose model name is
        /// "scopeId/applicationId" or whose display name is applicationId; empty when none.
        /// modelName receives the application's model name.
        /// </summary>
        /// <param name="forRepublish">True when the caller will republish over the application;
        /// the same revision (the latest) is read either way.</param>
        public string GetApplicationXML(string applicationId, string scopeId, bool forRepublish, out string modelName)
        {
            modelName = string.Empty;
            try
            {
                using (ManagementObject application = FindLatest("SMS_Application", applicationId, scopeId))
                {
                    if (application == null)
                    {
                        return string.Empty;
                    }
                    // SDMPackageXML is a lazy property: it is filled only by a direct Get.
                    application.Get();
                    modelName = application["ModelName"] as string ?? string.Empty;
                    return application["SDMPackageXML"] as string ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                AdminStudio.Logger.Logging.logger.Error("Unable to read the application XML: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Creates an application from its SDMPackageXML and files it in the folder (0 = root).
        /// </summary>
        public bool PublishApplication(string xml, int folderId, string modelName)
        {
            try
            {
                using (var applicationClass = new ManagementClass(Scope, new ManagementPath("SMS_Application"), null))
                using (ManagementObject application = applicationClass.CreateInstance())
                {
                    application["SDMPackageXML"] = xml;
                    application.Put();
                }

                if (folderId > 0)
                {
                    using (var itemClass = new ManagementClass(Scope, new ManagementPath("SMS_ObjectContainerItem"), null))
                    using (ManagementObject item = itemClass.CreateInstance())
                    {
                        item["ContainerNodeID"] = folderId;
                        item["InstanceKey"] = modelName;
                        item["ObjectType"] = ApplicationObjectType;
                        item.Put();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                AdminStudio.Logger.Logging.logger.Error("Unable to publish the application: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Replaces the definition of the application with the given model name.
        /// </summary>
        public bool RePublishApplication(string xml, string modelName)
        {
            try
            {
                using (ManagementObject application = Query(string.Format("SELECT * FROM SMS_Application WHERE IsLatest = 1 AND ModelName = '{0}'", Escape(modelName))).FirstOrDefault())
                {
                    if (application == null)
                    {
                        return false;
                    }
                    application.Get();
                    application["SDMPackageXML"] = xml;
                    application.Put();
                    return true;
                }
            }
            catch (Exception ex)
            {
                AdminStudio.Logger.Logging.logger.Error("Unable to republish the application: " + ex.Message);
                return false;
            }
        }

        internal ManagementObject FindLatest(string wmiClass, string nameOrId, string scopeId)
        {
            string query = string.Format("SELECT * FROM {0} WHERE IsLatest = 1 AND (ModelName = '{1}/{2}' OR LocalizedDisplayName = '{2}')",
                wmiClass, Escape(scopeId), Escape(nameOrId));
            return Query(query).FirstOrDefault();
        }

        internal ManagementObject[] Query(string wql)
        {
            using (var searcher = new ManagementObjectSearcher(Scope, new ObjectQuery(wql)))
            using (ManagementObjectCollection results = searcher.Get())
            {
                return results.Cast<ManagementObject>().ToArray();
            }
        }

        /// <summary>Doubles backslashes and escapes single quotes for a WQL string literal.</summary>
        internal static string Escape(string value)
        {
            return (value ?? string.Empty).Replace(@"\", @"\\").Replace("'", @"\'");
        }
    }
}
