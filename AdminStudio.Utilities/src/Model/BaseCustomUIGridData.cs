/*
 * Keeps a list of CustomProperty items and presents each one to TypeDescriptor-based consumers,
 * such as a property grid, as if it were a property of the object. GetProperties(Attribute[])
 * wraps every item in a CustomPropertyDescriptor, and GetPropertyOwner returns this instance, so
 * those descriptors are applied to it. Most of the other descriptor members pass true for
 * noCustomTypeDesc, which asks TypeDescriptor for the class's default metadata instead of calling
 * back into this implementation.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace AdminStudio.Utilities.Model
{
    public abstract class BaseCustomUIGridData : CollectionBase, ICustomTypeDescriptor
    {
        #region CollectionBase Overrides and Implementations

        /// <summary>
        /// Adding the same item twice stores it twice; nothing here checks for duplicates by name.
        /// </summary>
        public void Add(CustomProperty Value)
        {
            List.Add(Value);
        }

        /// <summary>
        /// Removes only the first item whose PName equals Name, compared case-sensitively; an
        /// unknown name leaves the list unchanged.
        /// </summary>
        public void Remove(string Name)
        {
            foreach (CustomProperty Prop in List)
            {
                if (Prop.PName == Name)
                {
                    List.Remove(Prop);
                    // Leaving the loop right after the removal matters, because continuing a
                    // foreach over a list that has just changed would throw on the next iteration.
                    break;
                }
            }
        }

        /// <summary>
        /// An index outside 0..Count-1 throws ArgumentOutOfRangeException from the underlying list.
        /// </summary>
        public CustomProperty this[int index]
        {
            get { return ((CustomProperty)List[index]); }
            set { List[index] = value; }
        }

        #endregion

        #region ICustomTypeDescriptor Overrides and Implementations

        /// <summary>
        /// The attributes argument is ignored, and each descriptor takes its item's own Attributes.
        /// Descriptors follow list order, so items [A, B] give two grid rows, A then B; an empty
        /// collection gives an empty result.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            var properties = new PropertyDescriptor[Count];
            for (int i = 0; i < Count; i++)
            {
                CustomProperty cdl = this[i];
                properties[i] = new CustomPropertyDescriptor(ref cdl, cdl.Attributes);
            }

            return new PropertyDescriptorCollection(properties);
        }

        public PropertyDescriptorCollection GetProperties(bool ignoreCustomProperties)
        {
            return TypeDescriptor.GetProperties(this, false);
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return TypeDescriptor.GetProperties(this, true);
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        #endregion
    }
}
