using System.Linq;
using DevExpress.Xpo;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;
using System.Drawing.Design;
using DevExpress.Data.Filtering;

namespace AdminStudio.TestCenter
{
    /// <summary>
    /// This object contains the result of a test.  It also contains a reference to the test itself and 
    /// the package the test was run against.
    /// 
    /// Test Results do not need to be cleared prior to running tests.
    /// </summary>
    [DisconnectedObject]
    public class ASTestResult : XPObject
    {
        private ASTest fTestID;
        private ASCMPackage fPkgRowID_;
        private Severity fResultSeverity;
        private string fResultMessage;
        private bool fIsResolved;
        private int fIsFixable;
        private TestType fResultTestType;

        #region Constructors
        public ASTestResult(Session session)
            : base(session)
        {
            // This constructor is used when an object is loaded from a persistent storage.
            // Do not place any code here or place it only when the class is persisted using this constructor meaningfully.
        }

        /// <summary>
        /// Binds to the static default session. Objects made this way cannot be mixed in a
        /// transaction with objects from another session.
        /// </summary>
        public ASTestResult()
            : base(DevExpress.Xpo.Session.DefaultSession)
        {
            // This constructor is used when an object is loaded from a persistent storage.
            // Do not place any code here or place it only when the class is persisted using this constructor meaningfully.
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // Place here your initialization code.  
        }
        #endregion

        #region Properties
        /// <summary>
        /// One side of the ASTestResultReferencesASTest association. The name must match the
        /// collection declared on ASTest.
        /// </summary>
        [Association(@"ASTestResultReferencesASTest")]
        public ASTest TestID
        {
            get { return fTestID; }
            set { SetPropertyValue<ASTest>("TestID", ref fTestID, value); }
        }

        /// <summary>
        /// Holds a package reference without an association, so the package has no collection of
        /// its results.
        /// </summary>
        public ASCMPackage PkgRowID_
        {
            get { return fPkgRowID_; }
            set { SetPropertyValue<ASCMPackage>("PkgRowID_", ref fPkgRowID_, value); }
        }

        public Severity ResultSeverity
        {
            get { return fResultSeverity; }
            set { SetPropertyValue<Severity>("ResultSeverity", ref fResultSeverity, value); }
        }

        /// <summary>
        /// Unlimited size maps to a large text column, so messages are not truncated.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string ResultMessage
        {
            get { return fResultMessage; }
            set { SetPropertyValue<string>("ResultMessage", ref fResultMessage, value); }
        }

        public bool IsResolved
        {
            get { return fIsResolved; }
            set { SetPropertyValue<bool>("IsResolved", ref fIsResolved, value); }
        }

        /// <summary>
        /// Stored as an int rather than a bool, so it can hold values other than 0 and 1.
        /// </summary>
        public int IsFixable
        {
            get { return fIsFixable; }
            set { SetPropertyValue<int>("IsFixable", ref fIsFixable, value); }
        }

        public TestType ResultTestType
        {
            get { return fResultTestType; }
            set { SetPropertyValue<TestType>("ResultTestType", ref fResultTestType, value); }
        }
        #endregion
    }
}
