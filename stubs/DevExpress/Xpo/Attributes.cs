// Stand-in for DevExpress XPO mapping attributes (DevExpress.Xpo): the attributes and constructor forms the model uses,
// each carrying its values for the metadata (XPClassInfo / XPMemberInfo).
using System;

namespace DevExpress.Xpo
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class SizeAttribute : Attribute
    {
        public const int Unlimited = -1;

        public SizeAttribute(int size)
        {
            Size = size;
        }

        public int Size { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class AssociationAttribute : Attribute
    {
        public AssociationAttribute()
        {
        }

        public AssociationAttribute(string name)
        {
            Name = name;
        }

        public AssociationAttribute(string name, Type elementType)
        {
            Name = name;
            ElementType = elementType;
        }

        // Element class given by name, for classes created at run time (XPDictionary.CreateClass).
        public AssociationAttribute(string name, string elementTypeAssemblyName, string elementTypeName)
        {
            Name = name;
            ElementTypeAssemblyName = elementTypeAssemblyName;
            ElementTypeName = elementTypeName;
        }

        public string Name { get; private set; }
        public Type ElementType { get; private set; }
        public string ElementTypeAssemblyName { get; private set; }
        public string ElementTypeName { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class KeyAttribute : Attribute
    {
        public KeyAttribute()
        {
        }

        public KeyAttribute(bool autoGenerate)
        {
            AutoGenerate = autoGenerate;
        }

        public bool AutoGenerate { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class NonPersistentAttribute : Attribute
    {
    }

    // On a class: the table it maps to; on a member: the column (or, without a name, that a read-only member is stored).
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class PersistentAttribute : Attribute
    {
        public PersistentAttribute()
        {
        }

        public PersistentAttribute(string mapTo)
        {
            MapTo = mapTo;
        }

        public string MapTo { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class IndexedAttribute : Attribute
    {
        public IndexedAttribute()
        {
        }

        // Further columns of a multi-column index, separated by ';'.
        public IndexedAttribute(string additionalFields)
        {
            AdditionalFields = additionalFields;
        }

        public string AdditionalFields { get; private set; }
        public string Name { get; set; }
        public bool Unique { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IndicesAttribute : Attribute
    {
        // Each index is a list of member names separated by ';'.
        public IndicesAttribute(params string[] indices)
        {
            Indices = indices ?? new string[0];
        }

        public string[] Indices { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DeferredDeletionAttribute : Attribute
    {
        public DeferredDeletionAttribute()
            : this(true)
        {
        }

        public DeferredDeletionAttribute(bool enabled)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ExplicitLoadingAttribute : Attribute
    {
        public ExplicitLoadingAttribute()
            : this(1)
        {
        }

        public ExplicitLoadingAttribute(int depth)
        {
            Depth = depth;
        }

        public int Depth { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AggregatedAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class MemberDesignTimeVisibilityAttribute : Attribute
    {
        public MemberDesignTimeVisibilityAttribute(bool isVisible)
        {
            IsVisible = isVisible;
        }

        public bool IsVisible { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; private set; }
    }
}
