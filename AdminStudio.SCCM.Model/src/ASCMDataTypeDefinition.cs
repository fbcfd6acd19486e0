/*
 * Persists a pairing between a DataType value and the name displayed for it, following the same
 * XPO pattern as ASCMCustomRequirementPropertyDefinition.
 */
using DevExpress.Xpo;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    public class ASCMDataTypeDefinition : XPObject
    {
        public ASCMDataTypeDefinition(Session session)
            : base(session)
        {
        }
        /// <summary>
        /// Uses Session.DefaultSession, so objects made with this constructor belong to the default
        /// session.
        /// </summary>
        public ASCMDataTypeDefinition()
            : base(Session.DefaultSession)
        {
        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        private DataType fDataType;
        public DataType DataType
        {
            get { return fDataType; }
            set { SetPropertyValue<DataType>("DataType", ref fDataType, value); }
        }

        private string fDisplayName;
        public string DisplayName
        {
            get { return fDisplayName; }
            set { SetPropertyValue<string>("DisplayName", ref fDisplayName, value); }
        }
    }
}
