// Stand-in for DevExpress XPO data-store types (DevExpress.Xpo.DB and DevExpress.Xpo.DB.Exceptions): the SQL Server
// provider over System.Data.SqlClient (commands, transactions and savepoints, the XPObjectType rows, schema reading
// from INFORMATION_SCHEMA), its connection string, schema description types, query result containers and the
// exceptions the project catches.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo.DB
{
    public enum AutoCreateOption
    {
        DatabaseAndSchema,
        SchemaOnly,
        None,
        SchemaAlreadyExists
    }

    public enum SortingDirection
    {
        Ascending,
        Descending
    }

    /// <summary>
    /// XPO's IDataStore also declares UpdateSchema, SelectData and ModifyData. This stub declares
    /// only AutoCreateOption, so no provider here offers those calls through the interface.
    /// </summary>
    public interface IDataStore
    {
        AutoCreateOption AutoCreateOption { get; }
    }

    /// <summary>
    /// XPO's IDataStoreSchemaExplorer also declares GetStorageTablesList for listing table names.
    /// This stub declares only GetStorageTables, so a caller must already know the table names.
    /// </summary>
    public interface IDataStoreSchemaExplorer
    {
        DBTable[] GetStorageTables(params string[] tables);
    }

    // One connection; every command runs under Sync, in the provider's transaction when one is open. While a thread
    // holds a transaction, other threads wait for it to end. Providers made over a connection another provider already
    // owns (XPClassGenerator does this with Session.Connection) pass their work to that owner.
    public abstract class ConnectionProviderSql : IDataStore, IDataStoreSchemaExplorer, IDisposable
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<IDbConnection, ConnectionProviderSql> owners = new System.Runtime.CompilerServices.ConditionalWeakTable<IDbConnection, ConnectionProviderSql>();
        private readonly ConnectionProviderSql owner;
        private readonly object sync = new object();
        private IDbTransaction transaction;
        private System.Threading.Thread transactionThread;
        private int savepoints;
        private readonly Dictionary<int, XPClassInfo> objectTypes = new Dictionary<int, XPClassInfo>();

        protected ConnectionProviderSql(IDbConnection connection, AutoCreateOption autoCreateOption)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            Connection = connection;
            AutoCreateOption = autoCreateOption;
            ConnectionString = connection.ConnectionString;
            owner = owners.GetValue(connection, c => this);
        }

        public IDbConnection Connection { get; private set; }

        // The ADO.NET connection string as given, before the driver may strip the password on Open.
        public string ConnectionString { get; protected set; }

        public AutoCreateOption AutoCreateOption { get; private set; }

        internal T Run<T>(Func<IDbConnection, IDbTransaction, T> work)
        {
            if (owner != this) return owner.Run(work);
            lock (sync)
            {
                WaitForOtherThreads();
                if (Connection.State == ConnectionState.Broken) Connection.Close();
                if (Connection.State != ConnectionState.Open) Connection.Open();
                return work(Connection, transaction);
            }
        }

        private void WaitForOtherThreads()
        {
            while (transaction != null && transactionThread != System.Threading.Thread.CurrentThread) System.Threading.Monitor.Wait(sync);
        }

        // A database transaction; when one is open on this thread already, a savepoint in it or (nested false) a part
        // of it that ends with it.
        internal Transaction Begin(bool nested)
        {
            if (owner != this) return owner.Begin(nested);
            return Run((c, t) =>
            {
                if (t == null)
                {
                    transaction = c.BeginTransaction();
                    transactionThread = System.Threading.Thread.CurrentThread;
                    return new Transaction(this, transaction, null);
                }
                if (!nested) return new Transaction(this, t, null) { Done = true };
                string name = "xpo" + (++savepoints);
                Execute(c, t, "save transaction " + name, null);
                return new Transaction(this, t, name);
            });
        }

        internal void End(Transaction tx, bool commit)
        {
            if (owner != this)
            {
                owner.End(tx, commit);
                return;
            }
            lock (sync)
            {
                if (tx.Done) return;
                tx.Done = true;
                if (tx.Inner != transaction) return;
                if (tx.Savepoint != null)
                {
                    if (!commit) Execute(Connection, transaction, "rollback transaction " + tx.Savepoint, null);
                    return;
                }
                try
                {
                    if (commit) transaction.Commit();
                    else transaction.Rollback();
                }
                finally
                {
                    transaction.Dispose();
                    transaction = null;
                    transactionThread = null;
                    if (!commit) lock (objectTypes) objectTypes.Clear();
                    System.Threading.Monitor.PulseAll(sync);
                }
            }
        }

        internal sealed class Transaction
        {
            public Transaction(ConnectionProviderSql provider, IDbTransaction inner, string savepoint)
            {
                Provider = provider;
                Inner = inner;
                Savepoint = savepoint;
            }

            public ConnectionProviderSql Provider { get; private set; }
            public IDbTransaction Inner { get; private set; }
            public string Savepoint { get; private set; }
            public bool Done { get; set; }
        }

        internal static IDbCommand Command(IDbConnection connection, IDbTransaction transaction, string sql, IList<KeyValuePair<string, object>> parameters)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            if (parameters != null)
            {
                foreach (var p in parameters)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = p.Key.StartsWith("@", StringComparison.Ordinal) ? p.Key : "@" + p.Key;
                    parameter.Value = p.Value ?? DBNull.Value;
                    if (p.Value is byte[]) parameter.DbType = DbType.Binary;
                    command.Parameters.Add(parameter);
                }
            }
            return command;
        }

        internal static int Execute(IDbConnection connection, IDbTransaction transaction, string sql, IList<KeyValuePair<string, object>> parameters)
        {
            try
            {
                using (var command = Command(connection, transaction, sql, parameters)) return command.ExecuteNonQuery();
            }
            catch (System.Data.Common.DbException e)
            {
                throw Failed(sql, parameters, e);
            }
        }

        private static Exception Failed(string sql, IList<KeyValuePair<string, object>> parameters, Exception e)
        {
            var text = parameters == null ? string.Empty : string.Join(", ", parameters.Select(p => p.Key + "=" + (p.Value ?? "null")));
            return new DevExpress.Xpo.DB.Exceptions.SqlExecutionErrorException(sql, text, e);
        }

        // Every result set of the batch, read to the end (values as the driver gives them, DBNull as null).
        internal static List<ResultTable> Read(IDbConnection connection, IDbTransaction transaction, string sql, IList<KeyValuePair<string, object>> parameters)
        {
            var tables = new List<ResultTable>();
            try
            {
                ReadAll(tables, connection, transaction, sql, parameters);
            }
            catch (System.Data.Common.DbException e)
            {
                throw Failed(sql, parameters, e);
            }
            return tables;
        }

        private static void ReadAll(List<ResultTable> tables, IDbConnection connection, IDbTransaction transaction, string sql, IList<KeyValuePair<string, object>> parameters)
        {
            using (var command = Command(connection, transaction, sql, parameters))
            using (var reader = command.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount == 0) continue;
                    var table = new ResultTable(Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray());
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        for (int i = 0; i < row.Length; i++) if (row[i] is DBNull) row[i] = null;
                        table.Rows.Add(row);
                    }
                    tables.Add(table);
                }
                while (reader.NextResult());
            }
        }

        internal List<ResultTable> Read(string sql, IList<KeyValuePair<string, object>> parameters)
        {
            return Run((c, t) => Read(c, t, sql, parameters));
        }

        // Classes by XPObjectType row (OID, TypeName, AssemblyName); the rows are read again when an id is not known.
        internal XPClassInfo ClassOfObjectType(XPDictionary dictionary, int id)
        {
            lock (objectTypes)
            {
                XPClassInfo found;
                if (objectTypes.TryGetValue(id, out found)) return found;
            }
            var rows = Read("select [OID], [TypeName], [AssemblyName] from [XPObjectType]", null)[0].Rows;
            lock (objectTypes)
            {
                foreach (var row in rows)
                {
                    var info = dictionary.QueryClassInfo((string)row[2], (string)row[1]);
                    if (info != null) objectTypes[Convert.ToInt32(row[0])] = info;
                }
                XPClassInfo found;
                return objectTypes.TryGetValue(id, out found) ? found : null;
            }
        }

        // The XPObjectType row of a class, made when missing.
        internal int ObjectTypeOf(XPClassInfo classInfo, bool create)
        {
            lock (objectTypes)
            {
                foreach (var pair in objectTypes) if (pair.Value == classInfo) return pair.Key;
            }
            var name = new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("@p0", classInfo.FullName), new KeyValuePair<string, object>("@p1", classInfo.AssemblyName) };
            var id = Run((c, t) =>
            {
                var rows = Read(c, t, "select [OID] from [XPObjectType] where [TypeName] = @p0", name)[0].Rows;
                if (rows.Count > 0) return (int?)Convert.ToInt32(rows[0][0]);
                if (!create) return null;
                var inserted = Read(c, t, "insert into [XPObjectType] ([TypeName], [AssemblyName]) values (@p0, @p1); select SCOPE_IDENTITY()", name);
                return (int?)Convert.ToInt32(inserted[inserted.Count - 1].Rows[0][0]);
            });
            if (id == null) return 0;
            lock (objectTypes) objectTypes[id.Value] = classInfo;
            return id.Value;
        }

        // Tables as INFORMATION_SCHEMA describes them (columns in order, primary key, foreign keys, identity); names
        // that are no table are left out.
        public DBTable[] GetStorageTables(params string[] tables)
        {
            var result = new List<DBTable>();
            foreach (var name in tables ?? new string[0])
            {
                var p = new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("@p0", name) };
                var sets = Read(
                    "select [COLUMN_NAME], [DATA_TYPE], [CHARACTER_MAXIMUM_LENGTH], COLUMNPROPERTY(OBJECT_ID([TABLE_NAME]), [COLUMN_NAME], 'IsIdentity'), [TABLE_NAME] from [INFORMATION_SCHEMA].[COLUMNS] where [TABLE_NAME] = @p0 order by [ORDINAL_POSITION]; " +
                    "select k.[COLUMN_NAME] from [INFORMATION_SCHEMA].[TABLE_CONSTRAINTS] c inner join [INFORMATION_SCHEMA].[KEY_COLUMN_USAGE] k on k.[CONSTRAINT_NAME] = c.[CONSTRAINT_NAME] where c.[TABLE_NAME] = @p0 and c.[CONSTRAINT_TYPE] = 'PRIMARY KEY' order by k.[ORDINAL_POSITION]; " +
                    "select k.[COLUMN_NAME], u.[TABLE_NAME], u.[COLUMN_NAME] from [INFORMATION_SCHEMA].[REFERENTIAL_CONSTRAINTS] r inner join [INFORMATION_SCHEMA].[KEY_COLUMN_USAGE] k on k.[CONSTRAINT_NAME] = r.[CONSTRAINT_NAME] inner join [INFORMATION_SCHEMA].[KEY_COLUMN_USAGE] u on u.[CONSTRAINT_NAME] = r.[UNIQUE_CONSTRAINT_NAME] and u.[ORDINAL_POSITION] = k.[ORDINAL_POSITION] where k.[TABLE_NAME] = @p0",
                    p);
                if (sets.Count == 0 || sets[0].Rows.Count == 0) continue;
                var table = new DBTable((string)sets[0].Rows[0][4]);
                var key = sets.Count > 1 ? sets[1].Rows.Select(r => (string)r[0]).ToList() : new List<string>();
                foreach (var row in sets[0].Rows)
                {
                    var columnName = (string)row[0];
                    table.Columns.Add(new DBColumn(columnName, key.Contains(columnName, StringComparer.OrdinalIgnoreCase), (string)row[1], row[2] == null ? 0 : Convert.ToInt32(row[2]), ColumnTypeOf((string)row[1]))
                    {
                        IsIdentity = row[3] != null && Convert.ToInt32(row[3]) == 1
                    });
                }
                if (key.Count > 0) table.PrimaryKey = new DBPrimaryKey(key);
                if (sets.Count > 2)
                    foreach (var fk in sets[2].Rows.GroupBy(r => (string)r[1]))
                        table.ForeignKeys.Add(new DBForeignKey(fk.Select(r => (string)r[0]), fk.Key, fk.Select(r => (string)r[2])));
                result.Add(table);
            }
            return result.ToArray();
        }

        private static DBColumnType ColumnTypeOf(string sqlType)
        {
            switch ((sqlType ?? string.Empty).ToLowerInvariant())
            {
                case "bit": return DBColumnType.Boolean;
                case "tinyint": return DBColumnType.Byte;
                case "smallint": return DBColumnType.Int16;
                case "int": return DBColumnType.Int32;
                case "bigint": return DBColumnType.Int64;
                case "real": return DBColumnType.Single;
                case "float": return DBColumnType.Double;
                case "decimal":
                case "numeric":
                case "money":
                case "smallmoney": return DBColumnType.Decimal;
                case "char":
                case "nchar":
                case "varchar":
                case "nvarchar":
                case "text":
                case "ntext":
                case "xml": return DBColumnType.String;
                case "date":
                case "datetime":
                case "datetime2":
                case "smalldatetime": return DBColumnType.DateTime;
                case "uniqueidentifier": return DBColumnType.Guid;
                case "binary":
                case "varbinary":
                case "image":
                case "timestamp": return DBColumnType.ByteArray;
                default: return DBColumnType.Unknown;
            }
        }

        public void Dispose()
        {
            if (owner == this) Connection.Dispose();
        }
    }

    // One result set: column names and rows.
    internal sealed class ResultTable
    {
        public ResultTable(string[] names)
        {
            Names = names;
            Rows = new List<object[]>();
        }

        public string[] Names { get; private set; }
        public List<object[]> Rows { get; private set; }
    }

    public class MSSqlConnectionProvider : ConnectionProviderSql
    {
        internal const string ProviderPrefix = "XpoProvider=MSSqlServer;";

        public MSSqlConnectionProvider(IDbConnection connection, AutoCreateOption autoCreateOption)
            : base(connection, autoCreateOption)
        {
        }

        internal MSSqlConnectionProvider(string connectionString, AutoCreateOption autoCreateOption)
            : base(new SqlConnection(connectionString), autoCreateOption)
        {
            ConnectionString = connectionString;
        }

        // Windows authentication.
        public static string GetConnectionString(string server, string database)
        {
            return string.Format("{0}data source={1};integrated security=SSPI;initial catalog={2}", ProviderPrefix, server, database);
        }

        // SQL Server authentication.
        public static string GetConnectionString(string server, string userId, string password, string database)
        {
            return string.Format("{0}data source={1};user id={2};password={3};initial catalog={4}", ProviderPrefix, server, userId, password, database);
        }
    }

    public class DBTable
    {
        public DBTable()
        {
            Columns = new List<DBColumn>();
            ForeignKeys = new List<DBForeignKey>();
        }

        public DBTable(string name)
            : this()
        {
            Name = name;
        }

        public string Name { get; set; }
        public List<DBColumn> Columns { get; private set; }
        public DBPrimaryKey PrimaryKey { get; set; }
        public List<DBForeignKey> ForeignKeys { get; private set; }

        public DBColumn GetColumn(string columnName)
        {
            return Columns.FirstOrDefault(c => string.Equals(c.Name, columnName, StringComparison.OrdinalIgnoreCase));
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public enum DBColumnType
    {
        Boolean,
        Byte,
        SByte,
        Char,
        Decimal,
        Double,
        Single,
        Int32,
        UInt32,
        Int16,
        UInt16,
        Int64,
        UInt64,
        String,
        DateTime,
        Guid,
        TimeSpan,
        ByteArray,
        Unknown
    }

    public class DBColumn
    {
        public DBColumn()
        {
        }

        public DBColumn(string name, bool isKey, string dbTypeName, int size, DBColumnType type)
        {
            Name = name;
            IsKey = isKey;
            DBTypeName = dbTypeName;
            Size = size;
            ColumnType = type;
        }

        public string Name { get; set; }
        public bool IsKey { get; set; }
        public bool IsIdentity { get; set; }
        public string DBTypeName { get; set; }
        public int Size { get; set; }
        public DBColumnType ColumnType { get; set; }

        public static Type GetType(DBColumnType type)
        {
            switch (type)
            {
                case DBColumnType.Boolean: return typeof(bool);
                case DBColumnType.Byte: return typeof(byte);
                case DBColumnType.SByte: return typeof(sbyte);
                case DBColumnType.Char: return typeof(char);
                case DBColumnType.Decimal: return typeof(decimal);
                case DBColumnType.Double: return typeof(double);
                case DBColumnType.Single: return typeof(float);
                case DBColumnType.Int32: return typeof(int);
                case DBColumnType.UInt32: return typeof(uint);
                case DBColumnType.Int16: return typeof(short);
                case DBColumnType.UInt16: return typeof(ushort);
                case DBColumnType.Int64: return typeof(long);
                case DBColumnType.UInt64: return typeof(ulong);
                case DBColumnType.String: return typeof(string);
                case DBColumnType.DateTime: return typeof(DateTime);
                case DBColumnType.Guid: return typeof(Guid);
                case DBColumnType.TimeSpan: return typeof(TimeSpan);
                case DBColumnType.ByteArray: return typeof(byte[]);
                default: return typeof(object);
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class DBPrimaryKey
    {
        public DBPrimaryKey(IEnumerable<string> columns)
        {
            Columns = ToCollection(columns);
        }

        public StringCollection Columns { get; private set; }

        internal static StringCollection ToCollection(IEnumerable<string> names)
        {
            var collection = new StringCollection();
            if (names != null) foreach (var name in names) collection.Add(name);
            return collection;
        }
    }

    public class DBForeignKey
    {
        public DBForeignKey(IEnumerable<string> columns, string primaryKeyTable, IEnumerable<string> primaryKeyTableKeyColumns)
        {
            Columns = DBPrimaryKey.ToCollection(columns);
            PrimaryKeyTable = primaryKeyTable;
            PrimaryKeyTableKeyColumns = DBPrimaryKey.ToCollection(primaryKeyTableKeyColumns);
        }

        public StringCollection Columns { get; private set; }
        public string PrimaryKeyTable { get; private set; }
        public StringCollection PrimaryKeyTableKeyColumns { get; private set; }
    }

    public class SelectedData
    {
        public SelectedData(params SelectStatementResult[] resultSet)
        {
            ResultSet = resultSet ?? new SelectStatementResult[0];
        }

        public SelectStatementResult[] ResultSet { get; private set; }
    }

    public class SelectStatementResult
    {
        public SelectStatementResult(params SelectStatementResultRow[] rows)
        {
            Rows = rows ?? new SelectStatementResultRow[0];
        }

        public SelectStatementResult(IEnumerable<object[]> rows)
            : this(rows.Select(r => new SelectStatementResultRow(r)).ToArray())
        {
        }

        public SelectStatementResultRow[] Rows { get; private set; }
    }

    public class SelectStatementResultRow
    {
        public SelectStatementResultRow(object[] values)
        {
            Values = values ?? new object[0];
        }

        public object[] Values { get; private set; }
    }
}

namespace DevExpress.Xpo.DB.Exceptions
{
    public class SchemaCorrectionNeededException : Exception
    {
        public SchemaCorrectionNeededException(string message)
            : base(message)
        {
        }

        public SchemaCorrectionNeededException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    // An update or delete found the row changed (OptimisticLockField) or gone since it was read.
    public class LockingException : Exception
    {
        public LockingException(string message)
            : base(message)
        {
        }
    }

    public class SqlExecutionErrorException : Exception
    {
        public SqlExecutionErrorException(string sql, string parameters, Exception innerException)
            : base(string.Format("Executing SQL '{0}' with parameters '{1}' failed: {2}", sql, parameters, innerException == null ? string.Empty : innerException.Message), innerException)
        {
            Sql = sql;
            Parameters = parameters;
        }

        public string Sql { get; private set; }
        public string Parameters { get; private set; }
    }
}
