/*
 * Maps one row of cstblPackageVersionHistory, which links a package to another package row id.
 * PkgRowID_ is an XPO association to ASCMPackage. AssociatedPkgRowID_ is a plain int that XPO
 * neither loads as an object nor checks against any table.
 */
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    [Persistent("cstblPackageVersionHistory")]
    public class ASCMPackageVersionHistory : XPLiteObject
    {
        int fRowID;
        [Key(true)]
        public int RowID
        {
            get { return fRowID; }
            set { SetPropertyValue("RowID", ref fRowID, value); }
        }
        ASCMPackage fPkgRowID_;
        [Association("ASCMPackageVersionHistoryReferencesASCMPackage")]
        public ASCMPackage PkgRowID_
        {
            get { return fPkgRowID_; }
            set { SetPropertyValue("PkgRowID_", ref fPkgRowID_, value); }
        }
        int fAssociatedPkgRowID_;
        /// <summary>
        /// A new row holds 0 here until a caller sets it.
        /// </summary>
        public int AssociatedPkgRowID_
        {
            get { return fAssociatedPkgRowID_; }
            set { SetPropertyValue("AssociatedPkgRowID_", ref fAssociatedPkgRowID_, value); }
        }
        public ASCMPackageVersionHistory(Session session) : base(session) { }
        public ASCMPackageVersionHistory() : base(Session.DefaultSession) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}
