/*
 * Loads one application record through an XPO session and either flattens each of its child
 * deployment types into an IImportData object or gathers only its dependency helpers. Both public
 * static entry points construct the loader first. The constructor looks up the application and
 * throws if it is missing, so every later step can rely on Application being set. For each
 * deployment type, package fields, applicable properties, dependencies, return codes,
 * supersedence, detection methods, requirements, AppV data, package-data catalog entries and extra
 * database tables are copied into one PluginImport. Connection-specific IDs are resolved through
 * the connection name of the supplied deployment data.
 */
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using PluginInfo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
    /// <summary>
    /// A utility class to pull an ASCMApplication and, if needed, heavily de-normalize
    /// the required data into IImportData objects.
    /// </summary>
    internal sealed class AppModelLoader
    {
        /// <summary>
        /// Non-null once construction finishes, since the constructor throws otherwise.
        /// </summary>
        public ASCMApplication Application { get; private set; }
        /// <summary>
        /// Holds one entry per child deployment type, in iteration order, and stays null until
        /// LoadApplicationData completes without throwing.
        /// </summary>
        public IEnumerable<IImportData> DeploymentTypeData { get; private set; }
        private Session Session { get; set; }

        // Private as clients should create this via the static Load.. methods
        private AppModelLoader(Session session, int applicationID)
        {
            Session = session;
            // Matches on the Group_ member, so the id passed in is a group id, as the public
            // methods' groupID parameters name it.
            Application = Session.FindObject<ASCMApplication>(new BinaryOperator("Group_", applicationID));

            if (Application == null)
            {
                throw new ArgumentException("application");
            }
        }

        /// <summary>
        /// Loads an application, including all required child objects required for a thin version.
        /// </summary>
        public static AppModelLoader LoadApplicationData(Session session, int groupID, IEnumerable<string> additionalTables, IDeploymentData deploymentData)
        {
            var loader = new AppModelLoader(session, groupID);
            loader.LoadApplicationData(additionalTables, deploymentData);
            return loader;
        }

        /// <summary>
        /// Loads the <see cref="Application"/>'s dependency children to be used for display decorations.
        /// </summary>
        public static IEnumerable<DependencyHelper> LoadDependencies(Session session, int groupID, IDeploymentData deploymentData)
        {
            var loader = new AppModelLoader(session, groupID);

            var dependencies = new List<DependencyHelper>();
            foreach (var deploymentType in loader.Application.DeploymentTypes)
            {
                // Dependencies of all deployment types accumulate into one flat list, so the
                // caller cannot tell which deployment type each came from.
                CreateSimpleHelpers<ASCMDependencyGroup, List<DependencyHelper>, DependencyHelper>(session,
                    new BinaryOperator("DeploymentType", deploymentType.Oid),
                    dependencies,
                    grp => grp.CreateHelpers(deploymentData.ConnectionName),
                    (data, item) => data.Add(item));
            }

            return dependencies;
        }

        /// <summary>
        /// Loads every TDatabaseObject matching filter and expands each one through createHelper
        /// into zero or more outputs. Each output is passed with container to addObject, so results
        /// reach the caller through container. The collection is disposed when enumeration ends.
        /// </summary>
        private static IEnumerable<TOutput> CreateSimpleHelpers<TDatabaseObject, TContainer, TOutput>(Session session, BinaryOperator filter, TContainer container, Func<TDatabaseObject, IEnumerable<TOutput>> createHelper, Action<TContainer, TOutput> addObject)
            where TDatabaseObject : class
        {
            List<TOutput> retVal = new List<TOutput>();
            using (XPCollection<TDatabaseObject> dependencyGroups = new XPCollection<TDatabaseObject>(session, filter))
            {
                foreach (var helper in dependencyGroups.SelectMany(x => createHelper(x)))
                {
                    addObject(container, helper);
                }
            }
            return retVal;
        }

        private void LoadApplicationData(IEnumerable<string> additionalTables, IDeploymentData deploymentData)
        {
        	var list = new List<IImportData>(Application.ChildDeploymentTypes.Count());

        	foreach (var deploymentType in Application.ChildDeploymentTypes)
        	{
        		var package = deploymentType.Package;
        		// Deferred query: the custom table names recorded in ASCMCustomTableLog rows are
        		// enumerated only in the table loop below.
        		var tableNames = deploymentType.PackageData.Where(data => data.StorageName == "ASCMCustomTableLog").Select(table => table.EntityValue);

                var filePath = package.GetPackagePath();

                // A package without a resolvable path aborts the whole load, not just this
                // deployment type.
                if (String.IsNullOrEmpty(filePath))
                {
                	throw new ArgumentException("Failed to connect software repository path...");
                }
                Logger.Logging.logger.DebugFormat("PackagePath : {0}", filePath);


				// TemplateID takes the first template's id, or 0 when the application has none.
				// The installer command line is null when the deployment type has no installer.
				var import = new PluginImport(filePath, false)
				{
					Comments = package.Comments,
					DisplayedProductName = package.DisplayedProductName,
					Icon = Application.Icon,
					ImportDate = package.ImportDate,
					InstallCommandLine = deploymentType.Installer != null ? deploymentType.Installer.GetInstallerProperty("InstallCommandLine") : null,
					Manufacturer = package.Manufacturer,
					OriginalMSIFileName = package.OriginalMsiFileName,
					OriginalPackageLocation = package.OriginalPackageLocation,
					PackageCode = package.PackageCode,
					PkgType = (int)package.PkgType,
					PackageId = package.RowID,
					PluginID = Guid.Empty,
					ProductCode = package.ProductCode,
					ProductLanguage = package.ProductLanguage,
					ProductName = package.ProductName,
					ProductVersion = package.ProductVersion,
					UpgradeCode = package.UpgradeCode,
					// Extra ConfigMgr stuff
					CMApplicationID = Application.GetApplicationIDByConnectionName(deploymentData.ConnectionName),
					CMApplicationName = Application.Name,
					CMApplicationRevision = Application.Version,
					CMScopeID = Application.GetScopeIDByConnectionName(deploymentData.ConnectionName),
					CMDeploymentID = deploymentType.GetDeploymentIDByConnectionName(deploymentData.ConnectionName),
					CMDeploymentScopeID = deploymentType.GetScopeIDByConnectionName(deploymentData.ConnectionName),
					TemplateID = Application.Templates != null && Application.Templates.Any() ? Application.Templates.First().TemplateID : 0,
                    Categories = Application.CategoryNames
				};
        		import.SupportFiles.AddRange(package.TransformFilePaths);
				import.SupportFiles.AddRange(package.PatchFilePaths);

        		// Only properties owned by this application that IsPropertyApplicable accepts for
        		// this deployment type are copied.
        		foreach (var property in Application.Properties.Where(property => property.Application.Oid == Application.Oid && IsPropertyApplicable(property, deploymentType)))
				{
					import.SetImportProperty(property.Property.Name, property.Value, false);
        		}
        		CreateSimpleHelpers<ASCMDependencyGroup, IImportData, DependencyHelper>(Session, 
                    new BinaryOperator("DeploymentType", deploymentType.Oid),
                    import,
                    grp => grp.CreateHelpers(deploymentData.ConnectionName),
        		    (data, item) => data.AddDependency(item));

        		// Return codes are filtered by package rather than by deployment type, so
        		// deployment types that share a package get the same codes.
        		CreateSimpleHelpers<ASCMReturnCodes, IImportData, ReturnCodeHelper>(Session,
                    new BinaryOperator("Package", package),
                    import,
                    rc => new[] {rc.CreateHelper()}, 
                    (data, item) => data.AddReturnCode(item));

                CreateSimpleHelpers<ASCMSupercedence, IImportData, SupersedenceHelper>(Session,
                    new BinaryOperator("DeploymentType", deploymentType.Oid),
                    import,
                    sup => new[] { sup.CreateHelper(deploymentData.ConnectionName) },
                    (data, item) => data.AddSupersedence(item));

				import.DetectionMethodGroup = ASCMDetectionMethodGroup.BuildDetectionMethodHelpers(Session, deploymentType);
				ASCMRequirement.BuildRequirementHelper(Session, deploymentType, deploymentData.ConnectionName).ToList().ForEach(item => import.AddRequirement(item));
				ASCMAppVEnv.BuildAppVEnvironment(Session, deploymentType, deploymentData.ConnectionName).ToList().ForEach(appvGroup => import.AddAppVEnvironment(appvGroup));
        		ASAppVServerConnectionGroup.BuildAppVConnectionGroup(Session, deploymentType, deploymentData.ConnectionName).ToList().ForEach(appvGroup => import.AddAppVConnectionGroup(appvGroup));

				// Rows logged under ASCMCustomTableLog are excluded here because their values are
				// used as table names in the loop below rather than as catalog values.
				using (var dataCollection = new XPCollection<ASCMPackageData>(Session, new BinaryOperator("PkgRowID_", package) & new BinaryOperator("StorageName", "ASCMCustomTableLog", BinaryOperatorType.NotEqual)))
				{
					foreach (var data in dataCollection)
					{
						var pair = new Dictionary<string, object>();
						// Each row becomes its own single-entry dictionary, so one AddToCatalog
						// call is made per key under that row's storage name.
						pair.Add(data.EntityKey, data.EntityValue);

						import.AddToCatalog(data.StorageName, pair, true);
					}
				}

				// Logged and caller-supplied table names are merged and de-duplicated ignoring
				// case, so Foo and FOO load once. Each remaining name is kept only if SQL Server's
				// OBJECT_ID finds a user table ('U') with that name, at the cost of one scalar
				// query per name.
				foreach (string tableName in tableNames.Concat(additionalTables).Distinct(StringComparer.OrdinalIgnoreCase).Where(t => (int)Session.ExecuteScalar("IF OBJECT_ID(@tableName, 'U') IS NOT NULL SELECT 1 AS result ELSE SELECT 0 AS result;", new[] { "tableName" }, new object[] { t }) == 1))
				{
					var helper = new LoadDatabaseTable(Session, tableName, package, Application, deploymentType, false);
					// Only tables the helper reports as having data are added to the catalog.
					if (helper.HasData)
					{
						import.AddToCatalog(helper.Storage);
                    }
				}

				list.Add(import);
        	}

        	// Assigned only after every deployment type succeeds; an exception above leaves the
        	// previous value in place.
        	DeploymentTypeData = list;
        }

        /// <summary>
        /// A value tied to no installer or content applies to every deployment type. A content link
        /// applies when it matches the deployment type's first content. Otherwise the value must
        /// point at the same installer object as the deployment type's installer, compared by Oid
        /// within the installer's concrete type.
        /// </summary>
        static bool IsPropertyApplicable(ASCMPropertyValue pv, ASCMDeploymentType deploymentType)
		{
        	if (pv.MsiInstaller == null && pv.ScriptInstaller == null && pv.IpaInstaller == null && pv.AppxInstaller == null && pv.Content == null)
        	{
        		return true;
        	}
            if ((pv.Content != null) && deploymentType.Contents.Any() && pv.Content.Oid == deploymentType.Contents[0].Oid)
            {
                return true;
            }
            
            if (deploymentType.Installer is ASCMMsiInstaller)
            {
                return pv.MsiInstaller != null && pv.MsiInstaller.Oid == ((ASCMMsiInstaller)deploymentType.Installer).Oid;
            }
            if (deploymentType.Installer is ASCMScriptInstaller)
            {
                return pv.ScriptInstaller != null && pv.ScriptInstaller.Oid == ((ASCMScriptInstaller)deploymentType.Installer).Oid;
            }
            if (deploymentType.Installer is ASCMAppxInstaller)
            {
                return pv.AppxInstaller != null && pv.AppxInstaller.Oid == ((ASCMAppxInstaller)deploymentType.Installer).Oid;
            }
            // Any other installer type, or a null installer, yields false.
            return (deploymentType.Installer is ASCMIpaInstaller) && (pv.IpaInstaller != null && pv.IpaInstaller.Oid == ((ASCMIpaInstaller)deploymentType.Installer).Oid);
        }
    }
}
