// Stand-in for DevExpress XPO sessions and data layers (DevExpress.Xpo: Session, UnitOfWork, ExplicitUnitOfWork,
// IDataLayer, SimpleDataLayer, XpoDefault) over System.Data.SqlClient and the XPO connection string: the public
// members of sessions and units of work; how objects are read and written is in Persistence.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public enum PersistentCriteriaEvaluationBehavior
    {
        BeforeTransaction,
        InTransaction
    }

    public interface IDataLayer : IDisposable
    {
        IDbConnection Connection { get; }
        XPDictionary Dictionary { get; }
        IDataStore ConnectionProvider { get; }
        AutoCreateOption AutoCreateOption { get; }
    }

    public class SimpleDataLayer : IDataLayer
    {
        private readonly IDisposable[] objectsToDispose;

        public static bool SuppressReentrancyAndThreadSafetyCheck { get; set; }

        public SimpleDataLayer(IDataStore provider)
            : this(null, provider)
        {
        }

        public SimpleDataLayer(XPDictionary dictionary, IDataStore provider)
            : this(dictionary, provider, new IDisposable[0])
        {
        }

        internal SimpleDataLayer(XPDictionary dictionary, IDataStore provider, IDisposable[] objectsToDisposeOnDisconnect)
        {
            if (provider == null) throw new ArgumentNullException("provider");
            Dictionary = dictionary ?? XpoDefault.Dictionary;
            ConnectionProvider = provider;
            objectsToDispose = objectsToDisposeOnDisconnect ?? new IDisposable[0];
        }

        public XPDictionary Dictionary { get; private set; }
        public IDataStore ConnectionProvider { get; private set; }

        public AutoCreateOption AutoCreateOption
        {
            get { return ConnectionProvider.AutoCreateOption; }
        }

        public IDbConnection Connection
        {
            get
            {
                var sql = ConnectionProvider as ConnectionProviderSql;
                return sql == null ? null : sql.Connection;
            }
        }

        public void Dispose()
        {
            foreach (var d in objectsToDispose) d.Dispose();
        }
    }

    public static class XpoDefault
    {
        private static readonly object sync = new object();
        private static Session session;

        public static XPDictionary Dictionary { get; } = new ReflectionDictionary();

        public static IDataLayer DataLayer { get; set; }

        // Made on first use over the current DataLayer.
        public static Session Session
        {
            get
            {
                lock (sync)
                {
                    if (session == null) session = new Session();
                    return session;
                }
            }
            set
            {
                lock (sync) session = value;
            }
        }

        public static IDataLayer GetDataLayer(string connectionString, AutoCreateOption autoCreateOption)
        {
            IDisposable[] toDispose;
            var provider = GetConnectionProvider(connectionString, autoCreateOption, out toDispose);
            return new SimpleDataLayer(Dictionary, provider, toDispose);
        }

        public static IDataLayer GetDataLayer(IDbConnection connection, AutoCreateOption autoCreateOption)
        {
            return new SimpleDataLayer(Dictionary, GetConnectionProvider(connection, autoCreateOption));
        }

        public static IDataStore GetConnectionProvider(string connectionString, AutoCreateOption autoCreateOption)
        {
            IDisposable[] toDispose;
            return GetConnectionProvider(connectionString, autoCreateOption, out toDispose);
        }

        // The connection string is an ADO.NET SQL Server string with an optional XpoProvider=MSSqlServer entry.
        public static IDataStore GetConnectionProvider(string connectionString, AutoCreateOption autoCreateOption, out IDisposable[] objectsToDisposeOnDisconnect)
        {
            if (connectionString == null) throw new ArgumentNullException("connectionString");
            var parts = new List<string>();
            foreach (var part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && part.Substring(0, eq).Trim().Equals("XpoProvider", StringComparison.OrdinalIgnoreCase))
                {
                    var name = part.Substring(eq + 1).Trim();
                    if (!name.Equals("MSSqlServer", StringComparison.OrdinalIgnoreCase)) throw new NotSupportedException("XpoProvider '" + name + "' is not supported");
                    continue;
                }
                if (part.Trim().Length > 0) parts.Add(part);
            }
            var provider = new MSSqlConnectionProvider(string.Join(";", parts), autoCreateOption);
            objectsToDisposeOnDisconnect = new IDisposable[] { provider };
            return provider;
        }

        public static IDataStore GetConnectionProvider(IDbConnection connection, AutoCreateOption autoCreateOption)
        {
            return new MSSqlConnectionProvider(connection, autoCreateOption);
        }
    }

    public partial class Session : IDisposable
    {
        private readonly IDataLayer dataLayer;
        private bool inTransaction;
        private ConnectionProviderSql.Transaction explicitTransaction;

        public Session()
        {
        }

        public Session(IDataLayer layer)
        {
            dataLayer = layer;
        }

        public static Session DefaultSession
        {
            get { return XpoDefault.Session; }
        }

        // A session made without a layer uses XpoDefault.DataLayer as it is at the time of use.
        public IDataLayer DataLayer
        {
            get { return dataLayer ?? XpoDefault.DataLayer; }
        }

        public XPDictionary Dictionary
        {
            get
            {
                var layer = DataLayer;
                return layer != null ? layer.Dictionary : XpoDefault.Dictionary;
            }
        }

        public IDbConnection Connection
        {
            get
            {
                var layer = DataLayer;
                return layer == null ? null : layer.Connection;
            }
        }

        // The ADO.NET connection string (without the XpoProvider entry).
        public string ConnectionString
        {
            get
            {
                var layer = DataLayer;
                var sql = layer == null ? null : layer.ConnectionProvider as ConnectionProviderSql;
                if (sql != null) return sql.ConnectionString;
                var connection = Connection;
                return connection == null ? null : connection.ConnectionString;
            }
        }

        // Set while objects are being made from stored rows (they are not new and get no AfterConstruction).
        public bool IsObjectsLoading
        {
            get { return loadingDepth > 0; }
        }

        public bool IsDisposed { get; private set; }

        public XPClassInfo GetClassInfo(Type classType)
        {
            return Dictionary.GetClassInfo(classType);
        }

        public XPClassInfo GetClassInfo(object theObject)
        {
            return Dictionary.GetClassInfo(theObject);
        }

        public XPClassInfo GetClassInfo(string assemblyName, string className)
        {
            return Dictionary.GetClassInfo(assemblyName, className);
        }

        public T FindObject<T>(CriteriaOperator criteria)
        {
            return FindObject<T>(criteria, false);
        }

        public T FindObject<T>(CriteriaOperator criteria, bool selectDeleted)
        {
            return (T)(object)GetObjects(GetClassInfo(typeof(T)), criteria, null, 1, selectDeleted, false).FirstOrDefault();
        }

        // InTransaction also finds this session's objects not yet saved, and not those it deleted.
        public T FindObject<T>(PersistentCriteriaEvaluationBehavior criteriaEvaluationBehavior, CriteriaOperator criteria)
        {
            bool inTx = criteriaEvaluationBehavior == PersistentCriteriaEvaluationBehavior.InTransaction;
            return (T)(object)GetObjects(GetClassInfo(typeof(T)), criteria, null, 1, false, inTx).FirstOrDefault();
        }

        public T GetObjectByKey<T>(object id)
        {
            return (T)(object)GetObjectByKey(GetClassInfo(typeof(T)), id, false);
        }

        public XPQuery<T> Query<T>()
        {
            return new XPQuery<T>(this);
        }

        public void Save(object theObject)
        {
            var obj = Own(theObject);
            if (obj.IsDeleted) return;
            if (!Immediate)
            {
                if (obj.IsNew) newObjects.Add(obj);
                else changedObjects.Add(obj);
                return;
            }
            // Written at once, with the new objects already listed in its loaded association collections.
            var toSave = new List<PersistentBase> { obj };
            foreach (var collection in obj.LoadedCollections()) toSave.AddRange(collection.Cast<PersistentBase>().Where(o => o.IsNew));
            Write(toSave, new PersistentBase[0]);
        }

        private PersistentBase Own(object theObject)
        {
            var obj = theObject as PersistentBase;
            if (obj == null) throw new ArgumentException("Not a persistent object: " + theObject);
            if (obj.Session != this) throw new InvalidOperationException("The object " + obj.ClassInfo.FullName + " belongs to another session");
            return obj;
        }

        // Deferred deletion sets GCRecord; other classes lose their rows. Aggregated associations go with the object.
        public void Delete(object theObject)
        {
            var obj = Own(theObject);
            var marked = new List<PersistentBase>();
            var touched = new List<PersistentBase>();
            MarkDeleted(obj, marked, touched);
            foreach (var o in marked)
            {
                newObjects.Remove(o);
                changedObjects.Remove(o);
                if (!o.IsNew) deletedObjects.Add(o);
            }
            if (Immediate) WritePendingOf(touched, marked);
        }

        private void WritePendingOf(List<PersistentBase> toSave, List<PersistentBase> toDelete)
        {
            Write(toSave, toDelete);
            foreach (var o in toDelete) deletedObjects.Remove(o);
        }

        public void Delete(ICollection objects)
        {
            foreach (var o in objects.Cast<object>().ToList()) Delete(o);
        }

        // Changes wait for CommitTransaction (a unit of work is always in one). ExplicitUnitOfWork opens a database
        // transaction here that lasts until commit or rollback.
        public void BeginTransaction()
        {
            inTransaction = true;
            if (this is ExplicitUnitOfWork) EnsureExplicitTransaction();
        }

        internal void EnsureExplicitTransaction()
        {
            if (explicitTransaction == null || explicitTransaction.Done) explicitTransaction = Provider.Begin(true);
        }

        public void CommitTransaction()
        {
            WritePending();
            if (explicitTransaction != null) Provider.End(explicitTransaction, true);
            explicitTransaction = null;
            inTransaction = false;
        }

        // Discards the changes not yet written; with ExplicitUnitOfWork also what FlushChanges and raw SQL wrote since
        // its transaction began.
        public void RollbackTransaction()
        {
            bool wasExplicit = explicitTransaction != null;
            if (wasExplicit) Provider.End(explicitTransaction, false);
            explicitTransaction = null;
            DiscardPending(wasExplicit);
            inTransaction = false;
        }

        // Writes the changes made so far; they stay undone by a rollback only in an ExplicitUnitOfWork.
        public void FlushChanges()
        {
            if (this is ExplicitUnitOfWork) EnsureExplicitTransaction();
            WritePending();
        }

        // Removes for good the rows that deferred deletion marked, of the classes this session's dictionary knows.
        public void PurgeDeletedObjects()
        {
            var roots = Dictionary.Classes.Where(c => c.IsPersistent && (c.ClassType == null || typeof(PersistentBase).IsAssignableFrom(c.ClassType)) && c.Mapping.Root == c && c.Mapping.HasGCRecord).ToList();
            Provider.Run((c, t) =>
            {
                foreach (var root in roots)
                {
                    var mapping = root.Mapping;
                    var marked = "select " + DbValues.Quote(mapping.KeyColumn) + " from " + DbValues.Quote(mapping.Table) + " where " + DbValues.Quote(ClassMapping.GCRecordColumn) + " is not null";
                    foreach (var derived in Dictionary.Classes.Where(d => d != root && d.IsPersistent && d.IsAssignableTo(root)))
                        ConnectionProviderSql.Execute(c, t, "delete from " + DbValues.Quote(derived.Mapping.Table) + " where " + DbValues.Quote(mapping.KeyColumn) + " in (" + marked + ")", null);
                    ConnectionProviderSql.Execute(c, t, "delete from " + DbValues.Quote(mapping.Table) + " where " + DbValues.Quote(ClassMapping.GCRecordColumn) + " is not null", null);
                }
                return 0;
            });
        }

        // XPObjectType rows for the persistent classes of inheritance hierarchies, in every loaded assembly that uses XPO.
        public void CreateObjectTypeRecords(bool createOnlyIfNotExists)
        {
            var xpo = typeof(PersistentBase).Assembly.GetName().Name;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => a == typeof(PersistentBase).Assembly || a.GetReferencedAssemblies().Any(r => r.Name == xpo)))
                foreach (var type in ClassMapping.LoadableTypes(assembly).Where(t => ClassMapping.IsSubclass(t, typeof(PersistentBase))))
                {
                    var info = GetClassInfo(type);
                    if (info.IsPersistent && info.Mapping.HasObjectType) Provider.ObjectTypeOf(info, true);
                }
        }

        // ---- SQL as the code writes it, sent as it is; (sql, names, values) binds the values as parameters ----

        private static List<KeyValuePair<string, object>> Parameters(string[] names, object[] values)
        {
            if (names == null || values == null) return null;
            return names.Select((n, i) => new KeyValuePair<string, object>(n, i < values.Length ? DbValues.ToDb(values[i]) : null)).ToList();
        }

        public SelectedData ExecuteQuery(string sql)
        {
            return ExecuteQuery(sql, null, null);
        }

        public SelectedData ExecuteQuery(string sql, string[] parameterNames, object[] parameterValues)
        {
            var tables = Provider.Read(sql, Parameters(parameterNames, parameterValues));
            return new SelectedData(tables.Select(t => new SelectStatementResult(t.Rows)).ToArray());
        }

        public object ExecuteScalar(string sql)
        {
            return ExecuteScalar(sql, null, null);
        }

        // The first value of the first row of the first result set, or null.
        public object ExecuteScalar(string sql, string[] parameterNames, object[] parameterValues)
        {
            var first = Provider.Read(sql, Parameters(parameterNames, parameterValues)).FirstOrDefault();
            return first == null || first.Rows.Count == 0 ? null : first.Rows[0][0];
        }

        public int ExecuteNonQuery(string sql)
        {
            return ExecuteNonQuery(sql, null, null);
        }

        public int ExecuteNonQuery(string sql, string[] parameterNames, object[] parameterValues)
        {
            if (this is ExplicitUnitOfWork) EnsureExplicitTransaction();
            return Provider.Run((c, t) => ConnectionProviderSql.Execute(c, t, sql, Parameters(parameterNames, parameterValues)));
        }

        // exec [name] @p0, @p1, ...: the values in the procedure's parameter order.
        public SelectedData ExecuteSproc(string sprocName, params OperandValue[] parameters)
        {
            return new SelectedData(Sproc(sprocName, parameters).Select(t => new SelectStatementResult(t.Rows)).ToArray());
        }

        private List<ResultTable> Sproc(string sprocName, OperandValue[] parameters)
        {
            if (this is ExplicitUnitOfWork) EnsureExplicitTransaction();
            var values = (parameters ?? new OperandValue[0]).Select((p, i) => new KeyValuePair<string, object>("@p" + i, DbValues.ToDb(ReferenceEquals(p, null) ? null : p.Value))).ToList();
            var name = sprocName.IndexOf('[') >= 0 || sprocName.IndexOf('.') >= 0 ? sprocName : DbValues.Quote(sprocName);
            return Provider.Read("exec " + name + (values.Count == 0 ? string.Empty : " " + string.Join(", ", values.Select(v => v.Key))), values);
        }

        public ICollection<T> GetObjectsFromSproc<T>(string sprocName, params OperandValue[] parameters)
        {
            return GetObjectsFromSproc<T>(null, sprocName, parameters);
        }

        // Members filled from the first result set by column position (members) or else by column name.
        public ICollection<T> GetObjectsFromSproc<T>(LoadDataMemberOrderItem[] members, string sprocName, params OperandValue[] parameters)
        {
            var first = Sproc(sprocName, parameters).FirstOrDefault();
            return first == null ? new List<T>() : FromResult<T>(first, members);
        }

        public ICollection<T> GetObjectsFromQuery<T>(string sql)
        {
            var first = Provider.Read(sql, null).FirstOrDefault();
            return first == null ? new List<T>() : FromResult<T>(first, null);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // An ExplicitUnitOfWork disposed while its transaction is open rolls it back.
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed) return;
            IsDisposed = true;
            if (explicitTransaction != null && !explicitTransaction.Done) Provider.End(explicitTransaction, false);
            explicitTransaction = null;
        }
    }

    // Changes (new objects, changed properties, Save, Delete) are kept until CommitChanges writes them in one
    // database transaction.
    public class UnitOfWork : Session
    {
        public UnitOfWork()
        {
        }

        public UnitOfWork(IDataLayer layer)
            : base(layer)
        {
        }

        public void CommitChanges()
        {
            CommitTransaction();
        }
    }

    // Holds a database transaction from BeginTransaction (or the first flush or raw write) until CommitChanges or
    // RollbackTransaction, so flushed changes and raw SQL are undone by a rollback.
    public class ExplicitUnitOfWork : UnitOfWork
    {
        public ExplicitUnitOfWork()
        {
        }

        public ExplicitUnitOfWork(IDataLayer layer)
            : base(layer)
        {
        }
    }
}
