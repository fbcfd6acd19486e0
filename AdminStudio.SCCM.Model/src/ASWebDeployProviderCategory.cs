/*
 * Groups web-deploy providers under a named category with a description. It is the top of the
 * category, provider, parameter and value chain.
 */
namespace AdminStudio.SCCM.Model
{
    using DevExpress.Xpo;

    public class ASWebDeployProviderCategory : XPObject
    {
        private string fName;
        private string fDescription;

        public ASWebDeployProviderCategory() : base(DevExpress.Xpo.Session.DefaultSession)
        {
        }

        public ASWebDeployProviderCategory(Session session) : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        public string Name
        {
            get
            {
                return this.fName;
            }
            set
            {
                base.SetPropertyValue<string>("Name", ref this.fName, value);
            }
        }

        public string Description
        {
            get
            {
                return this.fDescription;
            }
            set
            {
                base.SetPropertyValue<string>("Description", ref this.fDescription, value);
            }
        }

        /// <summary>
        /// Lists every ASWebDeployProvider whose Category points at this object. The collection is
        /// created on first access and filled lazily, and removing a provider from it clears that
        /// provider's Category.
        /// </summary>
        [Association("ASWebDeployProviderReferencesASWebDeployProviderCategory", typeof(ASWebDeployProvider))]
        public XPCollection<ASWebDeployProvider> ASWebDeployProviders
        {
            get
            {
                return base.GetCollection<ASWebDeployProvider>("ASWebDeployProviders");
            }
        }
    }
}
