/*
 * Provides one data layer over a SQL Server catalog. Each public method hands a callback to the
 * inherited Execute, which supplies an XPO UnitOfWork. The callback either queries persistent
 * classes or runs raw SQL, and passes its answer out through a captured local or through the
 * callback's own return value. CreateCatalog needs a connection to master, and DoesCatalogExist
 * opens its own master connection when the current one points elsewhere. Deletion runs top-down
 * from a group to its applications and then to their packages, running the checked-out checks at
 * each level before removing anything, and RemoveApplicationFromCatalog finishes each application
 * with raw SQL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Exceptions;

using log4net;


using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.SCCM.Model;
using AdminStudio.SCCM.Model.Disconnected;
using AdminStudio.SCCM.Integrator;
using AdminStudio.SCCM.Service;
using AdminStudio.TestCenter;
using AdminStudio.Utilities;
using static AdminStudio.Logger.Logging;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
	/// <summary>
	/// Executes database calls and coverts data to the appropriate type.
	/// </summary>
	public partial class CatalogDataLayer : DataLayerBase, ICatalogDataLayer
	{
		private object objLock = new object();
		private const int INT_GroupProperty = 0;	// Application Root Group

		#region Constructors

		/// <summary>
		/// Passes the connection, the event flag and the receipt id to the base constructor, which
		/// takes them in a different order than they are declared here.
		/// </summary>
		public CatalogDataLayer(IFNConnectionInfo connection, Guid receiptID = default(Guid), bool addConnectionEvent = true)
			: base(connection, addConnectionEvent, receiptID)
		{
		}

		#endregion

		#region Refactored functions...

		/// <summary>
		/// Check if given package has test run data in Test Center.
		/// </summary>
		public bool HasTestRun(int packageId)
		{
			bool isTestRun = false;
			// The callback's boolean is not the answer; the result leaves through the captured
			// isTestRun, and the criteria follow the PkgRowID_ reference to match on the package's
			// RowID.
			Execute(uow =>
			{
				ASTestRunStats testRunStats = uow.FindObject<ASTestRunStats>(new BinaryOperator("PkgRowID_.RowID", packageId));
				isTestRun = testRunStats != null;
				return true;
			});
			return isTestRun;
		}

		/// <summary>
		/// Starts a task to process import requests submitted by other applications.
		/// </summary>
		public static void StartImportTaskThread()
		{
			// The task is neither stored nor awaited, so callers cannot observe when
			// ProcessImportRequests finishes or whether it throws.
			Task task = new Task(() => ProcessImportRequests());
			task.Start();
		}

		/// <summary>
		/// Creates a CSSysSchemaInfoDisconnected with catalog build version information
		/// </summary>
		public CSSysSchemaInfoDisconnected GetCatalogInformation(bool recurse = true)
		{
			CSSysSchemaInfoDisconnected result = null;
			try
			{
				Execute(uow =>
				{
					// TOP 1 with ORDER BY UniqueID DESC picks the row with the highest UniqueID,
					// and the SafeGetValue indices below follow this column order, so reordering
					// the SELECT would read the wrong columns.
					var setOfResults = uow.ExecuteQuery("SELECT top 1 SchemaVersion, UniqueID, LastUser, LastUsed, ExtendedAttributesFile, ExtendedAttributesData FROM cssysSchemaInfo ORDER BY UniqueID DESC");
					SelectStatementResult firstPage = setOfResults.ResultSet.FirstOrDefault();
					if (firstPage != null && firstPage.Rows.Any())
					{
						SelectStatementResultRow row = firstPage.Rows.First();
						result = new CSSysSchemaInfoDisconnected
						{
							SchemaVersion = row.SafeGetValue<string>(0),
							UniqueId = row.SafeGetValue<int>(1),
							LastUser = row.SafeGetValue<string>(2),
							LastUsed = row.SafeGetValue<DateTime>(3),
							ExtendedAttributesFile = row.SafeGetValue<string>(4),
							ExtendedAttributesData = row.SafeGetValue<byte[]>(5)
						};
						return true;
					}
					// An empty table leaves result null, and null is what the method returns.
					return false;
				});
			}
			catch (SchemaCorrectionNeededException ex)
			{
				logger.Debug(ex);
				// Retries once with recurse off, so a second SchemaCorrectionNeededException ends
				// with a null result instead of looping.
				if (recurse)
				{
					result = GetCatalogInformation(false);
				}
			}
			catch (Exception ex)
			{
				// Any other failure is logged and swallowed, so callers see null, the same as for
				// an empty table.
				logger.Error(ex);
			}
			return result;
		}



		/// <summary>
		/// Returns what kind of wrapper we have.  Ex. Exe Wrap or Windows Installer Wrapper
		/// </summary>
		/// <returns>empty if package is not a wrapper</returns>
		public string GetWrapOnImportType()
		{
			string wrapOnImport = string.Empty;
			Execute(session =>
			{
				try
				{
					// Settings is a set of all the option. Loop through all and see if any wrapper wrapOnImport is true
					// If a wrapOnImport is true save the wrapper value
					foreach (ASOptions setting in new XPCollection<ASOptions>(session,
						new InOperator(CLASSNAME, new string[] { "PSWrapper", "EXEWrapper" }), new SortProperty[0]))
					{
						if ((setting.PropertyName == "PSWrapOnImport") && Convert.ToBoolean(setting.PropertyValue))
						{
							wrapOnImport = setting.PropertyName.ToString();
						}
						else if ((setting.PropertyName == "EXEWrapOnImport") && Convert.ToBoolean(setting.PropertyValue))
						{
							wrapOnImport = setting.PropertyName.ToString();
						}
					}

				}
				catch (Exception ex)
				{
					// A PropertyValue that Convert.ToBoolean cannot parse lands here; only the
					// message is logged, and the method returns whatever was found before it.
					logger.Error(ex.Message);
				}
				return true;
			});
			return wrapOnImport;
		}

		const string CLASSNAME = "ClassName";

		public const string INSTALL_COMMANDLINE = "InstallCommandLine";
		public const string UNINSTALL_COMMANDLINE = "UninstallCommandLine";

		/// <summary>
		/// Gets the value of the command line corresponding to the property name
		/// </summary>
		/// <param name="sourcePackageId">the package id</param>
		/// <param name="property">What value to get</param>
		/// <returns>the CommandLine value or empty string if not found</returns>
		public string GetCommandLineValue(int sourcePackageId, string property)
		{
			return Execute<string>(uow =>
			{
				// GetObjectByKey looks the package up by its primary key, unlike
				// GetExeUnInstallCommand, which queries RowID.
				ASCMPackage sourcePackage = uow.GetObjectByKey<ASCMPackage>(sourcePackageId);
				ASSCCMPackageInfo sccmPackageInfo = sourcePackage.GetSCCMPackageInformation();

				// The requested name must appear among the package's SCCM properties, ignoring
				// case, or the result is empty. A listed name other than the two command-line
				// constants also yields empty.
				if (sccmPackageInfo.Properties.Any(sccmProp => string.Compare(sccmProp.PropertyName, property, StringComparison.OrdinalIgnoreCase) == 0))
				{
					// First() throws if the package has no SCCM program.
					ASSCCMSubSoftwareProgram subSoftwareProgram = sccmPackageInfo.Programs.First();

					if (string.Compare(property, INSTALL_COMMANDLINE, StringComparison.OrdinalIgnoreCase) == 0)
					{
						// A non-empty override wins over the program's own line. For example, with
						// an empty override and CmdLine "setup.exe /q", the result is "setup.exe
						// /q".
						if (!string.IsNullOrEmpty(sccmPackageInfo.CommandLineOverride))
						{
							return sccmPackageInfo.CommandLineOverride;
						}
						else if (!string.IsNullOrEmpty(subSoftwareProgram.CmdLine))
						{
							return subSoftwareProgram.CmdLine;
						}
					}
					else if (string.Compare(property, UNINSTALL_COMMANDLINE, StringComparison.OrdinalIgnoreCase) == 0)
					{
						if (!string.IsNullOrEmpty(sccmPackageInfo.UninstallCommandLineOverride))
						{
							return sccmPackageInfo.UninstallCommandLineOverride;
						}
						else if (!string.IsNullOrEmpty(subSoftwareProgram.UninstallCmdLine))
						{
							return subSoftwareProgram.UninstallCmdLine;
						}
					}
				}

				return string.Empty;
			});
		}

		/// <summary>
		/// Reads the exe unInstall value, This should get used after import.  Ie MSI_Revolution
		/// </summary>
		public string GetExeUnInstallCommand(int sourcePackageId)
		{
			return Execute<string>(uow =>
			{
				// First() throws if no package has this id. Packages that are not executables
				// always return empty.
				ASCMPackage sourcePackage = uow.Query<ASCMPackage>().First(pkg => pkg.RowID == sourcePackageId);
				if (sourcePackage.Flags != PackageType.eptEXE)
				{ return string.Empty; }
				ASSCCMPackageInfo sccmPackageInfo = sourcePackage.GetSCCMPackageInformation();
				ASSCCMSubSoftwareProgram sccmSubSoftwareProgram = sccmPackageInfo.Programs.FirstOrDefault();
				// The override is returned whenever it is non-null and differs from the program's
				// line. An empty override with a program line of "x /u" therefore returns the
				// empty override.
				if ((sccmPackageInfo.UninstallCommandLineOverride != null) && (sccmPackageInfo.UninstallCommandLineOverride != sccmSubSoftwareProgram.UninstallCmdLine))
				{ return sccmPackageInfo.UninstallCommandLineOverride; }
				else
				{ return sccmSubSoftwareProgram.UninstallCmdLine; }
			});
		}

		const string STR_Master = "master";
		const string STR_ASGetTestCenterTree = "ASGetTestCenterTree";
        const string STR_ASGetSnapshots = "ASGetSnapshots";
        const string STR_ASGetKeywords = "ASGetKeywords";


        /// <summary>
        /// Removes catalog from the catalog database server if the current user has permission.
        /// Does not remove the record from CatalogAccess.
        /// </summary>
        /// <returns>Returns true (successful) if no error encountered.</returns>
        public bool DeleteCatalog()
		{	
			// {0} is filled as a quoted literal for the backup-history call and {1} as a bracketed
			// identifier. SINGLE_USER WITH ROLLBACK IMMEDIATE rolls back other sessions' open work
			// so DROP is not blocked by the database being in use, and switching to master moves
			// the connection off the database being dropped.
			string sql = "EXEC msdb.dbo.sp_delete_database_backuphistory @database_name = N'{0}' " + Environment.NewLine +
						"USE [master] " + Environment.NewLine +
						"ALTER DATABASE [{1}] SET  SINGLE_USER WITH ROLLBACK IMMEDIATE " + Environment.NewLine +
						"USE [master] " + Environment.NewLine +
						"DROP DATABASE [{1}] " + Environment.NewLine;

			return Execute(uow =>
			{
				string deleteCatalogCommand = string.Format(sql, EscapeSqlLiteral(Connection.Database), EscapeSqlIdentifier(Connection.Database));
				uow.ExecuteNonQuery(deleteCatalogCommand);
				// Success is judged by checking afterwards that the database is gone, not by the
				// ExecuteNonQuery result.
				return !DoesCatalogExist(Connection.Database, true);
			});				
		}

		public void CreateXPObjectTypeRecords()
		{
			Execute(delegate (UnitOfWork session)
			{
				session.CreateObjectTypeRecords(true);
				return true;
			});
		}

		/// <summary>
		/// Refreshes all data layers
		/// </summary>
		public void RefreshDataLayers()
		{
			DatabaseService.RefreshDataLayers(Connection);
		}

		#endregion

		#region Sql statements

		/// <summary>
		/// {0} is filled with the application's integer Oid, so no quoting is needed.
		/// </summary>
		const string STR_DeleteApplicationSql = "delete from ASCMApplication where OID = {0}";
		// The application's group: its memberships (in its parents, and its packages in it), then its row.
		const string STR_DeleteApplicationGroupPackagesSql = "delete from cstblGroupPackages where ParentGroupCode = @group or MemberGroupCode = @group";
		const string STR_DeleteApplicationGroupSql = "delete from cstblGroups where RowID = @group";

		/// <summary>
		/// Create catalog
		/// </summary>
		/// <param name="catalogName">The name of the catalog to create.</param>
		/// <returns>Returns the result of the catalog construction</returns>
		public CatalogConstructionResults CreateCatalog(string catalogName, out string errorMessage)
		{
			// The new database is created from master, so any other current database is refused
			// before anything runs.
			if (!Connection.Database.EqualsIgnoreCase(STR_Master))
			{
				errorMessage = "One must be connected to master database to create a catalog";
				return CatalogConstructionResults.GeneralFailure;
			}

			// This check sits outside the try below, so any exception from it other than
			// SchemaCorrectionNeededException reaches the caller.
			if (DoesCatalogExist(catalogName, true))
			{
				errorMessage = CatalogConstructionResults.CatalogAlreadyExists.GetDescriptionAttributeValue();
				return CatalogConstructionResults.CatalogAlreadyExists;
			}

			// Brackets in the name are doubled by EscapeSqlIdentifier. The collation is fixed, so
			// every new catalog compares text case-insensitively.
			string STR_CreateDatabaseSQL = string.Format("CREATE DATABASE [{0}] COLLATE SQL_Latin1_General_CP1_CI_AS", EscapeSqlIdentifier(catalogName));

			try
			{
				CatalogConstructionResults result = Execute<CatalogConstructionResults>(uow =>
				{
					uow.ExecuteNonQuery(STR_CreateDatabaseSQL);

					return CatalogConstructionResults.Success;
				});

				// Even on success, errorMessage holds the Success value's description attribute
				// rather than an empty string.
				errorMessage = result.GetDescriptionAttributeValue();
				return result;
			}
			catch (Exception ex)
			{
				logger.Error(ex);
				// Any failure while creating the database becomes GeneralFailure, with the
				// exception's message as the error text.
				errorMessage = ex.Message;
				return CatalogConstructionResults.GeneralFailure;
			}
		}

		public int GetApplicationRootID()
		{
			// Each call runs the identity-seed query in IsSubscriberCatalog.
			return IsSubscriberCatalog() ? SUBSCRIBER_START_ID : NON_SUBSCRIBER_START_ID;
		}


		/// <summary>
		/// Compared as a string with the IDENT_SEED of cstblPackage by IsSubscriberCatalog.
		/// </summary>
		public const String STR_SUBSCRIBER_START_ID = "1000000000";
		public const String STR_NON_SUBSCRIBER_START_ID = "0000000001";

		#endregion


		public bool IsSubscriberCatalog()
		{
			return Execute(uow =>
			{
				// SQL Server's IDENT_SEED returns NULL for a table without an identity or for a
				// missing table, which the null check turns into false. A seed of 1000000000
				// prints as "1000000000" and matches; a seed of 1 prints as "1" and does not.
				SelectStatementResult result = uow.ExecuteQuery("SELECT IDENT_SEED('cstblPackage') AS Seed").ResultSet.FirstOrDefault();
				return result != null &&
					result.Rows[0].Values[0] != null &&
					result.Rows[0].Values[0].ToString().EqualsIgnoreCase(STR_SUBSCRIBER_START_ID);
			});
		}


		#region Predicate search
		const string STR_GetKeywordsSQL = "SELECT [oid], [keyword] FROM ASKeywords Where GCRecord is null";
		const string STR_GetCategoriesSQL = "SELECT [oid], [CategoryID], [Parent], [Name] FROM ASCategories Where GCRecord is null";
		const string STR_GetTemplatesSQL = "SELECT [oid], [TemplateID], [Name] FROM ASTemplates Where GCRecord is null";
		const string STR_CreateNewKeywordSQL = "select top 1 [Keyword] from ASKeywords where [Keyword] = '{0}' and GCRecord is null";



		#endregion           

		const string STR_PROPERTYNOTFOUND = "Property name not found";
		const string STR_DISTRIBUTIONNOTFOUND = "Distribution System connection name not found";
		const string STR_DISTRIBUTIONUNSUPPORTED = "Command doesn't support Microsoft System Center Configuration Manager properties!";
		const string STR_PACKAGENOTFOUND = "Package Id not found";
		const string STR_NAME = "Name";
		const string STR_VALUE = "Value";
		const string STR_SCCM_PLUGINID = "EDFBE09C-E305-4ABF-BEEB-77032335ACB7";

		internal const string SP_MOBILE_GET_FEATURES = "assp_MobileGetDefinedFeatures";
		internal const string FEATURE_DEFINITION_NAME = "FeatureDefinitionName";
		internal const string FEATURE_DEFINITION_ID = "FeatureDefinitionID";

		private static string EscapeSqlLiteral(string value)
		{
			// Null becomes an empty string; each single quote is doubled so the value can sit
			// inside a quoted literal. For example, O'Brien becomes O''Brien.
			return (value ?? string.Empty).Replace("'", "''");
		}

		private static string EscapeSqlIdentifier(string value)
		{
			// Null becomes an empty string; each closing bracket is doubled for use inside [ ].
			// For example, a]b becomes a]]b.
			return (value ?? string.Empty).Replace("]", "]]");
		}

		#region ICatalogDataLayer Members

		public bool DoesCatalogExist(string name, bool recurse = true)
		{
			ICatalogDataLayer dataLayer = this;
			// It's best to use the master database, otherwise the connection attempt fails if the database doesn't exist
			if (!Connection.Database.EqualsIgnoreCase(STR_Master))
			{
				// The new layer reuses the server, credentials and connection type, and swaps only
				// the database for master.
				dataLayer = new CatalogDataLayer
					(
						new FNConnectionInfo(Connection.Server, STR_Master, Connection.UserId, Connection.Password, Connection.ConnectionType)
					);
			}
			try
			{
				return dataLayer.Execute(uow =>
				{
					// The name is matched exactly as a quoted literal, with its quotes doubled
					// first.
					string sql = string.Format("SELECT * FROM master.dbo.sysdatabases where name = '{0}'", EscapeSqlLiteral(name));
					var result = uow.ExecuteQuery(sql).ResultSet.FirstOrDefault();
					return result != null && result.Rows.Count() > 0;
				});
			}
			catch (SchemaCorrectionNeededException ex)
			{
				logger.Debug(ex);
				// Retries once with recurse off; a second schema exception reports the catalog as
				// absent. Other exceptions propagate.
				if (recurse)
				{
					return DoesCatalogExist(name, false);
				}
				return false;
			}
		}

		/// <summary>
		/// Get all the groups and packages for the given id
		/// </summary>
		/// <param name="id">the id to search for</param>
		public IEnumerable<ASCMGroups> GetGroups(int id)
		{
			List<ASCMGroups> allGroups = new List<ASCMGroups>();
			Execute(session =>
			{
				using (XPCollection<ASCMGroupPackages> groupPackages = new XPCollection<ASCMGroupPackages>(session, new BinaryOperator("ParentGroupCode", id), new SortProperty[] { }))
				using (XPCollection<ASCMGroupSummary> groupSummary = new XPCollection<ASCMGroupSummary>(session, new BinaryOperator("ParentID", id), new SortProperty[] { }))
				using (XPCollection<ASCMGroups> groupsOnlyCols = new XPCollection<ASCMGroups>(session))
				{
					// Membership rows whose parent is id give the member group RowIDs, and the
					// group collection is then filtered to those RowIDs.
					IEnumerable<int> groupRowIDs = groupPackages.Select(gp => gp.MemberGroupCode);
					groupsOnlyCols.Filter = new InOperator("RowID", groupRowIDs);
					// Pull all the children and grandchildren. We will need them for creating the Unified directories and other tasks.
					groupsOnlyCols.PreFetch("Applications", "Applications.DeploymentTypes");
					allGroups.AddRange(groupsOnlyCols);
				}

				return allGroups != null;
			});
			return allGroups;
		}

		/// <summary>
		/// Resolve a path into its corresponding row ID.
		/// </summary>
		/// <param name="groupPath">Example: "Application Root\Internet\Internet Explorer\I386" </param>
		public int ResolveGroupPath(string groupPath)
		{
			int resultingId = -1;
			Execute(session =>
			{
				ASCMGroups group = ResolveGroupPath(session, groupPath);
				// A missing root or an unmatched segment gives -1.
				resultingId = group != null ? group.RowID : -1;
				return true;
			});
			return resultingId;
		}

		private static ASCMGroups ResolveGroupPath(Session session, string groupPath)
		{
			//rows with a properties value =1 is application root in PADB
			ASCMGroups group = session.FindObject<ASCMGroups>(new BinaryOperator("Properties", 1));

			//path: Application Root\Internet\Internet Explorer\I386 or test center\testpath
			if (group == null)
			{
				return null;
			}

			// Every segment, the first one included, is searched for among the children of the
			// previous group, starting with the root's children. The match uses case-sensitive ==.
			// An empty path splits into one empty segment, so it only resolves if a child group
			// has an empty name.
			string[] groupNames = groupPath.Split('\\');
			for (int i = 0; i < groupNames.Length; i++)
			{
				string groupName = groupNames[i];
				group = group.ChildGroups.Where(g => g.GroupName == groupName).FirstOrDefault();
				if (group == null)
				{
					return null;
				}
			}

			return group;
		}

		/// <param name="id">parent id</param>
		public IEnumerable<ASTestCenterTreeDisconnected> GetItems(int id, int? recurseDepth)
		{
			IEnumerable<ASTestCenterTreeDisconnected> testCenterTree = null;
			//call a stored procedure to get the testcenter tree groups
			Execute(session =>
			{
				// A null depth is sent to the procedure as -1. ToList materialises the rows while
				// the session is still open.
				testCenterTree = session.GetObjectsFromSproc<ASTestCenterTreeDisconnected>(STR_ASGetTestCenterTree, new OperandValue(id), new OperandValue(recurseDepth ?? -1)).ToList();
				return true;
			});
			return testCenterTree;
		}

		static DeleteResults DeleteGroup(UnitOfWork uow, int id)
		{
			// Group ids 1 through 4 are never deleted.
			if (id <= 4)
			{
				return DeleteResults.TestCenterProtected;
			}

			ASCMGroups group = uow.FindObject<ASCMGroups>(new BinaryOperator("RowID", id));
			// Only rows whose Properties equal PROPERTY_GROUP_VALUE count as deletable groups;
			// anything else is reported as not found.
			if ((group == null) || (group.Properties != ASCMGroups.PROPERTY_GROUP_VALUE))
			{
				return DeleteResults.TestCenterSearchFailure;
			}

			// Runs the subtree check before deleting anything, so a non-Success result leaves the
			// whole tree untouched.
			DeleteResults result = HasPackagesCheckedoutCheck(group);
			if (result != DeleteResults.Success)
			{
				return result;
			}


			foreach (ASCMApplication application in group.ChildApplicationsAsApplications)
			{
				// Applications are looked up by Oid, and deleteAllInstances is false, so an
				// application linked into other groups loses only its membership in this group.
				result = DeleteApplication(uow, application.Oid, group.RowID, true, false);
				if (result == DeleteResults.Success || result == DeleteResults.OnlyInstanceInTestCenter)
				{ continue; }
				return result;
			}

			foreach (ASCMGroups childGroup in group.ChildGroups)
			{
				// Recurses into child groups. OnlyInstanceInTestCenter counts as success, as it
				// does for applications.
				result = DeleteGroup(uow, childGroup.RowID);
				if (result == DeleteResults.Success || result == DeleteResults.OnlyInstanceInTestCenter)
				{ continue; }
				return result;
			}

			group.Delete();
			return DeleteResults.Success;
		}

		static DeleteResults HasPackagesCheckedoutCheck(ASCMGroups group)
		{
			// Walks child groups and then the groups listed in ChildApplications through this same
			// overload. Any non-Success result from them becomes PackagesCheckedOut.
			foreach (ASCMGroups childGroup in group.ChildGroups)
			{
				if (HasPackagesCheckedoutCheck(childGroup) != DeleteResults.Success)
				{ return DeleteResults.PackagesCheckedOut; }
			}

			foreach (ASCMGroups application in group.ChildApplications)
			{
				if (HasPackagesCheckedoutCheck(application) != DeleteResults.Success)
				{ return DeleteResults.PackagesCheckedOut; }
			}

			return DeleteResults.Success;
		}

		static DeleteResults HasPackagesCheckedoutCheck(ASCMApplication application)
		{
			foreach (ASCMPackage package in application.ChildPackages)
			{
				// Stops at the first checked-out package.
				if (package.IsPackageCheckedOut())
				{ return DeleteResults.PackagesCheckedOut; }
			}

			return DeleteResults.Success;
		}

		public ASCMApplicationDisconnected GetApplicationByID(int id, bool useOID = false)
		{
			return Execute<dynamic>(uow =>
			{
				ASCMApplication pkg = GetApplication(uow, id, useOID);
				// Flattens the attached object through DynamicConverter and rebuilds it as a
				// disconnected copy while the unit of work is still open.
				return DynamicConverter.Reconstitute<ASCMApplicationDisconnected>((object)DynamicConverter.Convert(pkg, false));
			});
		}

		private static ASCMApplication GetApplication(UnitOfWork uow, int id, bool useOID)
		{
			// useOID selects the Oid key or the Group_ key. The false argument asks XPO not to
			// return objects already marked as deleted.
			return uow.FindObject<ASCMApplication>(new BinaryOperator(useOID ? "Oid" : "Group_", id), false);
		}

		private static DeleteResults DeleteApplication(UnitOfWork uow, int id, int parentID, bool useOID, bool deleteAllInstances)
		{
			ASCMApplication application = GetApplication(uow, id, useOID);

			if (application == null)
			{
				return DeleteResults.TestCenterSearchFailure;
			}

			DeleteResults result = HasPackagesCheckedoutCheck(application);
			if (result != DeleteResults.Success)
			{
				return result;
			}

			// Everything is removed when all instances are requested or when the application's
			// group has exactly one membership row. Otherwise only the membership under parentID
			// is dropped.
			if (deleteAllInstances || application.Group_.GroupPackages.Count() == 1)
			{
				DeleteResults deleteResults = DeleteResults.RemovePackagesPermissionsError;
				// Read once: removing the last package takes the application's memberships with it.
				var packages = application.ChildPackages.ToList();
				foreach (var package in packages)
				{
					deleteResults = DeletePackage(uow, package.RowID, application.Oid, true);
				}

				// With one package, DeletePackage has already removed the application, so its
				// result stands. With none, deleteResults keeps its initial value, and the method
				// goes on to remove the application itself.
				if (packages.Count() == 1)
				{
					return deleteResults;
				}

				return RemoveApplicationFromCatalog(uow, application);
			}

			// First() throws if the application has no membership under parentID.
			application.Group_.GroupPackages.Where(x => x.ParentGroupCode == parentID).First().Delete();

			return DeleteResults.Success;
		}

		private static DeleteResults DeletePackage(UnitOfWork uow, int id, int parentID, bool deleteAllInstances)
		{
			ASCMPackage package = uow.FindObject<ASCMPackage>(new BinaryOperator("RowID", id));


			if (package == null)
			{ return DeleteResults.TestCenterSearchFailure; }


			if (package.IsPackageCheckedOut())
			{ return DeleteResults.PackagesCheckedOut; }


			// Only the first parent application is considered.
			ASCMApplication parentApplication = package.ParentApplications.FirstOrDefault();
			// Read before removing the application takes its group's memberships with it.
			bool linkedElsewhere = !deleteAllInstances && parentApplication.Group_.GroupPackages.Count() != 1;
			if (parentApplication != null)
			{
				// The application goes only when this is its last package and it is not kept
				// elsewhere.
				if (parentApplication.ChildPackages.Count() == 1)
				{
					if (deleteAllInstances || parentApplication.Group_.GroupPackages.Count() == 1)
					{
						RemoveApplicationFromCatalog(uow, parentApplication);
					}
				}
			}

			// An application linked into other groups keeps both itself and this package, and the
			// call still reports Success.
			if (linkedElsewhere)
			{
				return DeleteResults.Success;
			}

			package.Delete();

			//ASCMPackage does not have Session Property. Upon deletion, the deletion record does not exists on nullcatalog since session is null.
			if (!package.IsDeleted)
			{
				// A package that is still not marked deleted after Delete() is reported as a
				// permissions failure.
				return DeleteResults.RemovePackagesPermissionsError;
			}

			return DeleteResults.Success;
		}

		public static DeleteResults RemoveApplicationFromCatalog(UnitOfWork uow, ASCMApplication application)
		{

			// If the application row delete affects no rows, the method reports a permissions
			// error and stops, so the membership and group rows are left in place.
			if (uow.ExecuteNonQuery(string.Format(STR_DeleteApplicationSql, application.Oid)) <= 0)
			{
				return DeleteResults.RemovePackagesPermissionsError;
			}
			// Membership rows are removed before the group row they refer to. The counts from
			// these two statements are not checked.
			uow.ExecuteNonQuery(STR_DeleteApplicationGroupPackagesSql, new[] { "@group" }, new object[] { application.Group_.RowID });
			uow.ExecuteNonQuery(STR_DeleteApplicationGroupSql, new[] { "@group" }, new object[] { application.Group_.RowID });

			return DeleteResults.Success;
		}
		#endregion
	}
}
