using System;

namespace AdminStudio.Utilities
{
    public enum RegistryKeyPermissionType
    {
        Allow,
        Deny
    }

    /// <summary>
    /// Own numbering, unrelated to RegValueType: MultiString is 2 here, where 2 there is
    /// REG_EXPAND_SZ.
    /// </summary>
    public enum RegistryValueTypes
    {
        String = 0,
        Integer = 1,
        MultiString = 2,
        Version = 3
    }
}

namespace AdminStudio.Utilities.Provider.Reg.OfflineRegistry
{
    /// <summary>
    /// Implicit values 0 to 11 match the Win32 REG_* type codes, so keep the order.
    /// </summary>
    public enum RegValueType : uint
    {
        REG_NONE,                   // No value type
        REG_SZ,                     // Unicode nul terminated string
        REG_EXPAND_SZ,              // Unicode nul terminated string
        // (with environment variable references)
        REG_BINARY,                 // Free form binary
        REG_DWORD,                  // 32-bit number
        REG_DWORD_BIG_ENDIAN,       // 32-bit number
        REG_LINK,                   // Symbolic Link (unicode)
        REG_MULTI_SZ,               // Multiple Unicode strings
        REG_RESOURCE_LIST,          // Resource list in the resource map
        REG_FULL_RESOURCE_DESCRIPTOR,  // Resource list in the hardware description
        REG_RESOURCE_REQUIREMENTS_LIST,
        REG_QWORD                   // 64-bit number
    }

    /// <summary>
    /// Win32 codes; ERROR_MORE_DATA means the supplied buffer was too small.
    /// </summary>
    public enum WinResult : int
    {
        ERROR_SUCCESS = 0,
        ERROR_MORE_DATA = 234
    }
}
