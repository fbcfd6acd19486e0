/*
 * Imports package data into the catalog and manages the records that hang off a package.
 * AddImportDataToCatalog runs the import: CreatePackage builds the package, a flush writes it, a
 * group-link row ties it to an application group or to the parent group, a second flush writes the
 * link, and PopulateRepository may then move the package into the Software Repository. The
 * duplicate checks and RenameDuplicatePackage read the same options provider before an import. The
 * installer builders, custom-data insert and delete, and CopyAppModalDataToPackage work on a
 * caller's Session or UnitOfWork. All of them share the static options provider, the registry flag
 * that decides whether SQL insert errors are thrown, and SendMessageEvent, which raises progress
 * messages only for a non-empty receipt Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DevExpress.Xpo;
using System.IO;

using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Logger;
using AdminStudio.Wrappers;
using AdminStudio.SCCM.Model;
using AdminStudio.SCCM.Model.MobileTestingDataModelCode;
using AdminStudio.Utilities.Model;

using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider;
using AdminStudio.Utilities.Provider.Reg;
using AdminStudio.ApplicationFramework.Events;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Exceptions;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
	internal static partial class PackageServices
	{
		#region Constants

		/// <summary>
		/// Written as MemberGroupCode on every package-to-group link created in
		/// AddImportDataToCatalog, for both the application-group branch and the web-app branch.
		/// </summary>
		internal const int INVALID_MEMBER_GROUP_CODE = -1;

		/// <summary>
		/// Index of the first result set in SelectedData results from stored procedures and ad hoc
		/// queries.
		/// </summary>
		internal const int RESULT_SET = 0;
		/// <summary>
		/// Column index of the package row id in rows returned by ASGetChildPackages, read when
		/// building the IN list of candidate packages.
		/// </summary>
		internal const int DUPE_PKG_ID_COL = 2;
		/// <summary>
		/// Position of TransformFile in the "select PkgRowID_, TransformFile from
		/// cstblTransformFile" query, whose first column is PkgRowID_.
		/// </summary>
		internal const int DUPE_TRANSFORM_PATH_COL = 1;
		/// <summary>
		/// Position of PkgRowID_ in the cstblTransformFile query; transform rows are grouped by
		/// this column.
		/// </summary>
		internal const int CSTBL_PKG_ID_COL = 0;

		internal const string STR_TOKEN_END = "]";

		internal const string STR_TOKEN_START = "[";
		/// <summary>
		/// Replaces the package FileName once PopulateRepository hands the package to the
		/// repository; UpdatePackageData keeps it for repository packages.
		/// </summary>
		private const string STR_MANAGED_BY_SOFTWARE_REPO = "Managed within the Software Repository";

		/// <summary>
		/// Storage name of the ASCMPackageData row written for each custom table that received rows
		/// during InsertCustomData.
		/// </summary>
		internal const string STR_ASCMCustomTableLog = "ASCMCustomTableLog";

		/// <summary>
		/// EntityKey of that log row when the custom table shares at least one column with
		/// DatabaseTable.PackageColumns.
		/// </summary>
		internal const string STR_ASCMCustomTableLog_Association = "AssociatedTableName";

		/// <summary>
		/// EntityKey of that log row when the custom table has no column in
		/// DatabaseTable.PackageColumns.
		/// </summary>
		internal const string STR_ASCMCustomTableLog_NoAssociation = "OrphanedTableName";

		/// <summary>
		/// Compared case-insensitively in FixMST to find the storage entry whose transform paths
		/// are rewritten for repository packages.
		/// </summary>
		internal const string TRANSFORM_TABLE = "cstbltransformfile";
		#endregion

		#region Members

		/// <summary>
		/// Used to control access to the options database.
		/// </summary>
		static readonly OptionsProvider _provider = new OptionsProvider("");

		/// <summary>
		/// Controls whether a failed SQL insert will or will not cause an error
		/// </summary>
		static readonly bool _errorOnSqlInsert = RegHelper.GetRegistryValue(RegHelper.regMachineSftISASCSImport, "ErrorOnSqlInsert");

		/// <summary>
		/// Custom tables whose rows go through CompleteMobileFeatureData before insert, so that a
		/// feature name is replaced by its definition id.
		/// </summary>
		static List<string> MobileFeatureTables = new List<string>()
		{
			"ASCMApplicationFeature",
			"ASCMFeatureList"
		};

		/// <summary>
		/// Stored procedure that CompleteMobileFeatureData calls once per table to load every
		/// defined feature.
		/// </summary>
		internal const string SP_MOBILE_GET_FEATURES = "assp_MobileGetDefinedFeatures";
		internal const string SP_MOBILE_GET_FEATURE_SET = "assp_MobileGetFeatureSetByPackage";
		internal const string FEATURE_SET_NAME = "ASCMFeatureSet";
		/// <summary>
		/// Row key that holds the feature name in mobile feature rows; it is removed from each
		/// matched row.
		/// </summary>
		internal const string FEATURE_DEFINITION_NAME = "FeatureDefinitionName";
		/// <summary>
		/// Row key added in place of the name, holding the matched definition's id.
		/// </summary>
		internal const string FEATURE_DEFINITION_ID = "FeatureDefinitionID";
		#endregion

		#region Public Methods
		/// <summary>
		/// Determine if duplicate packages exists based on the package and transform information
		/// </summary>
		/// <param name="uow">UnitOfWork</param>
		/// <param name="data">import data</param>
		/// <param name="possibleDupes">selected data from possible duplicates</param>
		/// <returns>true if found; false otherwise</returns>
		private static bool HasDuplicatePackagesWithTransforms(UnitOfWork uow, PluginInfo.IImportData data, SelectedData possibleDupes)
		{

			// A null result, a result with no result sets, or an empty first result set means
			// there is no package-level candidate, so no transform comparison is done.
			if (possibleDupes == null || possibleDupes.ResultSet == null || possibleDupes.ResultSet.Length == 0 || possibleDupes.ResultSet[RESULT_SET].Rows.Count() == 0)
			{
				return false;
			}

			// Only .msi imports are compared by transforms; any other extension returns false
			// here, even though the caller has already applied the same test.
			if (!String.Equals(Path.GetExtension(data.FileName), ".msi", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			MethodHelper.ParamNullCheck(data, possibleDupes);

			// Joins the candidate package ids into a comma list for the IN clause. Example:
			// candidate rows with ids 12 and 40 give "12,40".
			var pkgIds = string.Join(",", possibleDupes.ResultSet[RESULT_SET].Rows.Select(s => s.Values[DUPE_PKG_ID_COL].ToString()));

			// An empty list would leave the IN clause empty, so the query is skipped.
			if (string.IsNullOrEmpty(pkgIds))
			{
				return false;
			}

			// Loads every transform row of every candidate. Rows come back as PkgRowID_ at column
			// 0 and TransformFile at column 1.
			var results = uow.ExecuteQuery(string.Format("select PkgRowID_, TransformFile from cstblTransformFile where PkgRowID_ in ( {0} );", pkgIds));

			// Groups transform rows per package and keeps only packages holding exactly as many
			// transforms as the import. Example: the import has 2 transforms, package 12 has 2
			// rows and package 40 has 3, so only package 12 survives. A package with no transform
			// rows forms no group and can never match.
			var possibleDupsWithTransformCount =
				results.ResultSet[RESULT_SET].Rows.GroupBy(
								row => row.Values[CSTBL_PKG_ID_COL]).Where(
								group => group.Count() == data.Transforms.Count());

			// The grouped query is deferred, so this count and the following match each enumerate
			// it again over the already loaded rows.
			if (possibleDupsWithTransformCount.Count() == 0)
			{
				return false;
			}

			// The surviving groups are passed to HasMatchingTransforms together with the import's
			// transform list, and its result is the answer.
			return possibleDupsWithTransformCount.HasMatchingTransforms(data.Transforms);
		}

	/// <summary>
	/// Determine if duplicate packages exists based on the package information and if a transform, then transform list as well.
	/// </summary>
	/// <param name="uow">UnitOfWork</param>
	/// <param name="data">import data</param>
	/// <param name="parent">pass the ASCMGroups object being imported into.</param>
	/// <returns></returns>
	internal static bool HasDuplicatePackageInCatalog(UnitOfWork uow, PluginInfo.IImportData data, ASCMGroups parent)
		{
			// Only uow and data are checked; parent is dereferenced for its RowID just below.
			MethodHelper.ParamNullCheck(uow, data);
			// Options are read on every call; each Check flag decides whether its criterion is
			// sent as a value or as a null operand.
			DuplicatePackageOptions options = _provider.GetDuplicatePackageOptions();


			OperandValue rootId = new OperandValue(parent.RowID);
			OperandValue nullValue = new OperandValue(null);

			// Calls ASGetChildPackages with the parent's row id followed by package code, product
			// code, language and version, each replaced by the shared null operand when its option
			// is off.
			var dups = uow.ExecuteSproc("ASGetChildPackages",
										rootId,
										options.CheckPackageCode ? new OperandValue(data.PackageCode) : nullValue,
										options.CheckProductCode ? new OperandValue(data.ProductCode) : nullValue,
										options.CheckProductLanguage ? new OperandValue(data.ProductLanguage) : nullValue,
										options.CheckProductVersion ? new OperandValue(data.ProductVersion) : nullValue);

			// Any row in the first result set counts as a package-level duplicate.
			bool hasDupes = dups != null && dups.ResultSet != null && dups.ResultSet.Length != 0 && dups.ResultSet[RESULT_SET].Rows.Count() > 0;

			// For MSI imports with transforms the transform check narrows the package-level match,
			// so a transform mismatch clears it; an import without transforms keeps the match.
			if (options.CheckTransformList && String.Equals(Path.GetExtension(data.FileName), ".msi", StringComparison.OrdinalIgnoreCase))
			{
				// Example: a package-level match, an .msi import with two transforms and no
				// candidate holding exactly two matching transforms makes hasDupes false. The same
				// import with no transforms keeps true without another query.
				hasDupes &= !data.Transforms.Any() || HasDuplicatePackagesWithTransforms(uow, data, dups);
			}

			return hasDupes;
		}

		/// <summary>
		/// Determine if another package of the same suite has the same displayed product name.
		/// </summary>
		/// <param name="uow">UnitOfWork</param>
		/// <param name="data">import data</param>
		/// <returns></returns>
		internal static bool HasDuplicatePackageInCatalog(UnitOfWork uow, PluginInfo.IImportData data)
		{
			MethodHelper.ParamNullCheck(uow, data);

			// Selects suite member rows under the import's parent suite package, leaving out rows
			// whose PkgRowID_ is 0.
			XPCollection<ASCMSuitePackages> suitePackages = new XPCollection<ASCMSuitePackages>(uow, new BinaryOperator("ParentPkgRowID_", data.SuiteData.ParentPackageID) & !new BinaryOperator("PkgRowID_", 0));

			// Loads the packages named by those suite rows and filters them in memory by
			// DisplayedProductName, using C# string equality, which is ordinal and case-sensitive.
			var matchingPackageProductName = new XPCollection<ASCMPackage>(uow, new InOperator("RowID", suitePackages.Select(x => x.PkgRowID_)))
												 .Where(x => x.DisplayedProductName == data.DisplayedProductName);

			// Any sibling package with the same displayed name counts as a duplicate.
			return matchingPackageProductName != null && matchingPackageProductName.Count() > 0;
		}

		/// <summary>
		/// Validates if the provided display product name exists in the catalog and returns a new product display name if necessary.
		/// </summary>
		/// <param name="data">The import data that is being processed against the available catalog.</param>
		/// <param name="datalayer">The datalayer used for validation against the catalog.</param>
		/// <param name="options">Duplcate package options to be used if not the default package options.</param>
		internal static void RenameDuplicatePackage(PluginInfo.IImportData data, ICatalogDataLayer datalayer, DuplicatePackageOptions options = null)
		{
			// Exceptions below are logged as warnings and not rethrown; DisplayedProductName is
			// then left unchanged, since it is assigned only after the loop completes.
			MethodHelper.ParamNullCheck(data, datalayer);
			try
			{
				if (options == null)
				{
					// A caller that passes no options gets the stored duplicate-package options,
					// which also supply the name syntax.
					options = _provider.GetDuplicatePackageOptions();
				}
				// Builds the base name from the import data and the configured name syntax; the
				// loop below appends a counter only if that base is taken.
				var stringBase = GeneralUtilities.GetFormattedString(data, options.DuplicateNameSyntax);
				var count = 1;
				// The lookup is parameterized, so single quotes are kept as they are in both the
				// lookup and the package name.
				StringBuilder newName = new StringBuilder(stringBase);
				// Each probe runs its own catalog lookup through the data layer, so a name that
				// needs n suffixes costs n + 1 queries.
				var exists = DisplayedProductNameExistsInCatalog(datalayer, newName.ToString());
				// Tries base, base1, base2 and so on. Example: "App (2)" and "App (2)1" exist and
				// "App (2)2" does not: the first pass appends 1 and bumps count to 2, the second
				// appends 2 and finds it free.
				while (exists)
				{
					newName.Clear();
					newName.Append(stringBase + count);
					exists = DisplayedProductNameExistsInCatalog(datalayer, newName.ToString());
					count++;
				}
				data.DisplayedProductName = newName.ToString();

			}
			catch (Exception e)
			{
				Logging.logger.Warn("Non-fatal error occurred attempting to rename duplicate package.", e);
			}
		}

		/// <summary>
		/// Locates a  DeploymentType by DeploymentID
		/// </summary>
		/// <param name="uow">UnitOfWork to use</param>
		/// <param name="deploymentID">Target DistributionID field</param>
		/// <returns>ASCMPackageDeployment object (null if not found)</returns>
		public static ASCMPackageDeployment LocateDeploymentTypeByDistribution(UnitOfWork uow, string deploymentID)
		{
			// Returns the first deployment whose DeploymentID equals the given value, or null when
			// none matches.
			return uow.FindObject<ASCMPackageDeployment>(new BinaryOperator("DeploymentID", deploymentID));
		}

		internal static ASCMApplicationDeployment FindApplicationDeployment(Session session, string applicationID, string scopeID, SysConnectionPlugin plugin)
		{
			// All three conditions must hold: application id, connection plugin and scope id.
			return session.FindObject<ASCMApplicationDeployment>(new BinaryOperator("ApplicationID", applicationID) 
						& new BinaryOperator("ConnectionPluginID", plugin) 
						& new BinaryOperator("ScopeID", scopeID));
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Searches for a displayedProductName in the catalog.
		/// </summary>
		/// <param name="dataLayer">Catalog datalayer.</param>
		/// <param name="displayeProductName">The name to look for.</param>
		/// <returns>True if found, else false.</returns>
		private static bool DisplayedProductNameExistsInCatalog(ICatalogDataLayer datalayer, string displayeProductName)
		{
			// Fails on a null data layer before any query is made.
			MethodHelper.ParamNullOrEmptyCheck(datalayer);

			// An empty name is treated as not present, so no query runs for it.
			if (string.IsNullOrEmpty(displayeProductName))
			{
				return false;
			}
			// The data layer supplies the unit of work; an exact DisplayedProductName match on any
			// package returns true.
			return datalayer.Execute(uow => uow.FindObject<ASCMPackage>(new BinaryOperator("DisplayedProductName", displayeProductName)) != null);
		}

		internal static string BuildOriginalPackageLocationForRepository(string clientWorkstation, ASCMPackage package)
		{
			// for Software Repository packages, the original location is prepended with the client workstation machine name
			MethodHelper.ParamNullOrEmptyCheck(package, clientWorkstation);

			// Example: workstation "\\WS01" and location "D:\Packages\App" give
			// "\\WS01::D:\Packages\App".
			return String.Format("{0}::{1}", clientWorkstation, package.OriginalPackageLocation);
		}

		/// <summary>
		/// Determines if the Software Repository is in use and any necessary actions are configured.  Such actions 
		/// may include validation of package contents and database updates.
		/// </summary>
		/// <param name="connection">Connection to the database.</param>
		/// <param name="clientWorkstation">Client workstation in UNC format</param>
		/// <param name="package">ASCMPackage entity</param>
		/// <param name="transforms">Associated transforms.</param>
		/// <param name="receiptID">Guid or message correlation.</param>
		/// <returns>The repository result code; the success code if the repository is not in use.</returns>
		private static int PopulateRepository(string connection, string clientWorkstation, ASCMPackage package, List<string> transforms, Guid receiptID)
		{
			// Web applications and packages whose file name is an http or https URL skip the
			// repository and report the success code, so AddImportDataToCatalog keeps them.
			if (package.PkgType.IsWebApplication()
				|| package.OriginalMsiFileName.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
				|| package.OriginalMsiFileName.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				return SoftwareRepositoryWrapper.GetSoftRepSuccess();
			}

			// The argument check runs only for packages that reach the repository branch; package
			// itself is read by the test above.
			MethodHelper.ParamNullOrEmptyCheck(package, connection, clientWorkstation);

			

			// The wrapper is disposed when the block ends, including on the early return for a
			// disabled repository.
			using (SoftwareRepositoryWrapper updater = new SoftwareRepositoryWrapper(connection))
			{
				// A disabled repository reports success and leaves the package fields untouched.
				if (!updater.IsSoftwareRepositoryEnabled())
				{
					return SoftwareRepositoryWrapper.GetSoftRepSuccess();
				}

				Logging.logger.DebugFormat("Inserting {0} in to repository", package.OriginalMsiFileName);
				SendMessageEvent(receiptID, string.Format("Populating repository for package {0}", package.DisplayedProductName));

				// insert the package and resources at the root of the directory
				var packagePath = Path.Combine(package.OriginalPackageLocation, package.OriginalMsiFileName);
				// packagePath is built from the package's local location before that location is
				// rewritten below. Only EXE packages request a full directory copy.
				var options = new RepositoryImportOptions
				{
					PackageRowId = package.RowID,
					FilePath = packagePath,
					FullDirectoryCopy = (package.Flags == PackageType.eptEXE)
				};

				package.OriginalPackageLocation = BuildOriginalPackageLocationForRepository(clientWorkstation, package);
				package.FileName = STR_MANAGED_BY_SOFTWARE_REPO;
				package.SoftwareRepositoryFlag = 1;

				// Chooses the repository type from Flags; every type not named in
				// PackageTypeToRepositoryType maps to File.
				options.RepositoryType = PackageTypeToRepositoryType(package.Flags);

				// The same six exclusion entries are added for every repository import, whatever
				// the package type.
				options.FileExclusions.Add("citrixprofile");
				options.FileExclusions.Add("thinapppackage");
				options.FileExclusions.Add("app-vpackage");
				options.FileExclusions.Add("msipackage");
				options.FileExclusions.Add("thinstallpackage");					
				options.FileExclusions.Add("msi virtual");
					
				// Transforms are passed only when the list is non-null and non-empty.
				if (transforms != null && transforms.Any())
				{
					options.Transforms.AddRange(transforms);
				}					

				Logging.logger.DebugFormat("Completed inserting {0} in to respository", package.OriginalMsiFileName);

				// The wrapper's result code is returned unchanged; the caller compares it with
				// GetSoftRepSuccess.
				return updater.Add(options);
			}
		}	

		/// <summary>
		/// Converts an asset package type into a managed repository type.  This matters with  respect to the 
		/// legacy database format.
		/// </summary>
		/// <param name="packageType">Asset Studio package type.</param>
		/// <returns>Managed Asset repository type.</returns>
		private static ManagedRepositoryType PackageTypeToRepositoryType(PackageType packageType)
        {
            // Most virtual formats share the WindowsAppV repository type, while
            // executable packages (PackageType.eptEXE) map to File. The explicit File cases and the default
            // case give the same result.
            switch(packageType)
            {
                case PackageType.eptMSI:
                    return ManagedRepositoryType.Msi;
                case PackageType.eptSWD:
                    return ManagedRepositoryType.Swd;
                case PackageType.eptCAB:
                    return ManagedRepositoryType.Cab;
                case PackageType.eptAppV:
                case PackageType.eptThinApp:
                case PackageType.eptCitrix:
                case PackageType.eptMsiVirtual:
                    return ManagedRepositoryType.WindowsAppV;
                case PackageType.eptMSP:
                case PackageType.eptEXE:
                case PackageType.eptMSIX:
                case PackageType.eptAppx:
                case PackageType.eptAppxC:
                case PackageType.eptIOS:
                case PackageType.eptAPK:
                case PackageType.eptXAP:
                case PackageType.eptIOSDL:
                case PackageType.eptAPKDL:
                case PackageType.eptAPPXDL:
                case PackageType.eptXAPDL:
                    return ManagedRepositoryType.File;
                // Unlisted types such as eptPS1 and eptWebApp reach this default and map to File
                // as well.
                default:
                    return ManagedRepositoryType.File;
            }
        }

		/// <summary>
		/// Adds a fully populated package, suite, and transforms to the catalog.
		/// </summary>
		/// <param name="uow">The UoW to use.</param>
		/// <param name="pluginID">The PluginInfoID used during the import.</param>
		/// <param name="data">The object containing the data to store.</param>
		/// <param name="parentGroup">The object instance to be updated.</param>
		/// <param name="clientWorkstation">The client workstation.</param>
		/// <param name="receiptID">The message ID.</param>
		internal static ASCMPackage AddImportDataToCatalog(UnitOfWork uow, Guid pluginID, PluginInfo.IImportData data, ASCMGroups parentGroup, string clientWorkstation, Guid receiptID)
		{
			// This overload takes the error text first and fails on a null parent group; data and
			// uow are used without a check.
			MethodHelper.ParamNullCheck("Invalid ParentID in ImportToCatalog", parentGroup);
			Logging.logger.DebugFormat("Beginning data import for package {0}", data.OriginalPackageLocation);
			SendMessageEvent(receiptID, "Adding import data to catalog");

			// The ADO form of the connection string is built up front because PopulateRepository
			// opens its own connection rather than using uow.
			string connection = BuildADOConnectionString(uow.ConnectionString);
			ASCMPackage package;

			package = CreatePackage(uow, pluginID, data, receiptID);
			if (package == null)
			{
				return null;
			}

			// The first flush writes the package before its RowID is copied into the link row.
			uow.FlushChanges();

			// Non-web packages are linked to an application group, except suite child packages,
			// which get no group link here. Web apps are linked straight to the parent group.
			if (package.Flags != PackageType.eptWebApp)
			{
				if (data.SuiteData == null || !data.SuiteData.IsChildPackage)
				{
					// The returned application's group, not parentGroup, becomes the link's
					// parent.
					var application = GetApplicationOrDefault(uow, parentGroup, package, data, receiptID);
					
					var pkgGroup = new ASCMGroupPackages(uow);


					pkgGroup.ParentGroupCode = application.Group_.RowID;

					pkgGroup.PkgRowID_ = package.RowID;
					pkgGroup.MemberGroupCode = INVALID_MEMBER_GROUP_CODE;                 
				}
			}
			else
			{
				// Web-app packages use parentGroup directly as the link parent.
				var pkgGroup = new ASCMGroupPackages(uow);


				pkgGroup.ParentGroupCode = parentGroup.RowID;

				pkgGroup.PkgRowID_ = package.RowID;
				pkgGroup.MemberGroupCode = INVALID_MEMBER_GROUP_CODE;
			}

			// The second flush writes the link row before the repository step.
			uow.FlushChanges();

			// A repository failure returns null, but the package and link rows flushed above
			// remain in the unit of work; this method does not undo them.
			var status = PopulateRepository(connection, clientWorkstation, package, data.Transforms, receiptID) == SoftwareRepositoryWrapper.GetSoftRepSuccess();
			Logging.logger.DebugFormat("Data import for package {0}: {1}", data.OriginalPackageLocation, status);
			if (!status)
			{
				return null;
			}

			return package;
		}

		/// <summary>
		/// Builds an unsaved feature set from the package. Text is cut to fixed lengths:
		/// Description 4000 (250 * 16), Name 250, Vendor 50, VendorCode 25 and Version 50. Both
		/// vendor fields come from Manufacturer.
		/// </summary>
		public static ASCMFeatureSetPersistent CreateFeatureSet(UnitOfWork uow, ASCMPackage package)
		{
			var featureSet = new ASCMFeatureSetPersistent(uow)
			{
				Description = package.Comments.Truncate(250 * 16),
				SetType = 3,
				PkgRowID_ = package.RowID,
				Name = package.ProductName.Truncate(250),
				Vendor = package.Manufacturer.Truncate(50),
				VendorCode = package.Manufacturer.Truncate(25),
				Version = package.ProductVersion.Truncate(50)
			};

			return featureSet;
		}

		/// <summary>
		/// This function handles automatic creation of the software tag.
		/// </summary>
		public static bool CreateSoftwareTag(UnitOfWork uow, ASCMPackage package, int originalPackageID, Guid receiptID, bool updateTag)
		{
			// Any exception is logged, raised as a message and turned into false.
			try
			{
				// The auto-create option and the updateTag argument together decide whether the
				// result is acted on.
				bool autoCreate = _provider.GetSoftwareTagOptions().AutoCreateSoftwareTags;

				// Repository packages with a local checkout use the checked-out copy of the
				// original file; all other packages use GetPackagePath.
				var packagePath = package.InSoftwareRepository && !String.IsNullOrEmpty(package.GetLocalCheckedoutPath()) ?
									Path.Combine(package.GetLocalCheckedoutPath(), package.OriginalMsiFileName) :
									package.GetPackagePath();

				string connection = BuildADOConnectionString(uow.ConnectionString);


				// Progress messages are sent only when the tag will be acted on.
				if (autoCreate || updateTag)
				{
					Logging.logger.InfoFormat("Creating software tag for {0}", package.DisplayedProductName);
					SendMessageEvent(receiptID, string.Format("Creating software tag for {0}", package.DisplayedProductName));
				}

				string taggedTransformFile;

				// The tag creator runs whatever the flags are. Transform paths are joined with
				// ";", e.g. "C:\p\a.mst;C:\p\b.mst", or passed as null when the package has none.
				// The tag output goes to the package's own folder.
				bool success = SoftwareTagCreator.CreateSoftwareTag(
					packagePath,
					package.Transforms.Any() ? String.Join(";", package.TransformFilePaths) : null,
					package.RowID,
					originalPackageID,
					updateTag,
					connection,
					Path.GetDirectoryName(packagePath),
					out taggedTransformFile);

				// Only in this branch is a failure reported or the tagged transform added to the
				// package.
				if (autoCreate || updateTag)
				{
					if (!success)
					{
						Logging.logger.Error("Unable to create software tag transform file.");
						SendMessageEvent(receiptID, "Unable to create software tag transform file");
						return false;
					}

					SendMessageEvent(receiptID, "Files copied, saving tagging information");

					package.AddTransform(uow, taggedTransformFile);

					Logging.logger.InfoFormat("Software tag successfully created");
					SendMessageEvent(receiptID, "Software tag successfully created");

					return true;
				}
			}
			catch (Exception e)
			{
				string message = string.Format("An error occurred that prevented creation of the software tag: {0}", e.Message);

				Logging.logger.Error(message);
				SendMessageEvent(receiptID, message);

				return false;
			}

			// Reached when neither auto-create nor updateTag is set: the creator has still run,
			// but false is returned and no transform is added.
			return false;

		}

		/// <summary>
		/// Checks to see if an application with a duplicate name already exists within the same parent group.
		/// </summary>
		/// <param name="uow">Datalayer connection</param>
		/// <param name="parentId">Id of the parent group</param>
		/// <param name="name">The name of the application</param>
		/// <returns>True if unique, false otherwise.</returns>
		private static bool IsUniqueApplicationName(UnitOfWork uow, int parentID, string name)
		{
			// Quotes are doubled so the name stays a single SQL literal, e.g. "Men's Tools"
			// becomes 'Men''s Tools'. A result of 0 from IsDuplicateGroupName means the name is
			// unique.
			return ((Int32)uow.ExecuteScalar(String.Format("SELECT dbo.IsDuplicateGroupName({0}, '{1}')",
										 parentID,
										 name.Replace("'", "''")))) == 0;
		}		

		public static int LocateApplicationIdByPackageCode(UnitOfWork uow, int parentID, string packageCode)
		{
			int ApplicationId;
			// An empty or null package code returns 0 without a query; the N prefix makes the code
			// a Unicode literal.
			if (!string.IsNullOrEmpty(packageCode))
			{
				ApplicationId = (Int32)uow.ExecuteScalar(String.Format("SELECT dbo.LocateApplicationIdByPackageCode({0}, N'{1}')",
																		parentID,
																		packageCode.Replace("'", "''")));
			}
			else
			{
				ApplicationId = 0;
			}

			return ApplicationId;
		}

		public static bool IsPackageDeployable(UnitOfWork uow, int PkgRowID)
		{
			// This and the three lookups below each call one scalar SQL function with an integer
			// row id and treat any positive result as true.
			return ((Int32)uow.ExecuteScalar(String.Format("SELECT dbo.PackageIsDeployable({0})", PkgRowID))) > 0;
		}

		public static bool IsGroupDeployable(UnitOfWork uow, int GrpRowID)
		{
			return ((Int32)uow.ExecuteScalar(String.Format("SELECT dbo.GroupHasDeployablePackage({0})", GrpRowID))) > 0; 
		}

		public static bool DoesPackageHaveFixes(UnitOfWork uow, int PkgRowID)
		{
			return ((Int32)uow.ExecuteScalar(String.Format("SELECT dbo.PackageHasFixes({0})", PkgRowID))) > 0;
		}

		public static bool DoesGroupHaveFixes(UnitOfWork uow, int GrpRowID)
		{
			return ((Int32)uow.ExecuteScalar(String.Format("SELECT dbo.GroupHasFixes({0})", GrpRowID))) > 0;
		}

		#region Catalog Writing
			#region Private Methods

		private static ASCMApplication CreateApplication(UnitOfWork uow, ASCMPackage package, PluginInfo.IImportData importData, ASCMApplication application, ASCMGroups appGroup)
		{
			// A new application is always created and attached to appGroup; the application
			// argument's value is not read.
			application = new ASCMApplication(uow);

			application.Group_ = appGroup;
			// The configured application name wins; otherwise the product name is used.
			application.Name = !String.IsNullOrEmpty(importData.CMApplicationName) ? importData.CMApplicationName : importData.ProductName;
			// Non-positive revisions become 1. Example: 0 or -1 gives 1, while 3 stays 3.
			application.Version = importData.CMApplicationRevision <= 0 ? 1 : importData.CMApplicationRevision;
			// Blank or whitespace scope and application ids are stored as null rather than as
			// text.
			application.ScopeID = String.IsNullOrWhiteSpace(importData.CMScopeID) ? null : importData.CMScopeID;
			application.ApplicationID = String.IsNullOrWhiteSpace(importData.CMApplicationID) ? null : importData.CMApplicationID;

			// Truncation runs before CreateProperties, so properties are built from the already
			// shortened fields.
			application.HandleTruncations();

			application.CreateProperties(package, importData.ImportProperties);

			return application;
		}

		private static ASCMGroups CreateGroup(UnitOfWork uow, ASCMPackage package, string name)
		{
			// Both dates use the same UTC clock and are taken at creation; SetGroupAsApplication
			// runs after truncation.
			ASCMGroups group = new ASCMGroups(uow);
			group.GroupName = name;
			group.Description = "Application Group";
			group.Comments = package.Comments;
			group.CreatedDate = DateTime.UtcNow;
			group.ModifiedDate = DateTime.UtcNow;
			group.HandleTruncations();

			group.SetGroupAsApplication();

			return group;
		}

		private static string BuildADOConnectionString(string connectionString)
		{
			// Example: "Data Source=srv;Initial Catalog=db" becomes "PROVIDER=SQLNCLI11;Data
			// Source=srv;Initial Catalog=db".
			return "PROVIDER=SQLNCLI11;" + connectionString;
		}
		
		private static ASCMDeploymentType BuildDeploymentTypeObject(UnitOfWork uow, ASCMApplication application, ASCMPackage package, PluginInfo.IImportData importData)
		{
			MethodHelper.ParamNullCheck(uow);

			// An existing deployment type for the same application and package is reused as is, so
			// repeated calls do not add a second one.
			var dt = uow.FindObject<ASCMDeploymentType>(new BinaryOperator("Application.Oid", application.Oid) & new BinaryOperator("Package.RowID", package.RowID));


			if (dt == null)
			{
				// An SCCM-type package that is not a suite child gets the count of the
				// application's SCCM deployment types whose priority is not -1 as its priority.
				// Example: existing priorities 0, 1 and -1 give 2. Everything else gets -1.
				dt = new ASCMDeploymentType(uow)
				{
					Application = application,
					Package = package,
					Priority = package.Flags.IsSCCMType() && (importData.SuiteData == null || !importData.SuiteData.IsChildPackage) ? application.DeploymentTypes
																				.Where(x => x.Priority != -1).Count(type => type.Package.Flags.IsSCCMType()) : -1,
					ScopeID = String.IsNullOrWhiteSpace(importData.CMDeploymentScopeID) ? null : importData.CMDeploymentScopeID,
					DeploymentID = String.IsNullOrWhiteSpace(importData.CMDeploymentID) ? null : importData.CMDeploymentID
				};
			}

			return dt;
		}

		private static ASCMDependency CreateDependencyForAppV(UnitOfWork uow, ASCMDeploymentType currentDT, ASCMDeploymentType dependentDT)
		{
			// Each call creates a new dependency group named "Group1" owned by the current
			// deployment type.
			var dependencyGroup = new ASCMDependencyGroup(uow)
			{
				GroupName = "Group1",
				DeploymentType = currentDT
			};

			// Flushed so the group row is written before the dependency that points at it is
			// created.
			uow.FlushChanges();

			// The dependency marks currentDT's package as depending on dependentDT's package, with
			// Source set to Auto.
			return new ASCMDependency(uow)
			{
				Source = PackageSource.Auto,
				DependencyGroup = dependencyGroup,
				Package = currentDT.Package,
				DependencyPackage = dependentDT.Package,
				DependentDT = dependentDT,
				DeploymentType = currentDT
			};
		}

		private static ASCMDeploymentType GetDependentDeploymentTypeForAppV(UnitOfWork uow)
		{
			MethodHelper.ParamNullCheck(uow);

			// The collection is disposed on exit, while the returned object stays owned by uow.
			using (var dependentDTCollection = new XPCollection<ASCMDeploymentType>(uow))
			{
				SortingCollection sortingCollection = new SortingCollection();
				// Sorting by package RowID descending makes FirstOrDefault return the match with
				// the highest package row id, or null when none exists.
				sortingCollection.Add(new SortProperty("Package.RowID", SortingDirection.Descending));

				dependentDTCollection.Sorting = sortingCollection;
				// Only deployment types whose package has this exact UpgradeCode value are
				// considered.
				dependentDTCollection.Filter = new BinaryOperator("Package.UpgradeCode", "{515E0D38-8D2E-4B0C-B189-E9BAD1E773EE}");
				return dependentDTCollection.FirstOrDefault();
			}
		}

		private static ASCMInstaller BuildInstallerObject(UnitOfWork uow, ASCMApplication application, ASCMPackage package, ASCMDeploymentType deploymentType, bool createDetectionMethods, Dictionary<string, string> defaultValues)
		{
			MethodHelper.ParamNullCheck(uow);

			try
			{				
				// Each branch creates the installer, attaches it to the deployment type before
				// filling its properties, and returns it; unhandled types return null.
				switch (package.Flags)
				{
					//
					// MSI / MST / MSP
					//
					case PackageType.eptMSI:
						ASCMMsiInstaller msiInstaller = new ASCMMsiInstaller(uow);

						deploymentType.Installer = msiInstaller;
						msiInstaller.CreateInstallerProperties(application, deploymentType, defaultValues);
						
						if (createDetectionMethods)
						{
							msiInstaller.AddProductCodeDetection(package);
						
							// Is64Bit defaults to false when absent; text that bool.Parse rejects
							// throws and is caught below, returning null after the installer is
							// already attached.
							bool is64Bit = defaultValues.TryGetValue("Is64Bit", out string is64BitValue) ? bool.Parse(is64BitValue) : false;

							msiInstaller.AddShortcutDetection(deploymentType, is64Bit);
						}						
						return msiInstaller;

					// Script Installer
					case PackageType.eptPS1:
					// PowerShell and EXE packages share the script installer path, including its
					// optional detection rules.
					case PackageType.eptEXE:
						// PowerShell and executable packages both use the script
						// installer.
						var scriptInstaller = AddDetectionMethodsToScriptInstaller(uow, application, package, deploymentType, createDetectionMethods, defaultValues);								
						return scriptInstaller;

					case PackageType.eptMSIX:
						var msixInstaller = new ASCMMsixInstaller(uow);
						deploymentType.Installer = msixInstaller;
						msixInstaller.CreateInstallerProperties(application, deploymentType, defaultValues);
						return msixInstaller;

					case PackageType.eptAppx:
					case PackageType.eptAppxC:
						var appxInstaller = new ASCMAppxInstaller(uow);
						deploymentType.Installer = appxInstaller;
						appxInstaller.CreateInstallerProperties(application, deploymentType, defaultValues);
						return appxInstaller;

					case PackageType.eptIOS:
						var ipaInstaller = new ASCMIpaInstaller(uow);
						deploymentType.Installer = ipaInstaller;
						ipaInstaller.CreateInstallerProperties(application, deploymentType, defaultValues);
						return ipaInstaller;

					case PackageType.eptAPK:
						var apkInstaller = new ASCMApkInstaller(uow);
						deploymentType.Installer = apkInstaller;
						apkInstaller.CreateInstallerProperties(application, deploymentType, defaultValues);
						return apkInstaller;

					case PackageType.eptAppV:
						// App-V installers depend on the matching csVpAppVPackage row; without it
						// null is returned and no installer is attached.
						var appVPackage = uow.FindObject<csVpAppVPackage>(new BinaryOperator("PkgRowID_", package.RowID));
						if (appVPackage == null)
						{
							return null;
						}

						switch (appVPackage.PackageType)
						{
							// 4.x packages get an installer with no properties, while 5.x packages
							// also copy App-V details from the package row.
							case AppVPackageType.eptAppV4xDesktop:
							case AppVPackageType.eptAppV4xServer:
								var appvInstaller = new ASCMAppvInstaller(uow);
								deploymentType.Installer = appvInstaller;
								return appvInstaller;
							case AppVPackageType.eptAppV5xDesktop:
								var appV5Installer = new ASCMAppV5XInstaller(uow);
								deploymentType.Installer = appV5Installer;
								appV5Installer.AddAppVDetails(package, appVPackage);
								return appV5Installer;
							default:
								return null;
						}

					// Deep Linking Types
					case PackageType.eptAPKDL:
						var apkDeepLinkInstaller = new ASCMApkDeepLinkInstaller(uow);
						deploymentType.Installer = apkDeepLinkInstaller;
						apkDeepLinkInstaller.CreateInstallerProperties(application, deploymentType, defaultValues);
						return apkDeepLinkInstaller;

					case PackageType.eptIOSDL:
						var ipaDeepLinkInstaller = new ASCMIpaDeepLinkInstaller(uow);
						deploymentType.Installer = ipaDeepLinkInstaller;
						ipaDeepLinkInstaller.CreateInstallerProperties(application, deploymentType, defaultValues);
						return ipaDeepLinkInstaller;

					case PackageType.eptAPPXDL:
						var appxDeepLinkInstaller = new ASCMAppxDeepLinkInstaller(uow);
						deploymentType.Installer = appxDeepLinkInstaller;
						appxDeepLinkInstaller.CreateInstallerProperties(application, deploymentType, defaultValues);
						return appxDeepLinkInstaller;

					case PackageType.eptXAPDL:
						var xapDeepLinkInstaller = new ASCMXapDeepLinkInstaller(uow);
						deploymentType.Installer = xapDeepLinkInstaller;
						xapDeepLinkInstaller.CreateInstallerProperties(application, deploymentType, defaultValues);
						return xapDeepLinkInstaller;

					// Types with no installer, such as web apps or CAB packages, return null with
					// the deployment type unchanged.
					default:
						return null;
				}
			}

			catch (Exception ex)
			{
				// Errors are logged at debug level only, and the method returns null.
				Logging.logger.DebugFormat(String.Format("Unable to build installer object due to {0}. More info {1}", ex.Message, ex.StackTrace));
			}
			return null;
		}

		private static ASCMScriptInstaller AddDetectionMethodsToScriptInstaller(UnitOfWork uow, ASCMApplication application, ASCMPackage package, ASCMDeploymentType deploymentType, bool createDetectionMethods, Dictionary<string, string> defaultValues)
		{
			var scriptInstaller = new ASCMScriptInstaller(uow);
			deploymentType.Installer = scriptInstaller;
			scriptInstaller.CreateInstallerProperties(application, deploymentType, defaultValues);

			if (createDetectionMethods)
			{
				// Product-code detection needs both a product code and a version; without either,
				// only the feed rules below can apply.
				if (!String.IsNullOrEmpty(package.ProductCode) && !String.IsNullOrEmpty(package.ProductVersion))
				{
					scriptInstaller.AddProductCodeDetection(package);
				}
				// Feed rules are added only when the default values carry the package-feed keys.
				AddPackageFeedDetectionMethods(scriptInstaller, deploymentType, defaultValues);
			}

			return scriptInstaller;
		}

		/// <summary>
		/// Add Detection Methods for Package Feed Porvider.
		/// </summary>
		/// <param name="scriptInstaller">The Script Installer object.</param>
		/// <param name="deploymentType">The current deployment type.</param>
		/// <param name="packageFeedInstallerData">Other package feed installer data that will provide an insight on how to construct detection rules.</param>
		private static void AddPackageFeedDetectionMethods(ASCMScriptInstaller scriptInstaller, ASCMDeploymentType deploymentType, Dictionary<string, string> packageFeedInstallerData)
		{
			// Check for package feed specific parameters.
			if (packageFeedInstallerData.TryGetValue("PackageFeedPlatform", out string platformValue) && packageFeedInstallerData.ContainsKey("PackageFeedFileName")
				&& packageFeedInstallerData.ContainsKey("PackageFeedInstallationPath"))
			{
				// Example: platform "x64" or "X64" gives a 64-bit rule, while "x86" gives a 32-bit
				// one.
				bool is64Bit = Is64BitPlatformApp(platformValue);
				scriptInstaller.AddFileExistenceDetectionMethod(deploymentType.Package, packageFeedInstallerData["PackageFeedFileName"], packageFeedInstallerData["PackageFeedInstallationPath"], is64Bit);
				if (packageFeedInstallerData.ContainsKey("PackageFeedFileVersion"))
				{
					scriptInstaller.AddFileVersionDetectionMethod(deploymentType.Package, packageFeedInstallerData["PackageFeedFileName"], packageFeedInstallerData["PackageFeedInstallationPath"], packageFeedInstallerData["PackageFeedFileVersion"], is64Bit);
				}
			}
		}

		/// <summary>
		/// Check if the platform is of 64 bit architecture.
		/// </summary>
		/// <param name="value">The platform value.</param>
		/// <returns>True if the platform is x64.</returns>
		private static bool Is64BitPlatformApp(string value)
		{
			// Case-insensitive comparison with "x64"; any other value, including "amd64", counts
			// as 32-bit.
			return value.EqualsIgnoreCase("x64") ? true : false;
		}

		/// <summary>
		/// Deletes package-specific rows in the specified data storage tables.
		/// </summary>
		/// <param name="customStorage">List of custom data storage tables to clear.</param>
		/// <param name="session">The session used to clear the data storage.</param>
		/// <param name="parentPackage">Package instance.</param>
		/// <param name="receiptID">Message correlation key.</param>
		/// <returns>True on success, false otherwise.</returns>
		internal static bool DeleteCustomData(Session session, IEnumerable<PluginInfo.ICustomStorage> customStorage, ASCMPackage parentPackage, ASCMDeploymentType parentDeploymentType, ASCMApplication parentApplication, Guid receiptID)

        {
            // Only storage, session and package are checked; the deployment type and application
            // are passed on as given.
            MethodHelper.ParamNullCheck(customStorage, session, parentPackage);

			Logging.logger.DebugFormat("Deleting Custom Data for {0}", parentPackage.OriginalMsiFileName);
			SendMessageEvent(receiptID, string.Format("Deleting custom data for package {0}", parentPackage.DisplayedProductName));

			bool success = false;

			try
			{
				// An empty list counts as success. This return is inside the try, so the finally
				// still sends SET ANSI_WARNINGS ON.
				if (!customStorage.Any())
				{
					SendMessageEvent(receiptID, string.Format("No custom data found for package {0}", parentPackage.DisplayedProductName));
					return true;
				}

				// ANSI warnings are off for the whole delete and are restored in the finally, even
				// when an exception is thrown.
				session.ExecuteNonQuery("SET ANSI_WARNINGS OFF");

				foreach (PluginInfo.ICustomStorage table in customStorage)
				{
					var tableName = table.StorageName;
					// OBJECT_ID with type 'U' tests whether the storage name is an existing user
					// table, with quotes doubled in the name.
					if (1 == (Int32)session.ExecuteScalar(String.Format("IF OBJECT_ID('{0}', 'U') IS NOT NULL SELECT 1 ELSE SELECT 0", tableName == null ? null : tableName.Replace("'", "''"))))
					{
						DeleteDatabaseTable dbTable = new DeleteDatabaseTable(session, tableName, parentPackage, parentApplication, parentDeploymentType);
									
						// success becomes true if any table deletes rows and never goes back to
						// false, so the result means at least one delete worked.
						if (dbTable.DeletePackageData())
						{
							success = true;
							Logging.logger.DebugFormat("Deleted data rows from {0} for {1}", tableName, parentPackage.OriginalMsiFileName);
							SendMessageEvent(receiptID, string.Format("Deleted data rows from {0} for {1}", tableName, parentPackage.OriginalMsiFileName));
						}
						else
						{
							Logging.logger.DebugFormat("Unable to delete data for table {0} for package {1}: this may be because there is no data or there's no relationship to follow", tableName, parentPackage.OriginalMsiFileName);
						}
					}
					else
					{
						// A storage name that is not a table means the data sits in
						// ASCMPackageData, so all of the package's rows there are deleted; this
						// repeats for each such name.
						using (var packageData = new XPCollection<ASCMPackageData>(session, new BinaryOperator("PkgRowID_", parentPackage.RowID)))
						{
							CatalogDataLayer.DeleteCollection(packageData);
							success = true;
						}
					}
				}
			}
			finally
			{
				session.ExecuteNonQuery("SET ANSI_WARNINGS ON");
			}

			Logging.logger.DebugFormat("Completed Custom Data delete for {0}", parentPackage.OriginalMsiFileName);

			return success;
		}

		private static void FixupTableRow(Dictionary<string, object> row, string fileColumn, string originalFileColumn, string rootDirectory, string originalPackagePath)
        {
            //we need to force the files referenced in the custom table to exist at the package location.
            //The files in the tables will most likely include directory names they should not.
            row[fileColumn] = Path.GetFileName(row[fileColumn].ToString());
            // The original path prefix is swapped for the package's current folder. Example:
            // "\\srv\pkgs\App\t1.mst" with original path "\\srv\pkgs\App" and root "D:\Repo\App"
            // becomes "D:\Repo\App\t1.mst". Replace is case-sensitive and replaces every
            // occurrence.
            string originalTrans = row[originalFileColumn].ToString();
            originalTrans = originalTrans.Replace(originalPackagePath, rootDirectory);
            row[originalFileColumn] = originalTrans;
        }

		/// <summary>
		/// Inserts package-specific rows in the specified data storage tables.
		/// </summary>
		/// <param name="customStorage">List of custom data storage tables to update.</param>
		/// <param name="session">The session used to feed the data storage.</param>
		/// <param name="parentPackage">Package instance.</param>
		/// <param name="receiptID">Message correlation key.</param>
		internal static void InsertCustomData(IEnumerable<PluginInfo.ICustomStorage> customStorage, Session session, ASCMPackage parentPackage, Guid receiptID, bool isUpdateRequest = false)
		{
			MethodHelper.ParamNullCheck(customStorage, session, parentPackage);

			Logging.logger.DebugFormat("Inserting Custom Data for {0}", parentPackage.OriginalMsiFileName);
			SendMessageEvent(receiptID, string.Format("Inserting custom data for package {0}", parentPackage.DisplayedProductName));

            // Holds the tables whose identity state must be restored in the finally.
            List<InsertDatabaseTable> tablesWithIdentitySet = new List<InsertDatabaseTable>(customStorage.Count());
			// True as soon as any storage entry has ValidateData false; it then decides whether
			// tables are tracked for identity restore and whether identity insert is turned off
			// after each table.
			bool validateData = customStorage.Any(c => c.ValidateData == false);
			try
			{
				// Warnings are off for every insert below and are restored in the finally.
				session.ExecuteNonQuery("SET ANSI_WARNINGS OFF");

				// Next identity values for every named storage are cached before the first insert,
				// in a single call.
				InsertDatabaseTable.CacheTableNextIdentityValues(session, parentPackage, customStorage.Select(x => x.StorageName));


				// Transform and patch path fixups apply only to repository packages. Each fixup
				// flag is cleared after its first matching table, so at most one table of each
				// kind is rewritten.
				bool performMstFixup = parentPackage.InSoftwareRepository;
				bool performMspFixup = parentPackage.InSoftwareRepository;

				foreach (PluginInfo.ICustomStorage tableData in customStorage)
				{
					var tableName = tableData.StorageName;

					SendMessageEvent(receiptID, string.Format("\tTable {0}", tableName));

					// Mobile feature rows are resolved before the table check, so unmatched
					// features are dropped whichever branch stores them.
					if (MobileFeatureTables.Contains(tableName))
					{
						CompleteMobileFeatureData(session, tableData.Rows);
					}

					performMstFixup = PackageServices.FixMST(parentPackage, performMstFixup, tableData, tableName);
					performMspFixup = PackageServices.FixMSP(parentPackage, performMspFixup, tableData, tableName);
					// Same user-table test as in DeleteCustomData; existing tables get SQL
					// inserts, other names become key-value rows.
					if (1 == (Int32)session.ExecuteScalar(String.Format("IF OBJECT_ID('{0}', 'U') IS NOT NULL SELECT 1 AS result ELSE SELECT 0 AS result;", tableName == null ? null : tableName.Replace("'", "''"))))
					{

						// The storage entry is cast to StorageSpecification; any other
						// implementation throws, and the error is logged and rethrown below.
						InsertDatabaseTable dbTable = new InsertDatabaseTable(session, tableName, (PluginInfo.StorageSpecification)tableData, parentPackage);
                        if (dbTable.HasData)
                        {
							// The table is tracked before its SQL runs, so the finally restores it
							// even when an insert throws.
							if (validateData)
							{
								tablesWithIdentitySet.Add(dbTable);
							}

                            ProcessCustomSql(session, receiptID, dbTable, isUpdateRequest);

                            if (validateData)
							{
                                dbTable.SetIdentityInsert(false);
                            }

                            // A log row is written for each table that still has rows, keyed on
                            // whether the table shares any column with
                            // DatabaseTable.PackageColumns.
                            if (dbTable.Rows.Rows.Any())
                            {
                                // Special reference in AppModal to ASCMCustomTableLog for the Insert
                                ASCMPackageData assocAndSizeLog = new ASCMPackageData(session)
                                {
                                    StorageName = STR_ASCMCustomTableLog,
                                    EntityKey = dbTable.Columns.Join(DatabaseTable.PackageColumns, x => x, y => y, (x, y) => x).Any() ?
                                                STR_ASCMCustomTableLog_Association : STR_ASCMCustomTableLog_NoAssociation,
                                    EntityValue = tableName,
                                    PkgRowID_ = parentPackage
                                };
                            }
                        }                        
					}
					else
					{
						// Each row's entries become separate ASCMPackageData rows. Example: {Name:
						// "x", Size: null} gives two rows, with Size stored as an empty string.
						foreach (Dictionary<string, object> row in tableData.Rows)
						{
							foreach (KeyValuePair<string, object> kvp in row)
							{
								new ASCMPackageData(session)
								{
									StorageName = tableData.StorageName,
									EntityKey = kvp.Key,
									EntityValue = kvp.Value != null ? kvp.Value.ToString() : string.Empty,
									PkgRowID_ = parentPackage
								}.HandleTruncations();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logging.logger.ErrorFormat("Error inserting custom data : {0}", ex);
				// Errors are logged and rethrown; the finally still restores table states and
				// warnings first.
				throw;
			}
			finally
			{
				// Only tables tracked above are restored, and that happens only when validateData
				// was true.
				if (tablesWithIdentitySet.Any())
				{
					InsertDatabaseTable.RestoreTableStates(tablesWithIdentitySet);
				}

				session.ExecuteNonQuery("SET ANSI_WARNINGS ON");
			}

			Logging.logger.DebugFormat("Completed Custom Data insert for {0}", parentPackage.OriginalMsiFileName);
		}

		private static void ProcessCustomSql(Session session, Guid receiptID, InsertDatabaseTable dbTable, bool isUpdateRequest)
		{
			// Update requests use insert-or-update queries, so rows that already exist are updated
			// rather than inserted again.
			var insertSqlStatements = isUpdateRequest ? dbTable.GetTableInsertOrUpdateQueries() : dbTable.GetTableInsertQueries();

			foreach (var query in insertSqlStatements)
			{
                try
                {
                    // Queries carry their values as parameters.
                    session.ExecuteNonQuery(query.Sql, query.ParameterNames, query.ParameterValues);
                }
				catch (SqlExecutionErrorException x)
				{
					// The registry flag decides whether a failed statement ends the import or is
					// only reported while later statements still run. Only
					// SqlExecutionErrorException is handled this way; any other exception
					// propagates.
					if (_errorOnSqlInsert)
					{
						throw;
					}
					SendMessageEvent(receiptID,
					 String.Format("Warning: A SQL Error was ignored as part of the import process.  Review log for further information. Failing statement {0}",
					query));

					Logging.logger.Warn("The following query reported errors that were ignored", x);
				}
			}
		}

		private static bool FixMSP(ASCMPackage parentPackage, bool performMspFixup, PluginInfo.ICustomStorage customTable, string tableName)
		{
			//point the transform at the reference copy
			if (performMspFixup && tableName.EqualsIgnoreCase("cstblPatchFile"))
			{
				// Clearing the flag stops any later cstblPatchFile entry in the same insert from
				// being rewritten.
				performMspFixup = false;
				// The root is the folder of the current package path, and the original package
				// path is the text replaced in each OriginalPatchLocation.
				var rootDirectory = Path.GetDirectoryName(parentPackage.GetPackagePath());
				var packageFileOriginalPath = parentPackage.GetOriginalPackagePath();
				foreach (Dictionary<string, object> row in customTable.Rows)
				{
					FixupTableRow(row, "PatchFile", "OriginalPatchLocation", rootDirectory, packageFileOriginalPath);
				}
			}

			return performMspFixup;
		}

		private static bool FixMST(ASCMPackage parentPackage, bool performMstFixup, PluginInfo.ICustomStorage customTable, string tableName)
		{
			//point the transform at the reference copy
			if (performMstFixup && tableName.EqualsIgnoreCase(TRANSFORM_TABLE))
			{
				// Same one-time rule as FixMSP, applied to TransformFile and
				// OriginalTransformLocation in the transform table.
				performMstFixup = false;
				var rootDirectory = Path.GetDirectoryName(parentPackage.GetPackagePath());
				var packageFileOriginalPath = parentPackage.GetOriginalPackagePath();
				foreach (Dictionary<string, object> row in customTable.Rows)
				{
					FixupTableRow(row, "TransformFile", "OriginalTransformLocation", rootDirectory, packageFileOriginalPath);
				}
			}

			return performMstFixup;
		}

		private static void CompleteMobileFeatureData(Session session, List<Dictionary<string, object>> customRows)
		{

			List<Dictionary<string, object>> rowsToRemove = new List<Dictionary<string, object>>();
			// Feature definitions are loaded once per call and searched in memory for each row.
			List<ASCMFeatureDefinition> featureDef = session.GetObjectsFromSproc<ASCMFeatureDefinition>(ASCMFeatureDefinition.GetColumnMappings(), SP_MOBILE_GET_FEATURES).ToList();
			foreach (var row in customRows)
			{
				//get the feature set id from the feature dictionary
				var featureSetIdFromDictionary = featureDef.Find(x => x.Name.Trim().EqualsIgnoreCase(row[FEATURE_DEFINITION_NAME].ToString()));

				if (featureSetIdFromDictionary != null)
				{
					// A matched row swaps its name entry for the definition id, which is the
					// column the insert expects.
					row.Remove(FEATURE_DEFINITION_NAME);
					row.Add(FEATURE_DEFINITION_ID, featureSetIdFromDictionary.FeatureDefinitionID);
				}
				else
				{
					// Unmatched rows are collected and removed after the loop, because the list
					// cannot change while it is being enumerated.
					rowsToRemove.Add(row);
				}
			}

			//Clean out rows that do not have a Feature Definition
			rowsToRemove.ForEach(x =>
			{
				customRows.Remove(x);
				// Removed rows still hold their name key, since only matched rows had it removed.
				Logging.logger.DebugFormat("Feature {0} was not found in the feature definition table. Feature has been removed from policy", x[FEATURE_DEFINITION_NAME].ToString());
			});
		}

		/// <summary>
		/// Updates an ASCMPackage instance using the data from an ImportData object.
		/// </summary>
		/// <param name="package">The package to be updated.</param>
		/// <param name="data">The data to import.</param>
		/// <returns>The updated package.</returns>
		public static ASCMPackage UpdatePackageData(ASCMPackage package, PluginInfo.IImportData data)
		{
			package.PackageCode = data.PackageCode;
			package.ProductCode = data.ProductCode;
			package.UpgradeCode = data.UpgradeCode;
			package.ProductVersion = data.ProductVersion;
			package.ProductName = data.ProductName;
			package.Manufacturer = data.Manufacturer;
			package.ProductLanguage = data.ProductLanguage;
			package.FileName = package.InSoftwareRepository ? package.FileName : data.FileName;
			package.Comments = data.Comments;
			package.ImportDate = data.ImportDate;
			package.FileModifiedDate = data.FileModifiedDate;
			package.DisplayedProductName = data.DisplayedProductName;
			package.OriginalMsiFileName = data.OriginalMSIFileName;
			package.OriginalPackageLocation = package.InSoftwareRepository ? package.OriginalPackageLocation : data.OriginalPackageLocation;

			package.HandleTruncations();
			package.CheckNulls();
			// Repository packages keep the FileName and OriginalPackageLocation that
			// PopulateRepository wrote; every other field comes from the import data before
			// truncation and null checks. The same instance is returned.
			return package;
		}


		/// <summary>
		/// Creates a fully populated ASCMPackage instance using the data from an ImportData object.
		/// </summary>
		/// <param name="session">The session to back the object.</param>
		/// <param name="pluginID">The PluginInfoID used during the import.</param>
		/// <param name="data">The data to use to build the package.</param>
		/// <param name="receiptID">The magic thing to tie the messages together to be raise as event.</param>
		/// <returns>The populated package.</returns>
		public static ASCMPackage CreatePackage(Session session, Guid pluginID, PluginInfo.IImportData data, Guid receiptID)
		{
			MethodHelper.ParamNullCheck(session);

			SendMessageEvent(receiptID, string.Format("Creating package for {0}", data.DisplayedProductName));
			// The plugin must be registered as a supported package type; otherwise no package is
			// created.
			var pluginType = session.FindObject<ASCMSupportedPackageTypes>(new BinaryOperator("PluginID", pluginID));

			if (pluginType != null)
			{
				// After this initializer, Flags takes the import's PkgType, or the plugin's mapped
				// type when PkgType is -1. Example: -1 from an MSI plugin gives eptMSI.
				ASCMPackage package = new ASCMPackage(session)
				{
					PackageCode = data.PackageCode,
					ProductCode = data.ProductCode,
					UpgradeCode = data.UpgradeCode,
					ProductVersion = data.ProductVersion,
					ProductName = data.ProductName,
					Manufacturer = data.Manufacturer,
					ProductLanguage = data.ProductLanguage,
					FileName = data.FileName,
					Comments = data.Comments,
					ImportDate = data.ImportDate,
					FileModifiedDate = data.FileModifiedDate,
					DisplayedProductName = data.DisplayedProductName,
					OriginalMsiFileName = data.OriginalMSIFileName,
					OriginalPackageLocation = data.OriginalPackageLocation,
				};

				package.Flags = (PackageType)(data.PkgType == -1 ? (int)pluginType.ToPackageType() : data.PkgType);

				package.PkgType = pluginType;

				package.HandleTruncations();

				package.CheckNulls();

				return package;
			}

			// Unsupported plugins are reported both to the log and as a message, and null tells
			// AddImportDataToCatalog to stop.
			var message = String.Format("Package not added to Catalog; Plugin {0} is not supported", pluginID);
			Logging.logger.Error(message);
			SendMessageEvent(receiptID, message);

			return null;
		}

		/// <summary>
		/// Adds rows to the ASCMSuitePackages table for all sub-packages in a suite.
		/// </summary>
		internal static void InsertChildPackages(PluginInfo.IImportData data, Session session, ASCMPackage parentPackage, Guid receiptID)
		{
			// data itself is not checked, only its SuitePackages list.
			MethodHelper.ParamNullCheck(data.SuitePackages, session, parentPackage);

			Logging.logger.DebugFormat("Inserting bundled packages for {0}", parentPackage.OriginalMsiFileName);

			// For a wrapped package the source package is looked up once; if it is not found, each
			// entry falls back to its own values.
			var wrappedPackage = data.WrapData.IsWrappedPackage ? session.FindObject<ASCMPackage>(new BinaryOperator("RowID", data.WrapData.SourcePackageID)) : null;
			bool isWrappedPackage = wrappedPackage != null;
			foreach (PluginInfo.SuitePackage package in data.SuitePackages)
			{
				// With a found wrapped source, every suite row takes that package's id, name,
				// product code and version, and only FileName comes from the entry.
				var suitePackage = new ASCMSuitePackages(session)
				{
					PkgRowID_ = isWrappedPackage ? data.WrapData.SourcePackageID : package.PackageId,
					ParentPkgRowID_ = parentPackage,
					PackageName = isWrappedPackage ? wrappedPackage.ProductName : package.PackageName,
					ProductCode = isWrappedPackage ? wrappedPackage.ProductCode : package.ProductCode,
					ProductVersion = isWrappedPackage ? wrappedPackage.ProductVersion : package.ProductVersion,
					FileName = package.FileName,
				};

				suitePackage.HandleTruncations();
			}
		}

		public static bool IsFSBConfigured(Session session)
		{
			MethodHelper.ParamNullCheck(session);

			// True when a SysConnectionInfo row has exactly this Name.
			return session.FindObject<SysConnectionInfo>(new BinaryOperator("Name", "WelrotecBUS")) != null;
		}

		/// <summary>
		/// Sends events to the UI.
		/// </summary>
		/// <param name="receiptID">The receiptID used in communications for informative only.</param>
		/// <param name="message">The message to send.</param>
		private static void SendMessageEvent(Guid receiptID, string message)
		{
			// An empty receipt Guid turns messages off, so callers without a receipt pass
			// default(Guid).
			if (receiptID == default(Guid))
			{
				return;
			}

			// Messages are raised with no sender and always as Verbose.
			EventNexus.Raise(null, new ProviderMessageEventArgs(new TransactionMessage(message, receiptID, PluginInfo.TransactionMessageType.Verbose)));
		}

		/// <summary>
		/// Copies the contents of a Web App package object to a PS1 package.
		/// </summary>
		/// <param name="source">source package (tans app object).</param>
		/// <param name="target">target package (created PS1).</param>
		internal static void CopyAppModalDataToPackage(ASCMPackage source, ASCMPackage target)
		{
			// Requirements, supersedence and dependencies are moved to the target and its first
			// deployment type. These loops are outside the try, so a target with no deployment
			// type throws to the caller.
			using (var requirementCollection = new XPCollection<ASCMRequirement>(source.Session, new BinaryOperator("Package", source)))
			{
				foreach (var item in requirementCollection)
				{
					item.Package = target;
					item.DeploymentType = target.ASCMDeploymentTypes[0];
				}
			}
			using (var supercedencCollection = new XPCollection<ASCMSupercedence>(source.Session, new BinaryOperator("Package", source)))
			{
				foreach (var item in supercedencCollection)
				{
					item.Package = target;
					item.DeploymentType = target.ASCMDeploymentTypes[0];
				}
			}
			using (var depCollection = new XPCollection<ASCMDependency>(source.Session, new BinaryOperator("Package", source)))
			{
				foreach (var item in depCollection)
				{
					item.Package = target;
					// The dependency group's own deployment type moves with the dependency,
					// keeping the two consistent.
					item.DeploymentType = item.DependencyGroup.DeploymentType = target.ASCMDeploymentTypes[0];
				}
			}
			// Dependencies pointing at the source are redirected, so dependents now rely on the
			// target.
			using (var dependentsCollection = new XPCollection<ASCMDependency>(source.Session, new BinaryOperator("DependencyPackage", source)))
			{
				foreach (var item in dependentsCollection)
				{
					item.DependencyPackage = target;
					item.DependentDT = target.ASCMDeploymentTypes[0];
				}
			}
			try
			{
				// Content properties are copied by name; a name missing in the target throws, and
				// the catch then skips everything that follows.
				foreach (ASCMPropertyValue propContentSource in source.ASCMContents[0].Properties)
				{
					target.ASCMContents[0].Properties.Where(x => x.PropertyName.Equals(propContentSource.PropertyName)).FirstOrDefault().Value = propContentSource.Value;
				}
				// These strings are property paths used in criteria: the owning installer
				// reference and the property class name.
				var scriptInstallerOID = "Property.Class";
				var scriptInstallerPropContent = "ScriptInstaller";
				XPCollection<ASCMPropertyValue> programsSource = null;
				var scriptInstallerClass = "ASCMScriptInstaller";
				var msiInstallerClass = "MsiInstaller";
				using (var newPropPrograms = new XPCollection<ASCMPropertyValue>(target.Session,
							new BinaryOperator(scriptInstallerPropContent, target.ASCMDeploymentTypes[0].Installer.Oid)
							& new BinaryOperator(scriptInstallerOID, scriptInstallerClass)))
				{
					// Program properties come from the MSI installer or the executable's script
					// installer. Any other source type leaves programsSource null, so the loop
					// throws and the rest of the copy stops.
					if (source.Flags == PackageType.eptMSI)
					{
						programsSource = new XPCollection<ASCMPropertyValue>(source.Session,
									new BinaryOperator(msiInstallerClass, source.ASCMDeploymentTypes[0].Installer.Oid)
									& new BinaryOperator(scriptInstallerOID, "ASCMMsiInstaller"));
					}
					else if (source.Flags == PackageType.eptEXE)
					{
						programsSource = new XPCollection<ASCMPropertyValue>(source.Session,
									new BinaryOperator(scriptInstallerPropContent, source.ASCMDeploymentTypes[0].Installer.Oid)
									& new BinaryOperator(scriptInstallerOID, scriptInstallerClass));
					}
					foreach (ASCMPropertyValue programsSourceProp in programsSource)
					{
						// Install and uninstall command lines are not copied, so the target keeps
						// its own.
						if (!programsSourceProp.PropertyName.Equals("InstallCommandLine")
						 && !programsSourceProp.PropertyName.Equals("UninstallCommandLine"))
						{
							newPropPrograms.Where(prop => prop.PropertyName.Equals(programsSourceProp.PropertyName))
										   .FirstOrDefault().Value = programsSourceProp.Value;
						}
					}
				}

				var userExperienceClass = "ASCMScriptUserExperience";
				XPCollection<ASCMPropertyValue> userexperienceSource = null;
				using (var newPropUserExperience = new XPCollection<ASCMPropertyValue>(target.Session,
							new BinaryOperator(scriptInstallerPropContent, target.ASCMDeploymentTypes[0].Installer.Oid)
							& new BinaryOperator(scriptInstallerOID, userExperienceClass)))
				{
					// User-experience properties come from the MSI or script user-experience
					// class, picked by source type in the same way as program properties.
					if (source.Flags == PackageType.eptMSI)
					{
						userexperienceSource = new XPCollection<ASCMPropertyValue>(source.Session,
									new BinaryOperator(msiInstallerClass, source.ASCMDeploymentTypes[0].Installer.Oid)
									& new BinaryOperator(scriptInstallerOID, "ASCMMsiUserExperience"));
					}
					else if (source.Flags == PackageType.eptEXE)
					{
						userexperienceSource = new XPCollection<ASCMPropertyValue>(source.Session,
									new BinaryOperator(scriptInstallerPropContent, source.ASCMDeploymentTypes[0].Installer.Oid)
									& new BinaryOperator(scriptInstallerOID, userExperienceClass));
					}
					foreach (ASCMPropertyValue userexperienceSourceProp in userexperienceSource)
					{
						newPropUserExperience.Where(prop => prop.PropertyName.Equals(userexperienceSourceProp.PropertyName))
											 .FirstOrDefault().Value = userexperienceSourceProp.Value;
					}
				}
				// Return codes are created as new rows on the target's installer rather than moved
				// from the source.
				for (var i = 0; i < source.ASCMReturnCodesCollection.Count; i++)
				{
					var newRC = new ASCMReturnCodes(target.Session);
					newRC.Installer = target.ASCMDeploymentTypes[0].Installer;
					newRC.Package = target;
					newRC.Value = source.ASCMReturnCodesCollection[i].Value;
					newRC.CodeType = source.ASCMReturnCodesCollection[i].CodeType;
					newRC.Name = source.ASCMReturnCodesCollection[i].Name;
					newRC.Description = source.ASCMReturnCodesCollection[i].Description;
				}
				if (target.ASCMDeploymentTypes.Count > 0)
				{
					// The target takes over the source's priority, while the source and each suite
					// child's deployment type drop to -1. A suite child without a deployment type
					// throws, and the catch ends the copy.
					target.ASCMDeploymentTypes[0].Priority = source.ASCMDeploymentTypes[0].Priority;
					// Suite Packages: Depdent DT priority to -1;
					source.ASCMDeploymentTypes[0].Priority = -1;
					foreach (ASCMSuitePackages suitePackage in source.ASCMSuitePackagesCollection)
					{
						source.Session.FindObject<ASCMDeploymentType>(new BinaryOperator("Package", suitePackage.PkgRowID_)).Priority = -1;
					}
				}

			}
			catch (Exception e)
			{
				// Changes made before an error stay in the sessions; only a warning is logged.
				Logging.logger.Warn("Error while copying App Model data to PS1.", e);
			}
		}
			#endregion
		#endregion
		#endregion
	}
}
