/*
 * Records a path string against a unique id string and a version string, one row per XPObject with
 * an XPO-generated Oid key.
 */
namespace AdminStudio.SCCM.Model
{
    using DevExpress.Xpo;
    using System;

    public class ASPackagePath : XPObject
    {
        private string fUniqueId;
        private string fVersion;
        private string fPath;

        public ASPackagePath() : base(DevExpress.Xpo.Session.DefaultSession)
        {
        }

        public ASPackagePath(Session session) : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        public string UniqueId
        {
            get
            {
                return this.fUniqueId;
            }
            set
            {
                base.SetPropertyValue<string>("UniqueId", ref this.fUniqueId, value);
            }
        }

        public string Version
        {
            get
            {
                return this.fVersion;
            }
            set
            {
                base.SetPropertyValue<string>("Version", ref this.fVersion, value);
            }
        }

        /// <summary>
        /// Size(0xff) caps Path at 255 characters, while UniqueId and Version keep the XPO default
        /// length. Nothing here stops the same UniqueId and Version pair from appearing twice.
        /// </summary>
        [Size(0xff)]
        public string Path
        {
            get
            {
                return this.fPath;
            }
            set
            {
                base.SetPropertyValue<string>("Path", ref this.fPath, value);
            }
        }
    }
}
