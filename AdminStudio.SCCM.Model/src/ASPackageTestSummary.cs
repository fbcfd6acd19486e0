/*
 * Carries one category's test summary for a package. It holds counts of executed tests, errors,
 * warnings, auto-fixable results and suppressed results, plus integer codes for assessment,
 * category, test type, virtualization and recommendation. The class derives from PersistentBase
 * but is marked NonPersistent, so it has no key and no table; callers fill it by setting
 * properties. Each setter raises XPO change notification through SetPropertyValue.
 */
using AdminStudio.Utilities;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    [DisconnectedObject, NonPersistent]
    public class ASPackageTestSummary : PersistentBase
    {
        /// <summary>
        /// Backing fields, all starting at XPO's defaults: null for the name and zero for every
        /// count and code until a setter runs.
        /// </summary>
        private string _categoryName;
        private int _executed;
        private int _errors;
        private int _warnings;
        private int _autofixable;
        private int _suppressed;
        private int _overallAssessment;
        private int _categoryId;
        private int _testType;
        private int _isVirtualized;
        private int _recommendation;

        public string CategoryName
        {
            get { return _categoryName; }
            set { SetPropertyValue("Name", ref _categoryName, value); }
        }

        public int TotalExecuted
        {
            get { return _executed; }
            set { SetPropertyValue("Executed", ref _executed, value); }
        }

        public int TotalErrors
        {
            get { return _errors; }
            set { SetPropertyValue("Errors", ref _errors, value); }
        }

        public int TotalWarnings
        {
            get { return _warnings; }
            set { SetPropertyValue("Warnings", ref _warnings, value); }
        }

        public int AutoFixable
        {
            get { return _autofixable; }
            set { SetPropertyValue("AutoFixable", ref _autofixable, value); }
        }

        public int Suppressed
        {
            get { return _suppressed; }
            set { SetPropertyValue("Suppressed", ref _suppressed, value); }
        }

        public int OverallAssessment
        {
            get { return _overallAssessment;}
            set { SetPropertyValue("OverallAssessment", ref _overallAssessment, value); }
        }

        public int CategoryId
        {
            get { return _categoryId; }
            set { SetPropertyValue("CategoryId", ref _categoryId, value); }
        }

        public int TestType
        {
            get { return _testType; }
            set { SetPropertyValue("TestType", ref _testType, value); }
        }

        public int IsVirtualized
        {
            get { return _isVirtualized; }
            set { SetPropertyValue("IsVirtualized", ref _isVirtualized, value); }
        }

        public int Recommendation
        {
            get { return _recommendation; }
            set { SetPropertyValue("Recommendation", ref _recommendation, value); }
        }

        /// <summary>
        /// This is the only constructor, so every instance needs an explicit session. Unlike
        /// several other model classes here, it has no fallback to the default session.
        /// </summary>
        public ASPackageTestSummary(Session session) : base(session)
        {
        }
    }

}
