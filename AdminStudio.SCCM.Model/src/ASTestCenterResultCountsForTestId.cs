using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using System.Collections.Generic;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// This object represents the returned schema of the ASGetTestResultCountsForTestId sproc. Usess this object for primary key and indexes
    /// </summary>
    [NonPersistent]
    public class ASTestCenterResultCountsForTestId : PersistentBase
    {
        #region private variables
        private int fPkgRowID_;
        private TestType fTestType;
        private int fTotalErrors;
        private int fTotalWarnings;
        private int fFixableErrors;
        private int fFixableWarnings;
        private int fSuppressedErrors;
        private int fSuppressedWarnings;
        #endregion

        #region properties
        public int PkgRowID_
        {
            get { return fPkgRowID_; }
            set { SetPropertyValue<int>("PkgRowID_", ref fPkgRowID_, value); }
        }
        public TestType TestType
        {
            get { return fTestType; }
            set { SetPropertyValue<TestType>("TestType", ref fTestType, value); }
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
        public int FixableErrors
        {
            get { return fFixableErrors; }
            set { SetPropertyValue<int>("FixableErrors", ref fFixableErrors, value); }
        }
        public int FixableWarnings
        {
            get { return fFixableWarnings; }
            set { SetPropertyValue<int>("FixableWarnings", ref fFixableWarnings, value); }
        }
        public int SuppressedErrors
        {
            get { return fSuppressedErrors; }
            set { SetPropertyValue<int>("SuppressedErrors", ref fSuppressedErrors, value); }
        }
        public int SuppressedWarnings
        {
            get { return fSuppressedWarnings; }
            set { SetPropertyValue<int>("SuppressedWarnings", ref fSuppressedWarnings, value); }
        }
        #endregion

        /// <summary>
        ///  This constructor is used when an object is loaded from a persistent storage.
        /// </summary>
        /// <param name="session"></param>
        public ASTestCenterResultCountsForTestId(Session session) : base(session) { }
        /// <summary>
        /// This constructor is used when an object is created explicitly as a new persistent object (not loaded from a persistent storage).
        /// </summary>
        public ASTestCenterResultCountsForTestId() : base(Session.DefaultSession) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }

    #region Helper
    /// <summary>
    /// Every method here runs the stored procedure named ASGetTestResultCountsForTestId, whatever
    /// the method names and XML summaries say.
    /// </summary>
    public static class ASGetTestCenterResultCountsForTestId
    {
        /// <summary>
        /// Executes the ASGetTestCenterResultCountsForTestId sproc and returns the result set using the provided session.
        /// &lt;para&gt;
        /// Note that this method returns the sproc result as is, without converting it into persistent objects.
        /// To create persistent objects out of the sproc result, call the session.GetObjectsFromSproc method.
        /// &lt;/para&gt;
        /// &lt;code&gt;
        /// Session mySession = new Session();
        /// SelectedData sprocResult = mySession.ExecuteSproc("ASGetTestCenterResultCountsForTestId",);
        /// ICollection objects = mySession.GetObjectsFromSproc&lt;ASTestCenterResultCountsForTestId&gt;("ASGetTestCenterResults", new OperandValue());
        /// &lt;/code&gt;
        /// </summary>
        /// <param name="session">The Session object</param>
        /// <param name="PkgRowID">A OperandValue as filter criteria (single table restriction) for PkgRowID </param>
        /// <returns>A SelectedData object or null (if a procedure doesn't return anything, e.g. the Insert statement)</returns>
        public static SelectedData ExecASGetTestCenterResults(Session session, int PkgRowID, TestType? TestType)
        {
            // The procedure receives a null second parameter when TestType is null.
            return session.ExecuteSproc(
                "ASGetTestResultCountsForTestId",
                new OperandValue(PkgRowID),
                new OperandValue(TestType)
            );
        }

        /// <summary>
        /// Executes the ASGetTestCenterResults sproc using the provided session and returns the result set.
        /// &lt;example&gt;
        /// &lt;code&gt;
        /// Session mySession = new Session();
        /// SelectedData sprocResult = mySession.ExecuteSproc("ASGetTestCenterResultCountsForTestId",);
        /// ICollection objects = mySession.GetObjectsFromSproc&lt;ASTestCenterResultCountsForTestId&gt;("ASGetTestCenterResults", new OperandValue());
        /// &lt;/code&gt;
        /// &lt;/example&gt;
        /// </summary>
        /// <param name="session">The Session object</param>
        /// <param name="PkgRowID">A OperandValue as filter criteria (single table restriction) for PkgRowID </param>
        /// <returns>A collection of ASTestCenterResult objects</returns>
        public static global::System.Collections.Generic.ICollection<ASTestCenterResultCountsForTestId> ExecASGetTestCenterResultsIntoObjects(Session session, int PkgRowID, TestType? TestType)
        {
            // The parameter order, package id then test type, must match the procedure's parameter
            // order.
            return session.GetObjectsFromSproc<ASTestCenterResultCountsForTestId>(
                "ASGetTestResultCountsForTestId",
                new OperandValue(PkgRowID),
                new OperandValue(TestType)
            );
        }

        /// <summary>
        /// Executes the ASGetTestCenterResults sproc using the provided session and loads its result set into the XPDataView object.
        /// &lt;example&gt;
        ///  &lt;code&gt;
        ///  Session mySession = new Session();
        ///  SelectedData sprocResult = mySession.ExecuteSproc("ASGetTestCenterResultCountsForTestId",);
        /// XPDataView myView = new XPDataView(mySession.Dictionary, mySession.GetClassInfo(typeof(MyClass1))); 
        /// myView.LoadData(sprocResult);
        /// &lt;/code&gt;
        /// &lt;/example&gt;
        /// </summary>
        /// <param name="session">The Session object</param>
        /// <param name="PkgRowID">A OperandValue as filter criteria (single table restriction) for PkgRowID </param>
        /// <returns></returns>
        public static XPDataView ExecASGetTestCenterResultsIntoDataView(Session session, int PkgRowID, TestType? TestType)
        {
            SelectedData sprocResult = session.ExecuteSproc(
                "ASGetTestResultCountsForTestId",
                new OperandValue(PkgRowID),
                new OperandValue(TestType)
            );
            // Result columns must match this class's property names to fill the view.
            return new XPDataView(session.Dictionary, session.GetClassInfo(typeof(ASTestCenterResultCountsForTestId)), sprocResult);
        }

        /// <summary>
        /// Executes the ASGetTestCenterResults sproc using the provided session and loads its result set into the XPDataView.
        /// &lt;example&gt;
        ///  &lt;code&gt;
        ///  Session mySession = new Session();
        /// XPDataView myDataView = new XPDataView();
        ///  SelectedData sprocResult = mySession.ExecuteSproc("ASGetTestCenterResultCountsForTestId",);
        /// XPDataView myView = new XPDataView(mySession.Dictionary, mySession.GetClassInfo(typeof(MyClass1))); 
        /// myView.LoadData(sprocResult);
        /// &lt;/code&gt;
        /// &lt;/example&gt;
        /// </summary>
        /// <param name="dataView">The XPDataView object</param>
        /// <param name="session">The Session object</param>
        /// <param name="PkgRowID">A OperandValue as filter criteria (single table restriction) for PkgRowID </param>
        public static void ExecASGetTestCenterResultsIntoDataView(XPDataView dataView, Session session, int PkgRowID, TestType? TestType)
        {
            SelectedData sprocResult = session.ExecuteSproc(
                "ASGetTestResultCountsForTestId",
                new OperandValue(PkgRowID),
                new OperandValue(TestType)
            );
            // The view's columns must be set up before loading, or the rows cannot be mapped.
            dataView.PopulateProperties(session.GetClassInfo(typeof(ASTestCenterResultCountsForTestId)));
            dataView.LoadData(sprocResult);
        }
    }
    #endregion
}
