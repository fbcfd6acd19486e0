using System;
using System.Collections.Generic;
using System.Threading;

using DevExpress.Xpo;

using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.ApplicationFramework.SharedObjects.Interfaces;
using AdminStudio.SCCM.Model;
using AdminStudio.SCCM.Model.Disconnected;
using AdminStudio.Utilities;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
	/// <summary>
	/// Catalog operations built on top of the transaction helpers in IASDataLayer.
	/// </summary>
	public interface ICatalogDataLayer : IASDataLayer
	{
		/// <summary>
		/// Moves data that belongs to an existing package onto a newly imported version of that
		/// package.
		/// </summary>
		bool AdjustPackageDataForNewVersion(int NewPackageId, int ExistingPackageId);

		/// <summary>
		/// Turns a group path into the id of the group it names.
		/// </summary>
		int ResolveGroupPath(string groupPath);

		/// <summary>
		/// Imports the package.
		/// </summary>
		/// <param name="pluginID">The plugin ID.</param>
		/// <param name="data">The data.</param>
		int ImportPackage(Guid pluginID, IImportData data);

		/// <summary>
		/// Returns the groups found under the given id.
		/// </summary>
		IEnumerable<ASCMGroups> GetGroups(int id);

		/// <summary>
		/// A null recurseDepth leaves the depth of the walk to the implementation; a number limits
		/// how many levels are read.
		/// </summary>
		IEnumerable<ASTestCenterTreeDisconnected> GetItems(int id, int? recurseDepth);

		/// <summary>
		/// Returns the group record that was created for the new folder.
		/// </summary>
		ASCMGroups AddFolder(INewCatalogItem folder);

		/// <summary>
		/// parentID is nullable because some deleted items have no parent.
		/// </summary>
		DeleteResults DeleteItem(DeleteType objectType, int id, int? parentID);

		/// <summary>
		/// Deletes the collection.
		/// </summary>
		/// <param name="id">The id.</param>
		bool DeleteCollection(int id);

		/// <summary>
		/// Deletes the catalog.
		/// </summary>
		bool DeleteCatalog();

		/// <summary>
		/// Determines whether [catalog exists] [the specified subscribed].
		/// </summary>
		/// <param name="name">The name.</param>
		bool DoesCatalogExist(string name, bool recurse = true);

		/// <summary>
		/// Tells a subscriber catalog apart from the catalog it subscribes to.
		/// </summary>
		bool IsSubscriberCatalog();

		/// <summary>
		/// Gets the application root ID.
		/// </summary>
		int GetApplicationRootID();

		/// <summary>
		/// With recurse set to false only this catalog is read.
		/// </summary>
		CSSysSchemaInfoDisconnected GetCatalogInformation(bool recurse = true);

		/// <summary>
		/// The token lets a caller cancel a long load; progress and reportMessage carry status back
		/// to the caller while it runs.
		/// </summary>
		PublishActionData LoadApplicationData(Guid transactionID, CancellationToken token, IDeploymentData deploymentData, IEnumerable<string> additionalTables, IProgressReport progress, Action<string> reportMessage);

		PublishActionData LoadDistributedApplicationData(Guid transactionID, CancellationToken token, IDeploymentData deploymentData, IProgressReport progress, Action<string> reportMessage);

		/// <summary>
		/// Takes the caller's UnitOfWork so the new row is saved as part of the caller's
		/// transaction.
		/// </summary>
		bool AddApplicationFUID(UnitOfWork uow, string fuid, int applicationID);

		ASCMSubscribedDirectory LoadAutoImportOption(int subscribedId);

		/// <summary>
		/// Holds two separate sets of credentials, one for the distribution system and one for the
		/// share.
		/// </summary>
		bool CreateDistributionConnection(IFNConnectionInfo connection, string name, int pluginID, string serverAddress, string siteCode, string sharePath, AuthenticationDetail distributionSystem, AuthenticationDetail shareSystem);

		/// <summary>
		/// Item1 tells whether the upgrade succeeded and Item2 carries the message that goes with
		/// it.
		/// </summary>
		Tuple<bool, string> UpgradeAppV4ToAppV5(AppVUpgradeInformation upgradeInformation);

		IEnumerable<Object> GetApplicationInfo(string id);

		IEnumerable<ASCMPackageDisconnected> GetDeploymentTypeInfo(string id);

		IEnumerable<Object> GetDeploymentTypeByKeyValue(string key, string value);

		/// <summary>
		/// Checks whether a connection with this guid is already defined in the catalog.
		/// </summary>
		bool IsSysConnectionDefined(Guid guid);

		IEnumerable<string> GetConnectionNamesByPluginId(Guid id);

		/// <summary>
		/// Saves the result of a distribution made to the named connection under the given group.
		/// </summary>
		void AddDeploymentData(int GroupID, string connectionName, DistributionResult result, IImportData data);

		/// <summary>
		/// Looks for the application with this package code under the given parent.
		/// </summary>
		int LocateApplicationIdByPackageCode(int parentID, string packageCode);

		/// <summary>
		/// Takes a package row id, while IsGroupDeployable takes a group row id.
		/// </summary>
		bool IsPackageDeployable(int PkgRowID);

		bool IsGroupDeployable(int GrpRowID);

		/// <summary>
		/// Takes a package row id, while DoesGroupHaveFixes takes a group row id.
		/// </summary>
		bool DoesPackageHaveFixes(int PkgRowID);

		bool DoesGroupHaveFixes(int GrpRowID);

		/// <summary>
		/// Runs after an upgrade has finished, using the data carried by the upgrade-complete
		/// event.
		/// </summary>
		void RunPostUpgradeDataTransformations(CatalogUpgradeComplete eventData);

		IEnumerable<ApplicationDeploymentInfo> GetApplicationDeploymentInfo(string connectionName);
		IEnumerable<ASCMPackage> GetPackages(string value);
		IEnumerable<ASCMPackageDisconnected> GetSnapshots();
		IEnumerable<ASTestDisconnected> GetSnapshotTests(int pkgID);
		/// <summary>
		/// Reads and writes a named property of one package.
		/// </summary>
		bool SetProperty(int packageId, string propertyName, string value);
		string GetProperty(int packageId, string propertyName);

		/// <summary>
		/// Imports the security patch.
		/// </summary>
		/// <param name="pluginID">The plugin ID.</param>
		/// <param name="data">The data.</param>
		int ImportSecurityPatch(Guid pluginID, IImportData data);

		/// <summary>
		/// Gets the application ID for package.
		/// </summary>
		/// <param name="packageID">The package ID.</param>
		int GetApplicationIDForPackage(int packageID);


		/// <summary>
		/// Gets the categories.
		/// </summary>
		IEnumerable<ASCategoriesDisconnected> GetCategories();

		/// <summary>
		/// Gets the templates.
		/// </summary>
		IEnumerable<ASTemplatesDisconnected> GetTemplates();

		/// <summary>
		/// Gets the keywords.
		/// </summary>
		IEnumerable<ASKeywordsDisconnected> GetKeywords();
		/// <summary>
		/// Creates the keyword.
		/// </summary>
		/// <param name="keyword">The keyword.</param>
		bool CreateKeyword(string keyword);


		/// <summary>
		/// Gets the application features.
		/// </summary>
		/// <param name="pkgFlag">The PKG flag.</param>
		/// <param name="importData">The import data.</param>
		List<Dictionary<string, object>> GetApplicationFeatures(int pkgFlag, IImportData importData);

		/// <summary>
		/// Each pair matches a file found under the ASPackagePath locations with the given unique
		/// id.
		/// </summary>
		List<KeyValuePair<string, string>> GetMatchingFilesFromASPackagePath(string uniqueId);


		/// <summary>
		/// Returns a list of all the ASPackagePath UNCs defined in the catalog
		/// </summary>
		IEnumerable<string> GetASPackagePathCollection();

		/// <summary>
		/// Reads a property of one plugin, picked by its row id and named by category and property.
		/// </summary>
		string GetPluginProperty(string category, string property, int pluginRowId);

		/// <summary>
		/// Maps a plugin guid to the row id that GetPluginProperty expects.
		/// </summary>
		int GetPluginRowIdByPluginId(Guid pluginId);

		/// <summary>
		/// Gets the package by ID.
		/// </summary>
		/// <param name="rowid">The rowid.</param>
		ASCMPackageDisconnected GetPackageByID(int rowid);

		/// <summary>
		/// Gets the application by ID.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="useOID">if set to <c>true</c> [use OID].</param>
		ASCMApplicationDisconnected GetApplicationByID(int id, bool useOID = false);

		/// <summary>
		/// Applications the has package type.
		/// </summary>
		/// <param name="appId">The app id.</param>
		/// <param name="conversionTargetInfo">The conversion target info.</param>
		bool ApplicationHasPackageType(int appId, IConversionTargetInfo conversionTargetInfo);

		/// <summary>
		/// Sets an attribute on the package at the far end of the given connection.
		/// </summary>
		bool SetExtendedAttribute(IFNConnectionInfo connection, int packageId, string attributeName, string attributeValue);

		//Auto import
		bool CreateAutoImportRequest(string fileName, int subscribedDirectoryID, string afInstanceID);
		/// <summary>
		/// The afInstanceID names the running instance, so each request is handed to only one of
		/// them.
		/// </summary>
		ASAutoImportRequest GetNextAutoImportRequest(string afInstanceID, int subscribedDirectoryId);
		bool UpdateAutoImportRequest(string fileName, string afInstanceID, AutoImportStatus status, int subscribedDirectoryId);
		/// <summary>
		/// Maps each subscribed directory id to a flag for that directory.
		/// </summary>
		Dictionary<Int32, Boolean> GetAutoImportDirectories();
		SubscribedDirectory GetSubscribedDirectoryById(int id);

		/// <summary>
		/// groupType defaults to 1 when the caller does not pass one.
		/// </summary>
		ASCMGroups CreateGroupPath(string groupPath, int groupType = 1);
		string GetDistributionProperty(string connectionName, int packageId, string propertyName);
		bool SetDistributionProperty(string connectionName, int packageId, string propertyName, string propertyValue);

		/// <summary>
		/// Combines the Java test results gathered under the given parent package.
		/// </summary>
		bool ConsolidateJavaResults(int parentPackageId);

		/// <summary>
		/// Create an entry in the catalog database for a plugin that's going to be upgraded via the automatic upgrade process.
		/// </summary>
		bool CreatePluginUpgradeRequest(Guid pluginId, string pluginVersion);

		/// <summary>
		/// Update entry in the catalog database for a plugin that is being upgraded via the automatic upgrade process.
		/// </summary>
		bool UpdatePluginUpgradeRequest(int packageId, AutoImportStatus status);

		/// <summary>
		/// Updates the package to catalog.
		/// </summary>
		/// <param name="importdata">The importdata.</param>
		IImportData UpdatePackageToCatalog(IImportData importdata);


		/// <summary>
		/// Returns the data contained in the ASXMLUpdateData table
		/// </summary>
		IImportData LoadIImportCustomData(int packageId, IEnumerable<string> tableList, IImportData importData);

		/// <summary>
		/// reportMessage receives status text while the copy runs.
		/// </summary>
		bool CopyAppModalDataToPackage(int sourcePackageId, int targetPackageId, string targetPath, System.Action<string> reportMessage);



		string GetPackageArchitecture(int packageId);

		bool AddCustomStorage(ICustomStorage customTable, int packageId);

		/// <summary>
		/// With isCreate set to true a new request status is written; otherwise the existing one is
		/// updated.
		/// </summary>
		bool CreateOrUpdateRequestStatus(bool isCreate, string message, IEnumerable<int> packageIds, RequestType requestType, RequestStatus requestStatus);

		IEnumerable<int> GetPackageIdsByGroupId(int groupId);

		/// <summary>
		/// Updates the package command lines.
		/// </summary>
		/// <param name="importData">The import data.</param>
		IImportData UpdatePackageCommandLines(IImportData importData);

		/// <summary>
		/// Loads the package import data together with only the tables listed in additionalTables.
		/// </summary>
		IImportData LoadImportDataLite(IEnumerable<string> additionalTables, int packageId);

		/// <summary>
		/// Creates a software tag for the given package.
		/// </summary>
		bool CreateSoftwareTag(int packageId);

		/// <summary>
		/// Updates the software tag properties.
		/// </summary>
		/// <param name="data">The software tag data.</param>
		bool SetSoftwareTagProperties(SoftwareTagData data);

		/// <summary>
		/// Saves the package feed data.
		/// </summary>
		/// <param name="packageFeedResponse">The package feed response.</param>
		bool SavePackageFeedData(PackageFeedResponse packageFeedResponse);

		/// <summary>
		/// Determines whether [package feed identifier exists] [the specified package feed identifier].
		/// </summary>
		/// <param name="packageFeedId">The package feed identifier.</param>
		bool DoesPackageFeedIdExists(long packageFeedId);
	}
}
