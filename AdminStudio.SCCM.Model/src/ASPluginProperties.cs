/*
 * Stores plugin settings as category, property and value text rows, each tied to one
 * ASCMSupportedPackageTypes record through PluginRowID. GetPluginProperty finds a single setting
 * by plugin id, category and property name.
 */
namespace AdminStudio.SCCM.Model
{
    using DevExpress.Data.Filtering;
    using DevExpress.Xpo;
    using AdminStudio.Utilities;

    public class ASPluginProperties : XPObject
    {
        private ASCMSupportedPackageTypes fPluginRowID;
        private string fCategory;
        private string fProperty;
        private string fValue;

        public ASPluginProperties() : base(DevExpress.Xpo.Session.DefaultSession)
        {
        }

        public ASPluginProperties(Session session) : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// Builds one criteria from three equality tests joined with the &amp; operator, so all
        /// three must hold. PluginRowID is compared with the integer key of the referenced plugin.
        /// Returns null when no row matches and the first match when several do. The session must
        /// not be null.
        /// </summary>
        public static ASPluginProperties GetPluginProperty(Session session, int pluginID, string category,
                     string property)
        {
            return session.FindObject<ASPluginProperties>(new BinaryOperator("PluginRowID", pluginID) &
                                               new BinaryOperator("Property", property) &
                                               new BinaryOperator("Category", category));
        }

        [Association("ASPluginPropertiesReferencesASCMSupportedPackageTypes")]
        public ASCMSupportedPackageTypes PluginRowID
        {
            get
            {
                return this.fPluginRowID;
            }
            set
            {
                base.SetPropertyValue<ASCMSupportedPackageTypes>("PluginRowID", ref this.fPluginRowID, value);
            }
        }

        [Size(0xff)]
        public string Category
        {
            get
            {
                return this.fCategory;
            }
            set
            {
                base.SetPropertyValue<string>("Category", ref this.fCategory, value);
            }
        }

        [Size(0xff)]
        public string Property
        {
            get
            {
                return this.fProperty;
            }
            set
            {
                base.SetPropertyValue<string>("Property", ref this.fProperty, value);
            }
        }

        /// <summary>
        /// Size(-1) maps Value to an unlimited-length text column, unlike Category and Property,
        /// which are capped at 255 characters.
        /// </summary>
        [Size(-1)]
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
    }
}
