using System;

namespace AdminStudio.Utilities
{
    ///  <summary>
    ///  Specifies a business object that should also be required to implement a disconnected pattern.
    ///  If used, all other attributes in this namespace can (and should) only be used in tandem with this attribute to execute implementation actions.
    ///  This attribute is optional when the business object inherits IXPSimpleObject.
    ///  </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DisconnectedObjectAttribute : Attribute
    {
    }

    ///  <summary>
    ///  The IsDirty flag of the IDisconnectedType object will not be modified when the property with this attribute is set.
    ///  </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DisconnectedObjectDoNotModifyPropertyAttribute : Attribute
    {
    }

    ///  <summary>
    ///  This property will not have its getters and setters generated as part of the code generation.
    ///  </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DisconnectedObjectDoNotGeneratePropertyAttribute : Attribute
    {
    }

    /// <summary>
    /// When the connected object is being converted, this property should not be dynamically converted.
    /// This is most likely being used on a hard-casted object rather than a 'var' since the conversion code is dynamic.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DoNotDynamicConvertPropertyAttribute : Attribute
    {
    }
}
