using AdminStudio.Utilities;
using DevExpress.Xpo;
using System;

namespace AdminStudio.SCCM.Model
{
    /// <summary> 
    /// <b>ASConflictResults</b> represents the settings for Conflict Results from ASGetConflictResults
    ///</summary>
    [Persistent("cstblConflictResults")]
    public class ASConflictResults : XPLiteObject
    {
        #region private variables
        private int fRowID;
        private int fPkgRowID_;
        private int fSourceRowID_;
        private string fUpdateValue;
        private string fCARDQuery;
        private string fACERule;
        private string fCARDRule;
        private string fDisplayString;
        private string fResolveString;
        private string fTableName;
        private int fCategory;
        private int fState;
        private string fTargetProductName;
        private int fFlags;
        #endregion

        #region properties
        /// <summary>
        /// Key(true) lets the database generate the row id on insert, so new objects should leave
        /// it unset.
        /// </summary>
        [Key(true)]
        public int RowID
        {
            get { return fRowID; }
            set { SetPropertyValue<int>("RowID", ref fRowID, value); }
        }

        /// <summary alias="fPkgRowID_">
        /// The Package RowID for the conflicts
        /// </summary>
        public int PkgRowID_
        {
            get { return fPkgRowID_; }
            set { SetPropertyValue<int>("PkgRowID_", ref fPkgRowID_, value); }
        }

        /// <summary alias="fSourceRowID_">
        /// The SourceRowID id for the entity that has the conflict
        /// </summary>
        public int SourceRowID_
        {
            get { return fSourceRowID_; }
            set { SetPropertyValue<int>("SourceRowID_", ref fSourceRowID_, value); }
        }

        /// <summary alias="fUpdateValue">
        /// The new conflict free updated value for the intialized attribute
        /// </summary>
        [Size(1024)]
        public string UpdateValue
        {
            get { return fUpdateValue; }
            set { SetPropertyValue<string>("UpdateValue", ref fUpdateValue, value); }
        }

        /// <summary alias="fCARDQuery">
        /// SQL where clause to execute against CARD database to resolve CARD issues
        /// </summary>
        [Size(1024)]
        public string CARDQuery
        {
            get { return fCARDQuery; }
            set { SetPropertyValue<string>("CARDQuery", ref fCARDQuery, value); }
        }

        /// <summary alias="fACERule">
        /// The UDA ACE Rule pattern ACEID_ACEType_ACECategory
        /// </summary>
        [Size(72)]
        public string ACERule
        {
            get { return fACERule; }
            set { SetPropertyValue<string>("ACERule", ref fACERule, value); }
        }

        /// <summary alias="fCARDRule">
        /// The UDA CARD Rule pattern CARDID_CARDType_CARDCategory
        /// </summary>
        [Size(72)]
        public string CARDRule

        {
            get { return fCARDRule; }
            set { SetPropertyValue<string>("CARDRule", ref fCARDRule, value); }
        }

        /// <summary alias="fDisplayString">
        /// SQL comma separated string of columns to show in grid display
        /// </summary>
        [Size(2048)]
        public string DisplayString
        {
            get { return fDisplayString; }
            set { SetPropertyValue<string>("DisplayString", ref fDisplayString, value); }
        }

        /// <summary alias="fResolveString">
        /// The column name for the merge criteria when SQL Query is run on entired Ms_Application_Definition or the CARDQuery column
        /// </summary>
        [Size(2048)]
        public string ResolveString
        {
            get { return fResolveString; }
            set { SetPropertyValue<string>("ResolveString", ref fResolveString, value); }
        }

        /// <summary alias="fTableName">
        /// The table that needs to be UPDATED based on the UpdateValue setting
        /// </summary>
        [Size(255)]
        public string TableName
        {
            get { return fTableName; }
            set { SetPropertyValue<string>("TableName", ref fTableName, value); }
        }

        /// <summary alias="fCategory">
        /// A subgroup grouping
        ///                     1 - Resource page
        ///                     2 - Deployment page
        ///                     3 - Dependencies page 
        /// </summary>
        public int Category
        {
            get { return fCategory; }
            set { SetPropertyValue<int>("Category", ref fCategory, value); }
        }

        /// <summary alias="fState">
        /// The change to use for resolving 
        ///     0 = Undefined
        ///     1 = Information
        ///     2 = Warning
        ///     3 = Error 
        /// </summary>
        public int State
        {
            get { return fState; }
            set { SetPropertyValue<int>("State", ref fState, value); }
        }

        /// <summary alias="">
        /// Targeted product name
        /// </summary>
        [Size(255)]
        public string TargetProductName
        {
            get { return fTargetProductName; }
            set { SetPropertyValue<string>("TargetProductName", ref fTargetProductName, value); }
        }

        /// <summary alias="">
        /// A place holder binary switch settings for future use
        /// </summary>
        public int Flags
        {
            get { return fFlags; }
            set { SetPropertyValue<int>("Flags", ref fFlags, value); }
        }
        #endregion

        #region persist only properties
        /// <summary>
        /// Derived from State on every read, with no setter of its own.
        /// </summary>
        public Severity Severity
        {
            get
            {
                // Only the low four bits of State are read, so higher bits never change severity.
                // Only 1 and 2 map to Info and Warning; 0, 3 and any other value map to Error, so
                // an undefined state shows as an error. Example: State 18 gives 18 & 15 = 2, which
                // is Warning.
                switch (State & 15)
                {
                    case 1:
                        return Severity.Info;
                    case 2:
                        return Severity.Warning;
                    default:
                        return Severity.Error;
                }
            }
        }

        #endregion

        #region nonpersistent properties

        /// <summary>
        /// If Conflict was suppressed?
        /// </summary>
        public bool IsSuppressed
        {
            // Only a Flags value of exactly 1 counts as suppressed; a value with bit 1 set plus
            // other bits, such as 3, does not.
            get { return Flags == 1; }
        }
        #endregion

        public ASConflictResults(Session session) : base(session) { }
        /// <summary>
        /// Binds to the XPO default session, so it needs a connected default data layer at the time
        /// of construction.
        /// </summary>
        public ASConflictResults() : base(Session.DefaultSession) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}
