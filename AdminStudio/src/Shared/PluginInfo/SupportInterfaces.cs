using System;
using System.Collections.Generic;
using AdminStudio.ApplicationFramework.Shared.Classes;
using AdminStudio.ApplicationFramework.Shared.Enumerations;
using AdminStudio.ApplicationFramework.Shared.Interfaces;

namespace PluginInfo
{
	// What a plug-in can do is told by the interfaces below that it implements. The controller
	// records their names when it loads the plug-in, and a task picks plug-ins by them.

	#region Import

	public interface ISupportImport
	{
		IImportData Import(IActionData actionData, IImportData importData);
	}

	/// <summary>
	/// Imports package files from disk.
	/// </summary>
	public interface ISupportFileImport
	{
	}

	/// <summary>
	/// Imports from a web address.
	/// </summary>
	public interface ISupportWebImport
	{
	}

	/// <summary>
	/// Imports applications from an app store link.
	/// </summary>
	public interface ISupportDeepLinkImport
	{
		/// <summary>
		/// Details of the application at url, as XML.
		/// </summary>
		string GetApplicationDetails(ImportActionData actionData, string url);
	}

	/// <summary>
	/// Matches an app store application to a local package file by its unique id.
	/// </summary>
	public interface ISupportUniqueIdExtraction
	{
		bool FindUniqueIdMatch(IEnumerable<KeyValuePair<string, bool>> files, IImportData importData);
	}

	/// <summary>
	/// Reads the features of an app store application from its package file.
	/// </summary>
	public interface ISupportDeepLinkExtraInfo
	{
		IImportData ExtractApplicationFeatures(IImportData importData);
	}

	public interface ISupportUpdatePackageFeatures
	{
		IImportData UpdatePackageFeatures(ImportActionData actionData, IImportData importData);
	}

	public interface ISupportSupportFileValidation
	{
		/// <summary>
		/// Empty when the support files of the package are fine, otherwise what is wrong.
		/// </summary>
		string ValidateSupportFiles(IActionData actionData);
	}

	public interface ISupportSecurityPatchImport
	{
	}

	public interface ISupportEnterprisePolicyImport
	{
	}

	public interface ISupportPackageFeedImport
	{
	}

	/// <summary>
	/// Adds rows to the plug-in's own catalog tables for a package just imported.
	/// </summary>
	public interface ISupportCustomPluginTables
	{
		/// <summary>
		/// SQL statements that insert the rows.
		/// </summary>
		List<string> GenerateInsertsForCustomData(int packageId, IImportData importData);
	}

	public interface ISupportPluginUpgrade
	{
		IEnumerable<string> GetCustomTablesForUpgrade();
		PluginUpgradeType IsPluginUpgradeRequired(string currentVersion);
		IImportData UpgradePackage(IActionData actionData, IImportData importData, string updateType);
	}

	#endregion

	#region Distribution

	/// <summary>
	/// A plug-in that deploys to a distribution system.
	/// </summary>
	public interface IDeployPlugin
	{
		Guid ID { get; }
	}

	public interface ISupportPublish
	{
		/// <summary>
		/// Catalog tables the plug-in needs loaded with the packages it publishes.
		/// </summary>
		IEnumerable<string> CustomDataForPublish();

		DistributionResult Publish(DeploymentCredentials credentials, IActionData actionData);
	}

	public interface ISupportAppPortalNotification
	{
		bool NotifyAppPortal(DeploymentCredentials portalCredentials, IActionData actionData, DistributionResult result, DeploymentCredentials distributionCredentials);
		bool SyncToAppPortal(DeploymentCredentials portalCredentials, PublishActionData actionData, DeploymentCredentials distributionCredentials);
	}

	public interface ISupportDistributionImport
	{
		/// <summary>
		/// Imports an application from the distribution system; createImportData makes the
		/// import data for a package file the plug-in fetched.
		/// </summary>
		IEnumerable<IImportData> Import(DeploymentCredentials credentials, DistributeImportActionData actionData, Func<string, IImportData> createImportData);
	}

	public interface ISupportApplicationTree
	{
		/// <summary>
		/// The applications of the distribution system, as XML.
		/// </summary>
		string ApplicationTree(DeploymentCredentials credentials, BaseActionData actionData);
	}

	public interface ISupportTestConnection
	{
		bool TestConnection(DeploymentCredentials credentials, BaseActionData actionData, ref string message);
	}

	public interface ISupportDeploymentCustomData
	{
		string GetDeploymentCustomData(DeploymentCredentials credentials, BaseActionData actionData, Dictionary<string, string> customData);
	}

	public interface ISupportSharePath
	{
	}

	#endregion

	#region Conversion and wrapping

	public interface ISupportPackageConversion
	{
	}

	public interface ISupportDeploymentTypeConversion
	{
		List<IConversionInfo> ConversionInfoList { get; }
		IDeploymentTypeConversionRequestResult ConvertPackage(IDeploymentTypeConversionRequest request);
		bool ValidateConversionTarget(IDeploymentTypeConversionRequest request);
	}

	public interface ISupportAACOptions
	{
	}

	/// <summary>
	/// A plug-in that wraps packages into another package type.
	/// </summary>
	public interface IWrapPackagePlugin
	{
		/// <summary>
		/// The package file the last wrap made.
		/// </summary>
		string WrappedFileName { get; }
	}

	public interface ISupportWrapPackage
	{
		IEnumerable<string> CustomDataForWrap();
		IImportData Wrap(PackageWrapActionData actionData, IImportData importData);
		bool ValidateTargetType(TargetType targetType);
	}

	#endregion

	#region Testing, catalog and user interface

	public interface ISupportTest
	{
	}

	public interface ISupportFix
	{
	}

	public interface ISupportTestPluginInformation
	{
	}

	public interface ISupportCatalog
	{
	}

	public interface ISupportDynamicUI
	{
	}

	public interface ISupportPluginOptions
	{
		/// <summary>
		/// The plug-in's options page, as XML.
		/// </summary>
		string GetPluginOptionsView(BaseActionData actionData);
	}

	/// <summary>
	/// A plug-in that needs catalog rows at start, and may show a page of its own.
	/// </summary>
	public interface ISupportCustomStartupData
	{
		void SetInitialRequiredData(List<StorageSpecification> data);
		string GetCustomUIView();
	}

	#endregion
}
