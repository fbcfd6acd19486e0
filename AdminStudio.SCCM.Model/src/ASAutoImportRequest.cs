/*
 * Persists one automatic-import request, for a file picked up from a subscribed directory, with
 * its status and last change time. DeferredDeletion(false) makes XPO delete rows outright instead
 * of marking them for later purge.
 */
using System;
using DevExpress.Xpo;
using System.Drawing.Design;
using DevExpress.Data.Filtering;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// Tracks Automatic Import Directory request history
    /// </summary>
    [DeferredDeletion(false)]
    public class ASAutoImportRequest : XPObject
    {
        #region Private Properties
        /// <summary>
        /// This is a real association to the subscribed directory, unlike fPkgRowId_, which holds
        /// only a raw integer package row ID.
        /// </summary>
        private ASCMSubscribedDirectory fSubscribedDirectoryId;
        private int fPkgRowId_;
        private string fFileName;
        private string fImportStatus;
        private string fAFInstanceID;
        private DateTime fDateModified;
        #endregion

        #region Constructors
        /// <summary>
        /// Binds to XPO's DefaultSession. The session overload is for objects created or loaded in
        /// a specific unit of work.
        /// </summary>
        public ASAutoImportRequest() : base(DevExpress.Xpo.Session.DefaultSession) { }
        public ASAutoImportRequest(Session session) : base(session) { }
        public override void AfterConstruction() { base.AfterConstruction(); }
        #endregion

        #region Public Properties
        [Association(@"ASAutoImportRequestReferencesASCMSubscribedDirectory")]
        public ASCMSubscribedDirectory SubscribedDirectoryId
        {
            get { return fSubscribedDirectoryId; }
            set { SetPropertyValue<ASCMSubscribedDirectory>("SubscribedDirectoryId", ref fSubscribedDirectoryId, value); }
        }

        /// <summary>
        /// A plain int, not an ASCMPackage reference, so XPO neither loads the package nor enforces
        /// the link.
        /// </summary>
        public int PkgRowId_
        {
            get { return fPkgRowId_; }
            set { SetPropertyValue<int>("PkgRowId_", ref fPkgRowId_, value); }
        }

        /// <summary>
        /// Size caps the column at 255 characters. ImportStatus is capped at 75 the same way.
        /// </summary>
        [Size(255)]
        public string FileName
        {
            get { return fFileName; }
            set { SetPropertyValue<string>("FileName", ref fFileName, value); }
        }

        [Size(75)]
        public string ImportStatus
        {
            get { return fImportStatus; }
            set { SetPropertyValue<string>("ImportStatus", ref fImportStatus, value); }
        }

        /// <summary>
        /// Has no Size attribute, so XPO maps it with its default string length of 100.
        /// </summary>
        public string AFInstanceID
        {
            get { return fAFInstanceID; }
            set { SetPropertyValue<string>("AFInstanceID", ref fAFInstanceID, value); }
        }

        public DateTime DateModified
        {
            get { return fDateModified; }
            set { SetPropertyValue<DateTime>("DateModified", ref fDateModified, value); }
        }
        #endregion
    }
}
