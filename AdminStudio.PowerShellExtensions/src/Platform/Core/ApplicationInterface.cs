using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;

using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.SCCM.Model;
using AdminStudio.Services.Client;
using AdminStudio.TestCenter;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace AdminStudio.Platform.Core
{
    /// <summary>
    /// The in-process catalog calls of the cmdlets. Each call goes to what the tree already has:
    /// the catalog data layer (CatalogDataLayer) and the catalog model it works on, or the
    /// framework client (ApplicationFrameworkInterface) where the host holds the answer.
    /// String results use the text "Null" for "no value", which the cmdlets print as an empty
    /// string (the lists that Get-ASKeywords, Get-ASPackageJavaSummary and the App Portal
    /// cmdlets print as they are give the empty string itself); lists are given as JSON, and
    /// the application model data, installer choices and global conditions as the XML that
    /// their Set calls read. Changes give "True", or the text saying what was wrong.
    /// </summary>
    public class ApplicationInterface
    {
        private const string NullValue = "Null";
        private const string PackageFeedOptionsClass = "PackageFeedOptions";
        private const string PackageFeedDownloadPathOption = "PackageFeedDownloadPath";
        private const string DetectionMethodType = "DetectionMethod";
        private const string SupercedenceType = "Supercedence";
        private const string DependencyType = "Dependency";
        private const string ReturnCodeType = "ReturnCode";
        private const string RequirementType = "Requirement";
        // The catalog template class of each kind of setting a global condition holds.
        private static readonly Dictionary<Type, Type> SettingTemplateTypes = new Dictionary<Type, Type>
        {
            { typeof(FileRequirementTemplate), typeof(ASCMFileRequirementTemplate) },
            { typeof(IISRequirementTemplate), typeof(ASCMIISRequirementTemplate) },
            { typeof(RegistryKeyRequirementTemplate), typeof(ASCMRegistryRequirementTemplate) },
            { typeof(RegistryValueRequirementTemplate), typeof(ASCMRegistryRequirementTemplate) },
            { typeof(ScriptRequirementTemplate), typeof(ASCMScriptRequirementTemplate) },
            { typeof(SqlRequirementTemplate), typeof(ASCMSqlRequirementTemplate) },
            { typeof(WQLRequirementTemplate), typeof(ASCMWQLRequirementTemplate) },
            { typeof(XPathRequirementTemplate), typeof(ASCMXPathReqTemplate) }
        };

        // A .pkg package's Distribution file, as the package data of that key, and the installer
        // choices set for it.
        private const string DistributionKey = "Distribution";
        private const string InstallerChoicesStorage = "PkgInstallerChoices";
        // Connection-specific ids (distribution system ids) are read for no connection.
        private const string NoConnection = "";

        /// <summary>
        /// The concrete helper types the application model data and global condition files hold
        /// where their members are declared as a base type or object. The permission helpers keep
        /// their permissions in interface-typed lists, which the XML serializer cannot write.
        /// </summary>
        private static readonly Type[] HelperTypes =
        {
            typeof(DetectionMethodGroupHelper), typeof(MsiDetectionMethodHelper), typeof(RegistryDetectionMethodHelper),
            typeof(FileDetectionMethodHelper), typeof(ScriptDetectionMethodHelper),
            typeof(UserRequirementHelper), typeof(DeviceRequirementHelper), typeof(FreeDiskSpaceRequirementHelper),
            typeof(CustomRequirementSettingHelper), typeof(FileRequirementHelper), typeof(FileRequirementAttributesHelper),
            typeof(CustomRequirementExpressionHelper), typeof(CustomRequirementGroup),
            typeof(FileRequirementTemplate), typeof(IISRequirementTemplate), typeof(RegistryKeyRequirementTemplate),
            typeof(RegistryValueRequirementTemplate), typeof(ScriptRequirementTemplate), typeof(SqlRequirementTemplate),
            typeof(WQLRequirementTemplate), typeof(XPathRequirementTemplate), typeof(CustomRequirementExpressionTemplate)
        };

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
            return ToJsonOrEmpty(DataLayer.GetKeywords());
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
            return ToJsonOrEmpty(DataLayer.GetTemplates());
        }

        public string GetCategories()
        {
            return ToJsonOrEmpty(DataLayer.GetCategories());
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
        /// The Java summary rows of the package as JSON, or an empty string.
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
            return ToJsonOrEmpty(summaries);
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
        /// The gateway connection (server, user and management server URL of the stored gateway
        /// credentials) as JSON, or "Null".
        /// </summary>
        public string GetFSGConnection()
        {
            SysConnectionInfo gateway = DataLayer.GetWelrotecServiceGatewayCredentials();
            if (gateway == null)
            {
                return NullValue;
            }
            return JsonConverter.Serialize(new Dictionary<string, string> { { "Server", gateway.Server }, { "Username", gateway.Username }, { "FNMS_URL", gateway.Object } });
        }

        /// <summary>
        /// Stores the gateway connection (the catalog's "WelrotecBUS" connection): the gateway
        /// host as its server, the access token as its password (server authentication when
        /// given) and the URL of the management server as its object. "True", or why not.
        /// </summary>
        public string SetFSGConnection(string gatewayHostName, string accessToken, string fnmsUrl)
        {
            var gateway = new ServerConnectionInfo(_connectionString)
            {
                Name = Constants.WELROTEC_BUS_NAMED_CONNECTION,
                Server = gatewayHostName,
                // Its readers decrypt this connection with DecryptString2.
                Password = GeneralUtilities.EncryptString2(accessToken),
                SharePassword = GeneralUtilities.EncryptString2(string.Empty),
                Object = fnmsUrl,
                ServerAuthentication = ServerConnectionInfo.ShareAuthenticationTypes[string.IsNullOrEmpty(accessToken) ? ServerConnectionInfo.INT_WindowsAuthentication : ServerConnectionInfo.INT_ServerAuthentication]
            };
            return new AdminStudio.Utilities.Provider.Catalog.CatalogHelper(_connectionString).SetServerConnectionInfo(gateway) ? bool.TrueString : "The gateway connection could not be stored in the catalog.";
        }

        #endregion

        #region Application model, conditions and suppressions

        /// <summary>
        /// One type of application model data (DetectionMethod, Supercedence, Dependency,
        /// ReturnCode, Requirement) of the package's deployment type, as the XML its helper types
        /// serialize to: detection methods as one group tree, the others as a list whose items
        /// carry the id of their catalog object in Id. "Null" when there is none.
        /// </summary>
        public string GetAppModelData(string type, int packageId)
        {
            return DataLayer.Execute(new GenericFunctionReturnsAnyType<string>(session =>
            {
                ASCMPackage package = session.GetObjectByKey<ASCMPackage>(packageId);
                ASCMDeploymentType deploymentType = package == null ? null : package.ASCMDeploymentTypes.FirstOrDefault();
                if (deploymentType == null)
                {
                    return NullValue;
                }
                switch (type)
                {
                    case DetectionMethodType:
                        DetectionMethodGroupHelper detection = ASCMDetectionMethodGroup.BuildDetectionMethodHelpers(session, deploymentType);
                        return detection == null ? NullValue : ToXml(detection);
                    case SupercedenceType:
                        return ToXml(deploymentType.Supersedes.Select(supersedence => Item(supersedence.Oid, SupersedenceHelper(supersedence))));
                    case DependencyType:
                        return ToXml(deploymentType.DependencyGroups.SelectMany(group => group.Dependency.Zip(group.CreateHelpers(NoConnection), (dependency, helper) => Item(dependency.Oid, helper))));
                    case ReturnCodeType:
                        return ToXml(package.ASCMReturnCodesCollection.Select(returnCode => Item(returnCode.Oid, returnCode.CreateHelper())));
                    case RequirementType:
                        return ToXml(deploymentType.Requirements.Select(requirement => Item(requirement.Oid, ASCMRequirement.CreateRequirementHelper(session, requirement, NoConnection))));
                    default:
                        return UnknownType(type);
                }
            }));
        }

        /// <summary>
        /// Adds the application model data the file holds (in the form GetAppModelData gives) to
        /// the package's deployment type; "True", or what was wrong. A superseded package or a
        /// dependency's application in the catalog is named by its SupersededPackage (package id)
        /// or CatalogGroupID (application id).
        /// </summary>
        public string SetAppModelData(int packageId, string type, string xmlPath)
        {
            return ChangePackage(packageId, (session, package, deploymentType) =>
            {
                switch (type)
                {
                    case DetectionMethodType:
                        DetectionMethodGroupHelper detection = FromXml<DetectionMethodGroupHelper>(xmlPath);
                        // The file's rules follow those already there (an import's product code),
                        // so its first rule is joined to them: the reader splits rules only at
                        // their connectors.
                        DetectionMethodHelper first = FirstRule(detection);
                        if (first != null && first.Connector == ConnectorOperator.None && deploymentType.DetectionMethods.Any())
                        {
                            first.Connector = ConnectorOperator.And;
                        }
                        ASCMDetectionMethodGroup.CreateDetectionGroup(session, deploymentType, package, deploymentType.Installer, detection);
                        break;
                    case SupercedenceType:
                        foreach (SupersedenceHelper helper in FromXml<List<SupersedenceHelper>>(xmlPath))
                        {
                            ASCMSupercedence supersedence = ASCMSupercedence.CreateSupersedence(session, package, deploymentType, helper);
                            if (helper.SupersededPackage > 0)
                            {
                                supersedence.SupercededPackage = session.GetObjectByKey<ASCMPackage>(helper.SupersededPackage);
                                supersedence.SupercededDT = supersedence.SupercededPackage == null ? null : supersedence.SupercededPackage.ASCMDeploymentTypes.FirstOrDefault();
                                if (supersedence.SupercededDT == null)
                                {
                                    return PackageNotFound(helper.SupersededPackage);
                                }
                            }
                        }
                        break;
                    case DependencyType:
                        List<DependencyHelper> dependencies = FromXml<List<DependencyHelper>>(xmlPath);
                        // Checked before anything is written: the flush below is not undone by a rollback.
                        DependencyHelper missing = dependencies.FirstOrDefault(helper => helper.CatalogGroupID > 0 && DependentDeploymentType(session, helper.CatalogGroupID) == null);
                        if (missing != null)
                        {
                            return string.Format("Application with ID[{0}] not found.", missing.CatalogGroupID);
                        }
                        foreach (DependencyHelper helper in dependencies)
                        {
                            ASCMDependencyGroup group = ASCMDependencyGroup.CreateGroup(session, package, deploymentType, helper);
                            session.FlushChanges();
                            ASCMDependency dependency = new XPCollection<ASCMDependency>(session, new BinaryOperator("DependencyGroup", group)).OrderBy(item => item.Oid).Last();
                            if (helper.CatalogGroupID > 0)
                            {
                                dependency.DependentDT = DependentDeploymentType(session, helper.CatalogGroupID);
                                dependency.DependencyPackage = dependency.DependentDT.Package;
                            }
                        }
                        break;
                    case ReturnCodeType:
                        FromXml<List<ReturnCodeHelper>>(xmlPath).ForEach(helper => ASCMReturnCodes.CreateReturnCode(session, deploymentType, helper));
                        break;
                    case RequirementType:
                        foreach (RequirementHelper helper in FromXml<List<RequirementHelper>>(xmlPath))
                        {
                            if (ASCMRequirement.CreateRequirement(session, package, deploymentType, helper).CustomRequirementTemplate == null && helper is CustomRequirementHelper)
                            {
                                return string.Format("No global condition is named '{0}'.", ((CustomRequirementHelper)helper).Template != null ? ((CustomRequirementHelper)helper).Template.Name : ((CustomRequirementHelper)helper).TemplateName);
                            }
                        }
                        break;
                    default:
                        return UnknownType(type);
                }
                return bool.TrueString;
            });
        }

        /// <summary>
        /// Deletes the package's application model object of that type and id (the Id that
        /// GetAppModelData gives); "True", or what was wrong.
        /// </summary>
        public string RemoveAppModelData(string type, int packageId, int id)
        {
            return ChangePackage(packageId, (session, package, deploymentType) =>
            {
                CriteriaOperator criteria = new BinaryOperator("Oid", id) & new BinaryOperator("Package", package);
                XPObject item;
                switch (type)
                {
                    case DetectionMethodType:
                        ASCMDetectionMethod detectionMethod = session.FindObject<ASCMDetectionMethod>(criteria);
                        if (detectionMethod != null)
                        {
                            session.Delete(detectionMethod.DetectionMethodGroups.ToList());
                            session.Delete(detectionMethod.DetectionClause);
                        }
                        item = detectionMethod;
                        break;
                    case SupercedenceType:
                        item = session.FindObject<ASCMSupercedence>(criteria);
                        break;
                    case DependencyType:
                        item = session.FindObject<ASCMDependency>(criteria);
                        break;
                    case ReturnCodeType:
                        item = session.FindObject<ASCMReturnCodes>(criteria);
                        break;
                    case RequirementType:
                        item = session.FindObject<ASCMRequirement>(criteria);
                        break;
                    default:
                        return UnknownType(type);
                }
                if (item == null)
                {
                    return string.Format("Package with RowID[{0}] has no {1} with ID[{2}].", packageId, type, id);
                }
                item.Delete();
                return bool.TrueString;
            });
        }

        /// <summary>
        /// The package's dependencies or supersedences (relation type Dependency or Supercedence)
        /// as JSON references: the application referred to or superseded, its revision, and the
        /// package's deployment type with the one it depends on or replaces. "Null" for none.
        /// </summary>
        public string GetReferences(int packageId, string relationType)
        {
            return DataLayer.Execute(new GenericFunctionReturnsAnyType<string>(session =>
            {
                ASCMPackage package = session.GetObjectByKey<ASCMPackage>(packageId);
                ASCMDeploymentType deploymentType = package == null ? null : package.ASCMDeploymentTypes.FirstOrDefault();
                if (deploymentType == null)
                {
                    return NullValue;
                }
                if (relationType == DependencyType)
                {
                    return ToJsonOrNull(deploymentType.DependencyList.Select(dependency => new ASCMReference
                    {
                        Name = dependency.ApplicationName,
                        Revision = Revision(dependency.DependentDT),
                        CurrentDeploymentType = string.Format("{0} [{1}]", package.ProductName, deploymentType.Installer),
                        ReferredOrReplacemntDeploymentType = dependency.Type
                    }));
                }
                return relationType == SupercedenceType ? ToJsonOrNull(deploymentType.Supersedes.Select(supersedence => new ASCMReference
                {
                    Name = supersedence.Application,
                    Revision = Revision(supersedence.SupercededDT),
                    CurrentDeploymentType = supersedence.ReplacementDeploymentType,
                    ReferredOrReplacemntDeploymentType = supersedence.OldDeploymentType
                })) : string.Format("'{0}' is not a relation type.", relationType);
            }));
        }

        /// <summary>
        /// The installer choices of a .pkg package, in the order of its Distribution's
        /// choices-outline, as &lt;choices&gt;&lt;choice id title selected/&gt;...&lt;/choices&gt;: selected
        /// as last set, else as the choice starts. "Null" for a package without a Distribution.
        /// </summary>
        public string GetPkgInstallerSettings(int packageId)
        {
            return DataLayer.Execute(new GenericFunctionReturnsAnyType<string>(session =>
            {
                List<XElement> choices = InstallerChoices(session, packageId);
                if (choices == null)
                {
                    return NullValue;
                }
                Dictionary<string, string> chosen = new XPCollection<ASCMPackageData>(session, new BinaryOperator("PkgRowID_", packageId) & new BinaryOperator("StorageName", InstallerChoicesStorage))
                    .ToDictionary(data => data.EntityKey, data => data.EntityValue);
                return new XElement("choices", choices.Select(choice =>
                {
                    string id = (string)choice.Attribute("id"), selected;
                    return new XElement("choice", new XAttribute("id", id), new XAttribute("title", (string)choice.Attribute("title") ?? string.Empty),
                        new XAttribute("selected", chosen.TryGetValue(id, out selected) ? selected : ((string)choice.Attribute("start_selected") != "false").ToString().ToLower()));
                })).ToString();
            }));
        }

        /// <summary>
        /// Keeps the selection of each choice the file names (in the form GetPkgInstallerSettings
        /// gives) as the package's installer choices; "True", or what was wrong.
        /// </summary>
        public string SetPkgInstallerSettings(int packageId, string xmlPath)
        {
            XElement file = XDocument.Load(xmlPath).Root;
            return DataLayer.ExecuteInTransaction(new GenericFunctionReturnsAnyType<string>(session =>
            {
                List<XElement> choices = InstallerChoices(session, packageId);
                if (choices == null)
                {
                    return string.Format("Package with RowID[{0}] has no installer choices.", packageId);
                }
                session.Delete(new XPCollection<ASCMPackageData>(session, new BinaryOperator("PkgRowID_", packageId) & new BinaryOperator("StorageName", InstallerChoicesStorage)).ToList());
                foreach (XElement choice in file.Elements("choice"))
                {
                    string id = (string)choice.Attribute("id");
                    if (!choices.Any(known => (string)known.Attribute("id") == id))
                    {
                        return string.Format("Package with RowID[{0}] has no installer choice '{1}'.", packageId, id);
                    }
                    new ASCMPackageData(session)
                    {
                        PkgRowID_ = session.GetObjectByKey<ASCMPackage>(packageId),
                        StorageName = InstallerChoicesStorage,
                        EntityKey = id,
                        EntityValue = ((bool?)choice.Attribute("selected") ?? true).ToString().ToLower()
                    };
                }
                return bool.TrueString;
            }), result => result == bool.TrueString);
        }

        /// <summary>
        /// Adds each global condition of the file (a list of CustomRequirementTemplateHelper, as
        /// GetGlobalCondition gives) whose CustomRequirement is a setting: its template of the
        /// setting's kind and its metadata. "True", or what was wrong.
        /// </summary>
        public string SetGlobalCondition(string xmlPath)
        {
            List<CustomRequirementTemplateHelper> conditions = FromXml<List<CustomRequirementTemplateHelper>>(xmlPath);
            return DataLayer.ExecuteInTransaction(new GenericFunctionReturnsAnyType<string>(session =>
            {
                foreach (CustomRequirementTemplateHelper condition in conditions)
                {
                    CustomRequirementSettingTemplate setting = condition.CustomRequirement as CustomRequirementSettingTemplate;
                    Type templateType;
                    if (setting == null || !SettingTemplateTypes.TryGetValue(setting.GetType(), out templateType))
                    {
                        return string.Format("Global condition '{0}' is not a setting of a known kind; only setting conditions are added.", condition.Name);
                    }
                    var template = (ASCMCustomRequirementTemplate)Activator.CreateInstance(templateType, session);
                    foreach (PropertyInfo property in setting.GetType().GetProperties())
                    {
                        PropertyInfo templateProperty = templateType.GetProperty(property.Name);
                        if (templateProperty != null && templateProperty.CanWrite && templateProperty.PropertyType == property.PropertyType)
                        {
                            templateProperty.SetValue(template, property.GetValue(setting));
                        }
                    }
                    PropertyInfo dataType = setting.GetType().GetProperty("DataType");
                    new ASCMCustomRequirementTemplateMetaData(session)
                    {
                        Name = condition.Name,
                        Description = condition.Description,
                        LogicalName = condition.LogicalName,
                        AuthoringScopeID = condition.CMScopeId,
                        DeviceType = condition.DeviceType,
                        ConditionType = setting.ConditionType,
                        SettingType = setting.SettingType,
                        DataType = dataType == null ? default(DataType) : (DataType)dataType.GetValue(setting),
                        CustomRequirementTemplate = template
                    };
                }
                return bool.TrueString;
            }), result => result == bool.TrueString);
        }

        /// <summary>
        /// Every global condition of the catalog as the XML list of CustomRequirementTemplateHelper,
        /// each with its id in Id; "Null" for none.
        /// </summary>
        public string GetGlobalCondition()
        {
            return DataLayer.Execute(new GenericFunctionReturnsAnyType<string>(session => ToXml(new XPCollection<ASCMCustomRequirementTemplateMetaData>(session).Select(condition =>
                Item(condition.Oid, new CustomRequirementTemplateHelper
                {
                    Name = condition.Name,
                    Description = condition.Description,
                    LogicalName = condition.LogicalName,
                    CMScopeId = condition.AuthoringScopeID,
                    DeviceType = condition.DeviceType,
                    CustomRequirement = condition.ConditionType == ConditionType.Setting
                        ? ASCMRequirement.CreateRequirementSettingHelper(condition)
                        : ASCMRequirementGroup.CreateTemplate(session, condition.CustomRequirementTemplate, NoConnection)
                })))));
        }

        /// <summary>
        /// Deletes the global condition with that id unless a requirement uses it; "True", or
        /// why not.
        /// </summary>
        public string RemoveGlobalCondition(int globalConditionId)
        {
            return DataLayer.ExecuteInTransaction(new GenericFunctionReturnsAnyType<string>(session =>
            {
                var condition = session.GetObjectByKey<ASCMCustomRequirementTemplateMetaData>(globalConditionId);
                if (condition == null)
                {
                    return string.Format("Global condition with ID[{0}] not found.", globalConditionId);
                }
                if (condition.IsInUse)
                {
                    return string.Format("Global condition with ID[{0}] is in use by a requirement and cannot be removed.", globalConditionId);
                }
                session.Delete(condition.ASCMCustomRequirementDeploymentsCollection.ToList());
                if (condition.CustomRequirementTemplate != null)
                {
                    condition.CustomRequirementTemplate.Delete();
                }
                condition.Delete();
                return bool.TrueString;
            }), result => result == bool.TrueString);
        }

        /// <summary>
        /// Sets the App-V virtual environments of the file, a list of AppVEnvHelper as its members
        /// name them: each environment (GroupName, Description) with its groups (AppVEnvironment:
        /// GroupName, Order) of catalog packages (AppVDeploymentTypes: CatalogDeploymentID, the
        /// package id, and Order). An environment of the same name is replaced. "True", or what
        /// was wrong.
        /// </summary>
        public string SetAppVServerEnvironment(string xmlPath)
        {
            XElement file = XDocument.Load(xmlPath).Root;
            return DataLayer.ExecuteInTransaction(new GenericFunctionReturnsAnyType<string>(session =>
            {
                foreach (XElement environmentElement in file.Elements())
                {
                    string name = (string)environmentElement.Element("GroupName");
                    ASCMAppVEnv environment = session.FindObject<ASCMAppVEnv>(new BinaryOperator("AppVEnvName", name)) ?? new ASCMAppVEnv(session) { AppVEnvName = name };
                    environment.Description = (string)environmentElement.Element("Description");
                    foreach (ASCMAppVEnvGroup oldGroup in environment.AppvEnvGroups.ToList())
                    {
                        session.Delete(oldGroup.GroupDeploymentTypes.ToList());
                        oldGroup.Delete();
                    }
                    foreach (XElement groupElement in environmentElement.Elements("AppVEnvironment").Elements())
                    {
                        var group = new ASCMAppVEnvGroup(session) { AppvEnv = environment, AppVEnvGroupName = (string)groupElement.Element("GroupName"), GroupOrder = (int?)groupElement.Element("Order") ?? 0 };
                        foreach (XElement member in groupElement.Elements("AppVDeploymentTypes").Elements())
                        {
                            int packageId = (int?)member.Element("CatalogDeploymentID") ?? 0;
                            var package = session.GetObjectByKey<ASCMPackage>(packageId);
                            if (package == null)
                            {
                                return PackageNotFound(packageId);
                            }
                            new ASCMAppVEnvGroupObject(session) { AppvEnvGroup = group, Package = package, DTOrder = (int?)member.Element("Order") ?? 0 };
                        }
                    }
                }
                return bool.TrueString;
            }), result => result == bool.TrueString);
        }

        /// <summary>
        /// Suppresses test rules of the catalog for the package, whatever the severity of their
        /// messages: at level Rule the rules listed (their internal or external ids, separated by
        /// commas, semicolons or spaces), at level Category every rule of the named test category
        /// and of its subcategories. "True", or what was wrong.
        /// </summary>
        public string SetASTestSuppression(int packageId, string level, string rules, string categoryName)
        {
            return DataLayer.ExecuteInTransaction(new GenericFunctionReturnsAnyType<string>(session =>
            {
                ASCMPackage package = session.GetObjectByKey<ASCMPackage>(packageId);
                if (package == null)
                {
                    return PackageNotFound(packageId);
                }
                var tests = new List<ASTest>();
                if (level.EqualsIgnoreCase("Rule"))
                {
                    foreach (string rule in (rules ?? string.Empty).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        ASTest test = session.FindObject<ASTest>(new BinaryOperator("TestIdInternal", rule) | new BinaryOperator("TestIdExternal", rule));
                        if (test == null)
                        {
                            return string.Format("No test rule has the id '{0}'.", rule);
                        }
                        tests.Add(test);
                    }
                }
                else if (level.EqualsIgnoreCase("Category"))
                {
                    ASTestCategory category = session.FindObject<ASTestCategory>(new BinaryOperator("Name", categoryName));
                    if (category == null)
                    {
                        return string.Format("No test category is named '{0}'.", categoryName);
                    }
                    AddCategoryTests(category, tests);
                }
                else
                {
                    return string.Format("'{0}' is not a suppression level.", level);
                }
                foreach (ASTest test in tests.Distinct())
                {
                    foreach (Severity severity in new[] { Severity.Error, Severity.Warning, Severity.Info }.Where(severity => !ASTestSupression.IsSuppressed(session, package, test, severity)))
                    {
                        new ASTestSupression(session) { PkgRowID_ = package, TestID = test, SupressionSeverity = severity };
                    }
                }
                return bool.TrueString;
            }), result => result == bool.TrueString);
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

        /// <summary>
        /// Runs a change of the package and its (first) deployment type in one transaction, kept
        /// only when the change gives "True".
        /// </summary>
        private string ChangePackage(int packageId, Func<UnitOfWork, ASCMPackage, ASCMDeploymentType, string> change)
        {
            return DataLayer.ExecuteInTransaction(new GenericFunctionReturnsAnyType<string>(session =>
            {
                ASCMPackage package = session.GetObjectByKey<ASCMPackage>(packageId);
                ASCMDeploymentType deploymentType = package == null ? null : package.ASCMDeploymentTypes.FirstOrDefault();
                return deploymentType == null ? PackageNotFound(packageId) : change(session, package, deploymentType);
            }), result => result == bool.TrueString);
        }

        /// <summary>The deployment type of the catalog application with that id, or null.</summary>
        private static ASCMDeploymentType DependentDeploymentType(Session session, int applicationId)
        {
            ASCMApplication application = session.FindObject<ASCMApplication>(new BinaryOperator("Group_", applicationId));
            return application == null ? null : application.DeploymentTypes.FirstOrDefault();
        }

        /// <summary>The first rule of a detection method tree, in the order its rules are stored.</summary>
        private static DetectionMethodHelper FirstRule(DetectionMethodGroupHelper group)
        {
            return group.DetectionMethods.Select(item => item is DetectionMethodGroupHelper ? FirstRule((DetectionMethodGroupHelper)item) : item as DetectionMethodHelper).FirstOrDefault(rule => rule != null);
        }

        private static string PackageNotFound(int packageId)
        {
            return string.Format("Package with RowID[{0}] not found.", packageId);
        }

        private static string UnknownType(string type)
        {
            return string.Format("'{0}' is not a type of application model data.", type);
        }

        private static SupersedenceHelper SupersedenceHelper(ASCMSupercedence supersedence)
        {
            SupersedenceHelper helper = supersedence.CreateHelper(NoConnection);
            helper.SupersededPackage = supersedence.SupercededPackage == null ? 0 : supersedence.SupercededPackage.RowID;
            return helper;
        }

        /// <summary>
        /// The revision of the catalog application of the deployment type; empty for one outside
        /// the catalog.
        /// </summary>
        private static string Revision(ASCMDeploymentType deploymentType)
        {
            return deploymentType == null || deploymentType.Application == null ? string.Empty : deploymentType.Application.Version.ToString();
        }

        /// <summary>
        /// The choice elements of the package's Distribution (kept as its "Distribution" data) that
        /// the choices-outline lists, in its order; null without a Distribution.
        /// </summary>
        private static List<XElement> InstallerChoices(Session session, int packageId)
        {
            ASCMPackageData distribution = session.FindObject<ASCMPackageData>(new BinaryOperator("PkgRowID_", packageId) & new BinaryOperator("EntityKey", DistributionKey));
            if (distribution == null)
            {
                return null;
            }
            XElement root = XDocument.Parse(distribution.EntityValue).Root;
            return root.Elements("choices-outline").Descendants("line")
                .Select(line => root.Elements("choice").FirstOrDefault(choice => (string)choice.Attribute("id") == (string)line.Attribute("choice")))
                .Where(choice => choice != null).ToList();
        }

        private static void AddCategoryTests(ASTestCategory category, List<ASTest> tests)
        {
            tests.AddRange(category.ASTests);
            foreach (ASTestCategory subCategory in category.ASTestCategoryCollection)
            {
                AddCategoryTests(subCategory, tests);
            }
        }

        private static KeyValuePair<int, T> Item<T>(int id, T helper)
        {
            return new KeyValuePair<int, T>(id, helper);
        }

        /// <summary>
        /// The helpers as the XML list their serializer writes, each item with the id of its
        /// catalog object in Id; "Null" for none.
        /// </summary>
        private static string ToXml<T>(IEnumerable<KeyValuePair<int, T>> items)
        {
            List<KeyValuePair<int, T>> list = items.ToList();
            if (!list.Any())
            {
                return NullValue;
            }
            XDocument document = XDocument.Parse(ToXml(list.Select(item => item.Value).ToList()));
            foreach (var pair in document.Root.Elements().Zip(list, (element, item) => new { element, item.Key }))
            {
                pair.element.SetElementValue("Id", pair.Key);
            }
            return document.ToString();
        }

        private static string ToXml<T>(T value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T), HelperTypes).Serialize(writer, value);
                return writer.ToString();
            }
        }

        private static T FromXml<T>(string xmlPath)
        {
            using (StreamReader reader = File.OpenText(xmlPath))
            {
                return (T)new XmlSerializer(typeof(T), HelperTypes).Deserialize(reader);
            }
        }

        private static string ToJsonOrNull<T>(IEnumerable<T> items)
        {
            List<T> list = items?.ToList();
            return list != null && list.Any() ? JsonConverter.Serialize(list) : NullValue;
        }

        private static string ToJsonOrEmpty<T>(IEnumerable<T> items)
        {
            string json = ToJsonOrNull(items);
            return json == NullValue ? string.Empty : json;
        }

        #endregion
    }
}
