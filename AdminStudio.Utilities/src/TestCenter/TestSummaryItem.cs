/*
 * Holds the text and flags shown for a single test. Every string starts empty instead of null, and
 * the fix flags start false.
 */
namespace AdminStudio.Utilities.TestCenter
{
    public class TestSummaryItem
    {
        #region Properties

        public int TestSubchecks;

        public string TestDescription = string.Empty;

        public string TestBriefDescription = string.Empty;

        public string ManualFixDescription = string.Empty;

        public string BasicFixDescription = string.Empty;

        public bool HasBasicFix;

        public string AdvancedFixDescription = string.Empty;

        public bool HasAdvancedFix;

        public string SeverityType = string.Empty;

        public string MoreInfoLink = string.Empty;

        #endregion
    }
}
