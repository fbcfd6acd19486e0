/*
 * Maps one row of the cstblSoftwareTags table to an XPO object and holds the tag fields for one
 * software item. Every setter goes through SetPropertyValue, so XPO records each change and the
 * session writes it when the object is committed. RowId is the generated key. The Package
 * association attaches each tag to one ASCMPackage. SoftwareTagSummary wraps instances of this
 * class and exposes a subset of the fields for display and editing.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// Persistent gives the table name explicitly, so renaming the class leaves the mapping
    /// unchanged; XPLiteObject has no optimistic-locking or deferred-deletion columns of its own.
    /// </summary>
    [Persistent("cstblSoftwareTags")]
    public class ASCMSoftwareTags : XPLiteObject
    {
        public ASCMSoftwareTags(Session session) : base(session) { }
        /// <summary>
        /// Binds the object to the shared Session.DefaultSession rather than to a session chosen by
        /// the caller.
        /// </summary>
        public ASCMSoftwareTags() : base(Session.DefaultSession) { }
        public override void AfterConstruction() { base.AfterConstruction(); }

        int fRowId;
        /// <summary>
        /// Key(true) makes XPO generate RowId when the object is first saved, so callers should not
        /// assign it themselves.
        /// </summary>
        [Key(true)]
        public int RowId { get { return fRowId; } set { SetPropertyValue("RowId", ref fRowId, value); } }

        string fFileName;
        /// <summary>
        /// Size(512) widens the column; string properties without a Size attribute, such as
        /// ProductVersion, get XPO's default length of 100.
        /// </summary>
        [Size(512)]
        public string FileName { get { return fFileName; } set { SetPropertyValue("FileName", ref fFileName, value); } }

        /// <summary>
        /// This flag is exposed and editable through SoftwareTagSummary as "Require Software
        /// Entitlement".
        /// </summary>
        bool fSwEntitlementRequired;
        public bool SwEntitlementRequired { get { return fSwEntitlementRequired; } set { SetPropertyValue("SwEntitlementRequired", ref fSwEntitlementRequired, value); } }

        string fProductTitle;
        [Size(512)]
        public string ProductTitle { get { return fProductTitle; } set { SetPropertyValue("ProductTitle", ref fProductTitle, value); } }

        string fProductVersion;
        public string ProductVersion { get { return fProductVersion; } set { SetPropertyValue("ProductVersion", ref fProductVersion, value); } }

        string fSwUniqueId;
        /// <summary>
        /// The DisplayName labels on this class apply only where this type itself is shown;
        /// SoftwareTagSummary sets its own labels, for example "Unique ID" for this field.
        /// </summary>
        [Size(512)]
        [DisplayName("Software ID")]
        public string SwUniqueId { get { return fSwUniqueId; } set { SetPropertyValue("SwUniqueId", ref fSwUniqueId, value); } }

        string fSwRegId;
        [Size(512)]
        public string SwRegId { get { return fSwRegId; } set { SetPropertyValue("SwRegId", ref fSwRegId, value); } }

        string fTagCreatorName;
        [Size(512)]
        [DisplayName("Tag Creator")]
        public string TagCreatorName { get { return fTagCreatorName; } set { SetPropertyValue("TagCreatorName", ref fTagCreatorName, value); } }

        string fTagCreatorRegId;
        [Size(512)]
        [DisplayName("Tag Creator RegID")]
        public string TagCreatorRegId { get { return fTagCreatorRegId; } set { SetPropertyValue("TagCreatorRegId", ref fTagCreatorRegId, value); } }

        string fSwCreatorName;
        [Size(512)]
        [DisplayName("Software Creator")]
        public string SwCreatorName { get { return fSwCreatorName; } set { SetPropertyValue("SwCreatorName", ref fSwCreatorName, value); } }

        string fSwCreatorRegId;
        [Size(512)]
        [DisplayName("Software Creator RegID")]
        public string SwCreatorRegId { get { return fSwCreatorRegId; } set { SetPropertyValue("SwCreatorRegId", ref fSwCreatorRegId, value); } }

        string fSwLicensorName;
        [Size(512)]
        [DisplayName("Software Licensor")]
        public string SwLicensorName { get { return fSwLicensorName; } set { SetPropertyValue("SwLicensorName", ref fSwLicensorName, value); } }

        string fSwLicensorRegId;
        [Size(512)]
        [DisplayName("Software Licensor RegID")]
        public string SwLicensorRegId { get { return fSwLicensorRegId; } set { SetPropertyValue("SwLicensorRegId", ref fSwLicensorRegId, value); } }


        /// <summary>
        /// Size(38) is enough for a GUID in braced form, 32 hex digits plus 4 hyphens plus 2
        /// braces. The Orig* and Cur* fields form two groups of four with the same shape, and
        /// nothing in this class copies one group into the other.
        /// </summary>
        string fOrigARPGuid;
        [Size(38)]
        public string OrigARPGuid { get { return fOrigARPGuid; } set { SetPropertyValue("OrigARPGuid", ref fOrigARPGuid, value); } }

        string fOrigARPPublisher;
        [Size(512)]
        public string OrigARPPublisher { get { return fOrigARPPublisher; } set { SetPropertyValue("OrigARPPublisher", ref fOrigARPPublisher, value); } }

        string fOrigARPDisplayName;
        [Size(512)]
        public string OrigARPDisplayName { get { return fOrigARPDisplayName; } set { SetPropertyValue("OrigARPDisplayName", ref fOrigARPDisplayName, value); } }

        string fOrigARPDisplayVersion;
        public string OrigARPDisplayVersion { get { return fOrigARPDisplayVersion; } set { SetPropertyValue("OrigARPDisplayVersion", ref fOrigARPDisplayVersion, value); } }

        string fCurARPGuid;
        [Size(38)]
        public string CurARPGuid { get { return fCurARPGuid; } set { SetPropertyValue("CurARPGuid", ref fCurARPGuid, value); } }

        string fCurARPPublisher;
        [Size(512)]
        public string CurARPPublisher { get { return fCurARPPublisher; } set { SetPropertyValue("CurARPPublisher", ref fCurARPPublisher, value); } }

        string fCurARPDisplayName;
        [Size(512)]
        public string CurARPDisplayName { get { return fCurARPDisplayName; } set { SetPropertyValue("CurARPDisplayName", ref fCurARPDisplayName, value); } }

        string fCurARPDisplayVersion;
        public string CurARPDisplayVersion { get { return fCurARPDisplayVersion; } set { SetPropertyValue("CurARPDisplayVersion", ref fCurARPDisplayVersion, value); } }

        /// <summary>
        /// Stored as 0 until something assigns it, because int is not nullable here.
        /// </summary>
        int fCurASAppCatalogId;
        public int CurASAppCatalogId { get { return fCurASAppCatalogId; } set { SetPropertyValue("CurASAppCatalogId", ref fCurASAppCatalogId, value); } }

        string fHash;
        [Size(512)]
        public string Hash { get { return fHash; } set { SetPropertyValue("Hash", ref fHash, value); } }

        /// <summary>
        /// A plain persisted flag; no code in this class sets or reads it.
        /// </summary>
        bool fDirtyRecord;
        public bool DirtyRecord { get { return fDirtyRecord; } set { SetPropertyValue("DirtyRecord", ref fDirtyRecord, value); } }


        /// <summary>
        /// XPO pairs this reference with the collection on ASCMPackage through the association
        /// name, so both sides must keep the same string.
        /// </summary>
        [Association("cstblSoftwareTagsReferencesASCMPackage")]
        public ASCMPackage Package { get { return fPackage; } set { SetPropertyValue("Package", ref fPackage, value); } }
        private ASCMPackage fPackage;
    }
}
