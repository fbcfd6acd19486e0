/*
 * Persistent XPO record pairing one ASExpressionOperator value with the text shown for it; both
 * properties go through SetPropertyValue, so the session tracks their changes.
 */
using DevExpress.Xpo;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    public class ASCMExpressionOperatorDefinition : XPObject
    {
        private ASExpressionOperator fASExpressionOperator;
        public ASExpressionOperator ASExpressionOperator
        {
            get { return fASExpressionOperator; }
            set { SetPropertyValue<ASExpressionOperator>("ASExpressionOperator", ref fASExpressionOperator, value); }
        }
        private string fDisplayName;
        public string DisplayName
        {
            get { return fDisplayName; }
            set { SetPropertyValue<string>("DisplayName", ref fDisplayName, value); }
        }
        public ASCMExpressionOperatorDefinition(Session session) : base(session) { }
        /// <summary>
        /// Uses Session.DefaultSession when no session is given.
        /// </summary>
        public ASCMExpressionOperatorDefinition() : base(Session.DefaultSession) { }
        public override void AfterConstruction() { base.AfterConstruction(); }
    }
}
