// Stand-in for DevExpress XPO collections and queries (DevExpress.Xpo: XPBaseCollection, XPCollection, XPCollection<T>,
// XPQuery<T>, SortProperty, SortingCollection, XPDataView, LoadDataMemberOrderItem). A collection of a new object's
// association starts empty and keeps what code adds; loading stored rows and running queries is later work.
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
        private readonly List<object> objects = new List<object>();
        private CriteriaOperator criteria;
        private CriteriaOperator filter;
        private SortingCollection sorting;
        private bool isLoaded;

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

        public CriteriaOperator Filter
        {
            get { return filter; }
            set
            {
                filter = value;
                Unload();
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
            if (!OwnerIsNew) isLoaded = false;
        }

        public void Load()
        {
            if (isLoaded) return;
            if (OwnerIsNew && objects.Count == 0)
            {
                isLoaded = true;
                return;
            }
            throw Pending.Persistence();
        }

        public void Reload()
        {
            isLoaded = false;
            objects.Clear();
            Load();
        }

        public void PreFetch(params string[] propertyPaths)
        {
            throw Pending.Persistence();
        }

        // Objects added in memory to a new object's association are listed as they are; narrowing them by Filter or
        // Criteria needs criteria evaluation in memory, which is part of the later work.
        protected List<object> Objects
        {
            get
            {
                Load();
                if (objects.Count > 0 && (!ReferenceEquals(filter, null) || !ReferenceEquals(criteria, null))) throw Pending.Persistence();
                return objects;
            }
        }

        public int Count
        {
            get { return Objects.Count; }
        }

        protected int BaseAdd(object newObject)
        {
            var list = Objects;
            if (list.Contains(newObject)) return list.IndexOf(newObject);
            list.Add(newObject);
            var reference = OwnerMember == null ? null : OwnerMember.GetAssociatedMember();
            if (reference != null && !ReferenceEquals(reference.GetValue(newObject), Owner)) reference.SetValue(newObject, Owner);
            return list.Count - 1;
        }

        protected bool BaseRemove(object theObject)
        {
            var list = Objects;
            if (!list.Remove(theObject)) return false;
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
            get { return objects; }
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

    // Builds the query expression as code composes it; running it is part of the later work.
    public class XPQuery<T> : IOrderedQueryable<T>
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

        public IEnumerator<T> GetEnumerator()
        {
            throw Pending.Persistence();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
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
            throw Pending.Persistence();
        }

        public object Execute(Expression expression)
        {
            throw Pending.Persistence();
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
