namespace AdminStudio.Utilities.Provider
{
    /// <summary>
    /// Values match the Win32 LOGON32_LOGON_* constants of the same names, so don't renumber.
    /// </summary>
    public enum LogonType
    {
        LOGON32_LOGON_INTERACTIVE = 2,
        LOGON32_LOGON_NETWORK = 3,
        LOGON32_LOGON_BATCH = 4,
        LOGON32_LOGON_SERVICE = 5,
        LOGON32_LOGON_UNLOCK = 7,
        LOGON32_LOGON_NETWORK_CLEARTEXT = 8,
        LOGON32_LOGON_NEW_CREDENTIALS = 9
    }

    public enum ImpersonationType
    {
        ANONYMOUS_USER,
        LOGGED_IN_USER, 
        USE_PROVIDED_CREDENTIALS, 
        USE_SYSTEM_ACCOUNT
    }
}

namespace AdminStudio.Utilities.Provider
{
    /// <summary>Which rules a rule file query reads; the value is a package-type bit mask.</summary>
    public enum Operation
    {
        ALL_GET_MSI_RULES = ~0
    }
}
