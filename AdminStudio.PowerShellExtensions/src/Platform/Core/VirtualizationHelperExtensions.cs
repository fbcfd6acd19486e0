namespace AdminStudio.Platform.Core
{
    /// <summary>
    /// The compute-only readiness call of Get-ASVirtualReadiness (no package id): the controller's
    /// VirtualizationHelper is asked with no catalog and package id 0, so nothing is stored.
    /// </summary>
    public static class VirtualizationHelperExtensions
    {
        public static long GetVirtualizationReadiness(this VirtualizationHelper helper, string packagePath, string transforms)
        {
            return helper.GetVirtualizationReadiness(packagePath, transforms, string.Empty, 0);
        }
    }
}
