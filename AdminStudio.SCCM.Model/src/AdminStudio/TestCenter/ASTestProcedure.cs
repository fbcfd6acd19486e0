using System.Linq;
using DevExpress.Xpo;
using System.Drawing.Design;
using DevExpress.Data.Filtering;

using AdminStudio.Utilities;

namespace AdminStudio.TestCenter
{
    /// <summary>
    /// Marked non-persistent, so XPO creates no table for this class and never saves it. Rows are
    /// filled positionally through GetColumnMappings.
    /// </summary>
    [DisconnectedObject]
    [NonPersistent]
    public class ASTestProcedure : XPObject
    {
        private int fTestID;
        private string fProcedureName;

        #region Constructors
        public ASTestProcedure()
            : base(DevExpress.Xpo.Session.DefaultSession)
        {
            // This constructor is used when an object is loaded from a persistent storage.
            // Do not place any code here or place it only when the class is persisted using this constructor meaningfully.
        }

        public ASTestProcedure(Session session)
            : base(session)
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

        /// <summary>
        /// Maps result-set column positions to property names. Column 0 goes to TestID and column 1
        /// to ProcedureName, so the query that feeds this must select them in that order.
        /// </summary>
        public static LoadDataMemberOrderItem[] GetColumnMappings()
        {
            return new LoadDataMemberOrderItem[2]{new LoadDataMemberOrderItem(0, "TestID"), new LoadDataMemberOrderItem(1, "ProcedureName")};
        }

        #region Properties
        public int TestID
        {
            get { return fTestID; }
            set { SetPropertyValue<int>("TestID", ref fTestID, value); }
        }

        /// <summary>
        /// Longer names are cut to the 128-character column when the schema is generated.
        /// </summary>
        [Size(128)]
        public string ProcedureName
        {
            get { return fProcedureName; }
            set { SetPropertyValue<string>("ProcedureName", ref fProcedureName, value); }
        }
        #endregion
    }
}
