namespace AdminStudio.SCCM.Model
{
    using DevExpress.Xpo;
    using System;

    public class ASIISServers : XPObject
    {
        private string fConnectionName;
        private string fServerName;
        private string fUserName;
        private string fPassword;
        private string fIISVersion;
        private string fSharedLocation;

        public ASIISServers() : base(DevExpress.Xpo.Session.DefaultSession)
        {
        }

        public ASIISServers(Session session) : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        public string ConnectionName
        {
            get
            {
                return this.fConnectionName;
            }
            set
            {
                base.SetPropertyValue<string>("ConnectionName", ref this.fConnectionName, value);
            }
        }

        public string ServerName
        {
            get
            {
                return this.fServerName;
            }
            set
            {
                base.SetPropertyValue<string>("ServerName", ref this.fServerName, value);
            }
        }

        public string UserName
        {
            get
            {
                return this.fUserName;
            }
            set
            {
                base.SetPropertyValue<string>("UserName", ref this.fUserName, value);
            }
        }

        public string Password
        {
            get
            {
                return this.fPassword;
            }
            set
            {
                base.SetPropertyValue<string>("Password", ref this.fPassword, value);
            }
        }

        /// <summary>
        /// DisplayName only sets the caption shown by UI that reads XPO metadata. The property and
        /// column name stay IISVersion.
        /// </summary>
        [DisplayName("IIS Version")]
        public string IISVersion
        {
            get
            {
                return this.fIISVersion;
            }
            set
            {
                base.SetPropertyValue<string>("IISVersion", ref this.fIISVersion, value);
            }
        }

        public string SharedLocation
        {
            get
            {
                return this.fSharedLocation;
            }
            set
            {
                base.SetPropertyValue<string>("SharedLocation", ref this.fSharedLocation, value);
            }
        }

        /// <summary>
        /// The association name matches the one on ASWebDeployParameterValue.IISId, and XPO pairs
        /// the two ends by this string. Setting IISId on a value adds that value to this
        /// collection.
        /// </summary>
        [Association("ASWebDeployParameterValueReferencesASIISServers", typeof(ASWebDeployParameterValue))]
        public XPCollection<ASWebDeployParameterValue> ASWebDeployParameterValues
        {
            get
            {
                // GetCollection creates the collection on first access and loads its members
                // lazily from the session, so the first read may query the database.
                return base.GetCollection<ASWebDeployParameterValue>("ASWebDeployParameterValues");
            }
        }
    }
}
