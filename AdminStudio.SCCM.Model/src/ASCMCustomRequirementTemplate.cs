/*
 * Persists a custom requirement template, identified by a logical name, and exposes the metadata
 * records that belong to it.
 */
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// Deferred deletion is switched off, so deleting a template removes its row instead of only
    /// marking it as deleted.
    /// </summary>
    [DeferredDeletionAttribute(false)]
    public class ASCMCustomRequirementTemplate : XPObject
    {
        public ASCMCustomRequirementTemplate(Session session)
            : base(session)
        {
        }
        public ASCMCustomRequirementTemplate()
            : base(Session.DefaultSession)
        {
        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        private string fLogicalName;
        [Size(256)]
        public string LogicalName
        {
            get { return fLogicalName; }
            set { SetPropertyValue("LogicalName", ref fLogicalName, value); }
        }

        /// <summary>
        /// Collection end of the association whose single-object end is CustomRequirementTemplate
        /// on ASCMCustomRequirementTemplateMetaData; the association name strings on both ends must
        /// match.
        /// </summary>
        [Association("ASCMCustomRequirementTemplateMetaDataReferencesASCMCustomRequirementTemplate", typeof(ASCMCustomRequirementTemplateMetaData))]
        public XPCollection<ASCMCustomRequirementTemplateMetaData> CustomRequirementTemplateMetaData
        {
            get { return GetCollection<ASCMCustomRequirementTemplateMetaData>("CustomRequirementTemplateMetaData"); }
        }
    }
}
