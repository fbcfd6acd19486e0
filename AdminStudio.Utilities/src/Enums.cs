/*
 * Defines plain value sets for installer return codes, request progress, schedule occurrence,
 * script and setting kinds, and requirement definitions and categories. Several members carry a
 * Description attribute whose text differs from the member name, so code that reads the attribute
 * gets a different string than ToString gives.
 */
using System;
using System.ComponentModel;

namespace AdminStudio.Utilities
{
    public enum ReturnCodeTypes
    {
        /// <summary>
        /// Unknown is 0 and has no Description, so default(ReturnCodeTypes) is Unknown.
        /// </summary>
        Unknown,

        [Description("Success (no reboot)")]
        Success,

        [Description("Failure (no reboot)")]
        Failure,

        [Description("Hard Reboot")]
        HardReboot,

        [Description("Soft Reboot")]
        SoftReboot,

        [Description("Fast Retry")]
        FastRetry
    }

    public enum RequestStatus : int
    {
        /// <summary>
        /// Processing is 0, and its Description reads "In-Progress" rather than the member name.
        /// </summary>
        [Description("In-Progress")]
        Processing,

        [Description("Completed")]
        Completed,

        [Description("Initiated")]
        Initiated,

        [Description("Failed")]
        Failed,

        [Description("Skipped")]
        Skipped,

        [Description("Pending")]
        Pending,

        [Description("Cancelled")]
        Cancelled
    }

    public enum ScheduleOccurance : int
    {
        /// <summary>
        /// Starting at 1 leaves 0 unnamed, so default(ScheduleOccurance) is 0 and matches no
        /// member; Last is 5.
        /// </summary>
        First = 1,
        Second,
        Third,
        Fourth,
        Last
    }

    public enum ScriptType
    {
        PowerShell,
        VBScript,
        JScript
    }

    public enum SettingType
    {
        ActiveDirectoryQuery,
        Assembly,
        FileSystem,
        IISMetabase,
        Registrykey,
        Registryvalue,
        Script,
        SqlQuery,
        WqlQuery,
        XPathQuery
    }

    public enum RequirementDefinition
    {
        [Description("CPUSpeed")]
        CPUSpeed,

        [Description("FreeDiskSpace")]
        FreeDiskSpace,

        [Description("NumberOfProcessors")]
        NumberOfProcessors,

        [Description("OperatingSystem")]
        OperatingSystem,

        [Description("TotalPhysicalMemory")]
        TotalPhysicalMemory,

        [Description("PrimaryDevice")]
        PrimaryDevice,

        /// <summary>
        /// From here on several Descriptions differ from the member names; for example,
        /// ActiveDirectorySite maps to "ADSite".
        /// </summary>
        [Description("ADSite")]
        ActiveDirectorySite,

        [Description("SCCMSite")]
        ConfigurationManagerSite,

        [Description("MACHINEOU")]
        OrganizationalUnit,

        [Description("OSLanguage")]
        OperatingSystemLanguage,
        
        [Description("WindowsStoreEnabled")]
        WindowsStoreInactive,

        [Description("Device_MinOSVersion")]
        MinimumOSVersion,
        
        [Description("Device_OwnershipDesktop")]
        Ownership,
    }

    public enum RequirementCategory
    {
        /// <summary>
        /// Custom is 0, so default(RequirementCategory) is Custom.
        /// </summary>
        Custom = 0x0, 
        Device = 0x1, 
        User = 0x2
    }
}
