using System;
using System.Linq;
using DevExpress.Xpo;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;
using System.Drawing.Design;
using DevExpress.Data.Filtering;
using AdminStudio.Utilities.TestCenter;

namespace AdminStudio.TestCenter
{
    /// <summary>
    /// This persistent object contains stats about a package that has been tested before.  This information
    /// will show in the Package Manager when viewing details about a package.  It is also used in the Analyze
    /// process to determin if a package should be fixed or not.  A package that has been fixed before but still
    /// has errors in its current state, will cause the analysys to automatically run the fix process.
    /// 
    /// This persistent object is also used to show stats in the Work Request Manager.  Those stats are stored
    /// in the same object and are filtered by their StatType in SQL.
    /// </summary>
    public class ASTestRunStats : XPObject
    {
        #region Private Fields & Constructors
        /// <summary>
        /// A package can have several stat rows, told apart by TestType and StatType. Package
        /// Manager and Work Request Manager rows share this table.
        /// </summary>
        private ASCMPackage fPkgRowID_;
        private TestType fTestType;
        private DateTime fLastRunUTC;
        private int fTotalRan;
        private int fTotalErrors;
        private int fTotalWarnings;
        private int fTotalAutoResolved;
        private string fTestRunSignature;
        private int fTotalErrorsFixed;
        private int fTotalWarningsFixed;
        private StatType fStatType;
        private string fUserId;
        private string fSessionId;

        #region Constructors
        public ASTestRunStats(Session session)
            : base(session)
        {
            // This constructor is used when an object is loaded from a persistent storage.
            // Do not place any code here or place it only when the class is persisted using this constructor meaningfully.
        }

        /// <summary>
        /// Uses the default session. Stats saved through it commit apart from any explicit unit of
        /// work.
        /// </summary>
        public ASTestRunStats()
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

        public TestType TestType
        {
            get { return fTestType; }
            set { SetPropertyValue<TestType>("TestType", ref fTestType, value); }
        }

        /// <summary>
        /// Holds a UTC time. Callers should store DateTime.UtcNow, not local time, so comparisons
        /// between runs stay consistent.
        /// </summary>
        public DateTime LastRunUTC
        {
            get { return fLastRunUTC; }
            set { SetPropertyValue<DateTime>("LastRunUTC", ref fLastRunUTC, value); }
        }

        public int TotalRan
        {
            get { return fTotalRan; }
            set { SetPropertyValue<int>("TotalRan", ref fTotalRan, value); }
        }

        public int TotalErrors
        {
            get { return fTotalErrors; }
            set { SetPropertyValue<int>("TotalErrors", ref fTotalErrors, value); }
        }

        public int TotalWarnings
        {
            get { return fTotalWarnings; }
            set { SetPropertyValue<int>("TotalWarnings", ref fTotalWarnings, value); }
        }

        public int TotalAutoResolved
        {
            get { return fTotalAutoResolved; }
            set { SetPropertyValue<int>("TotalAutoResolved", ref fTotalAutoResolved, value); }
        }

        /// <summary>
        /// Limited to 32 characters, enough for a 32-hex-digit hash string. Longer values do not
        /// fit the column.
        /// </summary>
        [Size(32)]
        public string TestRunSignature
        {
            get { return fTestRunSignature; }
            set { SetPropertyValue<string>("TestRunSignature", ref fTestRunSignature, value); }
        }

        /// <summary>
        /// Counts kept beside TotalErrors and TotalWarnings. A nonzero fixed count with remaining
        /// errors is what makes analysis trigger the fix process.
        /// </summary>
        public int TotalErrorsFixed
        {
            get { return fTotalErrorsFixed; }
            set { SetPropertyValue<int>("TotalErrorsFixed", ref fTotalErrorsFixed, value); }
        }

        public int TotalWarningsFixed
        {
            get { return fTotalWarningsFixed; }
            set { SetPropertyValue<int>("TotalWarningsFixed", ref fTotalWarningsFixed, value); }
        }

        /// <summary>
        /// Filtering by this value in SQL separates Work Request Manager stats from package stats
        /// in the same table.
        /// </summary>
        public StatType StatType
        {
            get { return fStatType; }
            set { SetPropertyValue<StatType>("StatType", ref fStatType, value); }
        }

        [Size(255)]
        public string UserId
        {
            get { return fUserId; }
            set { SetPropertyValue<string>("UserId", ref fUserId, value); }
        }

        /// <summary>
        /// Same 32-character limit as TestRunSignature.
        /// </summary>
        [Size(32)]
        public string SessionId
        {
            get { return fSessionId; }
            set { SetPropertyValue<string>("SessionId", ref fSessionId, value); }
        }
        #endregion
    }
}
