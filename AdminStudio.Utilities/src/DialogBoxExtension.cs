using System;
using System.Linq;

namespace AdminStudio.Utilities
{
    /// <summary>
    /// Represents a Custom Property class property
    /// </summary>
    public class CustomProperty
    {
        #region Public Properties

        /// <summary>
        /// Gets the properties unique name
        /// </summary>
        public string PUniqueName { get; set; }

        /// <summary>
        /// Gets the properties name
        /// </summary>
        public string PName { get; set; }

        /// <summary>
        /// Gets the properties display name
        /// </summary>
        public string PDisplayName { get; set; }

        /// <summary>
        /// Gets the properties default value
        /// </summary>
        public object PDefaultValue { get; set; }

        /// <summary>
        /// Gets the properties option value
        /// </summary>
        public object POptionValue { get; set; }

        /// <summary>
        /// Gets the properties class name
        /// </summary>
        public string PClassName { get; set; }

        /// <summary>
        /// Gets the properties option type
        /// </summary>
        public string POptionType { get; set; }

        /// <summary>
        /// Gets the properties read only value
        /// </summary>
        public Boolean PReadOnly { get; set; }

        /// <summary>
        /// Gets the properties visible value
        /// </summary>
        public Boolean PVisible { get; set; }

        /// <summary>
        /// Gets the properties is dirty flag value
        /// </summary>
        public Boolean PIsDirty { get; set; }

        /// <summary>
        /// Gets the properties combo values
        /// </summary>
        public string[] PComboValues { get; set; }

        #endregion

        #region Public Member
        ///<summary>
        ///  Validation properties
        ///</summary>
        System.Text.RegularExpressions.Regex validation;
        /// <summary>
        /// Only stored here; nothing in this class applies the expression.
        /// </summary>
        public System.Text.RegularExpressions.Regex Validation
        {
            get { return validation; }
            set { validation = value; }
        }
        #endregion

        #region Private Member

        System.Attribute[] fAttributes;

        #endregion

        /// <summary>
        /// Stays null unless a category display name is given or the setter is used.
        /// </summary>
        public System.Attribute[] Attributes
        {
            get { return fAttributes; }
            set { fAttributes = value; }
        }

        /// <summary>
        /// Add Category Attribute
        /// </summary>
        /// <param name="attributes">System.Attribute[]</param>
        /// <param name="category">Category</param>
        /// <returns></returns>
        private static System.Attribute[] AddCategory(System.Attribute[] attributes, string category)
        {
            // Array.Resize makes a new array, so the caller's array is not changed; only the
            // returned array has the extra attribute.
            Array.Resize(ref attributes, attributes.Length + 1);
            attributes[attributes.Length - 1] = new System.ComponentModel.CategoryAttribute(category);
            return attributes;
        }

        /// <summary>
        /// Add Type converter Attribute
        /// </summary>
        /// <param name="attributes">System.Attribute[]</param>
        /// <param name="category">Converter</param>
        /// <returns></returns>
        private static System.Attribute[] AddType(System.Attribute[] attributes, string converter)
        {
            Array.Resize(ref attributes, attributes.Length + 1);
            attributes[attributes.Length - 1] = new System.ComponentModel.TypeConverterAttribute(converter);
            return attributes;
        }

        /// <summary>
        /// Create custom property constructor
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <param name="displayName">Property Display Name</param>
        /// <param name="defaultValue">Dafult Value</param>
        /// <param name="optionValue">Option Value</param>
        /// <param name="className">Property Class Name</param>
        /// <param name="optionType">Option Type</param>
        /// <param name="readOnly">Is Read Only</param>
        /// <param name="visible">Is Visible</param>
        /// <param name="category">Category</param>
        /// <param name="categoryDisplayName">Category Display Name</param>
        public CustomProperty(string name, String displayName, object defaultValue, object optionValue,
                                  string className, string optionType, Boolean readOnly, Boolean visible, string category = null, string categoryDisplayName = null)
        {
            PName = name;
            PDisplayName = displayName;
            PDefaultValue = defaultValue;
            POptionValue = optionValue;
            PClassName = className;
            POptionType = optionType;
            PReadOnly = readOnly;
            PVisible = visible;
            PIsDirty = false;
            // Unique name is the class name and the property name joined by a space. For example,
            // "Options" and "Timeout" give "Options Timeout". This becomes the descriptor name
            // used by the grid.
            PUniqueName = PClassName + " " + PName;
            // Only categoryDisplayName is used here; the category argument has no effect.
            AddDisplayableCategory(categoryDisplayName);
        }

        /// <summary>
        /// Create Custom Property Constructor With Combo Values
        /// </summary>
        /// <param name="comboBoxValues">Combo Box Values</param>
        /// <param name="name">Property Name</param>
        /// <param name="displayName">Property Display Name</param>
        /// <param name="defaultValue">Dafult Value</param>
        /// <param name="optionValue">Option Value</param>
        /// <param name="className">Property Class Name</param>
        /// <param name="optionType">Option Type</param>
        /// <param name="readOnly">Is Read Only</param>
        /// <param name="visible">Is Visible</param>
        /// <param name="category">Category</param>
        /// <param name="categoryDisplayName">Category Display Name</param>
        public CustomProperty(string[] comboBoxValues, String name, String displayName, object defaultValue, object optionValue,
                                  string className, string optionType, Boolean readOnly, Boolean visible, string category = null, string categoryDisplayName = null) : this(name, displayName, defaultValue, optionValue, className, optionType, readOnly, visible, category, categoryDisplayName)
        {
            PComboValues = comboBoxValues;
        }

