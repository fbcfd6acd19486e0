// Stand-in for the virtualization readiness part of the native COM library AdminStudioSharedLib, which
// can't be had here. The native library scores a Windows Installer package (with its transforms) against its
// own virtualization rules and writes the outcome for the package into the catalog. Those rules live only in
// the native library, so no readiness can be worked out here: GetVirtualizationReadiness reports -1, the
// value its callers keep when no readiness was computed (the data layer's and the cmdlet's "not available"),
// and writes nothing to the catalog.
namespace AdminStudioSharedLib
{
	public class VirtualizationReadinessClass
	{
		/// <summary>Always -1 (not available): the readiness rules are not part of this stand-in.</summary>
		public int GetVirtualizationReadiness(string packagePath, string transforms, string connectionString, int packageId)
		{
			return -1;
		}
	}
}
