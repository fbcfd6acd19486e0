// Stand-in for DevExpress XPO persistence (DevExpress.Xpo): how Session reads and writes persistent objects over
// System.Data.SqlClient, and criteria turned into parameterized T-SQL. Values always travel as parameters.
//
// Storage scheme (the catalog schema must match it):
// - A persistent class is one that is not [NonPersistent]; its table is [Persistent("name")] or the class's short name.
//   Each persistent member is a column named as the member (or its [Persistent("column")]): public read/write
//   properties, and members marked [Persistent]/[Key], of simple types (string, numbers, bool, DateTime, Guid,
//   enums stored as their integer, byte[]; ulong is sent as decimal). DateTime.MinValue is stored as NULL.
//   Collections, [NonPersistent] and read-only members, and members of other types have no column.
// - Key: the member with [Key]; [Key(true)] on an int means an IDENTITY column (its value is read back with
//   SCOPE_IDENTITY()), on a Guid a value made here. XPObject's key is Oid in column OID (int identity).
// - A reference to a persistent class is a column named as the member holding the referenced object's key.
//   An association collection lists the objects whose reference of the same [Association] name points here.
// - Service columns in a class's root table: OptimisticLockField int (classes from XPBaseObject, XPCustomObject,
//   XPObject; not XPLiteObject), written 0 on insert and raised by one on each update, which also checks it;
//   GCRecord int (XPCustomObject and XPObject unless [DeferredDeletion(false)]): NULL while alive, set on delete,
//   rows with a value are not read.
// - Inheritance: a persistent class whose base class is persistent too. The root class's table holds the key, the
//   service columns, an ObjectType int (the XPObjectType row's OID of the object's class) and the root's members;
//   each derived class has a table of its own with the key column (same name, not identity) and its own members,
//   joined on the key. ObjectType exists only in roots that have persistent subclasses in their assembly; a NULL
//   ObjectType is read as the class queried. XPObjectType(OID int identity, TypeName nvarchar = full class name,
//   AssemblyName nvarchar = assembly's simple name).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    // Conversions between member values and column values.
    internal static class DbValues
    {
        public static object ToDb(object value)
        {
            if (value == null) return null;
            var persistent = value as PersistentBase;
            if (persistent != null) return persistent.IsNew ? null : persistent.ClassInfo.Mapping.Key.GetValue(persistent);
            if (value is Enum) return Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture);
            if (value is char) return value.ToString();
            if (value is sbyte) return (short)(sbyte)value;
            if (value is ushort) return (int)(ushort)value;
            if (value is uint) return (long)(uint)value;
            if (value is ulong) return (decimal)(ulong)value;
            if (value is TimeSpan) return ((TimeSpan)value).TotalSeconds;
            if (value is DateTime && (DateTime)value == DateTime.MinValue) return null;
            return value;
        }

        public static object FromDb(object value, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull) return type.IsValueType && underlying == type ? Activator.CreateInstance(type) : null;
            if (underlying.IsInstanceOfType(value)) return value;
            if (underlying.IsEnum) return value is string ? Enum.Parse(underlying, (string)value, true) : Enum.ToObject(underlying, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (underlying == typeof(Guid)) return value is byte[] ? new Guid((byte[])value) : new Guid(value.ToString());
            if (underlying == typeof(TimeSpan)) return TimeSpan.FromSeconds(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            if (underlying == typeof(char)) return value.ToString().FirstOrDefault();
            if (underlying == typeof(bool) && value is string) return bool.Parse((string)value);
            if (underlying == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
        }

        public static string Quote(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }
    }

    // One SELECT over a class: its table chain (inner joins), tables of referenced classes that criteria paths reach
    // (left joins), and parameters shared with the subqueries made for [<Class>][...] aggregates.
    internal sealed class SqlSelect
    {
        private readonly Session session;
        private readonly SqlSelect outer;
        private readonly List<KeyValuePair<string, object>> parameters;
        private readonly int[] aliasCounter;
        private readonly List<string> joins = new List<string>();
        private readonly Dictionary<string, string> aliases = new Dictionary<string, string>();

        public SqlSelect(Session session, XPClassInfo classInfo)
            : this(session, classInfo, null)
        {
        }

        private SqlSelect(Session session, XPClassInfo classInfo, SqlSelect outer)
        {
            this.session = session;
            this.outer = outer;
            parameters = outer == null ? new List<KeyValuePair<string, object>>() : outer.parameters;
            aliasCounter = outer == null ? new int[1] : outer.aliasCounter;
            Class = classInfo;
            var mapping = classInfo.Mapping;
            Alias = NewAlias();
            aliases["#" + mapping.Root.FullName] = Alias;
            foreach (var c in mapping.Chain.Skip(1))
            {
                var a = NewAlias();
                joins.Add(string.Format(" inner join {0} {1} on {1}.{2} = {3}.{2}", DbValues.Quote(c.Mapping.Table), a, DbValues.Quote(mapping.KeyColumn), Alias));
                aliases["#" + c.FullName] = a;
            }
        }

        public XPClassInfo Class { get; private set; }
        public string Alias { get; private set; }

        public List<KeyValuePair<string, object>> Parameters
        {
            get { return parameters; }
        }

        public string From
        {
            get { return DbValues.Quote(Class.Mapping.Root.Mapping.Table) + " " + Alias + string.Concat(joins); }
        }

        private string NewAlias()
        {
            return "N" + aliasCounter[0]++;
        }

        public string Parameter(object value)
        {
            var name = "@p" + parameters.Count;
            parameters.Add(new KeyValuePair<string, object>(name, DbValues.ToDb(value)));
            return name;
        }

        // The alias of the table holding a member of the class whose instance is reached by prefix.
        public string TableAlias(string prefix, XPClassInfo classInfo, XPClassInfo tableClass)
        {
            string alias;
            if (aliases.TryGetValue(prefix + "#" + tableClass.FullName, out alias)) return alias;
            var mapping = classInfo.Mapping;
            alias = NewAlias();
            joins.Add(string.Format(" left join {0} {1} on {1}.{2} = {3}.{2}", DbValues.Quote(tableClass.Mapping.Table), alias, DbValues.Quote(mapping.KeyColumn), aliases[prefix + "#" + mapping.Root.FullName]));
            aliases[prefix + "#" + tableClass.FullName] = alias;
            return alias;
        }

        // A member path such as Name, Package.RowID or Property.Class; ^. refers to the enclosing query's object.
        public string Column(string path)
        {
            if (path.StartsWith("^.", StringComparison.Ordinal))
            {
                if (outer == null) throw new ArgumentException("'^.' outside a [<Class>] aggregate: " + path);
                return outer.Column(path.Substring(2));
            }
            var parts = path.Split('.');
            var current = Class;
            string prefix = string.Empty;
            for (int i = 0; ; i++)
            {
                var member = current.FindMember(parts[i]);
                if (member == null || !member.IsPersistent) throw new ArgumentException(string.Format("'{0}' in '{1}' is no persistent member of {2}", parts[i], path, current.FullName));
                var holder = current.Mapping.TableOf(member);
                if (holder == null) throw new ArgumentException(string.Format("'{0}' in '{1}' is not stored with {2}", parts[i], path, current.FullName));
                var column = TableAlias(prefix, current, holder) + "." + DbValues.Quote(member.MappingField);
                if (i == parts.Length - 1) return column;
                var reference = member.ReferenceType;
                if (reference == null) throw new ArgumentException(string.Format("'{0}' in '{1}' is no reference", parts[i], path));
                if (i + 2 == parts.Length && reference.Mapping.Key.Name == parts[i + 1]) return column;
                prefix += "." + parts[i];
                var rootKey = prefix + "#" + reference.Mapping.Root.FullName;
                if (!aliases.ContainsKey(rootKey))
                {
                    var alias = NewAlias();
                    joins.Add(string.Format(" left join {0} {1} on {1}.{2} = {3}", DbValues.Quote(reference.Mapping.Root.Mapping.Table), alias, DbValues.Quote(reference.Mapping.KeyColumn), column));
                    aliases[rootKey] = alias;
                }
                current = reference;
            }
        }

        // The criteria as a T-SQL condition.
        public string Condition(CriteriaOperator criteria)
        {
            if (ReferenceEquals(criteria, null)) return "(1=1)";
            var binary = criteria as BinaryOperator;
            if (binary != null)
            {
                if (binary.OperatorType == BinaryOperatorType.Equal || binary.OperatorType == BinaryOperatorType.NotEqual)
                {
                    var nullSide = IsNullValue(binary.RightOperand) ? binary.LeftOperand : IsNullValue(binary.LeftOperand) ? binary.RightOperand : null;
                    if (!ReferenceEquals(nullSide, null)) return "(" + Operand(nullSide) + (binary.OperatorType == BinaryOperatorType.Equal ? " is null)" : " is not null)");
                }
                string op = binary.OperatorType == BinaryOperatorType.Like ? "like" : BinaryOperator.OperatorText(binary.OperatorType);
                return "(" + Operand(binary.LeftOperand) + " " + op + " " + Operand(binary.RightOperand) + ")";
            }
            var group = criteria as GroupOperator;
            if (group != null)
            {
                var parts = group.Operands.Where(o => !ReferenceEquals(o, null)).Select(Condition).ToList();
                if (parts.Count == 0) return "(1=1)";
                return "(" + string.Join(group.OperatorType == GroupOperatorType.And ? " and " : " or ", parts) + ")";
            }
            var unary = criteria as UnaryOperator;
            if (unary != null)
            {
                if (unary.OperatorType == UnaryOperatorType.Not) return "(not " + Condition(unary.Operand) + ")";
                if (unary.OperatorType == UnaryOperatorType.IsNull) return "(" + Operand(unary.Operand) + " is null)";
            }
            var inOperator = criteria as InOperator;
            if (inOperator != null)
            {
                if (inOperator.Operands.Count == 0) return "(1=0)";
                return "(" + Operand(inOperator.LeftOperand) + " in (" + string.Join(", ", inOperator.Operands.Select(Operand)) + "))";
            }
            var function = criteria as FunctionOperator;
            if (function != null) return Function(function);
            var join = criteria as JoinOperand;
            if (join != null && join.AggregateType == Aggregate.Exists) return "(exists(" + Subquery(join) + "))";
            var value = criteria as OperandValue;
            if (value != null) return Convert.ToBoolean(value.Value, CultureInfo.InvariantCulture) ? "(1=1)" : "(1=0)";
            var property = criteria as OperandProperty;
            if (property != null) return "(" + Column(property.PropertyName) + " = " + Parameter(true) + ")";
            throw new NotSupportedException("Criteria not supported in SQL: " + criteria);
        }

        // How many values the criteria would send as parameters (SQL Server takes about 2100 in one command).
        public static int ValueCount(CriteriaOperator criteria)
        {
            if (criteria is OperandValue) return 1;
            var binary = criteria as BinaryOperator;
            if (binary != null) return ValueCount(binary.LeftOperand) + ValueCount(binary.RightOperand);
            var group = criteria as GroupOperator;
            if (group != null) return group.Operands.Sum(ValueCount);
            var unary = criteria as UnaryOperator;
            if (unary != null) return ValueCount(unary.Operand);
            var inOperator = criteria as InOperator;
            if (inOperator != null) return ValueCount(inOperator.LeftOperand) + inOperator.Operands.Sum(ValueCount);
            var function = criteria as FunctionOperator;
            if (function != null) return function.Operands.Sum(ValueCount);
            var aggregate = criteria as AggregateOperand;
            if (aggregate != null) return ValueCount(aggregate.Condition) + ValueCount(aggregate.AggregatedExpression);
            return 0;
        }

        private static bool IsNullValue(CriteriaOperator operand)
        {
            var value = operand as OperandValue;
            return value != null && (value.Value == null || value.Value is DBNull);
        }

        private string Operand(CriteriaOperator operand)
        {
            var value = operand as OperandValue;
            if (value != null) return Parameter(value.Value);
            var property = operand as OperandProperty;
            if (property != null) return Column(property.PropertyName);
            var unary = operand as UnaryOperator;
            if (unary != null && unary.OperatorType == UnaryOperatorType.Minus) return "(-" + Operand(unary.Operand) + ")";
            var join = operand as JoinOperand;
            if (join != null) return "(" + Subquery(join) + ")";
            throw new NotSupportedException("Operand not supported in SQL: " + operand);
        }

        private string Function(FunctionOperator function)
        {
            var args = function.Operands;
            if (function.OperatorType == FunctionOperatorType.IsNullOrEmpty)
            {
                var column = Operand(args[0]);
                return "(" + column + " is null or " + column + " = " + Parameter(string.Empty) + ")";
            }
            // Only IsNullOrEmpty, Contains and StartsWith have SQL of their own in this stub. Any
            // other function type whose second operand is a value becomes an ends-with LIKE, and
            // one without such an operand throws. XPO instead translates further functions, such
            // as Upper, Len or Substring, into matching SQL.
            var text = args.Count > 1 ? args[1] as OperandValue : null;
            if (text == null) throw new NotSupportedException("Function needs a value as its second operand: " + function);
            var escaped = Convert.ToString(text.Value, CultureInfo.InvariantCulture).Replace("!", "!!").Replace("%", "!%").Replace("_", "!_").Replace("[", "![");
            var pattern = function.OperatorType == FunctionOperatorType.Contains ? "%" + escaped + "%" : function.OperatorType == FunctionOperatorType.StartsWith ? escaped + "%" : "%" + escaped;
            return "(" + Operand(args[0]) + " like " + Parameter(pattern) + " escape '!')";
        }

        // [<Class>][condition].Aggregate(expression) as a subquery over that class's live rows.
        private string Subquery(JoinOperand join)
        {
            var joined = session.FindClass(join.JoinTypeName);
            if (joined == null) throw new ArgumentException("Unknown class in criteria: " + join.JoinTypeName);
            var sub = new SqlSelect(session, joined, this);
            var where = sub.Condition(join.Condition);
            if (joined.Mapping.HasGCRecord) where += " and " + sub.Alias + "." + DbValues.Quote(ClassMapping.GCRecordColumn) + " is null";
            string what;
            switch (join.AggregateType)
            {
                case Aggregate.Exists: what = "*"; break;
                case Aggregate.Count: what = "count(*)"; break;
                default: what = join.AggregateType.ToString().ToLowerInvariant() + "(" + sub.Operand(join.AggregatedExpression) + ")"; break;
            }
            return "select " + what + " from " + sub.From + " where " + where;
        }

        public string OrderBy(IEnumerable<SortProperty> sorting)
        {
            var items = (sorting ?? Enumerable.Empty<SortProperty>()).Where(s => s != null && !ReferenceEquals(s.Property, null))
                .Select(s => Operand(s.Property) + (s.Direction == SortingDirection.Descending ? " desc" : " asc")).ToList();
            return items.Count == 0 ? string.Empty : " order by " + string.Join(", ", items);
        }
    }

    // Reading and writing objects: the identity map, loading rows (references resolved in batches by key), inserts,
    // updates and deletes, and the pending changes of units of work.
    public partial class Session
    {
        private sealed class TrackedSet
        {
            public readonly List<PersistentBase> List = new List<PersistentBase>();
            private readonly HashSet<PersistentBase> set = new HashSet<PersistentBase>();

            public void Add(PersistentBase obj)
            {
                if (set.Add(obj)) List.Add(obj);
            }

            public bool Contains(PersistentBase obj)
            {
                return set.Contains(obj);
            }

            public void Remove(PersistentBase obj)
            {
                if (set.Remove(obj)) List.Remove(obj);
            }

            public void Clear()
            {
                set.Clear();
                List.Clear();
            }
        }

        private readonly Dictionary<XPClassInfo, Dictionary<object, WeakReference>> identityMap = new Dictionary<XPClassInfo, Dictionary<object, WeakReference>>();
        private readonly TrackedSet newObjects = new TrackedSet();
        private readonly TrackedSet changedObjects = new TrackedSet();
        private readonly TrackedSet deletedObjects = new TrackedSet();
        private static readonly Random gcRecords = new Random();
        private int loadingDepth;

        internal ConnectionProviderSql Provider
        {
            get
            {
                var layer = DataLayer;
                if (layer == null) throw new InvalidOperationException("The session has no data layer (XpoDefault.DataLayer is not set)");
                var provider = layer.ConnectionProvider as ConnectionProviderSql;
                // Any data layer whose connection provider is not a ConnectionProviderSql is
                // refused with NotSupportedException in this stub, unlike XPO, whose sessions also
                // read and write through other data stores such as InMemoryDataStore.
                if (provider == null) throw new NotSupportedException("Only SQL data stores are supported");
                return provider;
            }
        }

        // Objects made by code are written at once by Save in a plain session outside a transaction; otherwise changes
        // wait for CommitChanges / CommitTransaction / FlushChanges.
        private bool Immediate
        {
            get { return !(this is UnitOfWork) && !inTransaction; }
        }

        // Changed in memory since last read or written (or waiting in this unit of work): a query does not overwrite it.
        internal bool HasPending(PersistentBase obj)
        {
            return obj.IsChanged || newObjects.Contains(obj) || changedObjects.Contains(obj) || deletedObjects.Contains(obj);
        }

        internal void TrackNew(PersistentBase obj)
        {
            if (!Immediate && obj.ClassInfo.IsPersistent) newObjects.Add(obj);
        }

        // A property changed on an object of this session: remembered for the commit, and the loaded association
        // collections on both ends of a reference follow it.
        internal void ObjectChanged(PersistentBase obj, string propertyName, object oldValue, object newValue)
        {
            if (!obj.IsNew) obj.IsChanged = true;
            if (!Immediate && !obj.IsNew && !obj.IsDeleted && obj.ClassInfo.IsPersistent) changedObjects.Add(obj);
            var member = obj.ClassInfo.FindMember(propertyName);
            if (member == null || member.IsCollection || !member.IsAssociation) return;
            var other = member.GetAssociatedMember();
            if (other == null) return;
            var oldOwner = oldValue as PersistentBase;
            var newOwner = newValue as PersistentBase;
            if (oldOwner != null)
            {
                var collection = oldOwner.LoadedCollection(other);
                if (collection != null) collection.RemoveLoaded(obj);
            }
            if (newOwner != null)
            {
                var collection = newOwner.LoadedCollection(other);
                if (collection != null) collection.AddLoaded(obj);
            }
        }

        internal static object KeyOf(PersistentBase obj)
        {
            return obj.ClassInfo.Mapping.Key.GetValue(obj);
        }

        private static object NormalizeKey(XPClassInfo classInfo, object key)
        {
            return key == null ? null : DbValues.FromDb(DbValues.ToDb(key), classInfo.Mapping.Key.MemberType);
        }

        private PersistentBase Lookup(XPClassInfo classInfo, object key)
        {
            Dictionary<object, WeakReference> map;
            WeakReference reference;
            if (key == null || !identityMap.TryGetValue(classInfo.Mapping.Root, out map) || !map.TryGetValue(key, out reference)) return null;
            var obj = (PersistentBase)reference.Target;
            if (obj == null) map.Remove(key);
            return obj;
        }

        private void Register(PersistentBase obj, object key)
        {
            var root = obj.ClassInfo.Mapping.Root;
            Dictionary<object, WeakReference> map;
            if (!identityMap.TryGetValue(root, out map)) identityMap.Add(root, map = new Dictionary<object, WeakReference>(KeyComparer.Instance));
            map[key] = new WeakReference(obj);
        }

        // Text keys match without regard to case, as the database compares them.
        private sealed class KeyComparer : IEqualityComparer<object>
        {
            public static readonly KeyComparer Instance = new KeyComparer();

            public new bool Equals(object x, object y)
            {
                var a = x as string;
                var b = y as string;
                return a != null && b != null ? string.Equals(a, b, StringComparison.OrdinalIgnoreCase) : object.Equals(x, y);
            }

            public int GetHashCode(object obj)
            {
                var text = obj as string;
                return text != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(text) : obj.GetHashCode();
            }
        }

        // ---- reading ----

        // Objects of the class (and its subclasses) matching the criteria, as stored; with inTransaction also this
        // session's unsaved new and changed objects, judged in memory, and without those it deleted.
        internal List<PersistentBase> GetObjects(XPClassInfo classInfo, CriteriaOperator criteria, IList<SortProperty> sorting, int top, bool selectDeleted, bool inTransaction)
        {
            var list = Load(classInfo, criteria, sorting, inTransaction ? 0 : top, selectDeleted);
            if (!inTransaction) return list;
            list.RemoveAll(o => deletedObjects.Contains(o) || (changedObjects.Contains(o) && !CriteriaEvaluator.Fit(criteria, o)));
            var added = newObjects.List.Concat(changedObjects.List)
                .Where(o => !o.IsDeleted && o.ClassInfo.IsAssignableTo(classInfo) && !list.Contains(o) && CriteriaEvaluator.Fit(criteria, o)).ToList();
            if (added.Count > 0)
            {
                list.AddRange(added);
                if (sorting != null && sorting.Count > 0) list = CriteriaEvaluator.Sort(list, sorting).ToList();
            }
            if (top > 0 && list.Count > top) list.RemoveRange(top, list.Count - top);
            return list;
        }

        private List<PersistentBase> Load(XPClassInfo classInfo, CriteriaOperator criteria, IList<SortProperty> sorting, int top, bool selectDeleted)
        {
            var mapping = classInfo.Mapping;
            var select = new SqlSelect(this, classInfo);
            var columns = new List<string> { select.Alias + "." + DbValues.Quote(mapping.KeyColumn) };
            if (mapping.HasObjectType) columns.Add(select.Alias + "." + DbValues.Quote(ClassMapping.ObjectTypeColumn));
            if (mapping.HasGCRecord) columns.Add(select.Alias + "." + DbValues.Quote(ClassMapping.GCRecordColumn));
            if (mapping.HasLock) columns.Add(select.Alias + "." + DbValues.Quote(ClassMapping.LockColumn));
            foreach (var member in mapping.AllMembers.Where(m => m != mapping.Key))
                columns.Add(select.TableAlias(string.Empty, classInfo, mapping.TableOf(member)) + "." + DbValues.Quote(member.MappingField));
            var where = ReferenceEquals(criteria, null) ? null : select.Condition(criteria);
            if (!selectDeleted && mapping.HasGCRecord) where = (where == null ? string.Empty : where + " and ") + select.Alias + "." + DbValues.Quote(ClassMapping.GCRecordColumn) + " is null";
            var orderBy = select.OrderBy(sorting);
            var sql = "select " + (top > 0 ? "top " + top.ToString(CultureInfo.InvariantCulture) + " " : string.Empty) + string.Join(", ", columns)
                + " from " + select.From + (where == null ? string.Empty : " where " + where) + orderBy;
            var rows = Provider.Read(sql, select.Parameters)[0].Rows;
            return Materialize(classInfo, rows);
        }

        private List<PersistentBase> LoadByKeys(XPClassInfo classInfo, IEnumerable<object> keys, bool selectDeleted)
        {
            var result = new List<PersistentBase>();
            var all = keys.Distinct().ToList();
            for (int i = 0; i < all.Count; i += 500)
                result.AddRange(Load(classInfo, new InOperator(classInfo.Mapping.Key.Name, all.Skip(i).Take(500).ToList()), null, 0, selectDeleted));
            return result;
        }

        private sealed class PendingReference
        {
            public PersistentBase Object;
            public XPMemberInfo Member;
            public object Key;
        }

        // Rows (key, [ObjectType], [GCRecord], [OptimisticLockField], members) into objects of this session.
        private List<PersistentBase> Materialize(XPClassInfo classInfo, List<object[]> rows)
        {
            var mapping = classInfo.Mapping;
            var result = new List<object>();
            var ofSubclasses = new Dictionary<XPClassInfo, List<object>>();
            var references = new List<PendingReference>();
            var created = new List<PersistentBase>();
            loadingDepth++;
            try
            {
                foreach (var row in rows)
                {
                    var key = NormalizeKey(classInfo, row[0]);
                    int index = 1;
                    var actual = classInfo;
                    if (mapping.HasObjectType)
                    {
                        var type = row[index++];
                        var typeClass = type == null ? null : Provider.ClassOfObjectType(Dictionary, Convert.ToInt32(type, CultureInfo.InvariantCulture));
                        if (typeClass != null && typeClass != classInfo && typeClass.IsAssignableTo(classInfo)) actual = typeClass;
                    }
                    var obj = Lookup(classInfo, key);
                    if (actual != classInfo)
                    {
                        if (obj == null || !HasPending(obj))
                        {
                            List<object> keys;
                            if (!ofSubclasses.TryGetValue(actual, out keys)) ofSubclasses.Add(actual, keys = new List<object>());
                            keys.Add(key);
                        }
                        result.Add(new KeyValuePair<XPClassInfo, object>(actual, key));
                        continue;
                    }
                    if (obj == null)
                    {
                        obj = Create(classInfo);
                        Register(obj, key);
                        created.Add(obj);
                    }
                    else if (HasPending(obj))
                    {
                        result.Add(obj);
                        continue;
                    }
                    if (mapping.HasGCRecord) obj.IsDeleted = row[index++] != null;
                    if (mapping.HasLock) obj.LockValue = row[index] == null ? (int?)null : Convert.ToInt32(row[index], CultureInfo.InvariantCulture);
                    if (mapping.HasLock) index++;
                    mapping.Key.SetValue(obj, key);
                    foreach (var member in mapping.AllMembers.Where(m => m != mapping.Key))
                    {
                        var value = row[index++];
                        if (member.ReferenceType != null)
                        {
                            if (value == null) member.SetValue(obj, null);
                            else references.Add(new PendingReference { Object = obj, Member = member, Key = NormalizeKey(member.ReferenceType, value) });
                        }
                        else if (!member.IsReadOnly)
                        {
                            member.SetValue(obj, DbValues.FromDb(value, member.MemberType));
                        }
                    }
                    obj.IsNew = false;
                    obj.IsChanged = false;
                    result.Add(obj);
                }
                foreach (var pair in ofSubclasses) LoadByKeys(pair.Key, pair.Value, true);
                foreach (var group in references.GroupBy(r => r.Member.ReferenceType))
                {
                    var missing = group.Select(r => r.Key).Where(k => Lookup(group.Key, k) == null).ToList();
                    if (missing.Count > 0) LoadByKeys(group.Key, missing, true);
                    foreach (var r in group)
                    {
                        var target = Lookup(group.Key, r.Key);
                        if (!ReferenceEquals(r.Member.GetValue(r.Object), target)) r.Member.SetValue(r.Object, target);
                    }
                }
                foreach (var obj in created) obj.OnLoaded();
            }
            finally
            {
                loadingDepth--;
            }
            return result.Select(o => o as PersistentBase ?? Lookup(((KeyValuePair<XPClassInfo, object>)o).Key, ((KeyValuePair<XPClassInfo, object>)o).Value)).Where(o => o != null).ToList();
        }

        // An object as stored, made through its (Session) or (Session, XPClassInfo) constructor while loading.
        private PersistentBase Create(XPClassInfo classInfo)
        {
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            loadingDepth++;
            try
            {
                var type = classInfo.ClassType;
                bool withInfo = classInfo.IsRuntime || type.GetConstructor(flags, null, new[] { typeof(Session) }, null) == null;
                return (PersistentBase)Activator.CreateInstance(type, flags, null, withInfo ? new object[] { this, classInfo } : new object[] { this }, null);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                throw e.InnerException;
            }
            finally
            {
                loadingDepth--;
            }
        }

        internal XPClassInfo FindClass(string name)
        {
            var found = Dictionary.Classes.FirstOrDefault(c => c.IsPersistent && (c.FullName == name || c.ClassType.Name == name && c.ClassType.FullName == c.FullName));
            if (found != null) return found;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = ClassMapping.LoadableTypes(assembly).FirstOrDefault(t => (t.FullName == name || t.Name == name) && ClassMapping.IsSubclass(t, typeof(PersistentBase)));
                if (type != null) return Dictionary.GetClassInfo(type);
            }
            return null;
        }

        // Objects of any class from the rows of a query or procedure: members by LoadDataMemberOrderItem, or by column name.
        private List<T> FromResult<T>(ResultTable table, LoadDataMemberOrderItem[] order)
        {
            var classInfo = Dictionary.GetClassInfo(typeof(T));
            var members = new XPMemberInfo[table.Names.Length];
            if (order != null)
            {
                foreach (var item in order)
                    if (item.IndexInResultSet < members.Length) members[item.IndexInResultSet] = classInfo.GetMember(item.ClassMemberName);
            }
            else
            {
                var candidates = classInfo.Members.Where(m => !m.IsCollection && !m.IsReadOnly).ToList();
                for (int i = 0; i < members.Length; i++)
                    members[i] = candidates.FirstOrDefault(m => string.Equals(m.Name, table.Names[i], StringComparison.OrdinalIgnoreCase))
                        ?? candidates.FirstOrDefault(m => string.Equals(m.MappingField, table.Names[i], StringComparison.OrdinalIgnoreCase));
            }
            var result = new List<T>();
            loadingDepth++;
            try
            {
                foreach (var row in table.Rows)
                {
                    object obj = typeof(PersistentBase).IsAssignableFrom(typeof(T)) ? Create(classInfo) : Activator.CreateInstance(typeof(T), true);
                    for (int i = 0; i < members.Length; i++)
                    {
                        var member = members[i];
                        if (member == null) continue;
                        var value = member.ReferenceType != null ? (row[i] == null ? null : GetObjectByKey(member.ReferenceType, row[i], true)) : DbValues.FromDb(row[i], member.MemberType);
                        member.SetValue(obj, value);
                    }
                    result.Add((T)obj);
                }
            }
            finally
            {
                loadingDepth--;
            }
            return result;
        }

        internal PersistentBase GetObjectByKey(XPClassInfo classInfo, object key, bool selectDeleted)
        {
            key = NormalizeKey(classInfo, key);
            var cached = Lookup(classInfo, key);
            if (cached != null) return cached.IsDeleted && !selectDeleted || !cached.ClassInfo.IsAssignableTo(classInfo) ? null : cached;
            return LoadByKeys(classInfo, new[] { key }, selectDeleted).FirstOrDefault();
        }

        // ---- writing ----

        private sealed class WriteState
        {
            public readonly HashSet<PersistentBase> Visited = new HashSet<PersistentBase>();
            public readonly List<PersistentBase> Inserted = new List<PersistentBase>();
            public readonly List<PersistentBase> FixUps = new List<PersistentBase>();
        }

        // Writes the objects (new ones inserted, others updated, referenced new objects first) and deletes, in one
        // database transaction (or in the one already open on this thread, such as an ExplicitUnitOfWork's).
        private void Write(IEnumerable<PersistentBase> toSave, IEnumerable<PersistentBase> toDelete)
        {
            var saving = toSave.Where(o => !o.IsDeleted && o.Session == this).ToList();
            var deleting = toDelete.Where(o => !o.IsNew).ToList();
            if (saving.Count == 0 && deleting.Count == 0) return;
            var provider = Provider;
            var state = new WriteState();
            var transaction = provider.Begin(false);
            try
            {
                provider.Run((c, t) =>
                {
                    foreach (var obj in saving) Save(c, t, obj, state);
                    foreach (var obj in state.FixUps) Update(c, t, obj);
                    foreach (var obj in deleting) DeleteRow(c, t, obj);
                    return 0;
                });
                provider.End(transaction, true);
            }
            catch
            {
                provider.End(transaction, false);
                foreach (var obj in state.Inserted)
                {
                    obj.IsNew = true;
                    var map = identityMap[obj.ClassInfo.Mapping.Root];
                    foreach (var pair in map.Where(p => p.Value.Target == obj).ToList()) map.Remove(pair.Key);
                }
                throw;
            }
        }

        private void Save(System.Data.IDbConnection c, System.Data.IDbTransaction t, PersistentBase obj, WriteState state)
        {
            if (obj.IsDeleted || obj.Session != this || !state.Visited.Add(obj)) return;
            var mapping = obj.ClassInfo.Mapping;
            foreach (var member in mapping.AllMembers.Where(m => m.ReferenceType != null))
            {
                var target = member.GetValue(obj) as PersistentBase;
                if (target != null && target.IsNew && target.Session == this && !target.IsDeleted)
                {
                    Save(c, t, target, state);
                    if (target.IsNew) state.FixUps.Add(obj);
                }
            }
            if (obj.IsNew) Insert(c, t, obj, state);
            else Update(c, t, obj);
        }

        private static List<KeyValuePair<string, object>> Values(IEnumerable<object> values)
        {
            return values.Select((v, i) => new KeyValuePair<string, object>("@p" + i, DbValues.ToDb(v))).ToList();
        }

        private void Insert(System.Data.IDbConnection c, System.Data.IDbTransaction t, PersistentBase obj, WriteState state)
        {
            var mapping = obj.ClassInfo.Mapping;
            var key = mapping.Key;
            bool identity = key.IsAutoGenerate && (key.MemberType == typeof(int) || key.MemberType == typeof(long));
            if (key.IsAutoGenerate && key.MemberType == typeof(Guid) && (Guid)key.GetValue(obj) == Guid.Empty) SetLoading(obj, key, Guid.NewGuid());
            for (int level = 0; level < mapping.Chain.Length; level++)
            {
                var table = mapping.Chain[level].Mapping;
                var names = new List<string>();
                var values = new List<object>();
                if (level == 0)
                {
                    if (mapping.HasObjectType)
                    {
                        names.Add(ClassMapping.ObjectTypeColumn);
                        values.Add(Provider.ObjectTypeOf(obj.ClassInfo, true));
                    }
                    if (mapping.HasLock)
                    {
                        names.Add(ClassMapping.LockColumn);
                        values.Add(0);
                    }
                }
                if (level > 0 || !identity)
                {
                    names.Add(mapping.KeyColumn);
                    values.Add(key.GetValue(obj));
                }
                foreach (var member in table.TableMembers.Where(m => m != key))
                {
                    names.Add(member.MappingField);
                    values.Add(ColumnValue(obj, member));
                }
                var sql = "insert into " + DbValues.Quote(table.Table) + (names.Count == 0 ? " default values"
                    : " (" + string.Join(", ", names.Select(DbValues.Quote)) + ") values (" + string.Join(", ", names.Select((n, i) => "@p" + i)) + ")");
                if (level == 0 && identity)
                {
                    var sets = ConnectionProviderSql.Read(c, t, sql + "; select SCOPE_IDENTITY()", Values(values));
                    SetLoading(obj, key, DbValues.FromDb(sets[sets.Count - 1].Rows[0][0], key.MemberType));
                }
                else
                {
                    ConnectionProviderSql.Execute(c, t, sql, Values(values));
                }
            }
            obj.IsNew = false;
            obj.IsChanged = false;
            obj.LockValue = mapping.HasLock ? 0 : (int?)null;
            newObjects.Remove(obj);
            changedObjects.Remove(obj);
            state.Inserted.Add(obj);
            Register(obj, NormalizeKey(obj.ClassInfo, key.GetValue(obj)));
        }

        private void SetLoading(PersistentBase obj, XPMemberInfo member, object value)
        {
            loadingDepth++;
            try
            {
                member.SetValue(obj, value);
            }
            finally
            {
                loadingDepth--;
            }
        }

        private static object ColumnValue(PersistentBase obj, XPMemberInfo member)
        {
            return DbValues.ToDb(member.GetValue(obj));
        }

        private void Update(System.Data.IDbConnection c, System.Data.IDbTransaction t, PersistentBase obj)
        {
            var mapping = obj.ClassInfo.Mapping;
            var key = KeyOf(obj);
            int? newLock = obj.LockValue.GetValueOrDefault() + 1;
            for (int level = 0; level < mapping.Chain.Length; level++)
            {
                var table = mapping.Chain[level].Mapping;
                var names = table.TableMembers.Where(m => m != mapping.Key).Select(m => m.MappingField).ToList();
                var values = table.TableMembers.Where(m => m != mapping.Key).Select(m => ColumnValue(obj, m)).ToList();
                bool locking = level == 0 && mapping.HasLock;
                if (locking)
                {
                    names.Add(ClassMapping.LockColumn);
                    values.Add(newLock);
                }
                if (names.Count == 0) continue;
                var sql = "update " + DbValues.Quote(table.Table) + " set " + string.Join(", ", names.Select((n, i) => DbValues.Quote(n) + " = @p" + i))
                    + " where " + DbValues.Quote(mapping.KeyColumn) + " = @p" + names.Count;
                values.Add(key);
                if (locking) sql += LockCondition(obj, values);
                int count = ConnectionProviderSql.Execute(c, t, sql, Values(values));
                if (locking && count == 0) throw LockFailed(obj);
            }
            if (mapping.HasLock) obj.LockValue = newLock;
            obj.IsChanged = false;
            changedObjects.Remove(obj);
        }

        private static string LockCondition(PersistentBase obj, List<object> values)
        {
            if (obj.LockValue == null) return " and " + DbValues.Quote(ClassMapping.LockColumn) + " is null";
            values.Add(obj.LockValue);
            return " and " + DbValues.Quote(ClassMapping.LockColumn) + " = @p" + (values.Count - 1);
        }

        private static Exception LockFailed(PersistentBase obj)
        {
            return new DevExpress.Xpo.DB.Exceptions.LockingException(string.Format("Cannot persist the object {0}({1}): it was changed or deleted by someone else since it was read", obj.ClassInfo.FullName, KeyOf(obj)));
        }

        private void DeleteRow(System.Data.IDbConnection c, System.Data.IDbTransaction t, PersistentBase obj)
        {
            var mapping = obj.ClassInfo.Mapping;
            var values = new List<object>();
            string sql;
            if (mapping.HasGCRecord)
            {
                values.Add(gcRecords.Next(1, int.MaxValue));
                sql = "update " + DbValues.Quote(mapping.Root.Mapping.Table) + " set " + DbValues.Quote(ClassMapping.GCRecordColumn) + " = @p0";
                if (mapping.HasLock)
                {
                    values.Add(obj.LockValue.GetValueOrDefault() + 1);
                    sql += ", " + DbValues.Quote(ClassMapping.LockColumn) + " = @p1";
                }
            }
            else
            {
                foreach (var table in mapping.Chain.Skip(1).Reverse())
                    ConnectionProviderSql.Execute(c, t, "delete from " + DbValues.Quote(table.Mapping.Table) + " where " + DbValues.Quote(mapping.KeyColumn) + " = @p0", Values(new[] { KeyOf(obj) }));
                sql = "delete from " + DbValues.Quote(mapping.Root.Mapping.Table);
            }
            values.Add(KeyOf(obj));
            sql += " where " + DbValues.Quote(mapping.KeyColumn) + " = @p" + (values.Count - 1);
            if (mapping.HasLock) sql += LockCondition(obj, values);
            if (ConnectionProviderSql.Execute(c, t, sql, Values(values)) == 0 && mapping.HasLock) throw LockFailed(obj);
            deletedObjects.Remove(obj);
        }

        // Marks the object deleted: an aggregated association's objects are deleted with it, other associations'
        // objects lose their reference to it.
        private void MarkDeleted(PersistentBase obj, List<PersistentBase> marked, List<PersistentBase> touched)
        {
            if (obj.IsDeleted) return;
            obj.IsDeleted = true;
            marked.Add(obj);
            foreach (var member in obj.ClassInfo.AssociationListProperties)
            {
                var reference = member.GetAssociatedMember();
                if (reference == null) continue;
                var children = ((IEnumerable)member.GetValue(obj)).Cast<PersistentBase>().ToList();
                foreach (var child in children)
                {
                    if (member.IsAggregated)
                    {
                        MarkDeleted(child, marked, touched);
                    }
                    else if (!child.IsDeleted && ReferenceEquals(reference.GetValue(child), obj))
                    {
                        reference.SetValue(child, null);
                        touched.Add(child);
                    }
                }
            }
            foreach (var member in obj.ClassInfo.Mapping.AllMembers.Where(m => m.ReferenceType != null && m.IsAssociation))
            {
                var owner = member.GetValue(obj) as PersistentBase;
                var other = owner == null ? null : member.GetAssociatedMember();
                var collection = other == null ? null : owner.LoadedCollection(other);
                if (collection != null) collection.RemoveLoaded(obj);
            }
        }

        private void DiscardPending(bool all)
        {
            foreach (var obj in changedObjects.List.Concat(deletedObjects.List))
            {
                obj.IsChanged = false;
                Dictionary<object, WeakReference> map;
                if (identityMap.TryGetValue(obj.ClassInfo.Mapping.Root, out map)) map.Remove(NormalizeKey(obj.ClassInfo, KeyOf(obj)));
            }
            if (all) identityMap.Clear();
            newObjects.Clear();
            changedObjects.Clear();
            deletedObjects.Clear();
        }

        private void WritePending()
        {
            Write(newObjects.List.Concat(changedObjects.List).ToList(), deletedObjects.List.ToList());
            newObjects.Clear();
            changedObjects.Clear();
            deletedObjects.Clear();
        }
    }
}