        /// <summary>
        /// Add Displayable Category
        /// </summary>
        /// <param name="category">Category</param>
        private void AddDisplayableCategory(string category)
        {
            // Copies the attributes already on this type, so the category is added after them
            // rather than replacing them.
            System.ComponentModel.AttributeCollection col = System.ComponentModel.TypeDescriptor.GetAttributes(this);
            Attribute[] attributes = new Attribute[col.Count];
            col.CopyTo(attributes, 0);

            // With an empty or null category, fAttributes is not assigned.
            if (!string.IsNullOrEmpty(category))
            {
                this.fAttributes = CustomProperty.AddCategory(attributes, category);
            }
        }

        private void AddValueConverter(string converter)
        {
            System.ComponentModel.AttributeCollection col = System.ComponentModel.TypeDescriptor.GetAttributes(this);
            Attribute[] attributes = new Attribute[col.Count];
            col.CopyTo(attributes, 0);

            if (!string.IsNullOrEmpty(converter))
            {
                Attribute[] newattribures = CustomProperty.AddType(attributes, converter);
                // Concat returns a new sequence that is discarded, so fAttributes is not changed;
                // it also throws if fAttributes is null.
                this.fAttributes.Concat(newattribures);
            }
        }
    }

    /// <summary>
    /// Represents a Custom Property Descriptor.
    /// </summary>
    public class CustomPropertyDescriptor : System.ComponentModel.PropertyDescriptor
    {
        #region Private Members

        private CustomProperty m_Property;

        #endregion

        /// <summary>
        /// Custom Property Descriptor Constructor
        /// </summary>
        /// <param name="myProperty">CustomProperty</param>
        /// <param name="attrs">Attribute</param>
        public CustomPropertyDescriptor(ref CustomProperty myProperty, Attribute[] attrs) : base(myProperty.PUniqueName, attrs)
        {
            // Keeps a reference to the same CustomProperty object, so edits in the grid change the
            // caller's instance directly.
            m_Property = myProperty;
        }

        /// <summary>
        /// Gets the Property Display Name
        /// </summary>
        public override string DisplayName
        {
            get { return m_Property.PDisplayName; }
        }

        /// <summary>
        /// Checks if Property Descriptor can reset value
        /// </summary>
        /// <param name="component">component</param>
        /// <returns>True/False</returns>
        public override bool CanResetValue(object component)
        {
            return true;
        }

        /// <summary>
        /// Gets the Component Type
        /// </summary>
        public override Type ComponentType
        {
            // Returns the CustomProperty type, not the type of the component being edited.
            get { return this.m_Property.GetType(); }
        }

        /// <summary>
        /// Gets the value
        /// </summary>
        /// <param name="component">component</param>
        /// <returns></returns>
        public override object GetValue(object component)
        {
            // A null option value falls back to the default, so setting a value to null shows the
            // default again.
            return (m_Property.POptionValue == null) ? m_Property.PDefaultValue : m_Property.POptionValue;
        }

        /// <summary>
        /// Gets details whether Property Descriptor is Read Only or Not
        /// </summary>
        public override Boolean IsReadOnly
        {
            get { return m_Property.PReadOnly; }
        }

        /// <summary>
        /// Gets the Property Type
        /// </summary>
        public override Type PropertyType
        {
            get
            {
                // The match is exact and case-sensitive. Any other string, such as "int" or
                // "Double", makes the grid treat the value as object.
                switch (this.m_Property.POptionType)
                {
                    case "String":
                        return typeof(string);
                    case "Boolean":
                        return typeof(bool);
                    case "DateTime":
                        return typeof(DateTime);
                    case "Int":
                        return typeof(int);
                    default:
                        return typeof(object);
                }
            }
        }

        /// <summary>
        /// Resets the value
        /// </summary>
        /// <param name="component">componenet</param>
        public override void ResetValue(object component)
        {
        }

        /// <summary>
        /// Sets the value for the property descriptor
        /// </summary>
        /// <param name="component">component</param>
        /// <param name="value">value</param>
        public override void SetValue(object component, object value)
        {
            // Writes to the stored property and ignores the component; PIsDirty is not set here.
            this.m_Property.POptionValue = value;
        }

        /// <summary>
        /// Indicates whether the value should be persisted or not
        /// </summary>
        /// <param name="component">componenet</param>
        /// <returns></returns>
        public override bool ShouldSerializeValue(object component)
        {
            return true;
        }

        /// <summary>
        /// Gets whether Property descriptor supports change events or not
        /// </summary>
        public override bool SupportsChangeEvents
        {
            get { return true; }
        }

        /// <summary>
        /// Add Value Changed Property event.
        /// </summary>
        /// <param name="component">component</param>
        /// <param name="handler">handler</param>
        public override void AddValueChanged(Object component, EventHandler handler)
        {
            base.AddValueChanged(component, handler);
        }
    }
}
