/*
 * Stores the value given to one web-deploy parameter, together with a package and an IIS server.
 * Each of its three references is an XPO association. Setting ParameterOid, PkgRowID_ or IISId
 * adds this object to the matching collection on the other side, such as
 * ASWebDeployParameter.ASWebDeployParameterValues or ASIISServers.ASWebDeployParameterValues.
 */
namespace AdminStudio.SCCM.Model
{
    using DevExpress.Xpo;

    public class ASWebDeployParameterValue : XPObject
    {
        private ASWebDeployParameter fParameterOid;
        private string fValue;
        private ASCMPackage fPkgRowID_;
        private ASIISServers fIISId;

        public ASWebDeployParameterValue() : base(DevExpress.Xpo.Session.DefaultSession)
        {
        }

        public ASWebDeployParameterValue(Session session) : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        [Association("ASWebDeployParameterValueReferencesASWebDeployParameter")]
        public ASWebDeployParameter ParameterOid
        {
            get
            {
                return this.fParameterOid;
            }
            set
            {
                base.SetPropertyValue<ASWebDeployParameter>("ParameterOid", ref this.fParameterOid, value);
            }
        }

        /// <summary>
        /// Value is plain text with the XPO default length. Nothing here prevents two rows for the
        /// same parameter, package and server.
        /// </summary>
        public string Value
        {
            get
            {
                return this.fValue;
            }
            set
            {
                base.SetPropertyValue<string>("Value", ref this.fValue, value);
            }
        }

        [Association("ASWebDeployParameterValueReferencesASCMPackage")]
        public ASCMPackage PkgRowID_
        {
            get
            {
                return this.fPkgRowID_;
            }
            set
            {
                base.SetPropertyValue<ASCMPackage>("PkgRowID_", ref this.fPkgRowID_, value);
            }
        }

        [Association("ASWebDeployParameterValueReferencesASIISServers")]
        public ASIISServers IISId
        {
            get
            {
                return this.fIISId;
            }
            set
            {
                base.SetPropertyValue<ASIISServers>("IISId", ref this.fIISId, value);
            }
        }
    }
}
