/*
 * Persists a pairing between a CustomRequirementProperty value and the text shown for it, using
 * XPO change-tracked properties.
 */
using DevExpress.Xpo;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    public class ASCMCustomRequirementPropertyDefinition : XPObject
    {
        public ASCMCustomRequirementPropertyDefinition(Session session)
            : base(session)
        {
        }
        public ASCMCustomRequirementPropertyDefinition()
            : base(Session.DefaultSession)
        {
        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        private CustomRequirementProperty fFileProperty;
        public CustomRequirementProperty FileProperty
        {
            get { return fFileProperty; }
            // SetPropertyValue writes the field and raises XPO's change notification, so the new
            // value is tracked for saving; assigning the field directly would skip that.
            set { SetPropertyValue<CustomRequirementProperty>("FileProperty", ref fFileProperty, value); }
        }

        private string fDisplayName;
        public string DisplayName
        {
            get { return fDisplayName; }
            set { SetPropertyValue<string>("DisplayName", ref fDisplayName, value); }
        }
    }
}
