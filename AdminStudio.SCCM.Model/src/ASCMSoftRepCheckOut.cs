using DevExpress.Xpo;
using System;
using System.Linq;


namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// Maps to the existing table cstblSoftRepCheckOut. XPLiteObject adds no optimistic-locking or
    /// deferred-deletion columns to it.
    /// </summary>
    [Persistent("cstblSoftRepCheckOut")]
    public class ASCMSoftRepCheckOut : XPLiteObject
    {
        // Fields...
        int fRowID;
        /// <summary>
        /// Each row records one checkout of a package: by which user, on which machine, to which
        /// local folder and at what time.
        /// </summary>
        ASCMPackage fPkgRowID_;
        string fLocalDirectory;
        string fUserName;
        /// <summary>
        /// DateTime is stored as given. No time zone conversion is done here.
        /// </summary>
        DateTime fCheckOutTime;
        string fMachineName;

        //BEGIN Persistent Properties//

        #region RowID
        /// <summary>
        /// Gets or sets the row ID.
        /// </summary>
        /// <value>The row ID.</value>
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
        #endregion

        #region PkgRowID_
        /// <summary>
        /// Gets or sets the pkg row ID.
        /// </summary>
        /// <value>The pkg row ID.</value>
        [Association("ASCMSoftRepCheckOutReferencesASCMPackage")]
        public ASCMPackage PkgRowID_ 
        { 
            get
            {
                return fPkgRowID_;
            }
            set
            {
                SetPropertyValue("PkgRowID_", ref fPkgRowID_, value);
            }
        }
        #endregion

        #region LocalDirectory
        /// <summary>
        /// Gets or sets the local directory.
        /// </summary>
        /// <value>The local directory.</value>
        [Size(255)]
        public string LocalDirectory 
        { 
            get
            {
                return fLocalDirectory;
            }
            set
            {
                SetPropertyValue("LocalDirectory", ref fLocalDirectory, value);
            }
        }
        #endregion

        #region UserName
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        [Size(255)]
        public string UserName 
        { 
            get
            {
                return fUserName;
            }
            set
            {
                SetPropertyValue("UserName", ref fUserName, value);
            }
        }
        #endregion

        #region CheckOutTime
        /// <summary>
        /// Gets or sets the check out time.
        /// </summary>
        /// <value>The check out time.</value>
        public DateTime CheckOutTime 
        { 
            get
            {
                return fCheckOutTime;
            }
            set
            {
                SetPropertyValue("CheckOutTime", ref fCheckOutTime, value);
            }
        }
        #endregion
        #region MachineName
        /// <summary>
        /// Gets or sets the name of the machine.
        /// </summary>
        /// <value>The name of the machine.</value>
        [Size(255)]
        public string MachineName 
        { 
            get
            {
                return fMachineName;
            }
            set
            {
                SetPropertyValue("MachineName", ref fMachineName, value);
            }
        }
        #endregion

        //END Persistent Properties//
        public ASCMSoftRepCheckOut(Session session)
            : base(session)
        { }

        // This constructor is used when an object is loaded from a persistent storage.
        // Do not place any code here.
        public ASCMSoftRepCheckOut()
            : base(DevExpress.Xpo.Session.DefaultSession)
        { }

        public override void AfterConstruction() 
        {
            base.AfterConstruction();
        }

    }
}
