/*
 * Describes one web-deploy provider: its name, display name, type string, the minimum IIS version
 * it supports and its category. It owns the list of its parameters through an XPO association.
 * ASWebDeployProviderCategory lists providers through the matching association on Category.
 */
namespace AdminStudio.SCCM.Model
{
    using DevExpress.Xpo;
    using System;

    public class ASWebDeployProvider : XPObject
    {
        private string fProviderName;
        private string fDisplayName;
        private string fType;
        private string fMinIISSupported;
        private ASWebDeployProviderCategory fCategory;

        public ASWebDeployProvider() : base(DevExpress.Xpo.Session.DefaultSession)
        {
        }

        public ASWebDeployProvider(Session session) : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// DisplayName attributes only change the captions read from XPO metadata; property and
        /// column names stay the same.
        /// </summary>
        [DisplayName("Provider Name")]
        public string ProviderName
        {
            get
            {
                return this.fProviderName;
            }
            set
            {
                base.SetPropertyValue<string>("ProviderName", ref this.fProviderName, value);
            }
        }

        [DisplayName("Display Name")]
        public string DisplayName
        {
            get
            {
                return this.fDisplayName;
            }
            set
            {
                base.SetPropertyValue<string>("DisplayName", ref this.fDisplayName, value);
            }
        }

        public string Type
        {
            get
            {
                return this.fType;
            }
            set
            {
                base.SetPropertyValue<string>("Type", ref this.fType, value);
            }
        }

        /// <summary>
        /// MinIISSupported is a plain string, like ASIISServers.IISVersion. This class neither
        /// parses nor compares version values.
        /// </summary>
        [DisplayName("Min IIS Version Supported")]
        public string MinIISSupported
        {
            get
            {
                return this.fMinIISSupported;
            }
            set
            {
                base.SetPropertyValue<string>("MinIISSupported", ref this.fMinIISSupported, value);
            }
        }

        [Association("ASWebDeployProviderReferencesASWebDeployProviderCategory")]
        public ASWebDeployProviderCategory Category
        {
            get
            {
                return this.fCategory;
            }
            set
            {
                base.SetPropertyValue<ASWebDeployProviderCategory>("Category", ref this.fCategory, value);
            }
        }

        /// <summary>
        /// The type argument tells XPO the element type of the many side. The name must equal the
        /// one on ASWebDeployParameter.ProviderOid, and assigning that property is what adds a
        /// parameter here.
        /// </summary>
        [Association("ASWebDeployParameterReferencesASWebDeployProvider", typeof(ASWebDeployParameter))]
        public XPCollection<ASWebDeployParameter> ASWebDeployParameters
        {
            get
            {
                return base.GetCollection<ASWebDeployParameter>("ASWebDeployParameters");
            }
        }
    }
}
