using System.ComponentModel;

namespace AdminStudio.ApplicationFramework.SharedObjects
{
	/// <summary>
	/// The kind of work a client request asks for. The names the transaction manager gives to
	/// requests and the names the controller picks a task by are both listed; they match only
	/// at Import. The query names select what a plug-in query lists.
	/// </summary>
	public enum RequestType
	{
		Import = 0,

		// Set by the transaction manager on new requests.
		PackageTesting,
		PackageFix,
		SelectiveFix,
		Deployment,
		Connector,
		DistributionImport,
		DeploymentTestConnection,
		SyncToAppPortal,
		PackageFeedImport,
		ValidateSupportFilesForPackage,
		ExtractInfo,
		ExtractFID,
		PluginOptionsUI,
		TestPluginInformation,
		GetDeploymentCustomData,
		PackageWrap,
		PluginUpgrade,
		AutomatedApplicationConverter,
		CatalogConstruction,
		UpdatePackageFeatures,
		ApplicationInformation,

		// Switched on by the controller when it makes a task.
		Test,
		Fix,
		FixTestResults,
		Deploy,
		TestDistribution,
		GetApplicationInformation,
		ImportDistributionPoint,
		TestConnection,
		UpdateAppPortalApplication,
		UpdateAppPortalApplicationFromFNMP,
		ValidateSupportFiles,
		ExtractPackageInfo,
		ConvertPackage,
		OpenPluginUI,
		TestPluginInfo,
		ExtractPackageFeatures,
		ApplicationCustomDataRequest,
		CheckForPluginUpgrade,
		Wrap,
		PackageRequestFeed,
		TestProject,
		TestSuite,

		// Plug-in queries.
		ImportQuery,
		DeploymentQuery,
		PackageConversionQuery
	}

	/// <summary>
	/// What a consumer message asks of the message handler.
	/// </summary>
	public enum MessageAction
	{
		RequestReceipt = 0,
		GetReceiptsByID,
		CloseMessage
	}

	public enum AutoImportState
	{
		Inactive = 0,
		Active
	}

	/// <summary>
	/// The kind of catalog item a delete names.
	/// </summary>
	public enum DeleteType
	{
		[Description("Package")]
		Package = 0,
		[Description("Packages")]
		PackageMultiple,
		[Description("Application")]
		Application,
		[Description("Applications")]
		ApplicationMultiple,
		[Description("Application in group")]
		ApplicationByGroup,
		[Description("Applications in group")]
		ApplicationMultipleByGroup,
		[Description("Group")]
		Group
	}

	/// <summary>
	/// Outcome of a delete; the description is the text shown to the user.
	/// </summary>
	public enum DeleteResults
	{
		[Description("The item was removed.")]
		Success = 0,
		[Description("The item could not be removed.")]
		Failed,
		[Description("An unexpected error occurred while removing the item.")]
		UnexpectedFailure,
		[Description("One or more packages are checked out of the software repository.")]
		PackagesCheckedOut,
		[Description("You do not have permission to remove one or more packages.")]
		RemovePackagesPermissionsError,
		[Description("The item is protected by Test Center.")]
		TestCenterProtected,
		[Description("The item is the only instance in Test Center.")]
		OnlyInstanceInTestCenter,
		[Description("Test Center could not be searched for the item.")]
		TestCenterSearchFailure
	}
}

namespace AdminStudio.ApplicationFramework.SharedObjects
{
	// History action codes. Every history enumeration uses the same code for the same action,
	// so a code stored from one reads back as the same action through another.

	/// <summary>
	/// What happened to a package, as its history records it.
	/// </summary>
	public enum PackageLogAction
	{
		Edited = 0,
		Testing = 1,
		Fix = 2,
		Published = 3,
		Republished = 4,
		AssignApplicationPortal = 5,
		Imported = 6,
		AssignFID = 7,
		PackageFeed = 8,
		ConvertedDescription = 9,
		Wrapped = 10,
		ReceivePackage = 11
	}

	/// <summary>
	/// What happened to the catalog, as its history records it.
	/// </summary>
	public enum CatalogLogAction
	{
		Edited = PackageLogAction.Edited,
		PackageFeed = PackageLogAction.PackageFeed,
		Wrapped = PackageLogAction.Wrapped
	}

	public enum ActionType
	{
		ConvertedDescription = PackageLogAction.ConvertedDescription,
		Wrapped = PackageLogAction.Wrapped
	}

	public enum ManagementAction
	{
		ReceivePackage = PackageLogAction.ReceivePackage
	}
}
