using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    public class ASCMSuitePackages : XPObject
    {
        public ASCMSuitePackages() : base(Session.DefaultSession) { }
        public ASCMSuitePackages(Session session) : base(session) { }
        public override void AfterConstruction() { base.AfterConstruction(); }

        /// <summary>
        /// A plain long with no relationship attached; the actual link to a package object is
        /// ParentPkgRowID_.
        /// </summary>
        long fPkgRowID_;
        public long PkgRowID_ { get { return fPkgRowID_; } set { SetPropertyValue("PkgRowID_", ref fPkgRowID_, value); } }

        string fPackageName;
        public string PackageName { get { return fPackageName; } set { SetPropertyValue("PackageName", ref fPackageName, value); } }

        string fProductCode;
        public string ProductCode { get { return fProductCode; } set { SetPropertyValue("ProductCode", ref fProductCode, value); } }

        string fProductVersion;
        public string ProductVersion { get { return fProductVersion; } set { SetPropertyValue("ProductVersion", ref fProductVersion, value); } }

        string fFileName;
        public string FileName { get { return fFileName; } set { SetPropertyValue("FileName", ref fFileName, value); } }


        /// <summary>
        /// Despite its name this holds the parent ASCMPackage object; the association name must
        /// match the collection on ASCMPackage.
        /// </summary>
        [Association("ASCMSuitePackagesReferencesASCMPackage")]
        public ASCMPackage ParentPkgRowID_ { get { return fParentPkgRowID_; } set { SetPropertyValue("ParentPkgRowID_", ref fParentPkgRowID_, value); } }
        private ASCMPackage fParentPkgRowID_;
    }
}
