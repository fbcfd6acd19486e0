using System;
using System.Linq;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;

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
    /// Reads and publishes SCCM applications through the site's SMS provider (namespace
    /// root\SMS\site_&lt;code&gt;, reached with the SDK's provider client): the application
    /// definition is the SDMPackageXML of an SMS_Application, addressed by its model name
    /// "ScopeId_&lt;site id&gt;/&lt;logical name&gt;".
    /// </summary>
    public class SCCMExtension
    {
        /// <summary>SMS_ObjectContainerNode object type of application folders.</summary>
        public const int ApplicationObjectType = 6000;

        private readonly SccmExtensionBase _base;

        public SCCMExtension(SccmExtensionBase extensionBase)
        {
            _base = extensionBase;
        }

        /// <summary>The connection to the site's SMS provider, once Connect succeeded.</summary>
        public WqlConnectionManager Connection { get; private set; }

        /// <summary>Why the last Connect failed.</summary>
        public string ConnectionError { get; private set; }

        /// <summary>
        /// Connects to the SMS provider; false when the site cannot be reached (ConnectionError
        /// says why).
        /// </summary>
        public bool Connect()
        {
            try
            {
                var connection = new WqlConnectionManager(new SmsNamedValuesDictionary());
                if (!connection.Connect(string.Format(@"\\{0}\root\SMS\site_{1}", _base.Server, _base.SiteCode), _base.UserName, _base.Password))
                {
                    return false;
                }
                Connection = connection;
                return true;
            }
            catch (Exception ex)
            {
                ConnectionError = ex.Message;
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
                string siteId = Connection.ExecuteMethod("SMS_Identification", "GetSiteID", null)["SiteID"].StringValue;
                return string.IsNullOrEmpty(siteId) ? string.Empty : siteId.Trim('{', '}');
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
                IResultObject application = FindLatest("SMS_Application", applicationId, scopeId);
                if (application == null)
                {
                    return string.Empty;
                }
                // SDMPackageXML is a lazy property: it is filled only by a direct Get.
                application.Get();
                modelName = application["ModelName"].StringValue ?? string.Empty;
                return application["SDMPackageXML"].StringValue ?? string.Empty;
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
                IResultObject application = Connection.CreateInstance("SMS_Application");
                application["SDMPackageXML"].StringValue = xml;
                application.Put();

                if (folderId > 0)
                {
                    IResultObject item = Connection.CreateInstance("SMS_ObjectContainerItem");
                    item["ContainerNodeID"].IntegerValue = folderId;
                    item["InstanceKey"].StringValue = modelName;
                    item["ObjectType"].IntegerValue = ApplicationObjectType;
                    item.Put();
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
                IResultObject application = Query(string.Format("SELECT * FROM SMS_Application WHERE IsLatest = 1 AND ModelName = '{0}'", Escape(modelName))).FirstOrDefault();
                if (application == null)
                {
                    return false;
                }
                application.Get();
                application["SDMPackageXML"].StringValue = xml;
                application.Put();
                return true;
            }
            catch (Exception ex)
            {
                AdminStudio.Logger.Logging.logger.Error("Unable to republish the application: " + ex.Message);
                return false;
            }
        }

        public IResultObject FindLatest(string wmiClass, string nameOrId, string scopeId)
        {
            string query = string.Format("SELECT * FROM {0} WHERE IsLatest = 1 AND (ModelName = '{1}/{2}' OR LocalizedDisplayName = '{2}')",
                wmiClass, Escape(scopeId), Escape(nameOrId));
            return Query(query).FirstOrDefault();
        }

        public IResultObject[] Query(string wql)
        {
            return Connection.QueryProcessor.ExecuteQuery(wql).ToArray();
        }

        /// <summary>Doubles backslashes and escapes single quotes for a WQL string literal.</summary>
        public static string Escape(string value)
        {
            return (value ?? string.Empty).Replace(@"\", @"\\").Replace("'", @"\'");
        }
    }
}
