/*
 * Template subtype that adds one persisted integer, Group, to the custom requirement template
 * fields it inherits. Its constructors and AfterConstruction do nothing beyond the base.
 */
using DevExpress.Xpo;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    public class ASCMRequirementExpression : ASCMCustomRequirementTemplate
    {
        #region private member
        private int fGroup;
        #endregion

        public ASCMRequirementExpression(Session session) : base(session) {}
        public ASCMRequirementExpression() : base(Session.DefaultSession) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        public int Group
        {
            get { return fGroup; }
            set { SetPropertyValue<int>(nameof(Group), ref fGroup, value); }
        }
    }
}
