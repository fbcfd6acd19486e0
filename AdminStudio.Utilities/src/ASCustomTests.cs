/*
 * Holds one custom test setting: its group ID, internal test ID, operator and severity.
 */
namespace AdminStudio.Utilities
{
    public class ASCustomTests
    {
        public string testGroupID;
        public string testIDInternal;
        public Operator op;
        public Severity severity;
    }
}
