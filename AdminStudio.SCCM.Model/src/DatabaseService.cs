/*
 * Wraps XPO data access for one connection. Callers either query through a session kept per
 * thread, or pass a function that gets a fresh UnitOfWork; the transactional variants commit or
 * roll back depending on the value the function returns. Data layers are shared across instances
 * in a static dictionary keyed by connection info. GetConnectionDetails creates them lazily, and
 * each read of DataLayer or Session stamps a last-hit time. A static task wakes every 30 minutes
 * and closes connections not hit since it last started waiting; GetConnectionDetails reopens a
 * closed shared connection when it is next fetched, and RefreshDataLayers discards one so the next
 * fetch builds a new layer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AdminStudio.Logger;
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;

namespace AdminStudio.SCCM.Model
{
    public class DatabaseService : IDisposable
    {
        /// <summary>
        /// Signature of AfterConnect handlers, which receive the connection info whose shared data
        /// layer was just created.
        /// </summary>
        public delegate void AfterNewConnectionEventHandler(Object sender, IFNConnectionInfo e);

        /// <summary>
        /// Pairs a data layer with the time it was last used. Both properties have private setters,
        /// so refreshing the time means building a new instance from an old one.
        /// </summary>
        protected class ConnectionDetails
        {
            public ConnectionDetails(IDataLayer dataLayer)
            {
                LastHit = DateTime.Now;
                DataLayer = dataLayer;
            }

            /// <summary>
            /// Keeps the same data layer and stamps LastHit with the current time. UpdateLastHit
            /// uses this to renew an entry's age without reconnecting.
            /// </summary>
            public ConnectionDetails(ConnectionDetails other)
            {
                DataLayer = other.DataLayer;
                LastHit = DateTime.Now;
            }

            private ConnectionDetails()
            {
            }

            public DateTime LastHit { get; private set; }

            public IDataLayer DataLayer { get; private set; }
        }

        /// <summary>
        /// Per-instance cache of the layer taken from GetConnectionDetails on first use. After that
        /// first use, this instance never consults the shared dictionary again for the layer.
        /// </summary>
        private IDataLayer _dataLayer;

        /// <summary>
        /// Shared by every instance and by the aging task, with one entry per connection info.
        /// Whether two services share a layer therefore depends on how IFNConnectionInfo instances
        /// compare as keys.
        /// </summary>
        private static readonly ConcurrentDictionary<IFNConnectionInfo, ConnectionDetails> _connectedDataLayers =
            new ConcurrentDictionary<IFNConnectionInfo, ConnectionDetails>();

        private static readonly Task _agingTask;

        /// <summary>
        /// Serves both as the idle limit and as the interval between passes of the aging loop.
        /// </summary>
        private const int _agingPeriod = 30 /* minutes */;

        public IFNConnectionInfo ConnectionInfo { get; protected set; }

        /// <summary>
        /// The layer is fetched once per instance. Every later read still refreshes the shared
        /// last-hit stamp, so the aging task does not close a connection that is in use.
        /// </summary>
        protected IDataLayer DataLayer
        {
            get
            {
                if (_dataLayer == null)
                {
                    _dataLayer = GetConnectionDetails(ConnectionInfo).DataLayer;
                }
                UpdateLastHit(ConnectionInfo);
                return _dataLayer;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes every per-thread session this instance created. Shared data layers stay alive
        /// for other instances. The finalizer passes false and skips this work.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing) return;
            lock (_sessionThreadDictionary)
            {
                foreach (var sessionPair in _sessionThreadDictionary) sessionPair.Value.Dispose();
            }
        }

        ~DatabaseService()
        {
            Dispose(false);
        }

        /// <summary>
        /// Subclasses override this to let XPO create the schema. Any value other than
        /// SchemaAlreadyExists makes GetConnectionDetails build a private, unshared data layer.
        /// </summary>
        protected virtual AutoCreateOption GetConnectionOption()
        {
            return AutoCreateOption.SchemaAlreadyExists;
        }

        /// <summary>
        ///   one database session per thread, since all databases are connected to via the same data layer we only need one Connection
        /// </summary>
        private readonly Dictionary<Thread, Session> _sessionThreadDictionary = new Dictionary<Thread, Session>();

        public DatabaseService(IFNConnectionInfo connectionInfo)
        {
            ConnectionInfo = connectionInfo;
        }

        /// <summary>
        ///   constructor to create a service from a plain connection string
        /// </summary>
        /// <param name="rawConnectionString">
        ///  <code>
        ///   Server=.\SQLEXPRESS;Database=AdminStudio;User ID=myuserid;Password=myuserpwd;
        ///  </code>
        ///  </param>
        public DatabaseService(string rawConnectionString)
            : this(new FNConnectionInfo(rawConnectionString))
        {
        }

        /// <summary>
        ///   private contsructor for allowing clean architecture
        /// </summary>
        private DatabaseService()
        {
        }

        /// <summary>
        /// BeforeTransaction matches only what is already stored, ignoring uncommitted changes in
        /// the thread's session. InTransaction also takes those changes into account.
        /// </summary>
        public T FindObject<T>(CriteriaOperator filter, bool loadInTransaction = false)
        {
            var behavior = loadInTransaction
                ? PersistentCriteriaEvaluationBehavior.InTransaction
                : PersistentCriteriaEvaluationBehavior.BeforeTransaction;
            return Session.FindObject<T>(behavior, filter);
        }

        /// <summary>
        /// The collection is bound to the calling thread's session, so it should be enumerated on
        /// that thread.
        /// </summary>
        public XPCollection<T> FindObjects<T>(CriteriaOperator filter, bool loadInTransaction = false)
        {
            return new XPCollection<T>(
                loadInTransaction
                    ? PersistentCriteriaEvaluationBehavior.InTransaction
                    : PersistentCriteriaEvaluationBehavior.BeforeTransaction,
                Session,
                filter);
        }

        public T GetObjectByKey<T>(object key)
        {
            return Session.GetObjectByKey<T>(key);
        }

        /// <summary>
        /// T must have a public constructor that takes a Session, or Activator throws. The object
        /// lives in the thread's session, not in a unit of work.
        /// </summary>
        public T CreateObject<T>() where T : XPBaseObject
        {
            return (T)Activator.CreateInstance(typeof(T), Session);
        }

        public IEnumerable<T> GetObjectsFromSproc<T>(string storedProcedure, params OperandValue[] args)
        {
            return Session.GetObjectsFromSproc<T>(storedProcedure, args);
        }

        /// <summary>
        /// Returns an ExplicitUnitOfWork whose transaction has already begun. The nested variants
        /// use this instead of BeginTransaction.
        /// </summary>
        private static ExplicitUnitOfWork BeginNestedTransaction(IDataLayer datalayer)
        {
            var ret = new ExplicitUnitOfWork(datalayer);
            ret.BeginTransaction();
            return ret;
        }

        /// <summary>
        /// Commits only when the result equals expectedValue. For an int function with the default
        /// 0, a result of 0 commits and 3 rolls back. An exception rolls back inside
        /// ExecuteSingleGenericFunction and is rethrown.
        /// </summary>
        public T ExecuteInNestedTransaction<T>(GenericFunctionReturnsValueType<T> function, T expectedValue = default(T))
            where T : struct
        {
            using (var uow = BeginNestedTransaction(DataLayer))
            {
                var retVal = ExecuteSingleGenericFunction(function, uow);
                FinalizeTransaction(retVal.Equals(expectedValue), uow);
                return retVal;
            }
        }

        /// <summary>
        /// need to create a Nested Unit Of Work manually
        /// </summary>
        /// <returns></returns>
        public UnitOfWork GetNewUnitOfWork()
        {
            // No transaction is begun here. The caller owns the unit of work and must commit and
            // dispose it.
            return new ExplicitUnitOfWork(DataLayer);
        }

        /// <summary>
        /// commit when the comparer accepts the result, otherwise roll back.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="function"></param>
        /// <param name="comparer"></param>
        /// <returns></returns>
        public T ExecuteInNestedTransaction<T>(GenericFunctionReturnsAnyType<T> function, Func<T, bool> comparer) where T : class
        {
            using (var uow = BeginNestedTransaction(DataLayer))
            {
                // If the function throws, the helper rolls back and rethrows, so the
                // FinalizeTransaction call below is skipped.
                var retVal = ExecuteSingleGenericFunctionReturnsAnything(function, uow);
                FinalizeTransaction(comparer(retVal), uow);
                return retVal;
            }
        }

        /// <summary>
        /// Runs the functions in order inside one transaction and stops at the first result that
        /// differs from expectedValue, so it commits only if every function returned that value.
        /// With an empty list, retVal stays default(T), which commits when expectedValue is the
        /// default and rolls back otherwise.
        /// </summary>
        public T ExecuteInTransaction<T>(List<GenericFunctionReturnsValueType<T>> functions, T expectedValue = default(T))
            where T : struct
        {
            using (var uow = BeginTransaction())
            {
                var retVal = default(T);
                foreach (var function in functions)
                {
                    retVal = ExecuteSingleGenericFunction(function, uow);
                    if (!retVal.Equals(expectedValue)) break;
                }
                FinalizeTransaction(retVal.Equals(expectedValue), uow);
                return retVal;
            }
        }

        public T ExecuteInTransaction<T>(GenericFunctionReturnsAnyType<T> function, Func<T, bool> comparer) where T : class
        {
            using (var uow = BeginTransaction())
            {
                var retVal = ExecuteSingleGenericFunctionReturnsAnything(function, uow);
                FinalizeTransaction(comparer(retVal), uow);
                return retVal;
            }
        }

        private static T ExecuteSingleGenericFunctionReturnsAnything<T>(GenericFunctionReturnsAnyType<T> function, UnitOfWork uow) where T : class
        {
            try
            {
                return function(uow);
            }
            catch (Exception e)
            {
                FinalizeTransaction(false, uow);
                Logging.logger.ErrorFormat("An error occurred attempted to execute a transaction : {0} ", e);
                throw;
            }
        }

        /// <summary>
        /// For a bool function, expectedValue defaults to false. A function returning true
        /// therefore rolls back unless the caller passes true.
        /// </summary>
        public T ExecuteInTransaction<T>(GenericFunctionReturnsValueType<T> function, T expectedValue = default(T))
            where T : struct
        {
            using (var uow = BeginTransaction())
            {
                var retVal = ExecuteSingleGenericFunction(function, uow);
                FinalizeTransaction(retVal.Equals(expectedValue), uow);
                return retVal;
            }
        }

        /// <summary>
        /// No transaction is begun, and nothing commits here. Changes the function makes are lost
        /// when the unit of work is disposed, unless the function commits it itself.
        /// </summary>
        public T Execute<T>(GenericFunctionReturnsAnyType<T> function) where T : class
        {
            using (var uow = BeginNonTransaction())
            {
                try
                {
                    return function(uow);
                }
                catch (Exception e)
                {
                    Logging.logger.ErrorFormat("An error occurred attempted to execute a non-transaction: {0}", e);
                    throw;
                }
            }
        }

        public T Execute<T>(GenericFunctionReturnsValueType<T> function) where T : struct
        {
            using (var uow = BeginNonTransaction())
            {
                try
                {
                    return function(uow);
                }
                catch (Exception e)
                {
                    Logging.logger.ErrorFormat("An error occurred attempting to execute a non-transaction : {0} ", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// A call with a bool lambda binds to this non-generic overload rather than the generic
        /// struct one. Both behave the same way.
        /// </summary>
        public bool Execute(GenericFunctionReturnsValueType<bool> function)
        {
            using (var uow = BeginNonTransaction())
            {
                try
                {
                    return function(uow);
                }
                catch (Exception e)
                {
                    Logging.logger.ErrorFormat("An error occurred attempting to execute a non-transaction : {0} ", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// A commit failure is logged and rethrown. A rollback failure propagates without being
        /// logged here.
        /// </summary>
        private static void FinalizeTransaction(bool result, UnitOfWork unitOfWork)
        {
            if (result)
            {
                try
                {
                    unitOfWork.CommitChanges();
                }
                catch (Exception e)
                {
                    Logging.logger.ErrorFormat("An error occurred attempted to finalize a transaction : {0} ", e);
                    throw;
                }
            } else
            {
                unitOfWork.RollbackTransaction();
            }
        }

        /// <summary>
        /// Builds a plain UnitOfWork, not the explicit one used by the nested variants. A failure
        /// while creating it or starting its transaction is logged and rethrown.
        /// </summary>
        private UnitOfWork BeginTransaction()
        {
            UnitOfWork retVal = null;
            try
            {
                retVal = new UnitOfWork(DataLayer);
                retVal.BeginTransaction();
            } 
            catch (Exception e)
            {
                Logging.logger.ErrorFormat("An error occurred attempted to Begin a transaction : {0} ", e);
                throw;
            }
            return retVal;
        }

        /// <summary>
        /// Builds a unit of work without starting a transaction, for the Execute overloads.
        /// </summary>
        private UnitOfWork BeginNonTransaction()
        {
            var retVal = new UnitOfWork(DataLayer);
            return retVal;
        }

        /// <summary>
        ///   get's the session for the current process thread
        /// </summary>
        private Session Session
        {
            // The lookup and the insert both run under the dictionary lock, so two threads never
            // receive the same session. A reused session refreshes the last-hit stamp directly; a
            // new one refreshes it through the DataLayer read. Entries are not removed here.
            get
            {
                lock (_sessionThreadDictionary)
                {
                    if (_sessionThreadDictionary.ContainsKey(Thread.CurrentThread))
                    {
                        UpdateLastHit(ConnectionInfo);
                        return _sessionThreadDictionary[Thread.CurrentThread];
                    }
                    var session = new Session(DataLayer);
                    _sessionThreadDictionary[Thread.CurrentThread] = session;
                    return session;
                }
            }
        }

        /// <summary>
        /// Removes the shared layer for this connection and disposes it. Instances that already
        /// cached it in _dataLayer keep that reference, while the next GetConnectionDetails through
        /// the dictionary creates a new layer and raises AfterConnect again.
        /// </summary>
        public static void RefreshDataLayers(IFNConnectionInfo connectionInfo)
        {
            ConnectionDetails oldValue;
            if (_connectedDataLayers.TryRemove(connectionInfo, out oldValue))
            {
                oldValue.DataLayer.Dispose();
            }
        }

        private static T ExecuteSingleGenericFunction<T>(
                        GenericFunctionReturnsValueType<T> function, UnitOfWork uow) where T : struct
        {
            try
            {
                return function(uow);
            }
            catch (Exception e)
            {
                FinalizeTransaction(false, uow);
                Logging.logger.ErrorFormat(@"An error occurred attempted to execute a transaction : {0} ", e);
                throw;
            }
        }

        /// <summary>
        /// Starts the aging loop the first time the type is used. The task runs for the lifetime of
        /// the process.
        /// </summary>
        static DatabaseService()
        {
            _agingTask = new Task(AgingProcess);
            _agingTask.Start();
        }

        /// <summary>
        /// Each pass sets the target to its start plus 30 minutes and blocks until then, by joining
        /// the current thread with a timeout. It then closes connections whose last hit is earlier
        /// than the pass start. For example, with a start at minute 0 and a target of 30, a hit at
        /// minute 5 gives 35, which is not below 30, so that connection stays open; a hit at minute
        /// -5 gives 25, so that connection is closed. The closed details stay in the dictionary for
        /// reuse.
        /// </summary>
        private static void AgingProcess()
        {
            while (true) // Run for the Assemblies Lifetime
            {
                var targetTime = DateTime.Now.AddMinutes(_agingPeriod);
                Thread.CurrentThread.Join(targetTime - DateTime.Now);
                foreach (var pair in _connectedDataLayers)
                {
                    var v = pair.Value;
                    if (v.LastHit.AddMinutes(_agingPeriod) < targetTime)
                    {
                        v.DataLayer.Connection.Close();
                    }
                }
            }
            // ReSharper disable once FunctionNeverReturns
        }

        private static ConnectionDetails UpdateLastHit(IFNConnectionInfo connectionInfo)
        {
            // The update function copies the existing details with LastHit set to now. The data
            // layer itself is untouched.
            return _connectedDataLayers.TryUpdateGetNewValue(connectionInfo, oldValue => new ConnectionDetails(oldValue));
        }

        public event AfterNewConnectionEventHandler AfterConnect;

        /// <summary>
        /// Disposes and clears XPO's global default session and data layer on every call. It
        /// returns a private layer when a subclass asks for schema creation, when no AfterConnect
        /// handler is registered, or for the master database. Otherwise it uses the shared
        /// dictionary entry, raises AfterConnect only when this call created that entry, and
        /// reopens a closed connection.
        /// </summary>
        protected ConnectionDetails GetConnectionDetails(IFNConnectionInfo connectionInfo)
        {

            if (XpoDefault.Session != null)
            {
                XpoDefault.Session.Dispose();
                XpoDefault.Session = null;
            }
            if (XpoDefault.DataLayer != null)
            {
                XpoDefault.DataLayer.Dispose();
                XpoDefault.DataLayer = null;
            }

            var option = GetConnectionOption();

            //  master needs a new datalayer each time because it may be being manipulated by another connection
            //  but the option says no new tables, so treat as a custom

            if (option != AutoCreateOption.SchemaAlreadyExists || AfterConnect == null)
            {
                // Set before each layer is built, because sessions on several threads and the
                // aging task all reach the same layer.
                SuppressReentrancy();
                return new ConnectionDetails(XpoDefault.GetDataLayer(connectionInfo.ConnectionString, option));
            }
            // don't check schema repeatedly
            if (connectionInfo.Database.EqualsIgnoreCase("master"))
            {
                SuppressReentrancy();
                return new ConnectionDetails(XpoDefault.GetDataLayer(connectionInfo.ConnectionString, option));
            }
            // we have a keyspace for this connection via this user and this will need a callback to manage the object
            var newConnection = _connectedDataLayers.TryGetAddNewValue(connectionInfo,
                x =>
                {
                    SuppressReentrancy();
                    return new ConnectionDetails(XpoDefault.GetDataLayer(connectionInfo.ConnectionString, option));
                });

            if (newConnection) // if this is a genuinely new connection
            {
                NewConnectionEvent(connectionInfo);
            }
            ConnectionDetails connectionDetail;
            _connectedDataLayers.TryGetValue(connectionInfo, out connectionDetail);
            // Reopens a connection that the aging task closed while its entry stayed in the
            // dictionary.
            if (connectionDetail.DataLayer.Connection.State != System.Data.ConnectionState.Open)
            {
                connectionDetail.DataLayer.Connection.Open();
            }
            return connectionDetail;
        }

        private void SuppressReentrancy()
        {
            // This is a static flag on SimpleDataLayer, so it affects every data layer in the
            // process, not just this service's.
            SimpleDataLayer.SuppressReentrancyAndThreadSafetyCheck = true;
        }

        public void NewConnectionEvent(IFNConnectionInfo connectionInfo)
        {
            // Copies the event to a local before invoking it, so a handler removed on another
            // thread between the check and the call cannot cause a null reference.
            var connected = AfterConnect;
            connected?.Invoke(this, connectionInfo);
        }
    }
}
