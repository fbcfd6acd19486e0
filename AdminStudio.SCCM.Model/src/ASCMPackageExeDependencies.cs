/*
 * Maps one row of cstblPackageExeDependencies, describing a file dependency of a package: its
 * name, size, version, language, attribute flags and a path of up to 4000 characters. Each row
 * belongs to an ASCMPackage through the indexed PkgRowID_ reference. Files_RowID_ is a plain int
 * with no association, so XPO neither loads nor checks the row it names.
 */
using DevExpress.Xpo;
using System;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// XPLiteObject leaves out the Oid and optimistic lock columns, so RowID, which the database
    /// generates on save, is the only key.
    /// </summary>
    [Persistent("cstblPackageExeDependencies")]
    public class ASCMPackageExeDependencies : XPLiteObject
    {
        int fRowID;
        [Key(true)]
        public int RowID
        {
            get { return fRowID; }
            set { SetPropertyValue("RowID", ref fRowID, value); }
        }
        ASCMPackage fPkgRowID_;
        /// <summary>
        /// The named index on PkgRowID_ serves queries that load every dependency of one package.
        /// The association name must match the one on the collection in ASCMPackage.
        /// </summary>
        [Indexed(Name = "PkgRowID_cstblPackageExeDependencies"), Association("ASCMPackageExeDependenciesReferencesASCMPackage")]
        public ASCMPackage PkgRowID_
        {
            get { return fPkgRowID_; }
            set { SetPropertyValue("PkgRowID_", ref fPkgRowID_, value); }
        }
        int fFiles_RowID_;
        public int Files_RowID_
        {
            get { return fFiles_RowID_; }
            set { SetPropertyValue("Files_RowID_", ref fFiles_RowID_, value); }
        }
        string fFileName;
        [Size(255)]
        public string FileName
        {
            get { return fFileName; }
            set { SetPropertyValue("FileName", ref fFileName, value); }
        }
        int fFileSize;
        /// <summary>
        /// FileSize is a 32-bit int, so it holds sizes only up to 2,147,483,647 bytes.
        /// </summary>
        public int FileSize
        {
            get { return fFileSize; }
            set { SetPropertyValue("FileSize", ref fFileSize, value); }
        }
        string fVersion;
        [Size(512)]
        public string Version
        {
            get { return fVersion; }
            set { SetPropertyValue("Version", ref fVersion, value); }
        }
        string fLanguage;
        [Size(512)]
        public string Language
        {
            get { return fLanguage; }
            set { SetPropertyValue("Language", ref fLanguage, value); }
        }
        int fAttributes;
        public int Attributes
        {
            get { return fAttributes; }
            set { SetPropertyValue("Attributes", ref fAttributes, value); }
        }
        string fcsFilePath;
        [Size(4000)]
        public string csFilePath
        {
            get { return fcsFilePath; }
            set { SetPropertyValue("csFilePath", ref fcsFilePath, value); }
        }
        public ASCMPackageExeDependencies(Session session) : base(session) { }
        public ASCMPackageExeDependencies() : base(Session.DefaultSession) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}
