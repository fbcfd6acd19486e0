/*
 * Two relation kinds: Dependency at 0 and Supercedence at 1.
 */
using AdminStudio.Utilities.Enumeration;
namespace AdminStudio.Utilities
{
    public enum ReferencesRelationType
    {
        Dependency,
        Supercedence
    }
}
