using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    public class ASCMProperty : XPObject
    {
        string fClass;
        [Size(255)]
        public string Class
        {
            get { return fClass; }
            set { SetPropertyValue("Class", ref fClass, value); }
        }
        string fName;
        [Size(255)]
        public string Name
        {
            get { return fName; }
            set { SetPropertyValue("Name", ref fName, value); }
        }
        string fDisplayName;
        [Size(255)]
        public string DisplayName
        {
            get { return fDisplayName; }
            set { SetPropertyValue("DisplayName", ref fDisplayName, value); }
        }
        int fDisplayOrder;
        public int DisplayOrder
        {
            get { return fDisplayOrder; }
            set { SetPropertyValue("DisplayOrder", ref fDisplayOrder, value); }
        }
        string fType;
        [Size(255)]
        public string Type
        {
            get { return fType; }
            set { SetPropertyValue("Type", ref fType, value); }
        }
        string fDefaultValue;
        [Size(255)]
        public string DefaultValue
        {
            get { return fDefaultValue; }
            set { SetPropertyValue("DefaultValue", ref fDefaultValue, value); }
        }
        /// <summary>
        /// XPO creates this collection on first access and fills it with ASCMPropertyValue objects
        /// whose reference carries the same association name. Adding an ASCMPropertyValue here sets
        /// this property as its owner.
        /// </summary>
        [Association("ASCMPropertyValueReferencesASCMProperty", typeof(ASCMPropertyValue))]
        public XPCollection<ASCMPropertyValue> PropertyValues { get { return GetCollection<ASCMPropertyValue>("PropertyValues"); } }

        /// <summary>
        /// Returns Name unchanged, so a property with no name shows as null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        public ASCMProperty(Session session) : base(session) { }
        public ASCMProperty() : base(Session.DefaultSession) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}
