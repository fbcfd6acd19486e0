// Stand-in for DevExpress XPO data-store types (DevExpress.Xpo.DB and DevExpress.Xpo.DB.Exceptions): the SQL Server
// provider over System.Data.SqlClient, its connection string, schema description types, query result containers and
// the exceptions the project catches. Schema reading is part of the persistence work still to come.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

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

    public interface IDataStore
    {
        AutoCreateOption AutoCreateOption { get; }
    }

    public interface IDataStoreSchemaExplorer
    {
        DBTable[] GetStorageTables(params string[] tables);
    }

    public abstract class ConnectionProviderSql : IDataStore, IDataStoreSchemaExplorer, IDisposable
    {
        protected ConnectionProviderSql(IDbConnection connection, AutoCreateOption autoCreateOption)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            Connection = connection;
            AutoCreateOption = autoCreateOption;
            ConnectionString = connection.ConnectionString;
        }

        public IDbConnection Connection { get; private set; }

        // The ADO.NET connection string as given, before the driver may strip the password on Open.
        public string ConnectionString { get; protected set; }

        public AutoCreateOption AutoCreateOption { get; private set; }

        public DBTable[] GetStorageTables(params string[] tables)
        {
            throw Pending.Persistence();
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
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
