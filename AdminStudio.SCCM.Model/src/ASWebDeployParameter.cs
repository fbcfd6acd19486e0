/*
 * Defines one named web-deploy parameter that belongs to a provider and collects the values
 * recorded for it. It sits in the middle of the chain from ASWebDeployProviderCategory to
 * ASWebDeployProvider to ASWebDeployParameter to ASWebDeployParameterValue. Each link in that
 * chain is an XPO association whose name is repeated on both ends.
 */
namespace AdminStudio.SCCM.Model
{
    using DevExpress.Xpo;

    public class ASWebDeployParameter : XPObject
    {
        private ASWebDeployProvider fProviderOid;
        private string fParameterName;

        public ASWebDeployParameter() : base(DevExpress.Xpo.Session.DefaultSession)
        {
        }

        public ASWebDeployParameter(Session session) : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// Despite the Oid in its name, this property holds the ASWebDeployProvider object itself,
        /// and XPO stores that provider's key in the column.
        /// </summary>
        [DisplayName("Provider Oid"), Association("ASWebDeployParameterReferencesASWebDeployProvider")]
        public ASWebDeployProvider ProviderOid
        {
            get
            {
                return this.fProviderOid;
            }
            set
            {
                base.SetPropertyValue<ASWebDeployProvider>("ProviderOid", ref this.fProviderOid, value);
            }
        }

        [DisplayName("Parameter Name")]
        public string ParameterName
        {
            get
            {
                return this.fParameterName;
            }
            set
            {
                base.SetPropertyValue<string>("ParameterName", ref this.fParameterName, value);
            }
        }

        [Association("ASWebDeployParameterValueReferencesASWebDeployParameter", typeof(ASWebDeployParameterValue))]
        public XPCollection<ASWebDeployParameterValue> ASWebDeployParameterValues
        {
            get
            {
                return base.GetCollection<ASWebDeployParameterValue>("ASWebDeployParameterValues");
            }
        }
    }
}
