/*
 * Maps the cssysHistory table, one row per recorded operation: the client application, acting
 * user, action time, and free-form text and binary details. String columns are capped at 255
 * characters, while Size(-1) maps the two detail columns to unlimited length. Because
 * TruncateField skips sizes that are not positive, HandleTruncations cuts only the 255-limited
 * strings.
 */
using System;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
                
    [Persistent("cssysHistory")]
    public class SysHistory : XPLiteObject
    {
        int fRowID;
        
        /// <summary>
        /// The key is generated by the database, so new rows should leave RowID unset.
        /// </summary>
        [Key(true)]
        public int RowID
        {
            get
            {
                return fRowID;
            }
            set
            {
                SetPropertyValue("RowID", ref fRowID, value);
            }
        }
        
        string fOperation;
        
        [Size(255)]
        public string Operation
        {
            get
            {
                return fOperation;
            }
            set
            {
                SetPropertyValue("Operation", ref fOperation, value);
            }
        }
        string fClientApp;
        
        [Size(255)]
        public string ClientApp
        {
            get
            {
                return fClientApp;
            }
            set
            {
                SetPropertyValue("ClientApp", ref fClientApp, value);
            }
        }
        DateTime fActionDate;
        
        /// <summary>
        /// Nothing here sets ActionDate. A new row keeps DateTime.MinValue unless the caller
        /// assigns it.
        /// </summary>
        public DateTime ActionDate
        {
            get
            {
                return fActionDate;
            }
            set
            {
                SetPropertyValue("ActionDate", ref fActionDate, value);
            }
        }
        string fCurrentUser;
        
        [Size(255)]
        public string CurrentUser
        {
            get
            {
                return fCurrentUser;
            }
            set
            {
                SetPropertyValue("CurrentUser", ref fCurrentUser, value);
            }
        }
        string fTextDetails;
        
        /// <summary>
        /// Unlimited length, so this column is never truncated by the extension helpers.
        /// </summary>
        [Size(-1)]
        public string TextDetails
        {
            get
            {
                return fTextDetails;
            }
            set
            {
                SetPropertyValue("TextDetails", ref fTextDetails, value);
            }
        }
        Byte[] fBinaryDetails;
        
        /// <summary>
        /// This column is also unlimited, and it is skipped by truncation because it is not a
        /// string.
        /// </summary>
        [Size(-1)]
        public Byte[] BinaryDetails
        {
            get
            {
                return fBinaryDetails;
            }
            set
            {
                SetPropertyValue("BinaryDetails", ref fBinaryDetails, value);
            }
        }
        /// <summary>
        /// Uses Session.DefaultSession, which DatabaseService.GetConnectionDetails disposes and
        /// clears.
        /// </summary>
        public SysHistory() : base(Session.DefaultSession) { }
        public SysHistory(Session session) : base(session) { }
        /// <summary>
        /// Only calls the base method. Defaults for new rows, such as the action time, would be set
        /// here.
        /// </summary>
        public override void AfterConstruction() { base.AfterConstruction(); }
    }

}
