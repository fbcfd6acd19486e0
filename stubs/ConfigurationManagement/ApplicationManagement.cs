// Stand-in for the SCCM SDK application model (Microsoft.ConfigurationManagement.ApplicationManagement):
// the enums the catalog model stores in its columns. Only the types and members the code names.
namespace Microsoft.ConfigurationManagement.ApplicationManagement
{
	/// <summary>How a deployment type's installation is detected (stored as an int column).</summary>
	public enum DetectionMethod
	{
	}

	/// <summary>Whether a deployment type installs for the system or the user (stored as an int column).</summary>
	public enum ExecutionContext
	{
		/// <summary>Installs for the user account.</summary>
		Account,
		/// <summary>Installs for the machine.</summary>
		System,
		/// <summary>Installs for whichever of user or machine the deployment targets.</summary>
		UserOrMachine
	}
}
