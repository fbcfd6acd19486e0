using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using System.Collections.Generic;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// This object represents the returned schema of the ASGetTestCenterResults sproc. Usess this object for primary key and indexes
    /// </summary>
    [NonPersistent]
    [DisconnectedObject]
    public class ASTestCenterResult : PersistentBase
    {
        #region private variables
        /// <summary>
        /// Property names must match the column names the stored procedure returns, or those
        /// columns are left unfilled.
        /// </summary>
        private int fPkgID;
        private TestType fTestType;
        private string fRule;
        private string fDescription;
        private string fCategory;
        private string fIssue;
        private string fCARDRule;
        private Severity fSeverity;
        private int fFlags;
        private string fTestIdExternal;
        private int fAvailableFixes;
        private int fRowID;
        private string fTargetProductName; 
        #endregion

        #region properties
        
        public int PkgID
        {
            get { return fPkgID; }
            set { SetPropertyValue<int>("PkgID", ref fPkgID, value); }
        }
        public TestType TestType
        {
            get { return fTestType; }
            set { SetPropertyValue<TestType>("TestType", ref fTestType, value); }
        }
        public string Rule
        {
            get { return fRule; }
            set { SetPropertyValue<string>("Rule", ref fRule, value); }
        }
        public string Description
        {
            get { return fDescription; }
            set { SetPropertyValue<string>("Description", ref fDescription, value); }
        }
        public string Category
        {
            get { return fCategory; }
            set { SetPropertyValue<string>("Category", ref fCategory, value); }
        }
        public string Issue
        {
            get { return fIssue; }
            set { SetPropertyValue<string>("Issue", ref fIssue, value); }
        }
        public string CARDRule
        {
            get { return fCARDRule; }
            set { SetPropertyValue<string>("CARDRule", ref fCARDRule, value); }
        }
        public Severity Severity
        {
            get { return fSeverity; }
            set { SetPropertyValue<Severity>("Severity", ref fSeverity, value); }
        }
        public int Flags
        {
            get { return fFlags; }
            set { SetPropertyValue<int>("Flags", ref fFlags, value); }
        }
        public string TestIdExternal
        {
            get { return fTestIdExternal; }
            set { SetPropertyValue<string>("TestIdExternal", ref fTestIdExternal, value); }
        }
        public int AvailableFixes
        {
            get { return fAvailableFixes; }
            set { SetPropertyValue<int>("AvailableFixes", ref fAvailableFixes, value); }
        }
        /// <summary>
        /// The table's primary key used with the PKG ID to uniquely id entries from the ER DB in an MSI 
        /// </summary> 
        public int RowID
        {
            get { return fRowID; }
            set { SetPropertyValue<int>("RowID", ref fRowID, value); }
        }
        /// <summary>
        /// Additional description as to which action is being performed
        /// </summary> 
        public string TargetProductName
        {
            get { return fTargetProductName; }
            set { SetPropertyValue<string>("TargetProductName", ref fTargetProductName, value); }
        }
        #endregion
        /// <summary>
        ///  This constructor is used when an object is loaded from a persistent storage.
        /// </summary>
        /// <param name="session"></param>
        public ASTestCenterResult(Session session) : base(session) { }
        /// <summary>
        /// This constructor is used when an object is created explicitly as a new persistent object (not loaded from a persistent storage).
        /// </summary>
        public ASTestCenterResult() : base(Session.DefaultSession) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }

    #region Helper
    public static class ASGetTestCenterResultsHelper
    {
        /// <summary>
        /// Executes the ASGetTestCenterResults sproc and returns the result set using the provided session.
        /// &lt;para&gt;
        /// Note that this method returns the sproc result as is, without converting it into persistent objects.
        /// To create persistent objects out of the sproc result, call the session.GetObjectsFromSproc method.
        /// &lt;/para&gt;
        /// &lt;code&gt;
        /// Session mySession = new Session();
        /// SelectedData sprocResult = mySession.ExecuteSproc("ASGetTestCenterResults",);
        /// ICollection objects = mySession.GetObjectsFromSproc&lt;ASTestCenterResult&gt;("ASGetTestCenterResults", new OperandValue());
        /// &lt;/code&gt;
        /// </summary>
        /// <param name="session">The Session object</param>
        /// <param name="PkgRowID">A OperandValue as filter criteria (single table restriction) for PkgRowID </param>
        /// <returns>A SelectedData object or null (if a procedure doesn't return anything, e.g. the Insert statement)</returns>
        public static SelectedData ExecASGetTestCenterResults(Session session, int PkgRowID)
        {
            // Takes one parameter, the package row id.
            return session.ExecuteSproc(
                "ASGetTestCenterResults",
                new OperandValue(PkgRowID)
            );
        }

        /// <summary>
        /// Executes the ASGetTestCenterResults sproc using the provided session and returns the result set.
        /// &lt;example&gt;
        /// &lt;code&gt;
        /// Session mySession = new Session();
        /// SelectedData sprocResult = mySession.ExecuteSproc("ASGetTestCenterResults",);
        /// ICollection objects = mySession.GetObjectsFromSproc&lt;ASTestCenterResult&gt;("ASGetTestCenterResults", new OperandValue());
        /// &lt;/code&gt;
        /// &lt;/example&gt;
        /// </summary>
        /// <param name="session">The Session object</param>
        /// <param name="PkgRowID">A OperandValue as filter criteria (single table restriction) for PkgRowID </param>
        /// <returns>A collection of ASTestCenterResult objects</returns>
        public static global::System.Collections.Generic.ICollection<ASTestCenterResult> ExecASGetTestCenterResultsIntoObjects(Session session, int PkgRowID)
        {
            // Each result row becomes an object in the given session, and nothing is written back
            // to the database.
            return session.GetObjectsFromSproc<ASTestCenterResult>(
                "ASGetTestCenterResults",
                new OperandValue(PkgRowID)
            );
        }

        /// <summary>
        /// Executes the ASGetTestCenterResults sproc using the provided session and loads its result set into the XPDataView object.
        /// &lt;example&gt;
        ///  &lt;code&gt;
        ///  Session mySession = new Session();
        ///  SelectedData sprocResult = mySession.ExecuteSproc("ASGetTestCenterResults",);
        /// XPDataView myView = new XPDataView(mySession.Dictionary, mySession.GetClassInfo(typeof(MyClass1))); 
        /// myView.LoadData(sprocResult);
        /// &lt;/code&gt;
        /// &lt;/example&gt;
        /// </summary>
        /// <param name="session">The Session object</param>
        /// <param name="PkgRowID">A OperandValue as filter criteria (single table restriction) for PkgRowID </param>
        /// <returns></returns>
        public static XPDataView ExecASGetTestCenterResultsIntoDataView(Session session, int PkgRowID)
        {
            SelectedData sprocResult = session.ExecuteSproc(
                "ASGetTestCenterResults",
                new OperandValue(PkgRowID)
            );
            // The view takes its columns from this class's metadata, so the result columns must
            // match these property names.
            return new XPDataView(session.Dictionary, session.GetClassInfo(typeof(ASTestCenterResult)), sprocResult);
        }

        /// <summary>
        /// Executes the ASGetTestCenterResults sproc using the provided session and loads its result set into the XPDataView.
        /// &lt;example&gt;
        ///  &lt;code&gt;
        ///  Session mySession = new Session();
        /// XPDataView myDataView = new XPDataView();
        ///  SelectedData sprocResult = mySession.ExecuteSproc("ASGetTestCenterResults",);
        /// XPDataView myView = new XPDataView(mySession.Dictionary, mySession.GetClassInfo(typeof(MyClass1))); 
        /// myView.LoadData(sprocResult);
        /// &lt;/code&gt;
        /// &lt;/example&gt;
        /// </summary>
        /// <param name="dataView">The XPDataView object</param>
        /// <param name="session">The Session object</param>
        /// <param name="PkgRowID">A OperandValue as filter criteria (single table restriction) for PkgRowID </param>
        public static void ExecASGetTestCenterResultsIntoDataView(XPDataView dataView, Session session, int PkgRowID)
        {
            SelectedData sprocResult = session.ExecuteSproc(
                "ASGetTestCenterResults",
                new OperandValue(PkgRowID)
            );
            // Columns must be set up from the class metadata before LoadData, or the view has
            // nothing to map the rows onto.
            dataView.PopulateProperties(session.GetClassInfo(typeof(ASTestCenterResult)));
            dataView.LoadData(sprocResult);
        }
    }
    #endregion
}
