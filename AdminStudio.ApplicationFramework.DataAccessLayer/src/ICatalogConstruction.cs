/*
 * Defines the result codes that catalog construction operations report, and the contract such an
 * operation exposes. That contract is an Execute call returning one result code, plus read-only
 * access to the catalog data, the data layer and a SQL error count.
 */
using System.ComponentModel;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
	/// <summary>
	/// Describes the results of construction operations, such as Initialize and Upgrade
	/// </summary>
	public enum CatalogConstructionResults
	{
		/// <summary>
		/// Each member carries a System.ComponentModel Description attribute with readable text.
		/// The explicit values run from 0 to 12, and Success is 0, so an unassigned or
		/// default(CatalogConstructionResults) value reads as Success.
		/// </summary>
		[Description("The catalog operation completed successfully")]
		Success = 0,
		
		[Description("Client level is less than that of the catalog being upgraded")]
		ClientIsDownLevel = 1,
		
		[Description("Catalog is at the same level as the requested upgrade")]
		CatalogUpToDate = 2,
		
		[Description("The Upgrade.xml file could not be found")]
		UpgradeXmlFileNotFound = 3,
		
		[Description("The individual upgrade sql files could not be found")]
		SqlFilesNotFound = 4,
		
		[Description("The Upgrade.xml file does not contain the requested target level")]
		TargetLevelNotFoundInUpgradeXmlFile = 5,
		
		[Description("A catalog with the chosen name already exists")]
		CatalogAlreadyExists = 6,
		
		[Description("The catalog targeted for ugprade could not be found")]
		TargetCatalogNotFound = 7,
		
		[Description("The provided credentials are insufficient to perform the requested operation")]
		InsufficientCredentials = 8,
		
		[Description("Request upgrade is not present in the Upgrade.xml")]
		RequestedUpgradeUnavailable = 9,
		
		[Description("An error occurred while executing a sql statement.")]
		SqlExecutionException = 10,
		
		[Description("An error occurred while setting up the software repository.")]
		SoftwareRepositoryError = 11,
		
		[Description("The catalog operation could not be completed as requested.")]
		GeneralFailure = 12
	}

	public interface ICatalogConstruction
	{
		CatalogConstructionResults Execute();

		AdminStudio.ApplicationFramework.SharedObjects.ICatalogAFInterface Data { get; }

		AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces.IASDataLayer Datalayer { get; }

		/// <summary>
		/// SqlErrorCount is an int kept apart from the code Execute returns, so a caller can read
		/// both.
		/// </summary>
		int SqlErrorCount { get; }
	}
}
