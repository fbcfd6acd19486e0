// Stand-in for DevExpress XPO collections and queries (DevExpress.Xpo: XPBaseCollection, XPCollection, XPCollection<T>,
// XPQuery<T>, SortProperty, SortingCollection, XPDataView, LoadDataMemberOrderItem): collections load through the
// session on first use; XPQuery loads the objects (narrowed in SQL where a predicate translates) and runs LINQ to
// objects over them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public class SortProperty
    {
        public SortProperty()
        {
        }

        public SortProperty(CriteriaOperator property, SortingDirection direction)
        {
            Property = property;
            Direction = direction;
        }

        public SortProperty(string propertyName, SortingDirection direction)
            : this(new OperandProperty(propertyName), direction)
        {
        }

        public CriteriaOperator Property { get; set; }
        public SortingDirection Direction { get; set; }

        public string PropertyName
        {
            get
            {
                var property = Property as OperandProperty;
                return property == null ? CriteriaOperator.ToString(Property) : property.PropertyName;
            }
        }
    }

    public class SortingCollection : Collection<SortProperty>
    {
        public SortingCollection()
        {
        }

        public SortingCollection(params SortProperty[] sortProperties)
        {
            if (sortProperties != null) foreach (var p in sortProperties) Add(p);
        }
    }

    public class LoadDataMemberOrderItem
    {
        public LoadDataMemberOrderItem(int indexInResultSet, string classMemberName)
        {
            IndexInResultSet = indexInResultSet;
            ClassMemberName = classMemberName;
        }

        public int IndexInResultSet { get; private set; }
        public string ClassMemberName { get; private set; }
    }

    public abstract class XPBaseCollection : IList, IDisposable
    {
        private List<object> objects = new List<object>();
        private List<object> view;
        private CriteriaOperator criteria;
        private CriteriaOperator filter;
        private SortingCollection sorting;
        private bool isLoaded;
        private bool filterInQuery;

        protected XPBaseCollection(Session session, XPClassInfo objectClassInfo, CriteriaOperator criteria, SortProperty[] sortProperties)
        {
            Session = session;
            ObjectClassInfo = objectClassInfo;
            this.criteria = criteria;
            sorting = new SortingCollection(sortProperties);
        }

        public Session Session { get; private set; }
        public XPClassInfo ObjectClassInfo { get; private set; }
        public PersistentCriteriaEvaluationBehavior CriteriaEvaluationBehavior { get; set; }

        // For a collection made from another collection: that collection, whose objects Filter narrows.
        public XPBaseCollection SourceCollection { get; protected set; }

        // The association this collection is the list side of, and the object owning it.
        public object Owner { get; private set; }
        public XPMemberInfo OwnerMember { get; private set; }

        public CriteriaOperator Criteria
        {
            get { return criteria; }
            set
            {
                criteria = value;
                Unload();
            }
        }

        // Narrows the objects in memory; before the first load it is sent with the criteria to the database instead.
        public CriteriaOperator Filter
        {
            get { return filter; }
            set
            {
                filter = value;
                view = null;
                if (filterInQuery) Unload();
            }
        }

        public SortingCollection Sorting
        {
            get { return sorting; }
            set
            {
                sorting = value ?? new SortingCollection();
                Unload();
            }
        }

        public int TopReturnedObjects { get; set; }
        public int SkipReturnedObjects { get; set; }
        public bool DeleteObjectOnRemove { get; set; }
        public bool IsLoaded
        {
            get { return isLoaded; }
        }

        internal void SetAssociation(PersistentBase owner, XPMemberInfo member)
        {
            Owner = owner;
            OwnerMember = member;
        }

        // A new owner has nothing stored, so its association list starts out loaded and empty.
        private bool OwnerIsNew
        {
            get
            {
                var owner = Owner as PersistentBase;
                return owner != null && owner.IsNew;
            }
        }

        private void Unload()
        {
            if (OwnerIsNew) return;
            isLoaded = false;
            view = null;
        }

        // Association lists: the objects whose reference points at the owner, stored or changed in the session.
        // Others: the criteria's objects from the database (with the session's unsaved ones for InTransaction).
        public void Load()
        {
            if (isLoaded) return;
            List<object> loaded;
            filterInQuery = false;
            if (OwnerIsNew)
            {
                loaded = objects;
            }
            else if (SourceCollection != null)
            {
                loaded = SourceCollection.Cast<object>().ToList();
            }
            else if (OwnerMember != null)
            {
                var reference = OwnerMember.GetAssociatedMember();
                if (reference == null) throw new NotSupportedException("Association '" + OwnerMember.AssociationName + "' has no reference member on " + ObjectClassInfo);
                var element = OwnerMember.CollectionElementType;
                loaded = Session.GetObjects(element, GroupOperator.Combine(GroupOperatorType.And, new BinaryOperator(reference.Name, Owner), criteria), sorting, 0, false, true).Cast<object>().ToList();
            }
            else
            {
                filterInQuery = !ReferenceEquals(filter, null) && SqlSelect.ValueCount(filter) < 1000;
                var where = GroupOperator.Combine(GroupOperatorType.And, criteria, filterInQuery ? filter : null);
                bool inTransaction = CriteriaEvaluationBehavior == PersistentCriteriaEvaluationBehavior.InTransaction;
                loaded = Session.GetObjects(ObjectClassInfo, where, sorting, TopReturnedObjects, false, inTransaction).Cast<object>().ToList();
            }
            // SkipReturnedObjects is applied here in memory, after a load that TopReturnedObjects
            // has already capped. For example, Top 10 with Skip 3 gives at most 7 objects. XPO
            // instead skips the first 3 in the query and then returns up to 10.
            if (SkipReturnedObjects > 0) loaded = loaded.Skip(SkipReturnedObjects).ToList();
            objects = loaded;
            view = null;
            isLoaded = true;
        }

        public void Reload()
        {
            isLoaded = false;
            objects = new List<object>();
            Load();
        }

        // Loads the collections and references the member paths name for every object.
        public void PreFetch(params string[] propertyPaths)
        {
            var items = Objects.ToList();
            foreach (var path in propertyPaths ?? new string[0])
            {
                IEnumerable<object> level = items;
                foreach (var name in path.Split('.'))
                {
                    var next = new List<object>();
                    foreach (var item in level.OfType<PersistentBase>())
                    {
                        var value = item.ClassInfo.GetMember(name).GetValue(item);
                        var collection = value as XPBaseCollection;
                        if (collection != null) next.AddRange(collection.Objects);
                        else if (value != null) next.Add(value);
                    }
                    level = next;
                }
            }
        }

        // The loaded objects, narrowed by Filter when it was not part of the query.
        protected List<object> Objects
        {
            get
            {
                Load();
                if (ReferenceEquals(filter, null) || filterInQuery) return objects;
                return view ?? (view = objects.Where(o => CriteriaEvaluator.Fit(filter, o)).ToList());
            }
        }

        public int Count
        {
            get { return Objects.Count; }
        }

        // Kept in step with the reference on the other end of the association (see Session.ObjectChanged).
        internal void AddLoaded(object theObject)
        {
            if (!objects.Contains(theObject)) objects.Add(theObject);
            view = null;
        }

        internal void RemoveLoaded(object theObject)
        {
            objects.Remove(theObject);
            view = null;
        }

        protected int BaseAdd(object newObject)
        {
            Load();
            if (!objects.Contains(newObject)) objects.Add(newObject);
            view = null;
            var reference = OwnerMember == null ? null : OwnerMember.GetAssociatedMember();
            if (reference != null && !ReferenceEquals(reference.GetValue(newObject), Owner)) reference.SetValue(newObject, Owner);
            return Objects.IndexOf(newObject);
        }

        protected bool BaseRemove(object theObject)
        {
            Load();
            if (!objects.Remove(theObject)) return false;
            view = null;
            if (DeleteObjectOnRemove)
            {
                ((XPBaseObject)theObject).Delete();
            }
            else
            {
                var reference = OwnerMember == null ? null : OwnerMember.GetAssociatedMember();
                if (reference != null && ReferenceEquals(reference.GetValue(theObject), Owner)) reference.SetValue(theObject, null);
            }
            return true;
        }

        object IList.this[int index]
        {
            get { return Objects[index]; }
            set { throw new NotSupportedException(); }
        }

        bool IList.IsReadOnly
        {
            get { return false; }
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        int IList.Add(object value)
        {
            return BaseAdd(value);
        }

        void IList.Clear()
        {
            foreach (var o in Objects.ToArray()) BaseRemove(o);
        }

        bool IList.Contains(object value)
        {
            return Objects.Contains(value);
        }

        int IList.IndexOf(object value)
        {
            return Objects.IndexOf(value);
        }

        void IList.Insert(int index, object value)
        {
            BaseAdd(value);
        }

        void IList.Remove(object value)
        {
            BaseRemove(value);
        }

        void IList.RemoveAt(int index)
        {
            BaseRemove(Objects[index]);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)Objects).CopyTo(array, index);
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return this; }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Objects.ToArray().GetEnumerator();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class XPCollection : XPBaseCollection
    {
        public XPCollection(Session session, XPClassInfo objectClassInfo)
            : this(session, objectClassInfo, null)
        {
        }

        public XPCollection(Session session, XPClassInfo objectClassInfo, CriteriaOperator criteria, params SortProperty[] sortProperties)
            : base(session, objectClassInfo, criteria, sortProperties)
        {
        }

        public object this[int index]
        {
            get { return Objects[index]; }
        }

        public int Add(object newObject)
        {
            return BaseAdd(newObject);
        }

        public void Remove(object theObject)
        {
            BaseRemove(theObject);
        }
    }

    public class XPCollection<T> : XPBaseCollection, IList<T>
    {
        public XPCollection(Session session)
            : this(session, null)
        {
        }

        public XPCollection(Session session, CriteriaOperator criteria, params SortProperty[] sortProperties)
            : base(session, ClassInfoOf(session), criteria, sortProperties)
        {
        }

        public XPCollection(PersistentCriteriaEvaluationBehavior criteriaEvaluationBehavior, Session session, CriteriaOperator criteria)
            : this(session, criteria)
        {
            CriteriaEvaluationBehavior = criteriaEvaluationBehavior;
        }

        // The objects of originalCollection that match filter.
        public XPCollection(XPCollection<T> originalCollection, CriteriaOperator filter)
            : this(originalCollection.Session, null)
        {
            SourceCollection = originalCollection;
            Filter = filter;
        }

        private static XPClassInfo ClassInfoOf(Session session)
        {
            return (session != null ? session.Dictionary : XpoDefault.Dictionary).GetClassInfo(typeof(T));
        }

        public T this[int index]
        {
            get { return (T)Objects[index]; }
            set { throw new NotSupportedException(); }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(T newObject)
        {
            BaseAdd(newObject);
        }

        public void AddRange(IEnumerable<T> newObjects)
        {
            foreach (var o in newObjects) BaseAdd(o);
        }

        public bool Remove(T theObject)
        {
            return BaseRemove(theObject);
        }

        public void Clear()
        {
            foreach (var o in Objects.ToArray()) BaseRemove(o);
        }

        public bool Contains(T theObject)
        {
            return Objects.Contains(theObject);
        }

        public int IndexOf(T theObject)
        {
            return Objects.IndexOf(theObject);
        }

        public void Insert(int index, T newObject)
        {
            BaseAdd(newObject);
        }

        public void RemoveAt(int index)
        {
            BaseRemove(Objects[index]);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            Objects.Cast<T>().ToList().CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Objects.Cast<T>().ToList().GetEnumerator();
        }
    }

    // A LINQ query over a persistent class. Running it loads the class's objects (in SQL narrowed by a Where/First/Count
    // predicate as far as it translates to criteria) and evaluates the whole query over them in memory.
    public class XPQuery<T> : IOrderedQueryable<T>, IXPQueryRoot
    {
        public XPQuery(Session session)
            : this(session, null)
        {
        }

        internal XPQuery(Session session, Expression expression)
        {
            Session = session;
            Expression = expression ?? Expression.Constant(this);
            Provider = new XPQueryProvider(session);
        }

        public Session Session { get; private set; }
        public Expression Expression { get; private set; }
        public IQueryProvider Provider { get; private set; }

        public Type ElementType
        {
            get { return typeof(T); }
        }

        /// <summary>
        /// XPO translates the whole LINQ expression, including ordering, paging and projection,
        /// into a query the database runs. In this stub, only a predicate applied directly to a
        /// query source reaches SQL, and OrderBy, Skip, Take and Select run in memory over every
        /// object loaded.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)Provider.Execute(Expression)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        IQueryable IXPQueryRoot.Load(CriteriaOperator criteria)
        {
            var classInfo = Session.GetClassInfo(typeof(T));
            return Session.GetObjects(classInfo, criteria, null, 0, false, false).Cast<T>().ToList().AsQueryable();
        }
    }

    internal interface IXPQueryRoot
    {
        Expression Expression { get; }
        IQueryable Load(CriteriaOperator criteria);
    }

    internal sealed class XPQueryProvider : IQueryProvider
    {
        private readonly Session session;

        public XPQueryProvider(Session session)
        {
            this.session = session;
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new XPQuery<TElement>(session, expression);
        }

        public IQueryable CreateQuery(Expression expression)
        {
            var elementType = expression.Type.GetInterfaces().Concat(new[] { expression.Type })
                .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
            var queryType = typeof(XPQuery<>).MakeGenericType(elementType);
            return (IQueryable)Activator.CreateInstance(queryType, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { session, expression }, null);
        }

        public TResult Execute<TResult>(Expression expression)
        {
            return (TResult)Execute(expression);
        }

        // The query with each XPQuery source replaced by its loaded objects, run by LINQ to objects.
        public object Execute(Expression expression)
        {
            var body = new SourceLoader().Visit(expression);
            var result = Expression.Lambda<Func<object>>(Expression.Convert(body, typeof(object))).Compile()();
            return result;
        }

        private sealed class SourceLoader : ExpressionVisitor
        {
            private static readonly HashSet<string> predicateMethods = new HashSet<string> { "Where", "First", "FirstOrDefault", "Single", "SingleOrDefault", "Count", "LongCount", "Any" };

            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                if (node.Method.DeclaringType == typeof(Queryable) && predicateMethods.Contains(node.Method.Name) && node.Arguments.Count == 2)
                {
                    var source = node.Arguments[0] as ConstantExpression;
                    var root = source == null ? null : source.Value as IXPQueryRoot;
                    var lambda = StripQuotes(node.Arguments[1]) as LambdaExpression;
                    if (root != null && root.Expression == source && lambda != null)
                        return node.Update(null, new[] { Loaded(root, LinqCriteria.Translate(lambda)), node.Arguments[1] });
                }
                return base.VisitMethodCall(node);
            }

            protected override Expression VisitConstant(ConstantExpression node)
            {
                var root = node.Value as IXPQueryRoot;
                if (root == null) return node;
                if (root.Expression != node) return Visit(root.Expression);
                return Loaded(root, null);
            }

            private static Expression Loaded(IXPQueryRoot root, CriteriaOperator criteria)
            {
                return Expression.Constant(root.Load(criteria), typeof(IQueryable<>).MakeGenericType(((IQueryable)root).ElementType));
            }

            private static Expression StripQuotes(Expression e)
            {
                while (e.NodeType == ExpressionType.Quote) e = ((UnaryExpression)e).Operand;
                return e;
            }
        }
    }

    // A LINQ predicate as criteria that selects at least the objects it selects (parts that do not translate are left
    // out of an And, and make an Or select all), so that loading with it and then running the predicate is exact.
    // Translated: ==, && , ||, bool members, and list.Contains(member), over persistent member paths and values that do
    // not depend on the lambda's parameter.
    internal static class LinqCriteria
    {
        public static CriteriaOperator Translate(LambdaExpression lambda)
        {
            if (lambda.Parameters.Count != 1) return null;
            var parameter = lambda.Parameters[0];
            if (!typeof(PersistentBase).IsAssignableFrom(parameter.Type)) return null;
            return Node(lambda.Body, parameter);
        }

        private static CriteriaOperator Node(Expression e, ParameterExpression p)
        {
            switch (e.NodeType)
            {
                case ExpressionType.AndAlso:
                    {
                        var b = (BinaryExpression)e;
                        return GroupOperator.Combine(GroupOperatorType.And, Node(b.Left, p), Node(b.Right, p));
                    }
                case ExpressionType.OrElse:
                    {
                        var b = (BinaryExpression)e;
                        var left = Node(b.Left, p);
                        var right = Node(b.Right, p);
                        return ReferenceEquals(left, null) || ReferenceEquals(right, null) ? null : GroupOperator.Combine(GroupOperatorType.Or, left, right);
                    }
                case ExpressionType.Equal:
                    {
                        var b = (BinaryExpression)e;
                        string path = Path(b.Left, p);
                        var other = b.Right;
                        if (path == null)
                        {
                            path = Path(b.Right, p);
                            other = b.Left;
                        }
                        object value;
                        return path != null && TryValue(other, p, out value) ? new BinaryOperator(path, value) : null;
                    }
                case ExpressionType.MemberAccess:
                    {
                        string path = e.Type == typeof(bool) ? Path(e, p) : null;
                        return path == null ? null : new BinaryOperator(path, true);
                    }
                case ExpressionType.Call:
                    {
                        var call = (MethodCallExpression)e;
                        if (call.Method.Name != "Contains") return null;
                        Expression list = call.Object, item = call.Arguments.Count == 1 ? call.Arguments[0] : null;
                        if (call.Object == null && call.Arguments.Count == 2)
                        {
                            list = call.Arguments[0];
                            item = call.Arguments[1];
                        }
                        string path = item == null ? null : Path(item, p);
                        object values;
                        if (path == null || list == null || list.Type == typeof(string) || !TryValue(list, p, out values) || !(values is IEnumerable)) return null;
                        var items = ((IEnumerable)values).Cast<object>().ToList();
                        return items.Count > 1000 ? null : new InOperator(path, items);
                    }
                default:
                    return null;
            }
        }

        // Persistent member path from the parameter (conversions stripped), or null.
        private static string Path(Expression e, ParameterExpression p)
        {
            while (e.NodeType == ExpressionType.Convert || e.NodeType == ExpressionType.ConvertChecked) e = ((UnaryExpression)e).Operand;
            var names = new List<string>();
            while (e is MemberExpression)
            {
                var member = (MemberExpression)e;
                names.Insert(0, member.Member.Name);
                e = member.Expression;
            }
            if (e != p || names.Count == 0) return null;
            var classInfo = XpoDefault.Dictionary.QueryClassInfo(p.Type);
            foreach (var name in names)
            {
                var info = classInfo == null ? null : classInfo.FindMember(name);
                if (info == null || !info.IsPersistent) return null;
                classInfo = info.ReferenceType;
            }
            return string.Join(".", names);
        }

        private static bool TryValue(Expression e, ParameterExpression p, out object value)
        {
            value = null;
            if (new ParameterFinder(p).Uses(e)) return false;
            try
            {
                value = Expression.Lambda<Func<object>>(Expression.Convert(e, typeof(object))).Compile()();
                return true;
            }
            catch (Exception)
            {
                // Left to the predicate itself, which runs over every loaded object.
                return false;
            }
        }

        private sealed class ParameterFinder : ExpressionVisitor
        {
            private readonly ParameterExpression parameter;
            private bool found;

            public ParameterFinder(ParameterExpression parameter)
            {
                this.parameter = parameter;
            }

            public bool Uses(Expression e)
            {
                Visit(e);
                return found;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                if (node == parameter) found = true;
                return node;
            }
        }
    }

    // Rows of already selected data under the persistent member names of a class.
    public class XPDataView
    {
        private readonly List<string> properties = new List<string>();
        private readonly List<object[]> rows = new List<object[]>();

        public XPDataView()
        {
        }

        public XPDataView(XPDictionary dictionary, XPClassInfo classInfo, SelectedData data)
        {
            Dictionary = dictionary;
            PopulateProperties(classInfo);
            LoadData(data);
        }

        public XPDictionary Dictionary { get; private set; }

        public IList<string> Properties
        {
            get { return properties; }
        }

        public IList<object[]> Rows
        {
            get { return rows; }
        }

        public int Count
        {
            get { return rows.Count; }
        }

        public void PopulateProperties(XPClassInfo classInfo)
        {
            properties.Clear();
            properties.AddRange(classInfo.PersistentProperties.Select(m => m.Name));
        }

        // The first result set; each row's values in the order of Properties.
        public void LoadData(SelectedData data)
        {
            rows.Clear();
            if (data == null || data.ResultSet.Length == 0) return;
            foreach (var row in data.ResultSet[0].Rows) rows.Add(row.Values);
        }
    }
}
