using System.Linq;
using DevExpress.Xpo;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;
using System.Drawing.Design;
using DevExpress.Data.Filtering;

namespace AdminStudio.TestCenter
{
    /// <summary>
    /// This persistent object contains a supression that should filter out a test result of a particular
    /// package.  This is used by the UI to ignore test result errors/warnings.  For example if a package
    /// ran the ICE-20 test, which always fails, the result of that test could be ignored by the user who could
    /// then create a supression for ICE-20 on that package.
    /// 
    /// Note that work request managers are not allowed to supress errors of warnings nor are they allowed
    /// to fix errors or warnings that have been supressed.
    /// </summary>
    [DeferredDeletion(false)]
    public class ASTestSupression : XPObject
    {
        #region Private Fields & Constructors
        /// <summary>
        /// Rows are deleted right away instead of being marked, because deferred deletion is turned
        /// off for this class.
        /// </summary>
        private ASCMPackage fPkgRowID_;
        private ASTest fTestID;
        private Severity fSupressionSeverity;

        /// <summary>
        /// Checks to see if a particular Test/Severity combination has been
        /// supressed on a given Source package
        /// </summary>
        /// <param name="session">XPO Session object for persisting this object</param>
        /// <param name="packageId">Package to check</param>
        /// <param name="testId">Test to check</param>
        /// <param name="severity">Severity to check</param>
        /// <returns>If the item was supressed</returns>
        public static bool IsSuppressed(Session session, ASCMPackage packageId, ASTest testId, Severity severity)
        {
            // Compares the stored key columns with the package RowID and test Oid. Both arguments
            // must be non-null, or dereferencing them throws before any query runs.
            return session.FindObject<ASTestSupression>(new BinaryOperator("PkgRowID_", packageId.RowID) &
                new BinaryOperator("TestID", testId.Oid) &
                new BinaryOperator("SupressionSeverity", (int)severity)) != null;
        }
        
        /// <summary>
        /// Checks to see if a particular Test/Severity combination has been
        /// supressed on a given Source package
        /// </summary>
        /// <param name="session">XPO Session object for persisting this object</param>
        /// <param name="packageId">Package to check</param>
        /// <param name="testId">Test to check</param>
        /// <param name="severity">Severity to check</param>
        /// <returns>If the item was supressed</returns>
        public static bool IsSuppressed(Session session, int packageId, int testId, Severity severity)
        {
            // Overload for callers that already hold raw keys, which skips loading the package and
            // test objects. Ids that match no row simply return false.
            return session.FindObject<ASTestSupression>(new BinaryOperator("PkgRowID_", packageId) &
                new BinaryOperator("TestID", testId) &
                new BinaryOperator("SupressionSeverity", (int)severity)) != null;
        }

        #region Constructors
        public ASTestSupression(Session session)
            : base(session)
        {
            // This constructor is used when an object is loaded from a persistent storage.
            // Do not place any code here or place it only when the class is persisted using this constructor meaningfully.
        }

        public ASTestSupression()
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
        #endregion
        #region Properties
        public ASCMPackage PkgRowID_
        {
            get { return fPkgRowID_; }
            set { SetPropertyValue<ASCMPackage>("PkgRowID_", ref fPkgRowID_, value); }
        }

        /// <summary>
        /// The association name must match the suppression collection on ASTest.
        /// </summary>
        [Association(@"ASTestSupressionReferencesASTest")]
        public ASTest TestID
        {
            get { return fTestID; }
            set { SetPropertyValue<ASTest>("TestID", ref fTestID, value); }
        }

        /// <summary>
        /// Suppression is per severity. Suppressing a warning for a test does not hide an error
        /// from the same test.
        /// </summary>
        public Severity SupressionSeverity
        {
            get { return fSupressionSeverity; }
            set { SetPropertyValue<Severity>("SupressionSeverity", ref fSupressionSeverity, value); }
        }
        #endregion
    }
}
