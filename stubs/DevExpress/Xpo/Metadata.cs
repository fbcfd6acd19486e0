// Stand-in for DevExpress XPO metadata (DevExpress.Xpo.Metadata): class and member information built by reflection over
// the persistent classes (table from [Persistent] or the class name, members, key, associations), plus classes and
// members created at run time (XPDictionary.CreateClass, XPClassInfo.CreateMember).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DevExpress.Xpo.Metadata
{
    /// <summary>
    /// Keeps class metadata for a persistent object model. The dictionary creates one XPClassInfo
    /// per compiled type on first query, or by CreateClass for a class made at run time that
    /// borrows its base's ClassType. Each class info reads its own members by reflection on first
    /// use and looks up inherited members through BaseClass. Its ClassMapping builds the table
    /// chain from the nearest persistent base. That mapping is rebuilt whenever CreateMember bumps
    /// the shared dictionary Version. XPMemberInfo decides persistence and references from
    /// attributes and member type. It reads and writes values through reflection, or through
    /// PersistentBase's dynamic values for members added at run time.
    /// </summary>
    public class XPDictionary
    {
        private readonly object sync = new object();

        // Raised whenever a member is added at run time, so that cached class mappings are remade.
        internal int Version;
        private readonly Dictionary<Type, XPClassInfo> byType = new Dictionary<Type, XPClassInfo>();
        private readonly List<XPClassInfo> classes = new List<XPClassInfo>();

        public ICollection<XPClassInfo> Classes
        {
            get { lock (sync) return classes.ToArray(); }
        }

        public XPClassInfo QueryClassInfo(Type classType)
        {
            if (classType == null || !classType.IsClass) return null;
            lock (sync)
            {
                XPClassInfo info;
                if (!byType.TryGetValue(classType, out info))
                {
                    info = new XPClassInfo(this, classType);
                    byType.Add(classType, info);
                    classes.Add(info);
                }
                return info;
            }
        }

        public XPClassInfo GetClassInfo(Type classType)
        {
            var info = QueryClassInfo(classType);
            if (info == null) throw new ArgumentException("Not a class: " + classType, "classType");
            return info;
        }

        // A class made at run time is found by its name; a compiled class by its full or short name in that assembly.
        public XPClassInfo QueryClassInfo(string assemblyName, string className)
        {
            lock (sync)
            {
                var found = classes.FirstOrDefault(c => c.FullName == className && (assemblyName == null || c.AssemblyName == assemblyName));
                if (found != null) return found;
            }
            if (string.IsNullOrEmpty(assemblyName)) return null;
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);
            if (assembly == null) return null;
            var type = assembly.GetType(className, false)
                ?? ClassMapping.LoadableTypes(assembly).FirstOrDefault(t => t.Name == className && ClassMapping.IsSubclass(t, typeof(PersistentBase)));
            return type == null ? null : QueryClassInfo(type);
        }

        public XPClassInfo GetClassInfo(string assemblyName, string className)
        {
            var info = QueryClassInfo(assemblyName, className);
            if (info == null) throw new ArgumentException(string.Format("Class '{0}' not found in '{1}'", className, assemblyName));
            return info;
        }

        public XPClassInfo GetClassInfo(object source)
        {
            if (source == null) throw new ArgumentNullException("source");
            var info = source as XPClassInfo;
            if (info != null) return info;
            var type = source as Type;
            if (type != null) return GetClassInfo(type);
            var persistent = source as PersistentBase;
            if (persistent != null) return persistent.ClassInfo;
            return GetClassInfo(source.GetType());
        }

        public XPClassInfo CreateClass(XPClassInfo baseClass, string className)
        {
            if (baseClass == null) throw new ArgumentNullException("baseClass");
            lock (sync)
            {
                if (classes.Any(c => c.FullName == className)) throw new InvalidOperationException("Class '" + className + "' already exists");
                var info = new XPClassInfo(this, baseClass, className);
                classes.Add(info);
                return info;
            }
        }
    }

    /// <summary>
    /// Adds nothing here, so it behaves exactly as XPDictionary, which in this stub is concrete and
    /// does the reflection itself; in XPO, XPDictionary is abstract and ReflectionDictionary
    /// supplies the reflection-based behaviour.
    /// </summary>
    public class ReflectionDictionary : XPDictionary
    {
    }

    public class XPClassInfo
    {
        private readonly object sync = new object();
        private readonly List<Attribute> attributes;
        private readonly Dictionary<string, XPMemberInfo> memberCache = new Dictionary<string, XPMemberInfo>();
        private List<XPMemberInfo> ownMembers;
        private readonly bool isRuntime;
        private ClassMapping mapping;

        internal XPClassInfo(XPDictionary dictionary, Type classType)
        {
            Dictionary = dictionary;
            ClassType = classType;
            FullName = classType.FullName;
            AssemblyName = classType.Assembly.GetName().Name;
            attributes = classType.GetCustomAttributes(false).OfType<Attribute>().ToList();
        }

        internal XPClassInfo(XPDictionary dictionary, XPClassInfo baseClass, string className)
        {
            Dictionary = dictionary;
            ClassType = baseClass.ClassType;
            FullName = className;
            AssemblyName = baseClass.AssemblyName;
            baseClassInfo = baseClass;
            isRuntime = true;
            attributes = new List<Attribute>();
            ownMembers = new List<XPMemberInfo>();
        }

        public XPDictionary Dictionary { get; private set; }

        // Made with XPDictionary.CreateClass: ClassType is the compiled base class, members are kept in the objects.
        internal bool IsRuntime
        {
            get { return isRuntime; }
        }

        public Type ClassType { get; private set; }
        public string FullName { get; private set; }
        public string AssemblyName { get; private set; }

        public string TableName
        {
            get
            {
                var persistent = FindOwnAttribute<PersistentAttribute>();
                if (persistent != null && !string.IsNullOrEmpty(persistent.MapTo)) return persistent.MapTo;
                return isRuntime ? FullName : ClassType.Name;
            }
        }

        public bool IsPersistent
        {
            get { return isRuntime || (!IsFrameworkType(ClassType) && FindOwnAttribute<NonPersistentAttribute>() == null); }
        }

        private XPClassInfo baseClassInfo;

        public XPClassInfo BaseClass
        {
            get
            {
                if (isRuntime) return baseClassInfo;
                // A plain class (one GetObjectsFromSproc fills) inherits the members of its plain base classes too.
                var baseType = ClassType.BaseType;
                if (baseType == null || baseType == typeof(object) || ClassType == typeof(PersistentBase)) return null;
                return Dictionary.GetClassInfo(baseType);
            }
        }

        public ICollection<XPMemberInfo> OwnMembers
        {
            get
            {
                lock (sync)
                {
                    if (ownMembers == null) ownMembers = ReflectMembers();
                    return ownMembers.ToArray();
                }
            }
        }

        // Members of the base classes first, then this class's; a member redeclared lower down hides the one above.
        public IEnumerable<XPMemberInfo> Members
        {
            get
            {
                var own = OwnMembers;
                var inherited = BaseClass == null ? Enumerable.Empty<XPMemberInfo>() : BaseClass.Members;
                return inherited.Where(m => !own.Any(o => o.Name == m.Name)).Concat(own).ToArray();
            }
        }

        public IEnumerable<XPMemberInfo> PersistentProperties
        {
            get { return Members.Where(m => m.IsPersistent).ToArray(); }
        }

        public IEnumerable<XPMemberInfo> CollectionProperties
        {
            get { return Members.Where(m => m.IsCollection).ToArray(); }
        }

        public IEnumerable<XPMemberInfo> AssociationListProperties
        {
            get { return Members.Where(m => m.IsAssociationList).ToArray(); }
        }

        public XPMemberInfo KeyProperty
        {
            get
            {
                return OwnMembers.FirstOrDefault(m => m.IsKey) ?? (BaseClass == null ? null : BaseClass.KeyProperty);
            }
        }

        public XPMemberInfo FindMember(string memberName)
        {
            XPMemberInfo found;
            lock (sync) if (memberCache.TryGetValue(memberName, out found)) return found;
            found = OwnMembers.FirstOrDefault(m => m.Name == memberName) ?? (BaseClass == null ? null : BaseClass.FindMember(memberName));
            if (found != null) lock (sync) memberCache[memberName] = found;
            return found;
        }

        public XPMemberInfo GetMember(string memberName)
        {
            var member = FindMember(memberName);
            if (member == null) throw new ArgumentException(string.Format("Member '{0}' not found in class '{1}'", memberName, FullName), "memberName");
            return member;
        }

        public XPMemberInfo CreateMember(string propertyName, Type propertyType, params Attribute[] attributes)
        {
            return AddMember(new XPMemberInfo(this, propertyName, propertyType, null, false, attributes));
        }

        public XPMemberInfo CreateMember(string propertyName, Type propertyType, bool nonPersistent, params Attribute[] attributes)
        {
            return AddMember(new XPMemberInfo(this, propertyName, propertyType, null, nonPersistent, attributes));
        }

        public XPMemberInfo CreateMember(string propertyName, XPClassInfo referenceType, params Attribute[] attributes)
        {
            return AddMember(new XPMemberInfo(this, propertyName, referenceType.ClassType, referenceType, false, attributes));
        }

        public XPMemberInfo CreateMember(string propertyName, XPClassInfo referenceType, bool nonPersistent, params Attribute[] attributes)
        {
            return AddMember(new XPMemberInfo(this, propertyName, referenceType.ClassType, referenceType, nonPersistent, attributes));
        }

        private XPMemberInfo AddMember(XPMemberInfo member)
        {
            lock (sync)
            {
                if (ownMembers == null) ownMembers = ReflectMembers();
                if (ownMembers.Any(m => m.Name == member.Name)) throw new InvalidOperationException(string.Format("Member '{0}' already exists in class '{1}'", member.Name, FullName));
                ownMembers.Add(member);
            }
            Dictionary.Version++;
            return member;
        }

        public Attribute[] Attributes
        {
            get { lock (sync) return attributes.ToArray(); }
        }

        public void AddAttribute(Attribute attribute)
        {
            lock (sync) attributes.Add(attribute);
        }

        // Looks in this class, then in its base classes.
        public Attribute FindAttributeInfo(Type attributeType)
        {
            lock (sync)
            {
                var own = attributes.FirstOrDefault(attributeType.IsInstanceOfType);
                if (own != null) return own;
            }
            return BaseClass == null ? null : BaseClass.FindAttributeInfo(attributeType);
        }

        public bool HasAttribute(Type attributeType)
        {
            return FindAttributeInfo(attributeType) != null;
        }

        public bool IsAssignableTo(XPClassInfo other)
        {
            for (var c = this; c != null; c = c.BaseClass)
                if (c == other) return true;
            return false;
        }

        private T FindOwnAttribute<T>() where T : Attribute
        {
            lock (sync) return attributes.OfType<T>().FirstOrDefault();
        }

        internal static bool IsFrameworkType(Type type)
        {
            return type.Assembly == typeof(XPClassInfo).Assembly;
        }

        private List<XPMemberInfo> ReflectMembers()
        {
            var list = new List<XPMemberInfo>();
            if (isRuntime) return list;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            bool framework = IsFrameworkType(ClassType);
            foreach (var property in ClassType.GetProperties(flags))
            {
                if (!Loads(property)) continue;
                if (property.GetIndexParameters().Length > 0) continue;
                bool isPublic = (property.GetMethod ?? property.SetMethod).IsPublic;
                bool marked = property.IsDefined(typeof(PersistentAttribute), false) || property.IsDefined(typeof(KeyAttribute), false);
                if (framework ? !marked : !(isPublic || marked)) continue;
                list.Add(new XPMemberInfo(this, property));
            }
            // In this stub a field becomes a member only when marked [Persistent] or [Key],
            // whereas XPO also maps public fields by default.
            if (!framework)
            {
                foreach (var field in ClassType.GetFields(flags))
                    if (field.IsDefined(typeof(PersistentAttribute), false) || field.IsDefined(typeof(KeyAttribute), false))
                        list.Add(new XPMemberInfo(this, field));
            }
            return list;
        }

        // A property whose type comes from an assembly missing here (WPF's ImageSource under Mono) is no member.
        private static bool Loads(PropertyInfo property)
        {
            try
            {
                property.GetIndexParameters();
                return property.PropertyType != null;
            }
            catch (System.IO.FileNotFoundException)
            {
                return false;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        public override string ToString()
        {
            return FullName;
        }

        // How the class is stored; remade when members are added at run time anywhere in the dictionary.
        internal ClassMapping Mapping
        {
            get
            {
                var m = mapping;
                if (m == null || m.Version != Dictionary.Version) mapping = m = new ClassMapping(this, isRuntime);
                return m;
            }
        }
    }

    // The tables and columns of one persistent class (see the scheme at the top of Xpo/Persistence.cs): Chain runs from
    // the root class (whose table holds the key and the service columns) down to this class, one table each.
    internal sealed class ClassMapping
    {
        public const string ObjectTypeColumn = "ObjectType", GCRecordColumn = "GCRecord", LockColumn = "OptimisticLockField";

        public ClassMapping(XPClassInfo info, bool isRuntime)
        {
            Version = info.Dictionary.Version;
            Class = info;
            Table = info.TableName;
            XPClassInfo tableBase = null;
            for (var c = info.BaseClass; c != null && tableBase == null; c = c.BaseClass)
                if (c.IsPersistent) tableBase = c;
            var own = new List<XPMemberInfo>();
            for (var c = info; c != null && (c == info || !c.IsPersistent); c = c.BaseClass)
                own.InsertRange(0, c.OwnMembers.Where(m => m.IsPersistent && !own.Any(o => o.Name == m.Name)));
            if (tableBase == null)
            {
                Root = info;
                Chain = new[] { info };
                Key = info.KeyProperty;
                var type = info.ClassType;
                var deferred = (DeferredDeletionAttribute)info.FindAttributeInfo(typeof(DeferredDeletionAttribute));
                HasGCRecord = deferred != null && deferred.Enabled;
                HasLock = !isRuntime && typeof(XPBaseObject).IsAssignableFrom(type) && !typeof(XPLiteObject).IsAssignableFrom(type);
                HasObjectType = !isRuntime && LoadableTypes(type.Assembly).Any(t => t != type && IsSubclass(t, type) && info.Dictionary.GetClassInfo(t).IsPersistent);
            }
            else
            {
                var baseMapping = tableBase.Mapping;
                Root = baseMapping.Root;
                Chain = baseMapping.Chain.Concat(new[] { info }).ToArray();
                Key = baseMapping.Key;
                HasGCRecord = baseMapping.HasGCRecord;
                HasLock = baseMapping.HasLock;
                HasObjectType = baseMapping.HasObjectType;
                own.RemoveAll(m => baseMapping.AllMembers.Any(b => b.Name == m.Name));
            }
            TableMembers = own.ToArray();
            AllMembers = Chain.Length == 1 ? TableMembers : Chain.Take(Chain.Length - 1).SelectMany(c => c.Mapping.TableMembers).Concat(TableMembers).ToArray();
            if (Key == null) throw new InvalidOperationException("Persistent class '" + info.FullName + "' has no key member");
            KeyColumn = Key.MappingField;
        }

        public int Version { get; private set; }
        public XPClassInfo Class { get; private set; }
        public string Table { get; private set; }
        public XPClassInfo Root { get; private set; }
        public XPClassInfo[] Chain { get; private set; }
        public XPMemberInfo Key { get; private set; }
        public string KeyColumn { get; private set; }
        // Persistent members stored in this class's own table (the key among them for a root class).
        public XPMemberInfo[] TableMembers { get; private set; }
        // Persistent members of the whole chain, root first.
        public XPMemberInfo[] AllMembers { get; private set; }
        // The root table's service columns: GCRecord (deferred deletion), OptimisticLockField, ObjectType (inheritance).
        public bool HasGCRecord { get; private set; }
        public bool HasLock { get; private set; }
        public bool HasObjectType { get; private set; }

        // The class in the chain whose table holds the member.
        public XPClassInfo TableOf(XPMemberInfo member)
        {
            foreach (var c in Chain)
                if (c.Mapping.TableMembers.Contains(member)) return c;
            return null;
        }

        // False also for a type that cannot be loaded here (a field of a type from a missing assembly, such as WPF's).
        internal static bool IsSubclass(Type type, Type baseType)
        {
            try
            {
                return type.IsClass && type.IsSubclassOf(baseType);
            }
            catch (TypeLoadException)
            {
                return false;
            }
            catch (System.IO.FileNotFoundException)
            {
                return false;
            }
        }

        internal static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }

    public class XPMemberInfo
    {
        private readonly object sync = new object();
        private readonly List<Attribute> attributes;
        private readonly MemberInfo reflected;
        private readonly XPClassInfo runtimeReference;
        private readonly bool runtimeNonPersistent;

        internal XPMemberInfo(XPClassInfo owner, MemberInfo member)
        {
            Owner = owner;
            reflected = member;
            Name = member.Name;
            var property = member as PropertyInfo;
            MemberType = property != null ? property.PropertyType : ((FieldInfo)member).FieldType;
            attributes = member.GetCustomAttributes(true).OfType<Attribute>().ToList();
        }

        internal XPMemberInfo(XPClassInfo owner, string name, Type memberType, XPClassInfo referenceType, bool nonPersistent, Attribute[] attributes)
        {
            Owner = owner;
            Name = name;
            MemberType = memberType;
            runtimeReference = referenceType;
            runtimeNonPersistent = nonPersistent;
            this.attributes = (attributes ?? new Attribute[0]).ToList();
        }

        public XPClassInfo Owner { get; private set; }
        public string Name { get; private set; }
        public Type MemberType { get; private set; }

        // True for members added with XPClassInfo.CreateMember; their values live in the object, not in a property.
        public bool IsDynamic
        {
            get { return reflected == null; }
        }

        public Attribute[] Attributes
        {
            get { lock (sync) return attributes.ToArray(); }
        }

        public void AddAttribute(Attribute attribute)
        {
            lock (sync) attributes.Add(attribute);
        }

        public Attribute FindAttributeInfo(Type attributeType)
        {
            lock (sync) return attributes.FirstOrDefault(attributeType.IsInstanceOfType);
        }

        public bool HasAttribute(Type attributeType)
        {
            return FindAttributeInfo(attributeType) != null;
        }

        private T Find<T>() where T : Attribute
        {
            return (T)FindAttributeInfo(typeof(T));
        }

        public bool IsKey
        {
            get { return Find<KeyAttribute>() != null; }
        }

        public bool IsAutoGenerate
        {
            get
            {
                var key = Find<KeyAttribute>();
                return key != null && key.AutoGenerate;
            }
        }

        public bool IsCollection
        {
            get { return typeof(XPBaseCollection).IsAssignableFrom(MemberType); }
        }

        public string AssociationName
        {
            get
            {
                var association = Find<AssociationAttribute>();
                return association == null ? null : association.Name;
            }
        }

        public bool IsAssociation
        {
            get { return Find<AssociationAttribute>() != null; }
        }

        public bool IsAssociationList
        {
            get { return IsCollection && IsAssociation; }
        }

        public bool IsAggregated
        {
            get { return Find<AggregatedAttribute>() != null; }
        }

        public bool IsReadOnly
        {
            get
            {
                var property = reflected as PropertyInfo;
                return property != null && !property.CanWrite;
            }
        }

        // Stored in a column: not a collection nor [NonPersistent], writable or marked [Persistent], and of a type a column
        // holds (simple values, enums, byte[]) or a reference to a persistent class.
        public bool IsPersistent
        {
            get
            {
                if (IsCollection || Find<NonPersistentAttribute>() != null) return false;
                if (!IsStorable) return false;
                if (reflected == null) return !runtimeNonPersistent;
                return !IsReadOnly || Find<PersistentAttribute>() != null;
            }
        }

        private bool IsStorable
        {
            get
            {
                var t = Nullable.GetUnderlyingType(MemberType) ?? MemberType;
                if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(DateTime) || t == typeof(decimal) || t == typeof(Guid) || t == typeof(byte[]) || t == typeof(TimeSpan)) return true;
                var reference = ReferenceType;
                return reference != null && reference.IsPersistent;
            }
        }

        public string MappingField
        {
            get
            {
                var persistent = Find<PersistentAttribute>();
                return persistent != null && !string.IsNullOrEmpty(persistent.MapTo) ? persistent.MapTo : Name;
            }
        }

        // Declared [Size], or 0 when none is given.
        public int MappingFieldSize
        {
            get
            {
                var size = Find<SizeAttribute>();
                return size == null ? 0 : size.Size;
            }
        }

        public XPClassInfo ReferenceType
        {
            get
            {
                if (runtimeReference != null) return runtimeReference;
                if (IsCollection || !typeof(PersistentBase).IsAssignableFrom(MemberType)) return null;
                return Owner.Dictionary.GetClassInfo(MemberType);
            }
        }

        public XPClassInfo CollectionElementType
        {
            get
            {
                if (!IsCollection) return null;
                var association = Find<AssociationAttribute>();
                if (association != null && association.ElementType != null) return Owner.Dictionary.GetClassInfo(association.ElementType);
                if (association != null && association.ElementTypeName != null) return Owner.Dictionary.QueryClassInfo(association.ElementTypeAssemblyName, association.ElementTypeName);
                for (var t = MemberType; t != null; t = t.BaseType)
                    if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(XPCollection<>)) return Owner.Dictionary.GetClassInfo(t.GetGenericArguments()[0]);
                return null;
            }
        }

        // The member at the other end of the same association: the collection for a reference, the reference for a collection.
        public XPMemberInfo GetAssociatedMember()
        {
            var name = AssociationName;
            if (name == null) return null;
            var other = IsCollection ? CollectionElementType : ReferenceType;
            if (other == null) return null;
            return other.Members.FirstOrDefault(m => m != this && m.AssociationName == name && m.IsCollection != IsCollection);
        }

        public object GetValue(object theObject)
        {
            var property = reflected as PropertyInfo;
            if (property != null) return property.GetValue(theObject, null);
            var field = reflected as FieldInfo;
            if (field != null) return field.GetValue(theObject);
            return ((PersistentBase)theObject).GetDynamicValue(this);
        }

        public void SetValue(object theObject, object newValue)
        {
            var property = reflected as PropertyInfo;
            if (property != null)
            {
                property.SetValue(theObject, newValue, null);
                return;
            }
            var field = reflected as FieldInfo;
            if (field != null)
            {
                field.SetValue(theObject, newValue);
                return;
            }
            ((PersistentBase)theObject).SetDynamicValue(this, newValue);
        }

        public override string ToString()
        {
            return Owner.FullName + "." + Name;
        }
    }
}
