using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// One deployment target of a package. A target with an SMSID is a user; one without is a machine.
    /// </summary>
    public class Target : XPObject
    {
        ASCMPackage fPkgRowID_;
        public ASCMPackage PkgRowID_
        {
            get { return fPkgRowID_; }
            set { SetPropertyValue("PkgRowID_", ref fPkgRowID_, value); }
        }
        string fSMSID;
        [Size(255)]
        public string SMSID
        {
            get { return fSMSID; }
            set { SetPropertyValue("SMSID", ref fSMSID, value); }
        }
        public Target(Session session) : base(session) { }
        public Target() : base(Session.DefaultSession) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}
