using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using System.Collections.Generic;
using Int = System.Int32;
using STR = System.String;
using AdminStudio.SCCM.Interfaces;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// This object represents the returned schema of the ASGetTestCenterTree sproc. Usess this object for primary key and indexes
    /// </summary>
    [NonPersistent]
    [DisconnectedObject]
    public class ASTestCenterTree : PersistentBase
    {
        #region private variables
        private int fParent;
        private int fMember;
        private int fPkgRowID_;
        private string fName;
        private int fGType;
        private byte[] fIcon;
        private int fAppID;
        private TestStates fQuality;
        private TestStates fAppCompat;
        private TestStates fConversionCompat;
        private TestStates fConflicts;
        private TestStates fVirtualization;
        private TestStates fRemoteApp;
        private TestStates fWebApp;
        private TestStates fRisk;
        #endregion

        #region properties

        public Int Parent
        {
            get { return fParent; }
            set { SetPropertyValue<Int>("Parent", ref fParent, value); }
        }
        public Int Member
        {
            get { return fMember; }
            set { SetPropertyValue<Int>("Member", ref fMember, value); }
        }
        public Int PkgRowID_
        {
            get { return fPkgRowID_; }
            set { SetPropertyValue<Int>("PkgRowID_", ref fPkgRowID_, value); }
        }
        public string Name
        {
            get { return fName; }
            set { SetPropertyValue<STR>("Name", ref fName, value); }
        }
        public int GType
        {
            get { return fGType; }
            set { SetPropertyValue<Int>("GType", ref fGType, value); }
        }
        public byte[] Icon
        {
            get { return fIcon; }
            set { SetPropertyValue<byte[]>("Icon", ref fIcon, value); }
        }
        public int AppID
        {
            get { return fAppID; }
            set { SetPropertyValue<Int>("AppID", ref fAppID, value); }
        }
        /// <summary>
        /// Initialized to 0, Skipped=1, Passed=2, Suggestions=3, Force Failed=4, Failed=5
        /// </summary>
        public TestStates Quality
        {
            get { return fQuality; }
            set { SetPropertyValue<TestStates>("Quality", ref fQuality, value); }
        }
        /// <summary>
        /// Initialized to 0, Skipped=1, Passed=2, Suggestions=3, Force Failed=4, Failed=5
        /// </summary>
        public TestStates AppCompat
        {
            get { return fAppCompat; }
            set { SetPropertyValue<TestStates>("AppCompat", ref fAppCompat, value); }
        }
        /// <summary>
        /// Initialized to 0, Skipped=1, Passed=2, Suggestions=3, Force Failed=4, Failed=5
        /// </summary>
        public TestStates MsixConversionCompat
        {
            // The property name here is MsixConversionCompat, while the backing field is named
            // fConversionCompat.
            get { return fConversionCompat; }
            set { SetPropertyValue<TestStates>("MsixConversionCompat", ref fConversionCompat, value); }
        }
        /// <summary>
        /// Initialized to 0, Skipped=1, Passed=2, Suggestions=3, Force Failed=4, Failed=5
        /// </summary>
        public TestStates Conflicts
        {
            get { return fConflicts; }
            set { SetPropertyValue<TestStates>("Conflicts", ref fConflicts, value); }
        }
        /// <summary>
        /// Initialized to 0, Skipped=1, Passed=2, Suggestions=3, Force Failed=4, Failed=5
        /// </summary>
        public TestStates Virtualization
        {
            get { return fVirtualization; }
            set { SetPropertyValue<TestStates>("Virtualization", ref fVirtualization, value); }
        }
        /// <summary>
        /// Initialized to 0, Skipped=1, Passed=2, Suggestions=3, Force Failed=4, Failed=5
        /// </summary>
        public TestStates RemoteApp
        {
            get { return fRemoteApp; }
            // The change notification uses the name RemoteDesktop, not the property name
            // RemoteApp, so listeners bound to RemoteApp receive no update.
            set { SetPropertyValue<TestStates>("RemoteDesktop", ref fRemoteApp, value); }
        }
        /// <summary>
        /// Initialized to 0, Skipped=1, Passed=2, Suggestions=3, Force Failed=4, Failed=5
        /// </summary>
        public TestStates WebApp
        {
            get { return fWebApp; }
            set { SetPropertyValue<TestStates>("WebApp", ref fWebApp, value); }
        }

        /// <summary>
        /// Initialized to 0, Skipped=1, Passed=2, Suggestions=3, Force Failed=4, Failed=5
        /// </summary>
        public TestStates Risk
        {
            get { return fRisk; }
            set { SetPropertyValue<TestStates>("Risk", ref fRisk, value); }
        }
        #endregion

        /// <summary>
        ///  This constructor is used when an object is loaded from a persistent storage.
        /// </summary>
        /// <param name="session"></param>
        public ASTestCenterTree(Session session) : base(session) { }
        /// <summary>
        /// This constructor is used when an object is created explicitly as a new persistent object (not loaded from a persistent storage).
        /// </summary>
        public ASTestCenterTree() : base(Session.DefaultSession) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        #region non persistent property
        /// <summary>
        /// Python method to check for ApplicationRowID
        /// </summary>
        [NonPersistent] 
        public bool IsPackage => PkgRowID_ != 0;
        #endregion
    }

    #region Helper
    public static class ASGetTestCenterTreeHelper
    {
        /// <summary>
        /// Sent as the second parameter: -1 asks for the tree form and 0 asks for the flat list.
        /// </summary>
        const Int INT_TREE = -1;
        const Int INT_FLAT = 0;
        const STR STR_TEST_CENTER_SPROC = "ASGetTestCenterTree";

        /// <summary>
        /// Executes the ASGetTestCenterApplicationTree sproc and returns the result set using the provided session.
        /// </summary>
        /// <param name="session">The Session object</param>
        /// <param name="PkgRowID">A OperandValue as filter criteria (single table restriction) for PkgRowID </param>
        /// <returns>A SelectedData object or null (if a procedure doesn't return anything</returns>
        public static SelectedData ExecASGetTestCenterApplicationTree(Session session, Int ParentCode)
        {
            // Only the parent code is sent here, and no tree/flat flag; the objects method below
            // sends both.
            return session.ExecuteSproc(
                           STR_TEST_CENTER_SPROC,
                           new OperandValue(ParentCode));
        }

        /// <summary>
        /// Executes the ASGetTestCenterApplicationTree sproc using the provided session and returns the result set.
        /// </summary>
        /// <param name="session">The Session object</param>
        /// <param name="PkgRowID">A OperandValue as filter criteria (single table restriction) for PkgRowID </param>
        /// <returns>A collection of ASTestCenterResult objects</returns>
        public static ICollection<ASTestCenterTree> ExecASGetTestCenterApplicationTreeIntoObjects(Session session, Int ParentCode, bool TreeView = false)
        {
            // When TreeView is false, which is the default, the flat value 0 is sent.
            OperandValue ov = new OperandValue((TreeView) ? INT_TREE : INT_FLAT);            
            return session.GetObjectsFromSproc<ASTestCenterTree>(
                           STR_TEST_CENTER_SPROC,
                           new OperandValue(ParentCode),
                           ov
                           );
        }

        /// <summary>
        /// Executes the ASGetTestCenterApplicationTree sproc using the provided session and loads its result set into the XPDataView object.
        /// </summary>
        /// <param name="session">The Session object</param>
        /// <param name="PkgRowID">A OperandValue as filter criteria (single table restriction) for PkgRowID </param>
        /// <returns></returns>
        public static XPDataView ExecASGetTestCenterApplicationTreeIntoDataView(Session session, Int ParentCode)
        {
            SelectedData sprocResult = session.ExecuteSproc(
                                                STR_TEST_CENTER_SPROC,
                                                new OperandValue(ParentCode));
            // Gets the same one-parameter call as the raw method above; the view takes its columns
            // from this class's metadata.
            return new XPDataView(session.Dictionary, session.GetClassInfo(typeof(ASTestCenterTree)), sprocResult);
        }

        /// <summary>
        /// Executes the ASGetTestCenterApplicationTree sproc using the provided session and loads its result set into the XPDataView.
        /// </summary>
        /// <param name="dataView">The XPDataView object</param>
        /// <param name="session">The Session object</param>
        /// <param name="PkgRowID">A OperandValue as filter criteria (single table restriction) for PkgRowID </param>
        public static void ExecASGetTestCenterApplicationTreeIntoDataView(XPDataView dataView, Session session, Int ParentCode)
        {
            SelectedData sprocResult = session.ExecuteSproc(
                                               STR_TEST_CENTER_SPROC,
                                               new OperandValue(ParentCode));
            // Columns must be set up before LoadData so the rows can be mapped onto them.
            dataView.PopulateProperties(session.GetClassInfo(typeof(ASTestCenterTree)));
            dataView.LoadData(sprocResult);
        }
    }
    #endregion
}
