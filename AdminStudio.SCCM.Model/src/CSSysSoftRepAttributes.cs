/*
 * Maps one row of repository settings: a proxy account name and password and a root directory,
 * keyed by schema version. There are no Size limits here, so the truncation helpers leave these
 * strings untouched.
 */
using System;
using DevExpress.Xpo;

namespace  AdminStudio.SCCM.Model
{
    public class CSSysSoftRepAttributes : XPLiteObject
    {
        private String fProxyAccountName;
        public String ProxyAccountName
        {
            get { return fProxyAccountName; }
            set { SetPropertyValue("ProxyAccountName", ref fProxyAccountName, value); }
        }

        private String fProxyAccountPassword;
        public String ProxyAccountPassword
        {
            get { return fProxyAccountPassword; }
            set { SetPropertyValue("ProxyAccountPassword", ref fProxyAccountPassword, value); }
        }

        private String fRootDirectory;
        public String RootDirectory
        {
            get { return fRootDirectory; }
            set { SetPropertyValue("RootDirectory", ref fRootDirectory, value); }
        }

        private String fSchemaVersion;
        /// <summary>
        /// The schema version string is the key and is not generated. It must be set before a new
        /// row is saved, and at most one row exists per version.
        /// </summary>
        [Key( /* AutoGenerate = */ false)]
        public String SchemaVersion
        {
            get { return fSchemaVersion; }
            set { SetPropertyValue("SchemaVersion", ref fSchemaVersion, value); }
        }
        
        /// <summary>
        /// Calls XPLiteObject's parameterless constructor. Prefer the session overload when the row
        /// belongs to a specific connection.
        /// </summary>
        public CSSysSoftRepAttributes() {}

        public CSSysSoftRepAttributes(Session session) : base(session) {}

        public override void AfterConstruction() { base.AfterConstruction(); }
    }
}
