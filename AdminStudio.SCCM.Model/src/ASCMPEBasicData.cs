/*
 * Maps one row of the cstblPEBasicData table, which holds string and flag columns for a single
 * file, such as its key, name, architecture, subsystem, .NET version and signee. Each record
 * points to its owning ASCMPackage through PkgRowId_. Every setter goes through SetPropertyValue,
 * so XPO tracks the change and writes only modified objects when the session commits.
 */
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// The Persistent attribute fixes the table name, so renaming the class leaves the stored table
    /// unchanged. XPLiteObject adds no Oid or optimistic lock column, so RowID is the only key.
    /// </summary>
    [Persistent("cstblPEBasicData")]
    public class ASCMPEBasicData : XPLiteObject
    {
        int fRowID;
        /// <summary>
        /// Key(true) has the database generate RowID on first save, so a new object holds 0 until
        /// it is committed.
        /// </summary>
        [Key(true)]
        public int RowID
        {
            get { return fRowID; }
            set { SetPropertyValue("RowID", ref fRowID, value); }
        }
        ASCMPackage fPkgRowId_;
        /// <summary>
        /// This association name must match the one on the collection in ASCMPackage; renaming it
        /// on only one side breaks the link.
        /// </summary>
        [Association("cstblPEBasicDataReferencesASCMPackage")]
        public ASCMPackage PkgRowId_
        {
            get { return fPkgRowId_; }
            set { SetPropertyValue("PkgRowId_", ref fPkgRowId_, value); }
        }
        string fFileKey;
        [Size(256)]
        public string FileKey
        {
            get { return fFileKey; }
            set { SetPropertyValue("FileKey", ref fFileKey, value); }
        }
        string fName;
        [Size(256)]
        public string Name
        {
            get { return fName; }
            set { SetPropertyValue("Name", ref fName, value); }
        }
        string fArchitecture;
        [Size(50)]
        public string Architecture
        {
            get { return fArchitecture; }
            set { SetPropertyValue("Architecture", ref fArchitecture, value); }
        }
        bool fIs16Bit;
        public bool Is16Bit
        {
            get { return fIs16Bit; }
            set { SetPropertyValue("Is16Bit", ref fIs16Bit, value); }
        }
        bool fIsTSAware;
        public bool IsTSAware
        {
            get { return fIsTSAware; }
            set { SetPropertyValue("IsTSAware", ref fIsTSAware, value); }
        }
        bool fIsDotNETPE;
        public bool IsDotNETPE
        {
            get { return fIsDotNETPE; }
            set { SetPropertyValue("IsDotNETPE", ref fIsDotNETPE, value); }
        }
        string fVersionOfDotNET;
        [Size(50)]
        public string VersionOfDotNET
        {
            get { return fVersionOfDotNET; }
            set { SetPropertyValue("VersionOfDotNET", ref fVersionOfDotNET, value); }
        }
        string fSubSystem;
        [Size(50)]
        public string SubSystem
        {
            get { return fSubSystem; }
            set { SetPropertyValue("SubSystem", ref fSubSystem, value); }
        }
        bool fIsSigned;
        public bool IsSigned
        {
            get { return fIsSigned; }
            set { SetPropertyValue("IsSigned", ref fIsSigned, value); }
        }
        string fSignee;
        [Size(1024)]
        public string Signee
        {
            get { return fSignee; }
            set { SetPropertyValue("Signee", ref fSignee, value); }
        }
        public ASCMPEBasicData(Session session) : base(session) { }
        /// <summary>
        /// The parameterless constructor binds to Session.DefaultSession. Pass an explicit Session
        /// or UnitOfWork when the object must commit together with other changes.
        /// </summary>
        public ASCMPEBasicData() : base(Session.DefaultSession) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}
