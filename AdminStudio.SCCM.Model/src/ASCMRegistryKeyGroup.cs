/*
 * Persists an Exclusive flag plus two one-to-many XPO associations, one to ASCMRegistryPermission
 * and one to ASCMRequirement, whose collections GetCollection supplies on demand. The other side
 * of each association must carry the same association name for XPO to pair them.
 */
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    public class ASCMRegistryKeyGroup : XPObject
    {
        private bool fExclusive;

        public ASCMRegistryKeyGroup(Session session) : base(session)
        {
        }

        public ASCMRegistryKeyGroup() : base(Session.DefaultSession)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }


        /// <summary>
        /// Exclusive is only stored here; nothing in this class acts on it.
        /// </summary>
        public bool Exclusive
        {
            get
            {
                return fExclusive;
            }
            set
            {
                SetPropertyValue("Exclusive", ref fExclusive, value);
            }
        }

        [Association("ASCMRegistryPermissionReferencesASCMRegistryKeyGroup", typeof(ASCMRegistryPermission))]
        public XPCollection<ASCMRegistryPermission> RegistryPermissions
        {
            get
            {
                return GetCollection<ASCMRegistryPermission>("RegistryPermissions");
            }
        }

        [Association("ASCMRequirementReferencesASCMRegistryKeyGroup", typeof(ASCMRequirement))]
        public XPCollection<ASCMRequirement> Requirements
        {
            get
            {
                return GetCollection<ASCMRequirement>("Requirements");
            }
        }
    }
}
