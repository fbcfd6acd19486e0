// Stand-in for DevExpress XPO persistent base classes (DevExpress.Xpo: PersistentBase, XPBaseObject, XPLiteObject,
// XPCustomObject, XPObject): object state (property values, change notification to the session, member access by
// name, association collections). Saving and deleting go through Session.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    /// <summary>
    /// Keeps the state of persistent objects. Property values set through SetPropertyValue report a
    /// change only when the value differs, and then tell the owning session and raise Changed and
    /// PropertyChanged, unless that session is loading objects. Values set by name live in a
    /// per-object dictionary, and each member's association collection is made once and cached. The
    /// constructor fixes whether an object is new from the session's loading flag, and only new
    /// objects are tracked by their session, if any, and get AfterConstruction. The derived classes
    /// pass their constructors through, hand Save and Delete to the session, and XPObject adds an
    /// integer key.
    /// </summary>
    public delegate void ObjectChangeEventHandler(object sender, ObjectChangeEventArgs e);

    public class ObjectChangeEventArgs : EventArgs
    {
        public ObjectChangeEventArgs(string propertyName, object oldValue, object newValue)
        {
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public string PropertyName { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    [NonPersistent]
    public abstract class PersistentBase : INotifyPropertyChanged
    {
        private readonly XPClassInfo classInfo;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly Dictionary<string, XPBaseCollection> collections = new Dictionary<string, XPBaseCollection>();

        protected PersistentBase()
            : this(Session.DefaultSession)
        {
        }

        protected PersistentBase(Session session)
            : this(session, null)
        {
        }

        // AfterConstruction runs for objects made by code, not for objects the session materializes from rows.
        protected PersistentBase(Session session, XPClassInfo classInfo)
        {
            Session = session;
            this.classInfo = classInfo;
            IsNew = session == null || !session.IsObjectsLoading;
            if (!IsNew) return;
            if (session != null) session.TrackNew(this);
            AfterConstruction();
        }

        public Session Session { get; private set; }

        public XPClassInfo ClassInfo
        {
            get
            {
                if (classInfo != null) return classInfo;
                return Session != null ? Session.GetClassInfo(GetType()) : XpoDefault.Dictionary.GetClassInfo(GetType());
            }
        }

        // Not yet stored: made by code and not saved since.
        public bool IsNew { get; internal set; }

        public bool IsDeleted { get; internal set; }

        public bool IsInvalidated { get; internal set; }

        // OptimisticLockField as last read or written.
        internal int? LockValue { get; set; }

        // A property changed since the object was last read or written.
        internal bool IsChanged { get; set; }

        public bool IsLoading
        {
            get { return Session != null && Session.IsObjectsLoading; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event ObjectChangeEventHandler Changed;

        public virtual void AfterConstruction()
        {
        }

        protected internal virtual void OnLoaded()
        {
        }

        protected virtual void OnSaving()
        {
        }

        protected virtual void OnDeleting()
        {
        }

        // Stores newValue into the field; raises the change events when the value differs. Returns whether it changed.
        protected bool SetPropertyValue<T>(string propertyName, ref T propertyValueHolder, T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(propertyValueHolder, newValue)) return false;
            T oldValue = propertyValueHolder;
            propertyValueHolder = newValue;
            OnChanged(propertyName, oldValue, newValue);
            return true;
        }

        protected virtual void OnChanged(string propertyName, object oldValue, object newValue)
        {
            if (IsLoading) return;
            if (Session != null) Session.ObjectChanged(this, propertyName, oldValue, newValue);
            var changed = Changed;
            if (changed != null) changed(this, new ObjectChangeEventArgs(propertyName, oldValue, newValue));
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null) propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChangedEvent(string propertyName)
        {
            OnChanged(propertyName, null, null);
        }

        // The by-name form keeps the value in the object itself (members made with CreateMember live there too).
        public bool SetPropertyValue(string propertyName, object newValue)
        {
            object oldValue;
            values.TryGetValue(propertyName, out oldValue);
            if (Equals(oldValue, newValue)) return false;
            values[propertyName] = newValue;
            OnChanged(propertyName, oldValue, newValue);
            return true;
        }

        public object GetMemberValue(string propertyName)
        {
            return ClassInfo.GetMember(propertyName).GetValue(this);
        }

        public void SetMemberValue(string propertyName, object newValue)
        {
            ClassInfo.GetMember(propertyName).SetValue(this, newValue);
        }

        internal object GetDynamicValue(XPMemberInfo member)
        {
            if (member.IsCollection) return GetAssociationCollection(member, () => new XPCollection(Session, member.CollectionElementType));
            object value;
            return values.TryGetValue(member.Name, out value) ? value : null;
        }

        internal void SetDynamicValue(XPMemberInfo member, object newValue)
        {
            if (member.IsCollection) throw new InvalidOperationException("Collection member '" + member.Name + "' cannot be set");
            SetPropertyValue(member.Name, newValue);
        }

        protected XPCollection<T> GetCollection<T>(string propertyName)
        {
            var member = ClassInfo.GetMember(propertyName);
            return (XPCollection<T>)GetAssociationCollection(member, () => new XPCollection<T>(Session));
        }

        // The association collection of the member when it has been made and loaded.
        internal XPBaseCollection LoadedCollection(XPMemberInfo member)
        {
            XPBaseCollection collection;
            return collections.TryGetValue(member.Name, out collection) && collection.IsLoaded ? collection : null;
        }

        internal IEnumerable<XPBaseCollection> LoadedCollections()
        {
            return collections.Values.Where(c => c.IsLoaded).ToList();
        }

        private XPBaseCollection GetAssociationCollection(XPMemberInfo member, Func<XPBaseCollection> create)
        {
            XPBaseCollection collection;
            if (!collections.TryGetValue(member.Name, out collection))
            {
                collection = create();
                collection.SetAssociation(this, member);
                collections.Add(member.Name, collection);
            }
            return collection;
        }
    }

    [NonPersistent]
    public abstract class XPBaseObject : PersistentBase
    {
        protected XPBaseObject()
        {
        }

        protected XPBaseObject(Session session)
            : base(session)
        {
        }

        protected XPBaseObject(Session session, XPClassInfo classInfo)
            : base(session, classInfo)
        {
        }

        public virtual void Save()
        {
            Session.Save(this);
        }

        public virtual void Delete()
        {
            Session.Delete(this);
        }
    }

    [NonPersistent]
    public abstract class XPLiteObject : XPBaseObject
    {
        protected XPLiteObject()
        {
        }

        protected XPLiteObject(Session session)
            : base(session)
        {
        }

        protected XPLiteObject(Session session, XPClassInfo classInfo)
            : base(session, classInfo)
        {
        }
    }

    [NonPersistent, DeferredDeletion(true)]
    public abstract class XPCustomObject : XPBaseObject
    {
        protected XPCustomObject()
        {
        }

        protected XPCustomObject(Session session)
            : base(session)
        {
        }

        protected XPCustomObject(Session session, XPClassInfo classInfo)
            : base(session, classInfo)
        {
        }
    }

    [NonPersistent]
    public abstract class XPObject : XPCustomObject
    {
        private int oid;

        protected XPObject()
        {
        }

        protected XPObject(Session session)
            : base(session)
        {
        }

        protected XPObject(Session session, XPClassInfo classInfo)
            : base(session, classInfo)
        {
        }

        // Generated by the database on first save (column OID, an int identity).
        [Key(true), Persistent("OID")]
        public int Oid
        {
            get { return oid; }
            set { SetPropertyValue("Oid", ref oid, value); }
        }
    }
}
