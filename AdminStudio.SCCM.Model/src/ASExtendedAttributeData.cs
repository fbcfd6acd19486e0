/*
 * Maps one row of the cstblExtendedAttributeData table through XPO: a named extended-attribute
 * entry attached to an ASCMPackage, with both a text field and a binary field for its data. It
 * derives from XPLiteObject, so it has no built-in Oid and uses the database-generated RowID as
 * its key.
 */
namespace AdminStudio.SCCM.Model
{
    using DevExpress.Xpo;

    [Persistent("cstblExtendedAttributeData")]
    public class ASExtendedAttributeData : XPLiteObject
    {
        private int fRowID;
        private ASCMPackage fPkgRowID_;
        private string fName_;
        private string fDataField;
        private byte[] fDataBLOBField;

        /// <summary>
        /// Objects built with this constructor join the global XPO default session. Use the session
        /// overload when the object must belong to a specific session or unit of work.
        /// </summary>
        public ASExtendedAttributeData() : base(DevExpress.Xpo.Session.DefaultSession)
        {
        }

        public ASExtendedAttributeData(Session session) : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        [Key(true)]
        public int RowID
        {
            get
            {
                return this.fRowID;
            }
            set
            {
                base.SetPropertyValue<int>("RowID", ref this.fRowID, value);
            }
        }

        /// <summary>
        /// XPO pairs this reference with the collection on ASCMPackage that carries the same
        /// association name, so renaming either end breaks the link.
        /// </summary>
        [Association("ASExtendedAttributeDataReferencesASCMPackage")]
        public ASCMPackage PkgRowID_
        {
            get
            {
                return this.fPkgRowID_;
            }
            set
            {
                base.SetPropertyValue<ASCMPackage>("PkgRowID_", ref this.fPkgRowID_, value);
            }
        }

        public string Name_
        {
            get
            {
                return this.fName_;
            }
            set
            {
                base.SetPropertyValue<string>("Name_", ref this.fName_, value);
            }
        }

        public string DataField
        {
            get
            {
                return this.fDataField;
            }
            set
            {
                base.SetPropertyValue<string>("DataField", ref this.fDataField, value);
            }
        }

        public byte[] DataBLOBField
        {
            get
            {
                return this.fDataBLOBField;
            }
            set
            {
                base.SetPropertyValue<byte[]>("DataBLOBField", ref this.fDataBLOBField, value);
            }
        }
    }
}
