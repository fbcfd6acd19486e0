/*
 * Runs SQL text or stored procedures against SQL Server and returns either a filled DataSet or a
 * single scalar. It also has helpers that turn database values into strings, dates and numbers.
 * Every execute method first calls ConnectDB, which keeps one connection per thread in
 * thread-static fields. The connection stays open after each call and is reused by the next call
 * on that thread with the same connection string. Switching strings disposes the old connection
 * before opening a new one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace AdminStudio.SCCM.Model
{
    [Obsolete]
    public static class SqlHelper
    {
        /// <summary>
        /// One connection per thread, so threads never share an open SqlConnection, and each thread
        /// caches its own connection string.
        /// </summary>
        [ThreadStatic] 
        private static IDbConnection _sqlConnection;
        /// <summary>
        /// Compared with each call's connection string to decide whether the cached connection can
        /// be reused.
        /// </summary>
        [ThreadStatic]
        private static string _connectionString;

        /// <summary>
        /// Reuses the cached connection when the string matches and one exists, reopening it if its
        /// state is not connected. Otherwise it disposes any old connection and opens a new
        /// SqlConnection. Open failures propagate to the caller; if Open throws in the second path,
        /// the next call with the same string tries to open that cached connection again.
        /// </summary>
        private static IDbConnection ConnectDB(string targetConnectionString)
        {
            if (targetConnectionString == _connectionString && _sqlConnection != null)
            {
                if (!_sqlConnection.State.IsConnected())
                {
                    _sqlConnection.Open();
                }
            }
            else
            {
                if (_sqlConnection != null)
                {
                    _sqlConnection.Dispose();
                    _sqlConnection = null;
                }

                _connectionString = targetConnectionString;
                _sqlConnection = new SqlConnection(targetConnectionString);
                _sqlConnection.Open();
            }

            return _sqlConnection;
        }

        public static DataSet ExecuteSQLAndReturnDataSet(string connectionString, string sql)
        {
            var data = new DataSet();
            ConnectDB(connectionString);
            using (IDbCommand command = new SqlCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = sql;
                command.Connection = _sqlConnection;
                // CommandTimeout is in seconds, so a query may run up to ten minutes before it
                // times out.
                command.CommandTimeout = 600;
                var da = new SqlDataAdapter();
                da.SelectCommand = (SqlCommand)command;
                // Fill adds one DataTable to the set for each result set the SQL returns.
                da.Fill(data);
            }
            return data;
        }

        public static object ExecuteSQLAndReturnValue(string connectionString, string sql)
        {
            ConnectDB(connectionString);
            using (IDbCommand command = new SqlCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = sql;
                command.Connection = _sqlConnection;
                command.CommandTimeout = 600;
                var da = new SqlDataAdapter();
                da.SelectCommand = (SqlCommand)command;
                // ExecuteScalar yields the first column of the first row: null when there are no
                // rows, DBNull.Value for a SQL NULL. The adapter here only carries the command.
                return da.SelectCommand.ExecuteScalar();
            }
        }

        public static DataSet ExecuteSPAndReturnDataSet(string connectionString, string spName)
        {
            var data = new DataSet();
            ConnectDB(connectionString);

            using (IDbCommand command = new SqlCommand())
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = spName;
                command.Connection = _sqlConnection;
                command.CommandTimeout = 600;

                var da = new SqlDataAdapter();
                da.SelectCommand = (SqlCommand)command;
                da.Fill(data);
            }
            return data;
        }

        /// <summary>
        /// Each parameter is copied into a new SqlParameter with only its name and value, so
        /// direction, type and size set on the input are not passed on. The list itself must not be
        /// null.
        /// </summary>
        public static DataSet ExecuteSPAndReturnDataSet(string connectionString, string spName,
                                                        List<IDataParameter> parameters)
        {
            var data = new DataSet();
            ConnectDB(connectionString);
            using (IDbCommand command = new SqlCommand())
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = spName;
                command.Connection = _sqlConnection;
                command.CommandTimeout = 600;

                foreach (var parameter in parameters)
                {
                    command.Parameters.Add(new SqlParameter(parameter.ParameterName, parameter.Value));
                }

                var da = new SqlDataAdapter();
                da.SelectCommand = (SqlCommand)command;
                da.Fill(data);
            }
            return data;
        }

        /// <summary>
        /// Null becomes an empty string; DBNull.Value is not null, and its ToString also gives an
        /// empty string.
        /// </summary>
        public static string HandleNull(object oValue)
        {
            if (oValue == null)
            {
                return string.Empty;
            }

            return oValue.ToString();
        }

        /// <summary>
        /// Text that does not parse, such as the empty string from DBNull, gives default(DateTime),
        /// which is DateTime.MinValue, and parsing follows the current culture. The argument itself
        /// must not be null, since ToString is called on it directly.
        /// </summary>
        public static DateTime HandleDateTime(object oValue)
        {
            DateTime.TryParse(oValue.ToString(), out var dtv);
            return dtv;
        }

        /// <summary>
        /// "12" gives 12, while "12.5" or "abc" give 0 because TryParse leaves the default on
        /// failure. As with HandleDateTime, the argument must not be null.
        /// </summary>
        public static int HandleInt(object oValue)
        {
            int.TryParse(oValue.ToString(), out var intValue);
            return intValue;
        }

        /// <summary>
        /// Unlike the int and date helpers, a null argument returns 0 here; unparsable text such as
        /// "n/a" also returns 0.
        /// </summary>
        public static decimal HandleDecimal(object oValue)
        {
            if (oValue != null)
            {
                decimal.TryParse(oValue.ToString(), out var dtv);
                return dtv;
            }

            return 0;
        }
    }
}
