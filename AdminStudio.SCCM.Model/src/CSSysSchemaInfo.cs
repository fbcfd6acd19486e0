/*
 * Maps the CSSysSchemaInfo table, which records the schema version, who last used the database and
 * when, and an extended-attributes file name with its binary content. The Size attributes set the
 * column lengths. They are also the limits that XPObjectExtensions.TruncateField cuts string
 * values down to when it is called on an instance.
 */
using System;
using DevExpress.Xpo;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    [DisconnectedObject]
    public class CSSysSchemaInfo : XPLiteObject
    {
        private String fSchemaVersion;

        [Size(20)]
        public String SchemaVersion
        {
            get { return fSchemaVersion; }
            set { SetPropertyValue("SchemaVersion", ref fSchemaVersion, value); }
        }

        private Int32 fRowId;

        /// <summary>
        /// With Key(false), XPO does not generate the key. RowId must be assigned before a new row
        /// is saved, and two objects with the same RowId address the same row.
        /// </summary>
        [Key(false)]
        public Int32 RowId
        {
            get { return fRowId; }
            set { SetPropertyValue("RowId", ref fRowId, value); }
        }

        private Int32 fUniqueId;

        public Int32 UniqueId
        {
            get { return fUniqueId; }
            set { SetPropertyValue("UniqueId", ref fUniqueId, value); }
        }

        private String fLastUser;

        [Size(128)]
        public String LastUser
        {
            get { return fLastUser; }
            set { SetPropertyValue("LastUser", ref fLastUser, value); }
        }

        private DateTime fLastUsed;

        public DateTime LastUsed
        {
            get { return fLastUsed; }
            set { SetPropertyValue("LastUsed", ref fLastUsed, value); }
        }

        private String fExtendedAttributesFile;

        [Size(255)]
        public String ExtendedAttributesFile
        {
            get { return fExtendedAttributesFile; }
            set { SetPropertyValue("ExtendedAttributesFile", ref fExtendedAttributesFile, value); }
        }

        private Byte[] fExtendedAttributesData;

        /// <summary>
        /// This property has no Size attribute, so HandleTruncations never visits it, and
        /// TruncateField would leave it untouched because it is not a string.
        /// </summary>
        public byte[] ExtendedAttributesData
        {
            get { return fExtendedAttributesData; }
            set { SetPropertyValue("ExtendedAttributesData", ref fExtendedAttributesData, value); }
        }

        public CSSysSchemaInfo(Session session) : base(session) { }

        /// <summary>
        /// Uses Session.DefaultSession, which DatabaseService.GetConnectionDetails disposes and
        /// clears on each call.
        /// </summary>
        public CSSysSchemaInfo() : base(Session.DefaultSession) { }

        /// <summary>
        /// Only calls the base method. Per-instance defaults for new rows would be set here.
        /// </summary>
        public override void AfterConstruction() { base.AfterConstruction(); }
    }
}
