/*
 * Maps one patch file of a package to cstblPatchFile, with its name, modification time and source
 * location, and builds a command-line fragment from all patch files of a package.
 * GetPatchesCommand calls GetPatchFiles, which joins every PatchFile value in the package's
 * ASCMPatchFiles collection.
 */
using DevExpress.Xpo;
using System;
using System.Linq;

namespace AdminStudio.SCCM.Model
{
    [Persistent("cstblPatchFile")]
    public class ASCMPatchFile : XPLiteObject
    {
        int fRowID;
        [Key(true)]
        public int RowID
        {
            get { return fRowID; }
            set { SetPropertyValue("RowID", ref fRowID, value); }
        }
        ASCMPackage fPkgRowID_;
        [Indexed(Name = "N_cstblPatchFileIndex"), Association("ASCMPatchFileReferencesASCMPackage")]
        public ASCMPackage PkgRowID_
        {
            get { return fPkgRowID_; }
            set { SetPropertyValue("PkgRowID_", ref fPkgRowID_, value); }
        }
        string fPatchFile;
        [Size(255)]
        public string PatchFile
        {
            get { return fPatchFile; }
            set { SetPropertyValue("PatchFile", ref fPatchFile, value); }
        }
        DateTime fFileModifiedDate;
        public DateTime FileModifiedDate
        {
            get { return fFileModifiedDate; }
            set { SetPropertyValue("FileModifiedDate", ref fFileModifiedDate, value); }
        }
        string fOriginalPatchLocation;
        [Size(512)]
        public string OriginalPatchLocation
        {
            get { return fOriginalPatchLocation; }
            set { SetPropertyValue("OriginalPatchLocation", ref fOriginalPatchLocation, value); }
        }
        public ASCMPatchFile(Session session) : base(session) { }
        public ASCMPatchFile() : base(Session.DefaultSession) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// package must not be null. An empty collection returns an empty string; for example,
        /// patches "a.msp" and "b.msp" give "a.msp;b.msp".
        /// </summary>
        public static string GetPatchFiles(ASCMPackage package)
        {
            if (!package.ASCMPatchFiles.Any())
            {
                return string.Empty;
            }

            return string.Join(";", package.ASCMPatchFiles.Select(p => p.PatchFile));
        }

        public static string GetPatchesCommand(ASCMPackage package)
        {
            var patchFiles = GetPatchFiles(package);
            // The list is quoted so that names with spaces stay one argument: "a.msp;b.msp"
            // becomes PATCH="a.msp;b.msp". An empty list yields an empty string rather than
            // PATCH="".
            return !string.IsNullOrEmpty(patchFiles) ? $"PATCH=\"{patchFiles}\"" : patchFiles;
        }
    }
}
