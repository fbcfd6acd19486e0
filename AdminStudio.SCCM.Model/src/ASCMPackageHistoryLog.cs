/*
 * Maps one history log entry of a package to cstblPackageHistoryLog. An entry holds a short
 * description, full text, optional binary data, a numeric type, a creation time and a user id.
 * Entries hang off ASCMPackage through PkgRowID_, so one package can collect many of them.
 */
using System;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    [Persistent("cstblPackageHistoryLog")]
    public class ASCMPackageHistoryLog : XPLiteObject
    {
        int fRowID;
        [Key(true)]
        public int RowID
        {
            get { return fRowID; }
            set { SetPropertyValue("RowID", ref fRowID, value); }
        }
        ASCMPackage fPkgRowID_;
        [Association("ASCMPackageHistoryLogReferencesASCMPackage")]
        public ASCMPackage PkgRowID_
        {
            get { return fPkgRowID_; }
            set { SetPropertyValue("PkgRowID_", ref fPkgRowID_, value); }
        }
        string fLogText;
        /// <summary>
        /// Size Unlimited maps LogText to the provider's large text type instead of a bounded
        /// column.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string LogText
        {
            get { return fLogText; }
            set { SetPropertyValue("LogText", ref fLogText, value); }
        }
        string fShortDesc;
        [Size(255)]
        public string ShortDesc
        {
            get { return fShortDesc; }
            set { SetPropertyValue("ShortDesc", ref fShortDesc, value); }
        }
        byte[] fLogData;
        /// <summary>
        /// Unlimited maps LogData to a large binary column, so an entry can hold raw data of any
        /// size alongside its text.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public byte[] LogData
        {
            get { return fLogData; }
            set { SetPropertyValue("LogData", ref fLogData, value); }
        }
        int fType;
        public int Type
        {
            get { return fType; }
            set { SetPropertyValue("Type", ref fType, value); }
        }
        DateTime fCreateDate;
        /// <summary>
        /// The class never sets CreateDate itself, so a new entry keeps DateTime.MinValue until a
        /// caller assigns a value.
        /// </summary>
        public DateTime CreateDate
        {
            get { return fCreateDate; }
            set { SetPropertyValue("CreateDate", ref fCreateDate, value); }
        }
        string fUserID;
        [Size(255)]
        public string UserID
        {
            get { return fUserID; }
            set { SetPropertyValue("UserID", ref fUserID, value); }
        }
        public ASCMPackageHistoryLog(Session session) : base(session) { }
        public ASCMPackageHistoryLog() : base(Session.DefaultSession) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}
