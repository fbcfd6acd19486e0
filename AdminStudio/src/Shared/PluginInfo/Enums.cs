using System.ComponentModel;

namespace PluginInfo
{
	/// <summary>
	/// What a plug-in does, and what a task asks of one. Every name in use is listed; the
	/// controller and the tasks name some actions differently (Deploy and Distribute,
	/// PluginUpgrade and Upgrade, Wrap and WrapTask), and those stay distinct values here. The
	/// actions a plug-in registers under carry the description the catalog stores for it
	/// (ASCMSupportedPackageTypes.PluginType) and the controller reads back.
	/// </summary>
	public enum AFActionType
	{
		None = 0,
		[Description("Import")]
		Import,
		[Description("Deploy")]
		Deploy,
		Distribute,
		[Description("Convert")]
		Convert,
		[Description("Wrap")]
		Wrap,
		WrapTask,
		WrapPackageTask,
		ValidateSupportFiles,
		PluginUpgrade,
		Upgrade,
		ExecuteTest,
		Fix,
		Package,
		SyncApplications,
		Catalog,
		ApplicationUtility,
		AppVFetchDynamicData,
		PluginOptions,
		ExtractApplication,
		TestPackageTask,
		UpdateExtractedPackageFeatures,
		PackageFeed,
		// An import plug-in that fills the catalog's custom tables (the MSI plug-in) names its
		// action so; the controller dispatches it as an import.
		[Description("Import")]
		CustomAction = Import
	}

	/// <summary>
	/// Kind of a transaction message. The cmdlets read Data, Success, Warning and Error, and rank
	/// the last three by this order (Success, then Warning, then Error); the names the tasks and
	/// plug-ins send share those values: a task's closing message (Normal) and plain information
	/// read as Success, package-feed data as Data, a failure as Error.
	/// </summary>
	public enum TransactionMessageType
	{
		Normal = 0,
		Success = Normal,
		Info = Normal,
		Information = Normal,
		Verbose,
		Progress,
		PackagePath,
		Data,
		Package_Feed_Preview = Data,
		Warning,
		Error,
		Failure = Error
	}

	/// <summary>
	/// What a newer plug-in version needs done to packages an older one imported. The controller
	/// records an upgrade for Upgradeable and OneTimeUpdate; the MSI plug-in names its one-time
	/// refresh of the stored file paths CompressedFilePathsStored, which shares OneTimeUpdate's value.
	/// </summary>
	public enum PluginUpgradeType
	{
		None = 0,
		Upgradeable,
		OneTimeUpdate,
		CompressedFilePathsStored = OneTimeUpdate,
		ReimportRequired
	}
}

namespace PluginInfo.Enums
{
	/// <summary>
	/// Kind of a catalog group.
	/// </summary>
	public enum GroupTypes
	{
		Group = 0,
		Application = 1
	}
}
