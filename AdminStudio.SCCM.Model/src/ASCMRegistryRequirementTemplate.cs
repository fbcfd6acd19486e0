/*
 * Persists where a registry-based custom requirement looks, as a hive, a key, an optional value
 * and a 64-bit flag, and turns it into a requirement condition through the static CreateTemplate.
 * ASCMRequirement calls CreateTemplate for both the registry value and registry key setting types.
 * Which condition comes back depends only on whether Value is set.
 */
using DevExpress.Xpo;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    public class ASCMRegistryRequirementTemplate : ASCMCustomRequirementTemplate
    {
        #region public member
        /// <summary>
        /// The argument must really be an ASCMRegistryRequirementTemplate; the cast throws
        /// InvalidCastException for any other template subtype.
        /// </summary>
        public static CustomRequirementCondition CreateTemplate(ASCMCustomRequirementTemplate template)
        {
            ASCMRegistryRequirementTemplate requirementTemplate = (ASCMRegistryRequirementTemplate)template;

            // A non-empty Value gives a value condition whose DataType comes from the first
            // metadata entry, so that collection needs at least one item. A null or empty Value
            // gives a key condition without Value or DataType.
            if (!string.IsNullOrEmpty(requirementTemplate.Value))
            {
                RegistryValueRequirementTemplate registryTemplate = new RegistryValueRequirementTemplate
                {
                    Hive = requirementTemplate.Hive,
                    Key = requirementTemplate.Key,
                    Value = requirementTemplate.Value,
                    AssociatedWith64BitApplication = requirementTemplate.AssociatedWith64BitApplication,
                    LogicalName = requirementTemplate.LogicalName,
                    DataType = template.CustomRequirementTemplateMetaData[0].DataType
                };

                return registryTemplate;
            }
            else
            {
                RegistryKeyRequirementTemplate registryTemplate = new RegistryKeyRequirementTemplate
                {
                    Hive = requirementTemplate.Hive,
                    Key = requirementTemplate.Key,
                    AssociatedWith64BitApplication = requirementTemplate.AssociatedWith64BitApplication,
                    LogicalName = requirementTemplate.LogicalName
                };

                return registryTemplate;
            }
        }
        #endregion

        /// <summary>
        /// Backing fields for the persisted properties below, written through SetPropertyValue so
        /// XPO tracks changes.
        /// </summary>
        private string fHive;
        private string fKey;
        private string fValue;
        private bool fAssociatedWith64BitApplication;

        public ASCMRegistryRequirementTemplate(Session session) : base(session) {}
        public ASCMRegistryRequirementTemplate() : base(Session.DefaultSession) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        public string Hive
        {
            get { return fHive; }
            set { SetPropertyValue<string>(nameof(Hive), ref fHive, value); }
        }

        public string Key
        {
            get { return fKey; }
            set { SetPropertyValue<string>(nameof(Key), ref fKey, value); }
        }

        public string Value
        {
            get { return fValue; }
            set { SetPropertyValue<string>(nameof(Value), ref fValue, value); }
        }

        public bool AssociatedWith64BitApplication
        {
            get { return fAssociatedWith64BitApplication; }
            set { SetPropertyValue<bool>(nameof(AssociatedWith64BitApplication), ref fAssociatedWith64BitApplication, value); }
        }
    }
}
