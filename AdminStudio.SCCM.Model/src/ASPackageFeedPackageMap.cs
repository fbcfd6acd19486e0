/*
 * Links a package to a package feed by storing both ids as plain integers in an XPObject row.
 * Neither property is an XPO association, so XPO keeps no references or collections in step. Both
 * ids default to 0, and nothing here checks that they name existing records.
 */
namespace AdminStudio.SCCM.Model
{
    using DevExpress.Xpo;

    public class ASPackageFeedPackageMap : XPObject
    {
        private int fPackageId;
        private int fPackageFeedId;

        public ASPackageFeedPackageMap() : base(DevExpress.Xpo.Session.DefaultSession)
        {
        }

        public ASPackageFeedPackageMap(Session session) : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        public int PackageId
        {
            get
            {
                return this.fPackageId;
            }
            set
            {
                base.SetPropertyValue<int>("PackageId", ref this.fPackageId, value);
            }
        }

        public int PackageFeedId
        {
            get
            {
                return this.fPackageFeedId;
            }
            set
            {
                base.SetPropertyValue<int>("PackageFeedId", ref this.fPackageFeedId, value);
            }
        }
    }
}
