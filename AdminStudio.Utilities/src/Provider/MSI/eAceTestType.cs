
/*
 * Internal rule kinds, numbered from 1, so 0 names no member.
 */
namespace AdminStudio.Utilities.Provider.MSI
{
    internal enum eAceTestType : int
    {
        ACERULE_TYPE_PREDEFINED = 1,    // Predefined QCChecks
        ACERULE_TYPE_CUSTOM = 2,    // Custom QCChecks
        ACERULE_TYPE_DLL = 3,
    }
}
