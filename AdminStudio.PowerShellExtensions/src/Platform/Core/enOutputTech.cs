using System;

namespace AdminStudio.Platform.Core
{
    /// <summary>
    /// Output technologies a conversion builds; a set of flags kept in PlatformSettings.
    /// Set-ASConfigPlatform's -BuildMSI sets MSI and Start-ASConversion's -BuildMSI sets
    /// MSIPackage: both name the same output, so they share one value.
    /// </summary>
    [Flags]
    public enum enOutputTech
    {
        None = 0,
        AppV = 1,
        XenApp = 2,
        ThinApp = 4,
        MSI = 8,
        MSIPackage = MSI,
        Msix = 16
    }
}
