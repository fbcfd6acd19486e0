namespace AdminStudio.Platform.Core
{
    /// <summary>
    /// Works out how ready a Windows Installer package (with its transforms) is for virtualization and
    /// records the outcome for the package in the catalog, through the shared native library that the
    /// test engine data layer also uses.
    /// </summary>
    public class VirtualizationHelper
    {
        /// <param name="transforms">transform paths joined by ';'</param>
        /// <param name="connectionString">ADO connection string of the catalog the package is in</param>
        public int GetVirtualizationReadiness(string packagePath, string transforms, string connectionString, int packageId)
        {
            return new AdminStudioSharedLib.VirtualizationReadinessClass().GetVirtualizationReadiness(packagePath, transforms, connectionString, packageId);
        }
    }
}
