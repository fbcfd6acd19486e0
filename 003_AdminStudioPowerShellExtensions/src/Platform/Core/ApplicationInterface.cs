using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.SCCM.Model;
using AdminStudio.Services.Client;
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace AdminStudio.Platform.Core
{
    /// <summary>
    /// The in-process catalog calls of the cmdlets. Each call goes to what the tree already has:
    /// the catalog data layer (CatalogDataLayer) and the catalog model it works on, or the
    /// framework client (ApplicationFrameworkInterface) where the host holds the answer.
    /// String results use the text "Null" for "no value", which the cmdlets print as an empty
    /// string; lists are given as JSON. Calls for which the tree has no implementation throw
    /// NotSupportedException naming what is missing.
    /// </summary>
    public class ApplicationInterface
    {
        private const string NullValue = "Null";
        private const string PackageFeedOptionsClass = "PackageFeedOptions";
        private const string PackageFeedDownloadPathOption = "PackageFeedDownloadPath";

        private readonly string _connectionString;

        /// <param name="connectionString">Catalog connection string without the provider prefix.</param>
        public ApplicationInterface(string connectionString)
        {
            _connectionString = connectionString;
        }

        private CatalogDataLayer DataLayer
        {
            get { return new CatalogDataLayer(new FNConnectionInfo(_connectionString)); }
        }

        #region Plugins and options

        /// <summary>
        /// The import, deployment and conversion plugins the host has loaded.
        /// </summary>
        public List<SupportedPlugin> GetPlugins()
        {
            var client = new ApplicationFrameworkInterface(_connectionString);
            return client.GetImportPluginsSupported()
                .Concat(client.GetDeploymentPluginsSupported())
                .Concat(client.GetPackageConversionPluginsSupported())
                .ToList();
        }

        /// <summary>
        /// The value of one catalog option of the option class the type names, or "Null".
        /// </summary>
        public string GetASOptionsProperty(OptionType optionType, string propertyName)
        {
            string value = GetOption(optionType.GetEnumDescription(), propertyName);
            return value ?? NullValue;
        }

        /// <summary>
        /// Writes one catalog option of the option class the type names, adding it when missing.
        /// </summary>
        public bool SetASOptionsProperty(OptionType optionType, string propertyName, string propertyValue)
        {
            string className = optionType.GetEnumDescription();
            return ((IASDataLayer)DataLayer).ExecuteInTransaction(session =>
            {
                ASOptions option = session.FindObject<ASOptions>(new BinaryOperator("ClassName", className) & new BinaryOperator("PropertyName", propertyName));
                if (option == null)
                {
                    option = new ASOptions(session) { ClassName = className, PropertyName = propertyName };
                }
                option.PropertyValue = propertyValue;
                option.Save();
                return true;
            });
        }

        /// <summary>
        /// Every catalog option by property name (the first row wins when two classes share a
        /// name).
        /// </summary>
        public Dictionary<string, string> GetASOptionsEntries()
        {
            var entries = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            ((IASDataLayer)DataLayer).Execute(session =>
            {
                foreach (ASOptions option in new XPCollection<ASOptions>(session))
                {
                    if (option.PropertyName != null && !entries.ContainsKey(option.PropertyName))
                    {
                        entries.Add(option.PropertyName, option.PropertyValue);
                    }
                }
                return true;
            });
            return entries;
        }

        /// <summary>
        /// The options stored for one plugin (its plugin id, a GUID) as JSON, or "Null".
        /// </summary>
        public string ASGetPluginOptions(string pluginId)
        {
            int pluginRowId = GetPluginRowId(pluginId);
            var options = new List<Dictionary<string, string>>();
            ((IASDataLayer)DataLayer).Execute(session =>
            {
                foreach (ASPluginProperties property in new XPCollection<ASPluginProperties>(session, new BinaryOperator("PluginRowID", pluginRowId)))
                {
                    options.Add(new Dictionary<string, string> { { "Category", property.Category }, { "Property", property.Property }, { "Value", property.Value } });
                }
                return true;
            });
            return options.Any() ? JsonConverter.Serialize(options) : NullValue;
        }

        /// <summary>
        /// Sets the value of an option the plugin already has; gives "True", or "Null" when the
        /// plugin has no option of that name.
        /// </summary>
        public string ASSetPluginOptions(string pluginId, string property, string value)
        {
            int pluginRowId = GetPluginRowId(pluginId);
            bool updated = ((IASDataLayer)DataLayer).ExecuteInTransaction(session =>
            {
                ASPluginProperties option = session.FindObject<ASPluginProperties>(new BinaryOperator("PluginRowID", pluginRowId) & new BinaryOperator("Property", property));
                if (option == null)
                {
                    return false;
                }
                option.Value = value;
                option.Save();
                return true;
            });
            return updated ? bool.TrueString : NullValue;
        }

        #endregion

        #region Catalog lists

        public string GetKeywords()
        {
            return ToJsonOrNull(DataLayer.GetKeywords());
        }

        /// <summary>
        /// Adds each keyword of a comma- or semicolon-separated list; true when every one was
        /// added.
        /// </summary>
        public bool AddKeywords(string keywords)
        {
            CatalogDataLayer dataLayer = DataLayer;
            bool allAdded = true;
            foreach (string keyword in (keywords ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(k => k.Trim()).Where(k => k.Length > 0))
            {
                allAdded &= dataLayer.CreateKeyword(keyword);
            }
            return allAdded;
        }

        public string GetTemplates()
        {
            return ToJsonOrNull(DataLayer.GetTemplates());
        }

        public string GetCategories()
        {
            return ToJsonOrNull(DataLayer.GetCategories());
        }

        /// <summary>
        /// The package-feed entries whose product name and vendor contain the given texts.
        /// </summary>
        public List<ASPackageFeedViewModel> GetPackageFeedData(FilterCriteria productNameCriteria, FilterCriteria vendorCriteria)
        {
            CriteriaOperator criteria = PackageFeedSearchCriteriaBuilder.Build(new[] { productNameCriteria, vendorCriteria });
            var result = new List<ASPackageFeedViewModel>();
            ((IASDataLayer)DataLayer).Execute(session =>
            {
                result.AddRange(PackageFeedApplicationData.ToPackageFeedViewModel(new XPCollection<ASPackageFeed>(session, criteria)));
                return true;
            });
            return result;
        }

        /// <summary>
        /// The folder a package-feed download goes to: the catalog's package-feed download path
        /// with the feed id as subfolder; empty, and logged, when the catalog has no such path.
        /// </summary>
        public static string GetPackageFeedDownloadPath(string connectionString, long packageFeedId)
        {
            string downloadPath = new ApplicationInterface(connectionString).GetOption(PackageFeedOptionsClass, PackageFeedDownloadPathOption);
            if (string.IsNullOrEmpty(downloadPath))
            {
                AdminStudio.Logger.Logging.logger.Error("The package feed download path is not set in the catalog options.");
                return string.Empty;
            }
            return Path.Combine(downloadPath, packageFeedId.ToString());
        }

        #endregion

        #region Packages

        public string GetProperty(int packageId, string propertyName)
        {
            string value = DataLayer.GetProperty(packageId, propertyName);
            return value ?? NullValue;
        }

        public bool SetProperty(int packageId, string propertyName, string propertyValue)
        {
            return DataLayer.SetProperty(packageId, propertyName, propertyValue);
        }

        public bool SetExtendedAttribute(int packageId, string attributeName, string attributeValue)
        {
            var connection = new FNConnectionInfo(_connectionString);
            return new CatalogDataLayer(connection).SetExtendedAttribute(connection, packageId, attributeName, attributeValue);
        }

        /// <summary>
        /// The package's file extension from the description of its package type (".msi", ".exe",
        /// ...); empty when the package is not in the catalog.
        /// </summary>
        public string GetPackageExtension(int packageId)
        {
            ASCMPackage package = DataLayer.GetASCMPackageByID(packageId);
            if (package == null)
            {
                return string.Empty;
            }
            return string.Format(".{0}", package.Flags.GetEnumDescription());
        }

        /// <summary>
        /// Wrapping takes MSI and EXE packages of the catalog (as wrap-on-import does).
        /// </summary>
        public bool CanPackageBeWrapped(int packageId, out string message)
        {
            ASCMPackage package = DataLayer.GetASCMPackageByID(packageId);
            if (package == null)
            {
                message = string.Format("Package with RowID[{0}] not found.", packageId);
                return false;
            }
            if (package.Flags != PackageType.eptMSI && package.Flags != PackageType.eptEXE)
            {
                message = string.Format("Package with RowID[{0}] cannot be wrapped: only MSI and EXE packages can be wrapped.", packageId);
                return false;
            }
            message = string.Empty;
            return true;
        }

        /// <summary>
        /// The child packages of a suite package as JSON, or "Null".
        /// </summary>
        public string GetBundledPackages(int packageId)
        {
            return ToJsonOrNull(DataLayer.GetChildPackages(packageId));
        }

        /// <summary>
        /// The Java summary rows of the package as JSON, or "Null".
        /// </summary>
        public string GetPackageJavaSummary(int packageId)
        {
            var summaries = new List<Dictionary<string, object>>();
            ((IASDataLayer)DataLayer).Execute(session =>
            {
                foreach (ASCMPackageJavaSummary summary in new XPCollection<ASCMPackageJavaSummary>(session, new BinaryOperator("PkgRowID_", packageId)))
                {
                    summaries.Add(new Dictionary<string, object>
                    {
                        { "InstallsJava", summary.InstallsJava },
                        { "InstallerVersions", summary.InstallerVersions },
                        { "RequiresJava", summary.RequiresJava },
                        { "VersionsRequired", summary.VersionsRequired },
                        { "JNLPCount", summary.JNLPCount },
                        { "JARCount", summary.JARCount },
                        { "HTMCount", summary.HTMCount },
                        { "ClassCount", summary.ClassCount },
                        { "AppletTagCount", summary.AppletTagCount },
                        { "EmbedTagCount", summary.EmbedTagCount },
                        { "ObjectTagCount", summary.ObjectTagCount }
                    });
                }
                return true;
            });
            return summaries.Any() ? JsonConverter.Serialize(summaries) : NullValue;
        }

        /// <summary>
        /// Where the package was published (deployment id, publish date) as JSON, or "Null".
        /// </summary>
        public string GetSCCMDeploymentStatus(int packageId)
        {
            var deployments = new List<Dictionary<string, object>>();
            ((IASDataLayer)DataLayer).Execute(session =>
            {
                foreach (ASCMPackageDeployment deployment in new XPCollection<ASCMPackageDeployment>(session, new BinaryOperator("Package", packageId)))
                {
                    deployments.Add(new Dictionary<string, object> { { "DeploymentID", deployment.DeploymentID }, { "PublishDate", deployment.PublishDate } });
                }
                return true;
            });
            return deployments.Any() ? JsonConverter.Serialize(deployments) : NullValue;
        }

        #endregion

        #region Distribution connections

        /// <summary>
        /// The stored distribution connection of that name, or null.
        /// </summary>
        public SysConnectionInfo GetConnectionInfoFromConnectionName(string connectionName)
        {
            return DataLayer.GetDistributionCredentials(connectionName);
        }

        /// <summary>
        /// The gateway connection (server and user of the stored gateway credentials) as JSON,
        /// or "Null".
        /// </summary>
        public string GetFSGConnection()
        {
            SysConnectionInfo gateway = DataLayer.GetWelrotecServiceGatewayCredentials();
            if (gateway == null)
            {
                return NullValue;
            }
            return JsonConverter.Serialize(new Dictionary<string, string> { { "Server", gateway.Server }, { "Username", gateway.Username } });
        }

        public string SetFSGConnection(string gatewayHostName, string accessToken, string fnmsUrl)
        {
            throw Missing("Storing the gateway connection");
        }

        #endregion

        #region Application model, conditions and suppressions (no implementation in the tree)

        public string GetAppModelData(string type, int packageId)
        {
            throw Missing("Reading application model data");
        }

        public string SetAppModelData(int packageId, string type, string xmlPath)
        {
            throw Missing("Writing application model data");
        }

        public string RemoveAppModelData(string type, int packageId, int id)
        {
            throw Missing("Removing application model data");
        }

        public string GetReferences(int packageId, string relationType)
        {
            throw Missing("Reading package references");
        }

        public string GetPkgInstallerSettings(int packageId)
        {
            throw Missing("Reading .pkg installer choices");
        }

        public string SetPkgInstallerSettings(int packageId, string xmlPath)
        {
            throw Missing("Writing .pkg installer choices");
        }

        public string SetGlobalCondition(string xmlPath)
        {
            throw Missing("Adding a global condition");
        }

        public string GetGlobalCondition()
        {
            throw Missing("Reading global conditions");
        }

        public string RemoveGlobalCondition(int globalConditionId)
        {
            throw Missing("Removing a global condition");
        }

        public string SetAppVServerEnvironment(string xmlPath)
        {
            throw Missing("Setting App-V server environments");
        }

        public string SetASTestSuppression(int packageId, string level, string rules, string categoryName)
        {
            throw Missing("Suppressing test rules");
        }

        #endregion

        #region Helpers

        private string GetOption(string className, string propertyName)
        {
            string value = null;
            ((IASDataLayer)DataLayer).Execute(session =>
            {
                value = new ASOptionsCollection(new XPCollection<ASOptions>(session, new BinaryOperator("ClassName", className)))[className, propertyName];
                return true;
            });
            return value;
        }

        private int GetPluginRowId(string pluginId)
        {
            Guid pluginGuid;
            if (!Guid.TryParse(pluginId, out pluginGuid))
            {
                throw new ArgumentException(string.Format("'{0}' is not a plugin id.", pluginId), nameof(pluginId));
            }
            return DataLayer.GetPluginRowIdByPluginId(pluginGuid);
        }

        private static string ToJsonOrNull<T>(IEnumerable<T> items)
        {
            List<T> list = items?.ToList();
            return list != null && list.Any() ? JsonConverter.Serialize(list) : NullValue;
        }

        private static NotSupportedException Missing(string what)
        {
            return new NotSupportedException(what + " is not implemented anywhere in this build (no catalog service for it exists in the tree).");
        }

        #endregion
    }
}
