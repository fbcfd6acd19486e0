using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using DevExpress.Xpo;
using DevExpress.Xpo.DB;

using AdminStudio.SCCM.Model;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
	/// <summary>
	/// One SQL statement with its values as parameters (@p0, @p1, ...). ToString gives the
	/// statement text, for messages.
	/// </summary>
	public sealed class ParameterizedQuery
	{
		public ParameterizedQuery(string sql, IList<object> values)
		{
			Sql = sql;
			ParameterValues = values.ToArray();
			ParameterNames = Enumerable.Range(0, ParameterValues.Length).Select(i => "@p" + i).ToArray();
		}

		public string Sql { get; private set; }
		public string[] ParameterNames { get; private set; }
		public object[] ParameterValues { get; private set; }

		public override string ToString()
		{
			return Sql;
		}
	}

	/// <summary>
	/// A custom table of the catalog (a plugin's own table, named in a package's custom data)
	/// as it is seen for one package: its columns, and which rows belong to the package. A row
	/// belongs to the package through its link columns (PackageColumns): PkgRowID_ holds the
	/// package row id, ApplicationId the group row id of the package's application. A table
	/// without link columns holds no rows that can be told apart by package.
	/// </summary>
	public abstract class DatabaseTable
	{
		public const string PackageColumn = "PkgRowID_";
		public const string ApplicationColumn = "ApplicationId";

		public static readonly string[] PackageColumns = { PackageColumn, ApplicationColumn };

		private readonly List<string> _columns = new List<string>();

		protected DatabaseTable(Session session, string tableName)
		{
			Session = session;
			TableName = tableName;

			SelectedData result = session.ExecuteQuery(
				"SELECT COLUMN_NAME, COLUMNPROPERTY(OBJECT_ID(TABLE_NAME), COLUMN_NAME, 'IsIdentity') FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table ORDER BY ORDINAL_POSITION",
				new[] { "@table" }, new object[] { tableName });

			foreach (SelectStatementResultRow row in result.ResultSet[0].Rows)
			{
				string column = Convert.ToString(row.Values[0]);
				_columns.Add(column);
				if (row.Values[1] != null && row.Values[1] != DBNull.Value && Convert.ToInt32(row.Values[1]) == 1)
				{
					IdentityColumn = column;
				}
			}
		}

		protected Session Session { get; private set; }

		public string TableName { get; private set; }

		/// <summary>
		/// The table's column names, in table order.
		/// </summary>
		public IEnumerable<string> Columns
		{
			get { return _columns; }
		}

		/// <summary>
		/// The identity column, or null when the table has none.
		/// </summary>
		protected string IdentityColumn { get; private set; }

		/// <summary>
		/// The table's own spelling of a column name, or null when the table has no such column.
		/// </summary>
		protected string FindColumn(string name)
		{
			return _columns.FirstOrDefault(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));
		}

		protected static string Quote(string identifier)
		{
			return "[" + identifier.Replace("]", "]]") + "]";
		}

		/// <summary>
		/// The WHERE clause that picks the package's rows (values added to parameters), or null
		/// when no link column of the table has a value to match.
		/// </summary>
		protected string PackageFilter(ASCMPackage package, ASCMApplication application, List<object> parameters)
		{
			var conditions = new List<string>();
			AddCondition(conditions, parameters, FindColumn(PackageColumn), package != null ? (object)package.RowID : null);
			AddCondition(conditions, parameters, FindColumn(ApplicationColumn),
				application != null && application.Group_ != null ? (object)application.Group_.RowID : null);
			return conditions.Any() ? string.Join(" AND ", conditions) : null;
		}

		private static void AddCondition(List<string> conditions, List<object> parameters, string column, object value)
		{
			if (column == null || value == null)
			{
				return;
			}

			conditions.Add(string.Format("{0} = @p{1}", Quote(column), parameters.Count));
			parameters.Add(value);
		}

		protected static object FromDatabase(object value)
		{
			return value == DBNull.Value ? null : value;
		}
	}

	/// <summary>
	/// Reads the rows of one package (and, when given, its application) from a custom table
	/// into a storage of the import data. Without includeKeyColumns the identity and link
	/// columns are left out, so the rows can be written under another package; with it they
	/// are kept, and the storage is marked to be written back with its identity values
	/// (ValidateData false).
	/// </summary>
	public sealed class LoadDatabaseTable : DatabaseTable
	{
		public LoadDatabaseTable(Session session, string tableName, ASCMPackage package, ASCMApplication application, ASCMDeploymentType deploymentType, bool includeKeyColumns = false)
			: base(session, tableName)
		{
			var rows = new List<Dictionary<string, object>>();
			var parameters = new List<object>();
			string filter = PackageFilter(package, application, parameters);

			if (filter != null)
			{
				List<string> columns = Columns.Where(c => includeKeyColumns ||
					(c != IdentityColumn && !PackageColumns.Contains(c, StringComparer.OrdinalIgnoreCase))).ToList();

				if (columns.Any())
				{
					var query = new ParameterizedQuery(
						string.Format("SELECT {0} FROM {1} WHERE {2}", string.Join(", ", columns.Select(Quote)), Quote(tableName), filter), parameters);
					SelectedData result = session.ExecuteQuery(query.Sql, query.ParameterNames, query.ParameterValues);

					foreach (SelectStatementResultRow row in result.ResultSet[0].Rows)
					{
						var values = new Dictionary<string, object>();
						for (int i = 0; i < columns.Count; i++)
						{
							values.Add(columns[i], FromDatabase(row.Values[i]));
						}
						rows.Add(values);
					}
				}
			}

			Storage = new StorageSpecification(tableName, rows, !includeKeyColumns);
		}

		public bool HasData
		{
			get { return Storage.Rows.Any(); }
		}

		public StorageSpecification Storage { get; private set; }
	}

	/// <summary>
	/// Deletes the rows of one package (and, when given, its application) from a custom table.
	/// </summary>
	public sealed class DeleteDatabaseTable : DatabaseTable
	{
		private readonly ASCMPackage _package;
		private readonly ASCMApplication _application;

		public DeleteDatabaseTable(Session session, string tableName, ASCMPackage package, ASCMApplication application, ASCMDeploymentType deploymentType)
			: base(session, tableName)
		{
			_package = package;
			_application = application;
		}

		/// <summary>
		/// True when rows were deleted; false when there were none or the table has no link
		/// column to pick them by.
		/// </summary>
		public bool DeletePackageData()
		{
			var parameters = new List<object>();
			string filter = PackageFilter(_package, _application, parameters);
			if (filter == null)
			{
				return false;
			}

			var query = new ParameterizedQuery(string.Format("DELETE FROM {0} WHERE {1}", Quote(TableName), filter), parameters);
			return Session.ExecuteNonQuery(query.Sql, query.ParameterNames, query.ParameterValues) > 0;
		}
	}

	/// <summary>
	/// Writes the rows of one storage of the import data into the custom table of that name,
	/// under the given package: values of columns the table lacks are dropped, and the package
	/// link column is set to the package. A storage marked ValidateData false brings its own
	/// identity values; for such a table IDENTITY_INSERT is switched on here, and the caller
	/// switches it off (SetIdentityInsert) once the rows are written.
	/// </summary>
	public sealed class InsertDatabaseTable : DatabaseTable
	{
		/// <summary>
		/// The identity values the tables had before an import wrote rows with their own
		/// identities, by connection and table.
		/// </summary>
		private static readonly ConcurrentDictionary<string, decimal> _cachedIdentities = new ConcurrentDictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);

		private readonly List<Dictionary<string, object>> _rows = new List<Dictionary<string, object>>();
		private bool _identityInsert;

		public InsertDatabaseTable(Session session, string tableName, StorageSpecification storage, ASCMPackage package)
			: base(session, tableName)
		{
			bool keepIdentity = !storage.ValidateData && IdentityColumn != null;
			string packageColumn = FindColumn(PackageColumn);

			foreach (Dictionary<string, object> row in storage.Rows)
			{
				var values = new Dictionary<string, object>();
				foreach (KeyValuePair<string, object> value in row)
				{
					string column = FindColumn(value.Key);
					if (column == null || (column == IdentityColumn && !keepIdentity) || column == packageColumn)
					{
						continue;
					}
					values[column] = value.Value;
				}

				if (packageColumn != null)
				{
					values[packageColumn] = package.RowID;
				}

				if (values.Any())
				{
					_rows.Add(values);
				}
			}

			Rows = new StorageSpecification(tableName, _rows, storage.ValidateData);

			if (keepIdentity && _rows.Any(r => r.ContainsKey(IdentityColumn)))
			{
				SetIdentityInsert(true);
			}
		}

		public bool HasData
		{
			get { return _rows.Any(); }
		}

		/// <summary>
		/// The rows as they are written.
		/// </summary>
		public StorageSpecification Rows { get; private set; }

		public void SetIdentityInsert(bool on)
		{
			if (IdentityColumn == null || on == _identityInsert)
			{
				return;
			}

			Session.ExecuteNonQuery(string.Format("SET IDENTITY_INSERT {0} {1}", Quote(TableName), on ? "ON" : "OFF"));
			_identityInsert = on;
		}

		/// <summary>
		/// One INSERT per row.
		/// </summary>
		public IEnumerable<ParameterizedQuery> GetTableInsertQueries()
		{
			return _rows.Select(row =>
			{
				var parameters = new List<object>();
				return new ParameterizedQuery(InsertSql(row, parameters), parameters);
			}).ToList();
		}

		/// <summary>
		/// One statement per row that leaves the table as if the row had been written once: a
		/// row with an identity value updates the row with that identity, or is inserted when
		/// there is none; a row without one is inserted only when no row holds the same values.
		/// </summary>
		public IEnumerable<ParameterizedQuery> GetTableInsertOrUpdateQueries()
		{
			return _rows.Select(row =>
			{
				var parameters = new List<object>();
				string sql;
				if (IdentityColumn != null && row.ContainsKey(IdentityColumn) && row[IdentityColumn] != null)
				{
					string key = Parameter(parameters, row[IdentityColumn]);
					string assignments = string.Join(", ", row.Where(v => v.Key != IdentityColumn)
						.Select(v => string.Format("{0} = {1}", Quote(v.Key), Parameter(parameters, v.Value))));
					string keyMatch = string.Format("{0} = {1}", Quote(IdentityColumn), key);
					sql = string.Format("IF EXISTS (SELECT 1 FROM {0} WHERE {1}) {2} ELSE {3}",
						Quote(TableName), keyMatch,
						assignments.Length > 0 ? string.Format("UPDATE {0} SET {1} WHERE {2}", Quote(TableName), assignments, keyMatch) : "SELECT 0",
						InsertSql(row, parameters));
				}
				else
				{
					string match = string.Join(" AND ", row.Select(v => v.Value == null
						? string.Format("{0} IS NULL", Quote(v.Key))
						: string.Format("{0} = {1}", Quote(v.Key), Parameter(parameters, v.Value))));
					sql = string.Format("IF NOT EXISTS (SELECT 1 FROM {0} WHERE {1}) {2}", Quote(TableName), match, InsertSql(row, parameters));
				}
				return new ParameterizedQuery(sql, parameters);
			}).ToList();
		}

		private string InsertSql(Dictionary<string, object> row, List<object> parameters)
		{
			return string.Format("INSERT INTO {0} ({1}) VALUES ({2})", Quote(TableName),
				string.Join(", ", row.Keys.Select(Quote)),
				string.Join(", ", row.Values.Select(v => Parameter(parameters, v))));
		}

		private static string Parameter(List<object> parameters, object value)
		{
			parameters.Add(value ?? DBNull.Value);
			return "@p" + (parameters.Count - 1);
		}

		/// <summary>
		/// Remembers, for each named table that has an identity column, the identity value it
		/// has now, so RestoreTableStates can set it back after rows with their own identities
		/// were written.
		/// </summary>
		public static void CacheTableNextIdentityValues(Session session, ASCMPackage package, IEnumerable<string> tableNames)
		{
			foreach (string tableName in tableNames.Where(t => !string.IsNullOrEmpty(t)).Distinct(StringComparer.OrdinalIgnoreCase))
			{
				object current = session.ExecuteScalar("SELECT IDENT_CURRENT(@table)", new[] { "@table" }, new object[] { tableName });
				if (current != null && current != DBNull.Value)
				{
					_cachedIdentities[CacheKey(session, tableName)] = Convert.ToDecimal(current);
				}
			}
		}

		/// <summary>
		/// Switches IDENTITY_INSERT off for each table and sets its identity back to the value
		/// cached before the import, so the catalog's own rows keep numbering in their range.
		/// </summary>
		public static void RestoreTableStates(List<InsertDatabaseTable> tables)
		{
			foreach (InsertDatabaseTable table in tables)
			{
				table.SetIdentityInsert(false);

				decimal identity;
				if (table.IdentityColumn != null && _cachedIdentities.TryRemove(CacheKey(table.Session, table.TableName), out identity))
				{
					table.Session.ExecuteNonQuery("DBCC CHECKIDENT (@table, RESEED, @identity)", new[] { "@table", "@identity" }, new object[] { table.TableName, identity });
				}
			}
		}

		private static string CacheKey(Session session, string tableName)
		{
			return session.ConnectionString + "|" + tableName;
		}
	}
}
