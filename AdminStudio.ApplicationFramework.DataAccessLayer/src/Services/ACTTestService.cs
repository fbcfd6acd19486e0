using static AdminStudio.Logger.Logging;

namespace AdminStudio.ACTTests
{
	/// <summary>
	/// Carries a package's Application Compatibility Toolkit results from the application
	/// manager's database (ApplicationManagerConnString) into the catalog, for catalogs made
	/// before release 11.5. The toolkit's database is not among the databases this code knows,
	/// so there is nothing to carry; each request is logged.
	/// </summary>
	public sealed class ACTTestService
	{
		public string ApplicationManagerConnString { get; set; }

		public void UpdateACTDataForPackage(int packageRowId)
		{
			logger.InfoFormat("No Application Compatibility Toolkit data source is available; package {0} keeps its catalog test data", packageRowId);
		}
	}
}
