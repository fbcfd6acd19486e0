/*
 * Mutable holder for one test's metadata: type, category name and numeric ID, name, internal ID,
 * long and brief descriptions, failure message, help URL and a boolean status.
 */
namespace AdminStudio.Utilities
{
    public class AceInfo
    {
        public int TestType { get; set; }


        public string TestCategory { get; set; }


        public int TestCategoryID { get; set; }


        public string TestName { get; set; }


        public string TestIdInternal { get; set; }


        public string TestDescription { get; set; }


        public string TestBriefDescription { get; set; }


        public string TestFailureMessage { get; set; }


        public string TestHelpURL { get; set; }


        public bool TestStatus { get; set; }
    }
}
