using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace AdminStudio.Utilities.Provider.Catalog
{
    /// <summary>
    /// A utility class for accessing a SQL Server catalog using ADO.NET.
    /// </summary>
    public class AdoHelper
    {
        /// <summary>
        /// Runs the SQL QUERY SELECT TOP 1 and returns the value in that column.
        /// </summary>
        /// <param name="connectionString">SQL Connection string.</param>
        /// <param name="sql">The SQL Query string.</param>
        /// <returns>The object, which can be null or DBNull.</returns>
        public static object ExecuteScalar(string connectionString, string sql)
        {
            object obj = null;            
            IDbConnection sqlCon = new SqlConnection(connectionString);
            IDbCommand cmd = new SqlCommand();
            try
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sql;
                cmd.Connection = sqlCon;
                // The 600 second timeout, ten minutes, is used by every method in this class.
                cmd.CommandTimeout = 600;
                sqlCon.Open();
                // ExecuteScalar returns null when there are no rows and DBNull when the first
                // column is NULL. On an exception the method still returns null.
                obj = cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                AdminStudio.Logger.Logging.logger.Error(string.Format(Properties.Resources.Msg_Err_AdoHlpr_ExecSclrFld, sql, ex.Message, ex.StackTrace));
            }
            finally
            {
                // Close runs even when Open failed. The connection and command are never disposed.
                sqlCon.Close();
            }
            return obj;
        }

        /// <summary>
        /// Returns the value in first column and first row.
        /// </summary>
        /// <param name="connectionString">SQL Connection string.</param>
        /// <param name="sqls">The SQL Select Top 1 Query strings.</param>
        /// <returns>The object, which can be null or DBNull.</returns>
        public static object ExecuteScalars(string connectionString, List<string> sqls)
        {
            object obj = null;
            string strSql = string.Empty;
            IDbConnection sqlCon = new SqlConnection(connectionString);
            IDbCommand cmd = new SqlCommand();
            cmd.CommandType = CommandType.Text;
            cmd.Connection = sqlCon;
            cmd.CommandTimeout = 600;
            try
            {
                sqlCon.Open();
                // All the statements run on one connection in order, and only the last scalar is
                // returned. The first failure stops the rest.
                foreach (string sql in sqls)
                {
                    strSql = sql;
                    cmd.CommandText = strSql;
                    obj = cmd.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                // strSql holds the statement that failed, because it is assigned before each
                // execution.
                AdminStudio.Logger.Logging.logger.Error(string.Format(Properties.Resources.Msg_Err_AdoHlpr_ExecSclrFld, strSql, ex.Message, ex.StackTrace));
            }
            finally
            {
                sqlCon.Close();
            }
            return obj;
        }

        /// <summary>
        /// Execute a SQL non-query. No data will be returned, only the number of rows affected is returned.
        /// </summary>
        /// <param name="connectionString">SQL Connection string.</param>
        /// <param name="sql">The SQL Query string.</param>
        /// <param name="parameters">The parameters to be used in the query.</param>
        /// <returns>Returns the number of rows affected.</returns>
        public static object ExecuteNonQuery(string connectionString, string sql, List<IDataParameter> parameters)
        {
            // A null list is treated as no parameters.
            parameters = parameters ?? new List<IDataParameter>();

            IDbConnection sqlCon = new SqlConnection(connectionString);
            try
            {
                using (IDbCommand cmd = new SqlCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sql;
                    cmd.Connection = sqlCon;
                    cmd.CommandTimeout = 600;
                    foreach (IDataParameter parameter in parameters)
                    {
                        // Each parameter is copied to a SqlParameter with only its name and value,
                        // so its direction, type and size are dropped.
                        SqlParameter param = new SqlParameter(parameter.ParameterName, parameter.Value);
                        cmd.Parameters.Add(param);
                    }
                    sqlCon.Open();
                    // The count is boxed as an int. A failure returns null instead of a count, so
                    // callers must check before unboxing.
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                AdminStudio.Logger.Logging.logger.Error(string.Format(Properties.Resources.Msg_Err_AdoHlpr_ExecSclrFld, sql, ex.Message, ex.StackTrace));
            }
            finally
            {
                sqlCon.Close();
                sqlCon.Dispose();
            }
            return null;
        }

        /// <summary>
        /// Executes the supplied SQL and returns a dataset
        /// </summary>
        /// <param name="connectionString">The conection string to use.</param>
        /// <param name="sql">The SQL statement to be run.</param>
        /// <returns>An ADO.Net DataSet, containing the results of the query</returns>
        public static DataSet ExecuteSQLAndReturnDataSet(string connectionString, string sql)
        {
            DataSet ds = new DataSet();
            IDbConnection sqlCon = new SqlConnection(connectionString);
            try
            {
                using (IDbCommand cmd = new SqlCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sql;
                    cmd.Connection = sqlCon;
                    cmd.CommandTimeout = 600;
                    sqlCon.Open();

                    SqlDataAdapter adapter = new SqlDataAdapter();
                    ((IDbDataAdapter)adapter).SelectCommand = cmd;
                    // Fill uses the connection that is already open and leaves it open. The
                    // finally block closes and disposes it.
                    adapter.Fill(ds);
                }
            }
            catch (Exception ex)
            {
                AdminStudio.Logger.Logging.logger.Error(string.Format(Properties.Resources.Msg_Err_AdoHlpr_ExecSclrFld, sql, ex.Message, ex.StackTrace));
            }
            finally
            {
                sqlCon.Close();
                sqlCon.Dispose();
            }
            // On failure the DataSet is returned empty, not null.
            return ds;
        }

        /// <summary>
        /// Executes the stored procedure and returns a dataset
        /// </summary>
        /// <param name="connectionString">The conection string to use.</param>
        /// <param name="spName">The stored procedure name to use.</param>
        /// <returns>An ADO.Net DataSet, containing the results of the query</returns>
        public static DataSet ExecuteSPAndReturnDataSet(string connectionString, string spName)
        {
            DataSet ds = new DataSet();
            IDbConnection sqlCon = new SqlConnection(connectionString);
            try
            {
                using (IDbCommand cmd = new SqlCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = spName;
                    cmd.Connection = sqlCon;
                    cmd.CommandTimeout = 600;
                    sqlCon.Open();

                    SqlDataAdapter adapter = new SqlDataAdapter();
                    ((IDbDataAdapter)adapter).SelectCommand = cmd;
                    adapter.Fill(ds);
                }
            }
            catch (Exception ex)
            {
                AdminStudio.Logger.Logging.logger.Error(string.Format(Properties.Resources.Msg_Err_AdoHlpr_ExecSPFld, spName, ex.Message, ex.StackTrace));
            }
            finally
            {
                sqlCon.Close();
                sqlCon.Dispose();
            }
            return ds;
        }

        /// <summary>
        /// Executes the stored procedure and returns a dataset
        /// </summary>
        /// <param name="connectionString">The conection string to use.</param>
        /// <param name="spName">The stored procedure name to use.</param>
        /// <param name="parameters">The parameters to be used in the query.</param>
        /// <returns>An ADO.Net DataSet, containing the results of the query</returns>
        public static DataSet ExecuteSPAndReturnDataSet(string connectionString, string spName, List<IDataParameter> parameters)
        {
            DataSet ds = new DataSet();
            IDbConnection sqlCon = new SqlConnection(connectionString);
            try
            {
                using (IDbCommand cmd = new SqlCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = spName;
                    cmd.Connection = sqlCon;
                    cmd.CommandTimeout = 600;
                    sqlCon.Open();
                    // Unlike ExecuteNonQuery, this method does not handle a null list: a null
                    // parameters argument throws, and the exception is logged and an empty DataSet
                    // returned.
                    foreach (IDataParameter parameter in parameters)
                    {
                        SqlParameter param = new SqlParameter(parameter.ParameterName, parameter.Value);
                        cmd.Parameters.Add(param);
                    }                    

                    SqlDataAdapter adapter = new SqlDataAdapter();
                    ((IDbDataAdapter)adapter).SelectCommand = cmd;
                    adapter.Fill(ds);
                }
            }
            catch (Exception ex)
            {
                AdminStudio.Logger.Logging.logger.Error(string.Format(Properties.Resources.Msg_Err_AdoHlpr_ExecSPFld, spName, ex.Message, ex.StackTrace));
            }
            finally
            {
                sqlCon.Close();
                sqlCon.Dispose();
            }
            return ds;
        }
    }
}
