/*
 * Persists a built-in requirement definition: a LogicalName enum value and an unlimited-length
 * display name, together with the requirements that reference it. ASCMRequirement finds a
 * definition by comparing LogicalName with a helper's definition number and shows DisplayName as
 * its clause label. It also casts LogicalName back when rebuilding user and device helpers.
 */
using DevExpress.Xpo;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    public class ASCMRequirementDefinition : XPObject
    {
        #region private memeber
        private LogicalName fLogicalName;
        private string fDisplayName;
        #endregion

        public ASCMRequirementDefinition(Session session) : base(session) {}
        public ASCMRequirementDefinition() : base(Session.DefaultSession) {}

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        #region properties
        public LogicalName LogicalName
        {
            get { return fLogicalName; }
            set { SetPropertyValue<LogicalName>(nameof(LogicalName), ref fLogicalName, value); }
        }

        [Size(SizeAttribute.Unlimited)]
        public string DisplayName
        {
            get { return fDisplayName; }
            set { SetPropertyValue<string>(nameof(DisplayName), ref fDisplayName, value); }
        }

        [Association("ASCMRequirementReferencesASCMRequirementDefinition", typeof(ASCMRequirement))]
        public XPCollection<ASCMRequirement> Requirements
        {
            get { return GetCollection<ASCMRequirement>("Requirements"); }
        }
        #endregion
    }
}
