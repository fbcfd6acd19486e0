namespace AdminStudio.ApplicationFramework.Shared.Enumerations
{
	/// <summary>
	/// The package type a wrap or conversion makes.
	/// </summary>
	public enum TargetType
	{
		EXE = 0,
		WindowsAppx,
		AppDesktop,
		AppDeploymentOnDemand,
		Ps1,
		Ps1_Silent,
		Testing
	}

	/// <summary>
	/// What a package feed request asks for.
	/// </summary>
	public enum PackageFeedRequestType
	{
		Where = 0,
		GetDetails,
		Preview,
		DownloadCatalog,
		SyncAll,
		SyncSelected,
		SyncCatalogDownload,
		TrueSync
	}

	/// <summary>
	/// What happened to a package, as its history records it; the codes are those of
	/// SharedObjects.PackageLogAction.
	/// </summary>
	public enum PackageHistoryAction
	{
		Edited = SharedObjects.PackageLogAction.Edited,
		Testing = SharedObjects.PackageLogAction.Testing,
		Fix = SharedObjects.PackageLogAction.Fix,
		PackageFeed = SharedObjects.PackageLogAction.PackageFeed
	}
}
