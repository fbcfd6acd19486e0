// Stand-in for DevExpress XPO sessions and data layers (DevExpress.Xpo: Session, UnitOfWork, ExplicitUnitOfWork,
// IDataLayer, SimpleDataLayer, XpoDefault): connecting is real (System.Data.SqlClient over the XPO connection string);
// reading and writing rows throws NotImplementedException until the persistence work is done.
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
    internal static class Pending
    {
        public static NotImplementedException Persistence()
        {
            return new NotImplementedException("XPO persistence: issue 'XPO persistence over the SQL Server stand-in'");
        }
    }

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

    public class Session : IDisposable
    {
        private readonly IDataLayer dataLayer;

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
        public bool IsObjectsLoading { get; internal set; }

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
            throw Pending.Persistence();
        }

        public T FindObject<T>(CriteriaOperator criteria, bool selectDeleted)
        {
            throw Pending.Persistence();
        }

        public T FindObject<T>(PersistentCriteriaEvaluationBehavior criteriaEvaluationBehavior, CriteriaOperator criteria)
        {
            throw Pending.Persistence();
        }

        public T GetObjectByKey<T>(object id)
        {
            throw Pending.Persistence();
        }

        public XPQuery<T> Query<T>()
        {
            return new XPQuery<T>(this);
        }

        public void Save(object theObject)
        {
            throw Pending.Persistence();
        }

        public void Delete(object theObject)
        {
            throw Pending.Persistence();
        }

        public void Delete(ICollection objects)
        {
            throw Pending.Persistence();
        }

        public void BeginTransaction()
        {
            throw Pending.Persistence();
        }

        public void CommitTransaction()
        {
            throw Pending.Persistence();
        }

        public void RollbackTransaction()
        {
            throw Pending.Persistence();
        }

        public void FlushChanges()
        {
            throw Pending.Persistence();
        }

        public void PurgeDeletedObjects()
        {
            throw Pending.Persistence();
        }

        public void CreateObjectTypeRecords(bool createOnlyIfNotExists)
        {
            throw Pending.Persistence();
        }

        public SelectedData ExecuteQuery(string sql)
        {
            throw Pending.Persistence();
        }

        public SelectedData ExecuteQuery(string sql, string[] parameterNames, object[] parameterValues)
        {
            throw Pending.Persistence();
        }

        public object ExecuteScalar(string sql)
        {
            throw Pending.Persistence();
        }

        public object ExecuteScalar(string sql, string[] parameterNames, object[] parameterValues)
        {
            throw Pending.Persistence();
        }

        public int ExecuteNonQuery(string sql)
        {
            throw Pending.Persistence();
        }

        public int ExecuteNonQuery(string sql, string[] parameterNames, object[] parameterValues)
        {
            throw Pending.Persistence();
        }

        public SelectedData ExecuteSproc(string sprocName, params OperandValue[] parameters)
        {
            throw Pending.Persistence();
        }

        public ICollection<T> GetObjectsFromSproc<T>(string sprocName, params OperandValue[] parameters)
        {
            throw Pending.Persistence();
        }

        public ICollection<T> GetObjectsFromSproc<T>(LoadDataMemberOrderItem[] members, string sprocName, params OperandValue[] parameters)
        {
            throw Pending.Persistence();
        }

        public ICollection<T> GetObjectsFromQuery<T>(string sql)
        {
            throw Pending.Persistence();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
        }
    }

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
            throw Pending.Persistence();
        }

    }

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
