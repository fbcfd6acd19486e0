using System;
using System.ComponentModel;

namespace AdminStudio.Utilities
{
    /// <summary>
    /// Not in release order: SCCM16Higher is -1, below SCCM_Unknown. Three members share one
    /// Description, which therefore can't map back to a single member.
    /// </summary>
    public enum SCCMVersion
    {
        [Description("Unknown Configuration Manager Version")]
        SCCM_Unknown = 0,

        [Description("Configuration Manager 2007")]
        SCCM07 = 4,

        [Description("Configuration Manager 2012")]
        SCCM12 = 5,

        [Description("Configuration Manager")]
        SCCM1610 = 1610,

        [Description("Configuration Manager")]
        SCCM1710 = 1710,

        [Description("Configuration Manager")]
        SCCM16Higher = -1
    }

    public enum PrestagedDPSetting
    {
        Auto = 1, //Automatically download content when packages are assigned to distribution points.
        OnlyContentChange = 2, //Automatically Download content when the package source files change
        ManualCopy = 3 // Manually copy the content in this package to the distribution server
    }

    public enum RuleType
    {
        Value,
        Existential
    }

    /// <summary>
    /// Most severe first: Error is 0 and Unknown 3.
    /// </summary>
    public enum Severity
    {
        Error,
        Warning,
        Info,
        Unknown
    }

    public enum SeverityIcon
    {
        Error,
        ErrorSuppressed,
        ErrorWithFix,
        ErrorWithFixSuppressed,
        Warning,
        WarningSuppressed,
        WarningWithFix,
        WarningWithFixSuppressed,
        Info,
        Unknown
    }
}
