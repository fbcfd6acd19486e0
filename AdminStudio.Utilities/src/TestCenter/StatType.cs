/*
 * Run kinds: Unknown is -1, so TestRun is 0 and FullFixRun is 2.
 */
using AdminStudio.Utilities.Enumeration;

namespace AdminStudio.Utilities.TestCenter
{
    public enum StatType : int  
    {
        Unknown = -1,
        TestRun,
        AdhocFixRun,
        FullFixRun,
    }
}
