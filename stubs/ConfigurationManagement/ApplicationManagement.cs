// Stand-in for the SCCM SDK application model (Microsoft.ConfigurationManagement.ApplicationManagement):
// the enums the catalog model stores in its columns. Only the types the code names; it names no members.
namespace Microsoft.ConfigurationManagement.ApplicationManagement
{
	/// <summary>How a deployment type's installation is detected (stored as an int column).</summary>
	public enum DetectionMethod
	{
	}

	/// <summary>Whether a deployment type installs for the system or the user (stored as an int column).</summary>
	public enum ExecutionContext
	{
	}
}
