/*
 * Holds one row describing a foreign-key link: the referencing table and column, and the
 * referenced table and column. The class is marked NonPersistent, so XPO maps no table for it, and
 * every setter goes through SetPropertyValue so that change notification is raised.
 */
using System;
using DevExpress.Xpo;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    [NonPersistent]
    [DisconnectedObject]
    public class ASGetForeignKeyRelationships : XPLiteObject
    {
        private String fFKTable;

        public String FKTable
        {
            get { return fFKTable; }
            set { SetPropertyValue("FKTable", ref fFKTable, value); }
        }

        private String fFKColumn;

        public String FKColumn
        {
            get { return fFKColumn; }
            set { SetPropertyValue("FKColumn", ref fFKColumn, value); }
        }

        private String fPKTable;

        public String PKTable
        {
            get { return fPKTable; }
            set { SetPropertyValue("PKTable", ref fPKTable, value); }
        }

        private String fPKColumn;

        public String PKColumn
        {
            get { return fPKColumn; }
            set { SetPropertyValue("PKColumn", ref fPKColumn, value); }
        }

        /// <summary>
        /// Binds the object to the process-wide Session.DefaultSession. Use the session overload
        /// when the row belongs to a specific connection.
        /// </summary>
        public ASGetForeignKeyRelationships() : base(Session.DefaultSession) { }

        public ASGetForeignKeyRelationships(Session session) : base(session) { }
    }
}
