/*
 * Reads and writes catalog settings in a SQL Server database, one query per call, for extended
 * attributes, ignored tables, proxy and distribution servers, the software repository, ACE tests,
 * mobile custom tests, application model options, groups and the auto-import directory. The only
 * state shared by the methods is ConnectionString, read again on every call, and every query goes
 * through AdoHelper. Most values are formatted straight into SQL text after EscapeSqlValue doubles
 * their quotes; a few calls pass SqlParameter lists instead. Many methods catch and log exceptions
 * and hand back an empty or default result; others let exceptions reach the caller. Some calls
 * depend on earlier ones: SetConnectionPlugin finds its connection by the Name that
 * SetServerConnectionInfo stored, and ValidateCustomAceRulesInCatalog checks names where
 * SetCustomACERules put them.
 */
using AdminStudio.Logger;
using AdminStudio.Utilities.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Data.SqlClient;
using System.IO;
using System.Xml.Linq;

namespace AdminStudio.Utilities.Provider.Catalog
{
    /// <summary>
    /// Helper class to set/get values from catalog.
    /// </summary>
    public class CatalogHelper
    {
        /// <summary>
        /// Stores the connection string without checking it; only some methods test it for null or
        /// empty, log "Not connected to a catalog!" and return an empty result.
        /// </summary>
        public CatalogHelper(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Each method reads this value when it runs, so a new value takes effect on the next call.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Doubles each single quote so that the value can sit inside a '...' SQL literal, for
        /// example O'Brien becomes O''Brien. A null value stays null, and string.Format writes null
        /// as empty text, so the literal becomes ''.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma-separated list of IDs, which may be written as SQL literals, into raw
        /// values. Example: "N'A1', 'B''2' ,C3" becomes A1, B'2 and C3. Null or empty input gives
        /// an empty list. The split happens on every comma, including commas inside quotes.
        /// </summary>
        private static List<string> SplitTestIdList(string testIDs)
        {
            var values = new List<string>();
            if (string.IsNullOrEmpty(testIDs))
            {
                return values;
            }
            foreach (string part in testIDs.Split(','))
            {
                string item = part.Trim();
                // Removes only the N prefix and leaves the quoted text for the next step, so N'A1'
                // becomes 'A1'.
                if (item.StartsWith("N'", StringComparison.OrdinalIgnoreCase))
                {
                    item = item.Substring(1);
                }
                // Unwraps an item only when it is quoted at both ends, and turns doubled quotes
                // back into single ones, which undoes EscapeSqlValue. An item made of a single
                // quote character has length 1 and stays as it is.
                if (item.Length >= 2 && item[0] == '\'' && item[item.Length - 1] == '\'')
                {
                    item = item.Substring(1, item.Length - 2).Replace("''", "'");
                }
                // Drops the empty entries left by ",," or by a comma at the end.
                if (item.Length > 0)
                {
                    values.Add(item);
                }
            }
            return values;
        }

        #region Extended Attributes Data

        /// <summary>
        /// Returns the file path held in the schema info row with the highest UniqueID, the same
        /// row that SetExtendedAttributesDataFile updates. NULL, no row or any error (which is
        /// logged) gives an empty string.
        /// </summary>
        public string ExtendedAttributesDataFile
        {
            get
            {
                try
                {
                    object scalarValue = AdoHelper.ExecuteScalar(ConnectionString, "SELECT ExtendedAttributesFile FROM cssysSchemaInfo WHERE [UniqueID]=(SELECT MAX([UniqueID]) FROM [dbo].[cssysSchemaInfo])");
                    // ExecuteScalar can give null when there is no row and DBNull when the column
                    // is NULL, so both are checked before the cast.
                    if (scalarValue != null && scalarValue != DBNull.Value)
                    {
                        return (string)scalarValue;
                    }
                }
                catch (Exception ex)
                {
                    Logging.logger.Error(ex);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Saves the file path and the raw file bytes on the latest schema info row, empties
        /// cssysExtendedAttributeSchema, then fills it again from the XML in the file. ReadAllBytes
        /// throws if the file cannot be read, and nothing here catches that, so the exception
        /// reaches the caller before any SQL runs.
        /// </summary>
        public bool SetExtendedAttributesDataFile(string extendedAttributesDataFile)
        {
            byte[] extendedAttributesData = System.IO.File.ReadAllBytes(extendedAttributesDataFile);
            SqlParameter fileParameter = new SqlParameter("@ExtendedAttributesFile", extendedAttributesDataFile);
            SqlParameter dataParameter = new SqlParameter("@ExtendedAttributesData", extendedAttributesData);

            // A non-null result from ExecuteNonQuery counts as success; the later steps test
            // results the same way.
            bool cssysSchemaInfoUpdated = (AdoHelper.ExecuteNonQuery(ConnectionString, "UPDATE cssysSchemaInfo SET ExtendedAttributesFile = @ExtendedAttributesFile, ExtendedAttributesData = @ExtendedAttributesData WHERE [UniqueID]=(SELECT MAX([UniqueID]) FROM [dbo].[cssysSchemaInfo])", new List<IDataParameter> { fileParameter, dataParameter }) != null);
            // Runs whatever the UPDATE returned, because both statements run before the result is
            // combined.
            bool cssysExtendedAttributeSchemaEmptied = AdoHelper.ExecuteNonQuery(ConnectionString, "DELETE FROM cssysExtendedAttributeSchema", new List<IDataParameter>() { }) != null;

            // Because && short-circuits, the schema rows are only inserted when the update and the
            // delete both returned non-null.
            return cssysSchemaInfoUpdated && cssysExtendedAttributeSchemaEmptied && AddExtendedAttributeSchema(extendedAttributesData);
        }

        /// <summary>
        /// Writes the attributes the file defines into cssysExtendedAttributeSchema, where the data
        /// layer looks them up. The file is XML: one Attribute element under the root for each
        /// attribute, with the schema's columns as its attributes: Name, Type (0 text, 1 file,
        /// 2 selection, whose choices DefaultValue lists separated by semicolons), DefaultValue,
        /// FileFilter, DefaultFileExtension, Caption and HelpText.
        /// </summary>
        private bool AddExtendedAttributeSchema(byte[] extendedAttributesData)
        {
            // Type is not in this list because it is bound as an integer below rather than as
            // text.
            string[] columns = { "Name", "DefaultValue", "FileFilter", "DefaultFileExtension", "Caption", "HelpText" };
            using (MemoryStream stream = new MemoryStream(extendedAttributesData))
            {
                // XDocument.Load throws on malformed XML, and nothing here catches it. A root with
                // no Attribute children inserts nothing and returns true.
                foreach (XElement attribute in XDocument.Load(stream).Root.Elements("Attribute"))
                {
                    // The explicit string conversion of an XAttribute gives null when the
                    // attribute is missing, and the ?? then binds DBNull so that the column gets
                    // NULL. Example: <Attribute Name="Owner"/> binds @Name as Owner and the other
                    // five as NULL.
                    List<IDataParameter> parameters = columns.Select(column => (IDataParameter)new SqlParameter("@" + column, (object)(string)attribute.Attribute(column) ?? DBNull.Value)).ToList();
                    // A missing Type becomes 0 through the nullable conversion. A non-numeric Type
                    // makes the int? conversion throw a FormatException.
                    parameters.Add(new SqlParameter("@Type", (int?)attribute.Attribute("Type") ?? 0));
                    // Stops at the first failed insert and returns false. Rows inserted before it
                    // stay in the table.
                    if (AdoHelper.ExecuteNonQuery(ConnectionString, "INSERT INTO cssysExtendedAttributeSchema ([Type], [Name], [DefaultValue], [FileFilter], [DefaultFileExtension], [Caption], [HelpText]) VALUES (@Type, @Name, @DefaultValue, @FileFilter, @DefaultFileExtension, @Caption, @HelpText)", parameters) == null)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        #endregion
        #region Ignore Table List


        /// <summary>
        /// Maps table name to comment, with keys compared without regard to case. It reads the
        /// first result table by column position, 1 for the name and 2 for the comment, so the
        /// column order of cstblIgnoreTableList matters. Any error is logged and the entries read
        /// so far are returned.
        /// </summary>
        public Dictionary<string, string> GetIgnoreTableList()
        {
            var ignoreTableList = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            try
            {
                var ds = AdoHelper.ExecuteSQLAndReturnDataSet(ConnectionString, "SELECT * FROM cstblIgnoreTableList");
                if (ds.Tables.Count > 0)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        var tName = row[1];
                        var tComment = row[2];
                        // Skips a name that is already present, so with this comparer "Orders" and
                        // "ORDERS" keep only the first row's comment.
                        if (tName != null && tComment != null && !ignoreTableList.ContainsKey(tName.ToString()))
                        {
                            ignoreTableList.Add(tName.ToString(), tComment.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.logger.Error(ex);
            }
            return ignoreTableList;
        }

        /// <summary>
        /// Replaces the whole table with the given pairs: one TRUNCATE, then one INSERT per entry.
        /// An exception in the loop is logged and ends the loop, so the table keeps only the rows
        /// inserted before it, and an empty dictionary leaves the table empty.
        /// </summary>
        public void SetIgnoreTableList(Dictionary<string, string> ignoreTableList)
        {
            try
            {
                //Clean the table
                AdoHelper.ExecuteScalar(ConnectionString, "TRUNCATE TABLE cstblIgnoreTableList");

                //Insert the new rows
                foreach (var ignoreTableKeyValue in ignoreTableList)
                {
                    // Both the name and the comment are escaped because they sit inside quoted
                    // literals.
                    var sqlInsert = string.Format("INSERT INTO cstblIgnoreTableList (TableName, Comments) VALUES('{0}', '{1}')", EscapeSqlValue(ignoreTableKeyValue.Key), EscapeSqlValue(ignoreTableKeyValue.Value));
                    AdoHelper.ExecuteScalar(ConnectionString, sqlInsert);
                }
            }
            catch (Exception ex)
            {
                Logging.logger.Error(ex);
            }
        }

        #endregion
        #region Proxy Servers

        /// <summary>
        /// Returns a case-insensitive map keyed by the domain in column 2, not by the server in
        /// column 1, to a nested dictionary holding "UserName" and "Password". Two rows with the
        /// same domain make Add throw; that is caught and logged, and only the entries added before
        /// it are returned.
        /// </summary>
        public Dictionary<string, object> GetProxyServers()
        {
            Dictionary<string, object> serverCredentials = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            try
            {
                var ds = AdoHelper.ExecuteSQLAndReturnDataSet(ConnectionString, "SELECT * FROM [dbo].[cssysProxyConnectionInfo]");

                if (ds.Tables.Count > 0)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        var proxyServer = row[1];
                        var proxyDomain = row[2];
                        var proxyUserName = row[3];
                        var proxyPassword = row[4];

                        if (proxyServer != null && proxyDomain != null && proxyUserName != null && proxyPassword != null)
                        {
                            var userCredential = new Dictionary<string, object>();
                            userCredential.Add("UserName", proxyUserName.ToString());
                            userCredential.Add("Password", proxyPassword.ToString());
                            serverCredentials.Add(proxyDomain.ToString(), userCredential);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.logger.Error(ex);
            }
            return serverCredentials;
        }

        #endregion
        #region Distribution Servers

        /// <summary>
        /// With no server name, the inner joins return only connections that have a plugin mapping
        /// and a matching package type. With a name, the left outer joins return that connection
        /// even without a plugin, and the plugin columns are then DBNull.
        /// </summary>
        public List<ServerConnectionInfo> GetServerConnectionInfo(string server = null)
        {
            List<ServerConnectionInfo> piList = new List<ServerConnectionInfo>();

            try
            {
                string sql;
                // A non-null name, even an empty one, selects the filtered query.
                if (server != null)
                    sql = string.Format("SELECT Name, Server, ServerAuthentication, Username, Password, Object, Optional, ShareDirectory, ShareServerAuthentication, ShareUsername, SharePassword, pt.PluginID, pt.FileExtension, pt.PluginName, pt.PackageTypeDescription FROM cssysConnectionInfo cs LEFT OUTER JOIN dbo.cssysConnectionPlugin p on cs.Rowid = p.ConnectionRowID LEFT OUTER JOIN ASCMSupportedPackageTypes pt on p.PluginRowID = pt.OID WHERE Name = '{0}'", EscapeSqlValue(server));
                else
                    sql = "SELECT Name, Server, ServerAuthentication, Username, Password, Object, Optional, ShareDirectory, ShareServerAuthentication, ShareUsername, SharePassword, pt.PluginID, pt.FileExtension, pt.PluginName, pt.PackageTypeDescription FROM cssysConnectionInfo cs INNER JOIN dbo.cssysConnectionPlugin p on cs.Rowid = p.ConnectionRowID INNER JOIN ASCMSupportedPackageTypes pt on p.PluginRowID = pt.OID";

                DataSet ds = AdoHelper.ExecuteSQLAndReturnDataSet(ConnectionString, sql);

                if (ds.Tables.Count > 0)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        // Every item gets this helper's connection string, so it refers to the
                        // same catalog.
                        ServerConnectionInfo pi = new ServerConnectionInfo(ConnectionString);

                        // Name, Server, Username, Password, Object, Optional
                        pi.Name = row["Name"].ToString();
                        pi.Server = row["Server"].ToString();
                        // isDBNullInt turns a NULL authentication value into -1 before it is
                        // passed on.
                        pi.SetServerAuthFromInt(isDBNullInt(row["ServerAuthentication"]));
                        pi.Username = row["Username"].ToString();
                        pi.Password = row["Password"].ToString();
                        pi.Object = row["Object"].ToString();
                        // DistributionPoint is filled from the same Object column as Object.
                        pi.DistributionPoint = row["Object"].ToString();
                        // A NULL Optional column is read as false.
                        pi.Optional = row["Optional"] is DBNull ? false : Convert.ToBoolean(row["Optional"]);

                        // Network Share Connection Information
                        pi.ShareDirectory = row["ShareDirectory"] != System.DBNull.Value ? row["ShareDirectory"].ToString() : string.Empty;
                        pi.ShareUsername = row["ShareUsername"] != System.DBNull.Value ? row["ShareUsername"].ToString() : string.Empty;
                        pi.SharePassword = row["SharePassword"] != System.DBNull.Value ? row["SharePassword"].ToString() : string.Empty;
                        // A NULL share authentication is passed on as 0, unlike the server
                        // authentication above, which becomes -1.
                        pi.SetShareAuthFromInt(row["ShareServerAuthentication"] != System.DBNull.Value ? Convert.ToInt32(row["ShareServerAuthentication"]) : 0);


                        // Connection Plugin/Type
                        if (row.Table.Columns.Contains("PluginID"))
                        {
                            // DBNull.ToString() is an empty string, so a connection with no plugin
                            // from the outer join gets Guid.Empty.
                            if (!string.IsNullOrEmpty(row["PluginID"].ToString()))
                            {
                                pi.DeploymentData = (Guid)row["PluginID"];
                            }
                            else
                            {
                                pi.DeploymentData = System.Guid.Empty;
                            }
                        }

                        string ext = row["FileExtension"] != System.DBNull.Value ? row["FileExtension"].ToString() : string.Empty;
                        string pName = row["PluginName"] != System.DBNull.Value ? row["PluginName"].ToString() : string.Empty;
                        string dDesc = row["PackageTypeDescription"] != System.DBNull.Value ? row["PackageTypeDescription"].ToString() : string.Empty;
                        // Built from the package type columns, with empty strings in place of
                        // NULLs, and from the plugin ID set just above.
                        pi.DeploymentType = new SupportedPluginLite(pName, dDesc, ext, pi.DeploymentData);

                        // Finished reading the profile information, put it in the global pi list
                        piList.Add(pi);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.logger.Error(ex);
            }

            return piList;
        }

        /// <summary>
        /// Deletes by connection name, which is escaped because it is placed in a quoted literal.
        /// </summary>
        public bool DeleteServerConnectionInfo(ServerConnectionInfo connectionInfo)
        {
            string sql = string.Format("DELETE FROM csSysConnectionInfo where Name = '{0}'", EscapeSqlValue(connectionInfo.Name));

            AdoHelper.ExecuteNonQuery(ConnectionString, sql, new List<IDataParameter>() { });
            return true;
        }

        /// <summary>
        /// Writes a connection keyed by Name: if the lookup finds a row with that name it updates
        /// the row, otherwise it inserts one. It returns true when the statement's result is
        /// non-null, and false after logging any exception.
        /// </summary>
        public bool SetServerConnectionInfo(ServerConnectionInfo connectionInfo)
        {
            try
            {
                object scalarValue;
                string sql;

                string selectSql = string.Format("SELECT Server FROM cssysConnectionInfo WHERE Name ='{0}'", EscapeSqlValue(connectionInfo.Name));

                // The row counts as existing whenever ExecuteScalar returns anything other than
                // null.
                if (AdoHelper.ExecuteScalar(ConnectionString, selectSql) == null)
                {
                    // The two authentication values are written as numbers, and Optional as the
                    // text True or False, which SQL Server converts when it stores it in a bit
                    // column.
                    sql = string.Format("INSERT INTO cssysConnectionInfo (Name, Server, ServerAuthentication ,Username, Password, Object, Optional, ShareDirectory, ShareServerAuthentication, ShareUsername, SharePassword) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}')", EscapeSqlValue(connectionInfo.Name), EscapeSqlValue(connectionInfo.Server), connectionInfo.ServerAuthentication.AuthenticationTypeValue, EscapeSqlValue(connectionInfo.Username), EscapeSqlValue(connectionInfo.Password), EscapeSqlValue(connectionInfo.Object), connectionInfo.Optional, EscapeSqlValue(connectionInfo.ShareDirectory), connectionInfo.ShareServerAuthentication.AuthenticationTypeValue, EscapeSqlValue(connectionInfo.ShareUsername), EscapeSqlValue(connectionInfo.SharePassword));
                }
                else
                {
                    // Name appears both in SET and in WHERE through the same placeholder {10}, so
                    // the row keeps its name and a connection cannot be renamed this way.
                    sql = string.Format("UPDATE cssysConnectionInfo Set Name='{10}', Server='{0}',  ServerAuthentication='{1}', Username='{2}', Password='{3}', Object='{4}', Optional='{5}', ShareDirectory='{6}', ShareServerAuthentication='{7}', ShareUsername='{8}', SharePassword='{9}'  WHERE Name='{10}'", EscapeSqlValue(connectionInfo.Server), connectionInfo.ServerAuthentication.AuthenticationTypeValue, EscapeSqlValue(connectionInfo.Username), EscapeSqlValue(connectionInfo.Password), EscapeSqlValue(connectionInfo.Object), connectionInfo.Optional, EscapeSqlValue(connectionInfo.ShareDirectory), connectionInfo.ShareServerAuthentication.AuthenticationTypeValue, EscapeSqlValue(connectionInfo.ShareUsername), EscapeSqlValue(connectionInfo.SharePassword), EscapeSqlValue(connectionInfo.Name));
                }

                scalarValue = AdoHelper.ExecuteNonQuery(ConnectionString, sql, new List<IDataParameter>() { });

                return scalarValue != null;
            }
            catch (Exception ex)
            {
                Logging.logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Associate the distribution source/server with the associated plugin.
        /// </summary>
        /// <param name="connectionInfo"></param>
        /// <param name="pluginID"></param>
        /// <returns></returns>
        public bool SetConnectionPlugin(ServerConnectionInfo connectionInfo, Guid pluginID)
        {
            //lookup the connection rowid, this should be valid as we have already added the distribution source to the table.
            object cid = AdoHelper.ExecuteScalar(ConnectionString, string.Format("SELECT RowID FROM cssysConnectionInfo WHERE Name ='{0}'", EscapeSqlValue(connectionInfo.Name)));
            // The lookup is null when no connection has that name; the method then returns false
            // without touching cssysConnectionPlugin.
            if (cid != null)
            {
                try
                {
                    //check for a mapping, 
                    object scalarValue = AdoHelper.ExecuteScalar(ConnectionString, string.Format("SELECT ConnectionRowID, PluginRowID FROM cssysConnectionPlugin WHERE ConnectionRowID ={0}", cid));

                    //get the oid for the plugin
                    object oid = AdoHelper.ExecuteScalar(ConnectionString, string.Format("SELECT OID from ASCMSupportedPackageTypes where PluginID='{0}'", pluginID));

                    // With no mapping yet a row is inserted; otherwise the existing mapping is
                    // pointed at the new plugin.
                    if (scalarValue == null)
                    {
                        //insert
                        scalarValue = AdoHelper.ExecuteNonQuery(ConnectionString, string.Format("INSERT INTO cssysConnectionPlugin (ConnectionRowID, PluginRowID) VALUES( {0}, {1})", cid, oid), new List<IDataParameter>() { });
                    }

                    else
                    {
                        //update
                        scalarValue = AdoHelper.ExecuteNonQuery(ConnectionString, string.Format("UPDATE cssysConnectionPlugin SET PluginRowID = {0} WHERE ConnectionRowID = {1}", oid, cid), new List<IDataParameter>() { });
                    }

                    // Any exception is logged and falls through to the false return below.
                    return scalarValue != null;
                }
                catch (Exception ex)
                {
                    Logging.logger.Error(ex);
                }
            }
            return false;
        }

        public bool ArePluginTypesInitialized()
        {
            // COUNT(*) comes back as a boxed int, so the cast holds, and the result is true when
            // the package type table has at least one row.
            return (int)AdoHelper.ExecuteScalar(ConnectionString, "SELECT Count(*) FROM ASCMSupportedPackageTypes") > 0 ? true : false;
        }

        #endregion
        #region Software Repository Information

        /// <summary>
        /// Returns the first row of cssysSoftRepAttributes as a SoftwareRepositoryInfo. With no
        /// rows, or after a logged error, it returns a new object with its fields unset.
        /// </summary>
        public SoftwareRepositoryInfo GetSoftwareRepository()
        {
            SoftwareRepositoryInfo item = new SoftwareRepositoryInfo();

            try
            {
                using (DataSet ds = AdoHelper.ExecuteSQLAndReturnDataSet(ConnectionString, "SELECT ProxyAccountName, ProxyAccountPassword, RootDirectory, SchemaVersion FROM cssysSoftRepAttributes"))
                {
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        // The return inside the loop means only the first row is read.
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {
                            item.ProxyUserID = row[0].ToString();
                            item.ProxyPassword = row[1].ToString();
                            item.SoftwareRepositoryLocation = row[2].ToString();
                            item.SchemaVersion = row[3].ToString();
                            return item;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.logger.Error(ex);
            }

            return item;
        }

        /// <summary>
        /// Clears cssysSoftRepAttributes and inserts one row, so the table ends up with a single
        /// row.
        /// </summary>
        public bool SetSoftwareRepository(string proxyUserID, string proxyPassword, string softwareRepositoryLocation, string schemaVersion)
        {
            object scalarValue = null;
            try
            {
                //there should only be 1 row in this table
                scalarValue = AdoHelper.ExecuteScalar(ConnectionString, "DELETE FROM cssysSoftRepAttributes");
                // The three text values are escaped for their quoted literals, and no parameter
                // list is passed because the values are already in the SQL text.
                scalarValue = AdoHelper.ExecuteNonQuery(ConnectionString, string.Format("INSERT INTO cssysSoftRepAttributes (ProxyAccountName, ProxyAccountPassword, RootDirectory, SchemaVersion) VALUES ('{0}', '{1}', '{2}', '1.00')", EscapeSqlValue(proxyUserID), EscapeSqlValue(proxyPassword), EscapeSqlValue(softwareRepositoryLocation)), null);
            }
            catch (Exception ex)
            {
                Logging.logger.Error(ex);
            }

            // This reflects only the insert: its row count, or null when it failed.
            return scalarValue != null;
        }

        #endregion
        #region ACE Testing

        /// <summary>
        /// Runs an ACE query and reads seven columns by position: type, category ID, category name,
        /// test name, brief description, status and internal ID. The public callers below all
        /// select their columns in that order. A conversion error on any row is logged, and the
        /// rows read before it are returned.
        /// </summary>
        private List<AceInfo> GetACEList(string sql)
        {
            var retVal = new List<AceInfo>();

            try
            {
                var ds = AdoHelper.ExecuteSQLAndReturnDataSet(ConnectionString, sql);

                if (ds.Tables != null)
                { 
                    if (ds.Tables.Count > 0)
                    { 
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {
                            AceInfo aceInfo = new AceInfo()
                            {
                                TestType = Convert.ToInt32(row[0]),
                                TestCategoryID = Convert.ToInt32(row[1]),
                                TestCategory = row[2].ToString(),
                                TestName = row[3].ToString(),
                                TestDescription = row[4].ToString(),
                                TestStatus = Convert.ToBoolean(row[5]),
                                TestIdInternal = row[6].ToString()
                            };
                            retVal.Add(aceInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.logger.Error(ex);
            }

            return retVal;
        }

        /// <summary>
        /// Get BP ACE lists
        /// </summary>
        /// <returns></returns>
        public List<AceInfo> GetBestPracticeACEList()
        {
            // Selects the seven columns GetACEList expects, joined to their category and limited
            // to TestType 0 or 17.
            return GetACEList("SELECT t.TestType, tg.OID, tg.CategoryDescription, t.TestName, t.TestBriefDescription, t.TestStatus, t.TestIdInternal from ASTest t INNER JOIN ASTestCategory tg on t.ParentCategory = tg.OID WHERE ((t.TestType = 0) or (t.TestType = 17))");
        }

        /// <summary>
        /// Get WTS ACE lists
        /// </summary>
        /// <returns></returns>
        public List<AceInfo> GetWTSACEList()
        {
            // Same column list as the other ACE queries, limited to TestType 2.
            return GetACEList("SELECT t.TestType, tg.OID, tg.CategoryDescription, t.TestName, t.TestBriefDescription, t.TestStatus, t.TestIdInternal from ASTest t INNER JOIN ASTestCategory tg on t.ParentCategory = tg.OID WHERE (t.TestType = 2)");
        }

        /// <summary>
        /// Get Conflict ACE lists
        /// </summary>
        /// <returns></returns>
        public List<AceInfo> GetConflictACEList()
        {
            // Same column list, limited to TestType 10, 18 or 28.
            return GetACEList("SELECT t.TestType, tg.OID, tg.CategoryDescription, t.TestName, t.TestBriefDescription, t.TestStatus, t.TestIdInternal from ASTest t INNER JOIN ASTestCategory tg on t.ParentCategory = tg.OID WHERE t.testtype in (10, 18, 28)");
        }

        /// <summary>
        /// Get Custom ACE lists
        /// </summary>
        /// <returns></returns>
        public List<AceInfo> GetCustomACEList()
        {
            // The four type numbers come from TestType enum members, the same set that
            // SetCustomACERules deletes and the custom count and list methods query.
            return GetACEList(String.Format("SELECT t.TestType, tg.OID, tg.CategoryDescription, t.TestName, t.TestBriefDescription, t.TestStatus, t.TestIdInternal from ASTest t INNER JOIN ASTestCategory tg on t.ParentCategory = tg.OID WHERE t.TestType IN({0},{1},{2},{3})", ((int)TestType.ttACE_Custom), ((int)TestType.ttACE_Custom_Conflict), ((int)TestType.ttACE_AppV_Custom), ((int)TestType.ttACE_AppV_Custom_Conflict)));
        }

        /// <summary>
        /// Get Mobile Custom Test ACE lists
        /// </summary>
        /// <returns>IPAWTS custom tests, grouped by category</returns>
        /// <param name="supportTestTypes">A type collection contains the supported custom type</param>
        public Dictionary<string, List<MobileTestInfo>> GetMobileTests(List<TestType> supportTestTypes)
        {
            // Turns the enum list into a comma list for SQL IN, for example two types with values
            // 5 and 7 give "5,7". A null list throws here, outside the try. An empty list gives
            // "IN ()", which the server rejects; that error is inside the try and is logged, and
            // the result is an empty dictionary.
            var standardStringOfTestTypes = string.Join(",", supportTestTypes.Select(p => (int)p));

            //get the standard Mobile test lists and the custom test lists one time
            string sql = string.Format("SELECT T.TestType, T.OID, TC.Name, T.TestName, T.TestBriefDescription, T.TestStatus, T.TestIDInternal, (case when(select Count(TestGroupId) from ASCustomTests where TestGroupID = T.TestIDInternal) > 0 Then 'True' ELSE 'False' end) as IsCustomTest from ASTest T INNER JOIN ASTestCategory TC on T.ParentCategory = TC.OID WHERE T.TestType in ({0})", standardStringOfTestTypes);

            // Category names map to their tests, with categories in the order they first appear in
            // the result.
            Dictionary<string, List<MobileTestInfo>> testGroupedByCategory = new Dictionary<string, List<MobileTestInfo>>();

            try
            {
                DataSet dataSet = AdoHelper.ExecuteSQLAndReturnDataSet(ConnectionString, sql);
                // Uses only the first result table of the query.
                EnumerableRowCollection<DataRow> standardTests = dataSet.Tables[0].AsEnumerable();

                // The direct cast to string throws on a NULL category name, and that ends the
                // whole grouping through the catch.
                IEnumerable<string> categoryNames = from row in standardTests
                                                    select (string)row["Name"];
                // For each distinct category the rows are scanned again for that category, so the
                // work grows with categories times rows.
                foreach (string categoryName in categoryNames.Distinct())
                {
                    List<MobileTestInfo> testInGroup = new List<MobileTestInfo>();

                    //get the test lists which associated with same category type from the standard test 
                    foreach (DataRow row in standardTests.Where(row => (string)row["Name"] == categoryName).ToList())
                    {
                        // Column 7 comes from the CASE in the query as the text True or False,
                        // which Convert.ToBoolean parses. It is True when ASCustomTests has any
                        // row whose TestGroupID is this test's internal ID.
                        testInGroup.Add(new MobileTestInfo()
                        {
                            TestType = Convert.ToInt32(row[0]),
                            TestCategoryID = Convert.ToInt32(row[1]),
                            TestCategory = row[2].ToString(),
                            TestName = row[3].ToString(),
                            TestBriefDescription = row[4].ToString(),
                            TestStatus = Convert.ToBoolean(row[5]),
                            TestIDInternal = row[6].ToString(),
                            IsCustomTest = Convert.ToBoolean(row[7].ToString())
                        });
                    }
                    testGroupedByCategory.Add(categoryName, testInGroup);
                }
            }
            catch (Exception ex)
            {
                Logging.logger.Error(ex);
            }

            return testGroupedByCategory;
        }

        /// <summary>
        /// Loads one test by internal ID, together with the query rows stored under that group ID.
        /// Any failure, including no matching test, where rows[0] throws, returns the default pair,
        /// whose Key and Value are both null.
        /// </summary>
        public KeyValuePair<MobileTestInfo, List<ASCustomTests>> FetchMobileTestDetails(string groupID)
        {
            try
            {
                string sql = string.Format(" select t.[TestType],t.[TestIdInternal],t.[TestName],t.[TestBriefDescription],t.[TestDescription],t.[TestHelpURL],tg.[Name] from [dbo].[ASTest] t, [dbo].[ASTestCategory] tg where t.[ParentCategory]=tg.[OID] and t.[TestIdInternal]=N'{0}'", EscapeSqlValue(groupID));
                DataRow[] rows = AdoHelper.ExecuteSQLAndReturnDataSet(ConnectionString, sql).Tables[0].Rows.Cast<DataRow>().ToArray();
                MobileTestInfo test = new MobileTestInfo();
                // Direct casts need the exact column types, an int for TestType and strings for
                // the text columns; a NULL in any of these throws and leads to the default result.
                test.TestType = (int)rows[0].ItemArray[0];
                test.TestIDInternal = (string)rows[0].ItemArray[1];
                test.TestName = (string)rows[0].ItemArray[2];
                test.TestBriefDescription = (string)rows[0].ItemArray[3];
                test.TestDescription = (string)rows[0].ItemArray[4];
                // A NULL help URL makes the cast throw, and this inner catch replaces it with
                // fixed placeholder text instead of failing the whole lookup.
                try
                {
                    test.TestHelpURL = (string)rows[0].ItemArray[5];
                }
                catch
                {
                    test.TestHelpURL = "www.yourcompany.com";
                }
                // Column 6 is the category Name from ASTestCategory, not its OID.
                test.TestCategory = (string)rows[0].ItemArray[6];

                sql = string.Format("Select * from [dbo].[ASCustomTests] where [TestGroupID]=N'{0}'", EscapeSqlValue(groupID));
                DataRow[] customTestRows = AdoHelper.ExecuteSQLAndReturnDataSet(ConnectionString, sql).Tables[0].Rows.Cast<DataRow>().ToArray();
                List<ASCustomTests> queriesList = new List<ASCustomTests>();
                foreach (DataRow row in customTestRows)
                {
                    queriesList.Add(new ASCustomTests()
                    {
                        testGroupID = (string)row.ItemArray[1],
                        testIDInternal = (string)row.ItemArray[2],
                        op = (Operator)row.ItemArray[3]
                    });
                }
                return new KeyValuePair<MobileTestInfo, List<ASCustomTests>>(test, queriesList);
            }
            catch
            {
                return default(KeyValuePair<MobileTestInfo, List<ASCustomTests>>);
            }
        }

        /// <summary>
        /// Makes the next group ID from the largest stored TestGroupID. Example: a maximum of TG041
        /// gives the digits 41, then 42, and the result TG042. MAX on strings compares them as
        /// text.
        /// </summary>
        public string FetchGroupID()
        {

            string sql = "Select max([TestGroupID]) from [dbo].[ASCustomTests]";
            object max = AdoHelper.ExecuteScalar(ConnectionString, sql);
            // An empty table gives "TG001" here. If the scalar is DBNull instead, Convert.ToString
            // gives an empty string, TryParse leaves 0, and the result is also TG001.
            if (max == null)
            {
                return "TG001";
            }
            else
            {
                int newID;
                // Only the first run of digits counts, and a value with no digits parses as 0.
                Int32.TryParse(System.Text.RegularExpressions.Regex.Match(System.Convert.ToString(max), @"\d+").Value, out newID);
                newID++;
                return "TG" + newID.ToString().PadLeft(3, '0');
            }
        }

        /// <summary>
        /// Fetches one group ID and gives it to every test in the dictionary, overwriting each
        /// key's TestIDInternal. Each test then gets its query rows and an ASTest row, and the
        /// shared ID is returned. Nothing here catches exceptions, and rows written before a
        /// failure stay.
        /// </summary>
        public string NewMobileTest(Dictionary<MobileTestInfo, List<ASCustomTests>> tests)
        {
            //write a new GroupID to catalog database
            string groupID = FetchGroupID();
            foreach (var test in tests)
            {
                //store test.Key.TestIDInternal as GroupID
                test.Key.TestIDInternal = groupID;

                //write operator/querries for the test to database
                System.Text.StringBuilder sb = new System.Text.StringBuilder("Insert into [dbo].[ASCustomTests] (TestGroupID,TestIDInternal,Operator) values");
                // Builds one multi-row VALUES list. Only AND and OR keep their enum value; any
                // other operator is stored as -1.
                foreach (var op in test.Value)
                {
                    if (op.op == Operator.AND || op.op == Operator.OR)
                        sb.Append(" ('" + EscapeSqlValue(test.Key.TestIDInternal) + "','" + EscapeSqlValue(op.testIDInternal) + "'," + (int)op.op + "),");
                    else
                        sb.Append(" ('" + EscapeSqlValue(test.Key.TestIDInternal) + "','" + EscapeSqlValue(op.testIDInternal) + "'," + -1 + "),");
                }
                // Removes the comma after the last tuple. Example with two queries: "values
                // ('TG002','X1',n), ('TG002','X2',-1)", where n is the integer of the AND or OR
                // member.
                string sql = sb.ToString().TrimEnd(new char[] { ',' });
                // With no queries the text would end in a bare "values", so the insert is skipped.
                if (test.Value.Count > 0)
                    AdoHelper.ExecuteSQLAndReturnDataSet(ConnectionString, sql);

                //write new ACE to database, the category is looked up by a sub query
                string categoryQuery = string.Format("Select [OID] from [dbo].[ASTestCategory] where [Name]=N'{0}'", EscapeSqlValue(test.Key.TestCategory));
                // TestIDExternal gets the same group ID as TestIdInternal, AvailableFixes and
                // DefaultFix are 0, and the status bool becomes 1 or 0.
                sql = string.Format("Insert into [dbo].[ASTest] (TestType,TestIdInternal,TestIDExternal,TestName,TestBriefDescription,TestDescription,TestStatus,AvailableFixes,DefaultFix,ParentCategory,TestHelpURL) values ({0},'{1}','{2}','{3}','{4}','{5}',{6},{7},{8},({9}),'{10}')", test.Key.TestType, EscapeSqlValue(test.Key.TestIDInternal), EscapeSqlValue(test.Key.TestIDInternal), EscapeSqlValue(test.Key.TestName), EscapeSqlValue(test.Key.TestBriefDescription), EscapeSqlValue(test.Key.TestDescription), test.Key.TestStatus ? 1 : 0, 0, 0, categoryQuery, EscapeSqlValue(test.Key.TestHelpURL));
                // These statements change rows and do not return data; the returned DataSet is not
                // used.
                AdoHelper.ExecuteSQLAndReturnDataSet(ConnectionString, sql);
            }
            return groupID;
        }

        /// <summary>
        /// Updates name, descriptions and help URL of each test, matched by TestIDInternal. The
        /// test's query rows are deleted and written again only when its list is not empty; with an
        /// empty list the stored rows stay. Exceptions are not caught here.
        /// </summary>
        public void EditMobileTest(Dictionary<MobileTestInfo, List<ASCustomTests>> tests)
        {
            string sql;
            //update edited ACE in to database
            foreach (var test in tests)
            {
                sql = string.Format("Update [dbo].[ASTest] set [TestName]=N'{0}', [TestBriefDescription]=N'{1}', [TestDescription]=N'{2}', [TestHelpURL]=N'{3}' where [TestIdInternal]=N'{4}'", EscapeSqlValue(test.Key.TestName), EscapeSqlValue(test.Key.TestBriefDescription), EscapeSqlValue(test.Key.TestDescription), EscapeSqlValue(test.Key.TestHelpURL), EscapeSqlValue(test.Key.TestIDInternal));
                AdoHelper.ExecuteSQLAndReturnDataSet(ConnectionString, sql);
                //update Querries if there is any.
                if (test.Value.Count > 0)
                {
                    // Deletes before inserting so that the group keeps only the new set of
                    // queries.
                    sql = string.Format("Delete from [dbo].[ASCustomTests] where [TestGroupID]=N'{0}'", EscapeSqlValue(test.Key.TestIDInternal));
                    AdoHelper.ExecuteSQLAndReturnDataSet(ConnectionString, sql);
                    System.Text.StringBuilder sb = new System.Text.StringBuilder("Insert into [dbo].[ASCustomTests] (TestGroupID,TestIDInternal,Operator) values");
                    // Same operator rule as NewMobileTest: AND and OR keep their value, anything
                    // else is written as -1.
                    foreach (var op in test.Value)
                    {
                        if (op.op == Operator.AND || op.op == Operator.OR)
                            sb.Append(" ('" + EscapeSqlValue(test.Key.TestIDInternal) + "','" + EscapeSqlValue(op.testIDInternal) + "'," + (int)op.op + "),");
                        else
                            sb.Append(" ('" + EscapeSqlValue(test.Key.TestIDInternal) + "','" + EscapeSqlValue(op.testIDInternal) + "'," + -1 + "),");
                    }
                    sql = sb.ToString().TrimEnd(new char[] { ',' });
                    AdoHelper.ExecuteSQLAndReturnDataSet(ConnectionString, sql);
                }
            }
        }
        /// <summary>
        /// Removes each test's ASTest row and then its ASCustomTests rows, both found by the key's
        /// TestIDInternal, which is also the group ID.
        /// </summary>
        public void DeleteCustomMobileTest(Dictionary<MobileTestInfo, List<ASCustomTests>> tests)
        {
            foreach (var test in tests)
            {
                AdoHelper.ExecuteSQLAndReturnDataSet(ConnectionString, string.Format("Delete from [dbo].[ASTest] where [TestIdInternal] = '{0}'", EscapeSqlValue(test.Key.TestIDInternal)));
                AdoHelper.ExecuteSQLAndReturnDataSet(ConnectionString, string.Format("Delete from [dbo].[ASCustomTests] where [TestGroupID] = '{0}'", EscapeSqlValue(test.Key.TestIDInternal)));
            }
        }
        /// <summary>
        /// Update the status of the selected mobile tests
        /// </summary>
        /// <returns></returns>
        public void SaveTestStatusChange(string testIDs, bool status)
        {
            // Accepts plain or SQL-quoted IDs, for example "N'A','B'" gives A and B. With none,
            // the method returns without running a query.
            List<string> ids = SplitTestIdList(testIDs);
            if (ids.Count == 0)
            {
                return;
            }
            var parameters = new List<IDataParameter>();
            var parameterNames = new List<string>();
            // Binds one parameter per ID, so A and B become @TestId0 and @TestId1 and the clause
            // reads "in (@TestId0,@TestId1)".
            for (int i = 0; i < ids.Count; i++)
            {
                string name = "@TestId" + i;
                parameterNames.Add(name);
                parameters.Add(new SqlParameter(name, ids[i]));
            }
            string sql = string.Format("Update [dbo].[ASTest] set [TestStatus]={0} where [TestIdInternal] in ({1})", status ? 1 : 0, string.Join(",", parameterNames));
            // Exceptions are not caught here and reach the caller.
            AdoHelper.ExecuteNonQuery(ConnectionString, sql, parameters);
        }

        /// <summary>
        /// Update the ACE selection status for the given ACEs.
        /// </summary>
        /// <param name="aceList"></param>
        public void SetACEsTestStatus(List<AceInfo> aceList)
        {
            try
            {
                List<string> sqlCommandList = new List<string>();

                // this is the name in input- is actually the "internal id"=testInternalID
                foreach (AceInfo ace in aceList)
                {
                    // Also raises OptimisticLockField by one on each matched row. This matches
                    // TestIdInternal against ace.TestName, the column where SetCustomACERules
                    // stores that name.
                    sqlCommandList.Add(String.Format("UPDATE [dbo].[ASTest] SET [TestStatus]={0}, [OptimisticLockField]=[OptimisticLockField]+1 WHERE [TestIdInternal]=N'{1}'", ace.TestStatus ? 1 : 0, EscapeSqlValue(ace.TestName)));
                }
                if (sqlCommandList.Count > 0)
                {
                    // All the updates go to AdoHelper in one ExecuteScalars call, and an empty
                    // list sends nothing.
                    AdoHelper.ExecuteScalars(ConnectionString, sqlCommandList);
                }
            }
            catch (Exception ex)
            {
                Logging.logger.Error(ex);
            }
        }

        /// <summary>
        /// Replaces all custom ACEs: first a delete of the four custom test types, then one insert
        /// per ACE, all sent together in one ExecuteScalars call. Exceptions are logged and not
        /// rethrown.
        /// </summary>
        public void SetCustomACERules(List<AceInfo> aceList, string CustomACEFile)
        {
            try
            {
                int i = 1;
                List<string> sqlCommandList = new List<string>();

                // We always have to clear the Custom ACE Rules before adding new one.
                string CustomAceFilename = Path.GetFileName(CustomACEFile);

                // Keeps the first 31 characters of the file name for TestSource, so a name of 40
                // characters loses its last 9.
                if (CustomAceFilename.Length > 31)
                {
                    CustomAceFilename = CustomAceFilename.Remove(31);
                }

                // The delete is first in the list, so it runs before the inserts.
                sqlCommandList.Add(String.Format("DELETE FROM [dbo].[ASTest] WHERE [TestType] IN({0},{1},{2},{3})", ((int)TestType.ttACE_Custom), ((int)TestType.ttACE_Custom_Conflict), ((int)TestType.ttACE_AppV_Custom), ((int)TestType.ttACE_AppV_Custom_Conflict)));

                foreach (AceInfo ace in aceList)
                {
                    // The way it was done in C++ code is wierd: ACEs are always added as "ACEx1","ACEx2"...ACEx[n]. Keep for backward compatibility.

                    string testIDInternal = String.Format("ACEx{0}", i++);
                    // Single quotes in these four texts become backticks instead of being doubled,
                    // so the stored text differs from the input. The file name and help URL are
                    // escaped instead.
                    string testShortDescr = ace.TestName.Replace('\'', '`');
                    string testBriefDescr = ace.TestBriefDescription.Replace('\'', '`');
                    string testDescr = ace.TestDescription.Replace('\'', '`');
                    string testFailureMessage = ace.TestFailureMessage.Replace('\'', '`');
                    // The placeholders are reordered: the ACE's TestName goes into TestIdInternal,
                    // the generated ACEx label into TestIdExternal, and the brief description into
                    // both TestName and TestBriefDescription. TestStatus is 1, and
                    // IsBestPracticeACE is 1 only for ttACE_Custom.
                    string insertString = String.Format("INSERT INTO [dbo].[ASTest] (TestType,TestIdInternal,TestIdExternal,TestName,TestBriefDescription,TestDescription,TestSource,TestStatus,TestFailureMessage,TestHelpURL,ParentCategory,IsBestPracticeACE,TestETR,AvailableFixes,DefaultFix,OptimisticLockField) VALUES ({0}, '{2}', '{1}', '{3}', '{3}', '{4}', '{5}', {6}, '{7}', '{8}', {9}, {10}, 0, 0, 0, 0)", ace.TestType, testIDInternal, testShortDescr, testBriefDescr, testDescr, EscapeSqlValue(CustomAceFilename), 1, testFailureMessage, EscapeSqlValue(ace.TestHelpURL), ace.TestCategoryID, (ace.TestType == (int)TestType.ttACE_Custom) ? 1 : 0);
                    sqlCommandList.Add(insertString);
                }

                if (sqlCommandList.Count > 0)
                {
                    AdoHelper.ExecuteScalars(ConnectionString, sqlCommandList);
                }
            }
            catch (Exception ex)
            {
                Logging.logger.Error(ex);
            }
        }

        /// <summary>
        /// Counts the rows of the four custom ACE types. A null scalar gives 0, and errors are not
        /// caught here.
        /// </summary>
        public int GetCustomAceRulesCountFromCatalog()
        {
            int retVal = 0;

            string sql = String.Format("SELECT COUNT(*) FROM [dbo].[ASTest] WHERE [TestType] IN({0},{1},{2},{3})", ((int)TestType.ttACE_Custom), ((int)TestType.ttACE_Custom_Conflict), ((int)TestType.ttACE_AppV_Custom), ((int)TestType.ttACE_AppV_Custom_Conflict));
            object count = AdoHelper.ExecuteScalar(ConnectionString, sql);
            if (count != null)
            {
                retVal = Convert.ToInt32(count);
            }

            return retVal;
        }

        /// <summary>
        /// Lists TestIdInternal for the four custom ACE types; for rows written by
        /// SetCustomACERules that is the ACE's TestName. Errors are logged and give the values read
        /// so far.
        /// </summary>
        public List<string> GetCustomAceRulesFromCatalog()
        {
            var retVal = new List<string>();

            string sql = String.Format("SELECT [TestIdInternal] FROM [dbo].[ASTest] WHERE [TestType] IN({0},{1},{2},{3})", ((int)TestType.ttACE_Custom_Conflict), ((int)TestType.ttACE_Custom), ((int)TestType.ttACE_AppV_Custom), ((int)TestType.ttACE_AppV_Custom_Conflict));
            try
            {
                var ds = AdoHelper.ExecuteSQLAndReturnDataSet(ConnectionString, sql);

                if (ds.Tables != null)
                {
                    if (ds.Tables.Count > 0)
                    {
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {
                            retVal.Add(row[0].ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.logger.Error(ex);
            }

            return retVal;
        }

        /// <summary>
        /// True when the catalog holds as many custom ACE rows as the list and every listed
        /// TestName is among their internal IDs. Two empty lists give true, and a count mismatch
        /// gives false without comparing names.
        /// </summary>
        public bool ValidateCustomAceRulesInCatalog(List<AceInfo> aceLst)
        {
            var customAceRulesFromCatalog = GetCustomAceRulesFromCatalog();

            if (customAceRulesFromCatalog.Count() != aceLst.Count())
            {
                return false;
            }

            if (customAceRulesFromCatalog.Any())
            {
                foreach (AceInfo ace in aceLst)
                {
                    if (!customAceRulesFromCatalog.Contains(ace.TestName))
                    {
                        return false;
                    }
                }
            }

            return true;
        }


        #endregion
        #region Enhanced Settings

        //IMPORTANT DEVELOPER NOTE ---------- 
        //If you make any changes to the ApplicationModelOption write additional logic in the code to translate the values properly into the catalog.
        
        static string[] excludePropertyName = new string[] { "Icon", "FID" };
        /// <summary>
        /// Options with these class names, or with a Name in excludePropertyName, are left out by
        /// GetApplicationModelOptions.
        /// </summary>
        static string[] excludePropertyClass = new string[] { "ASCMIpaDeepLinkContent", "ASCMApkDeepLinkContent", "ASCMAppxDeepLinkContent", "ASCMXapDeepLinkContent" };
        /// <summary>
        /// Value is the display text of the enum entry whose Enum equals the property Name and
        /// whose value equals its DefaultValue. It is NULL when no entry matches, and a subquery
        /// that matches more than one entry makes the query fail.
        /// </summary>
        private const string sqlApplicationModelOptionGet = @"
SELECT OID, Class, Name, DisplayName, DisplayOrder, Type, DefaultValue, 
  (Select e.DisplayText  From ASCMPropertyValueEnum e where e.Enum = Name and DefaultValue = e.value) as Value 
  FROM [dbo].[ASCMProperty]";
        /// <summary>
        /// Ordered by Enum and then DisplayOrder, which GetApplicationModelEnumValues needs because
        /// it starts a new group each time Enum changes.
        /// </summary>
        private const string sqlApplicationModelEnumGet = @"
SELECT  Enum, Value, DisplayText, DisplayOrder FROM [dbo].[ASCMPropertyValueEnum]  Order by Enum, DisplayOrder";

        /// <summary>
        /// Directories with no group get a NULL GroupName. A directory whose GroupRowID_ matches no
        /// group is left out by the inner join of the second part.
        /// </summary>
        private const string sqlAutoImportDirectoryGet = @"select RowID ,Directory,GroupRowID_ , NULL as GroupName, ShareUserName, SharePassword
                                                            from cstblSubscribedDirectory 
                                                            where GroupRowID_ IS Null
                                                            union
                                                            select sub.RowID, sub.Directory, sub.GroupRowID_, GroupName, ShareUserName, SharePassword
                                                            from cstblSubscribedDirectory sub
                                                            join cstblgroups on cstblgroups.RowID = GroupRowID_ ";




        /// <summary>
        /// {0} is the RowID, inserted unquoted, and the MERGE updates that row if it exists and
        /// otherwise inserts a new one with flags 0. The group is looked up by name in {2}, so an
        /// unknown name stores a NULL group.
        /// </summary>
        private const string sqlAutoImportDirectorySet = @"
MERGE INTO [dbo].[cstblSubscribedDirectory]  
USING 
  (Select {0} AS Search_Col) AS SRC
    ON [cstblSubscribedDirectory].RowID = Search_Col
WHEN MATCHED THEN
   UPDATE  
        SET Directory ='{1}',  GroupRowID_ = (select RowID from cstblGroups where GroupName = '{2}'), ShareUserName = '{3}', SharePassword = '{4}'
WHEN NOT MATCHED THEN
   Insert ( Directory, GroupRowID_ , flags, ShareUserName , SharePassword) Values ('{1}',  (select RowID from cstblGroups where GroupName = '{2}') , 0, '{3}', '{4}');";

        /// <summary>
        /// Only groups whose Properties is 0 or 1 are listed, sorted by name.
        /// </summary>
        private const string sqlGroupsGet = "select RowId, GroupName from cstblgroups where Properties in (0,1) order by GroupName";


        /// <summary>
        /// Gets the applicationModelOptions object
        /// </summary>
        /// <returns></returns>
        public ApplicationModelOptions GetApplicationModelOptions()
        {
            // Builds one CustomProperty per catalog property that passes the exclusion lists. An
            // error is logged and the options added before it are kept.
            ApplicationModelOptions options = new ApplicationModelOptions();
            try
            {
                using (DataSet ds = AdoHelper.ExecuteSQLAndReturnDataSet(ConnectionString, sqlApplicationModelOptionGet))
                {
                    if (ds.Tables != null && ds.Tables.Count > 0)
                    {
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {
                            // Exclude properties that we don't want to expose on the UI.
                            // The two properties with the names "Icon" and "FID" are internal to the AdminStudio Application Model.
                            // The Classes excluded are classes that are internal to the AdminStudio Application model. 

                            if (!Array.Exists(excludePropertyName, x => x.Equals(row["Name"].ToString())) &&
                                !(excludePropertyClass.Contains(row["Class"].ToString())))
                            {
                                ApplicationModelOption option = new ApplicationModelOption();
                                // isDBNullInt turns a NULL OID into -1; a non-int column type
                                // throws here.
                                option.OID = isDBNullInt(row["OID"]);
                                option.ClassName = row["Class"].ToString();
                                option.Name = row["Name"].ToString();
                                option.DisplayName = row["DisplayName"].ToString();
                                option.DisplayOrder = isDBNullInt(row["DisplayOrder"]);
                                option.OptionType = row["Type"].ToString();
                                option.DefaultValue = row["DefaultValue"].ToString();
                                // Properties with no matching enum entry show their raw
                                // DefaultValue as the value.
                                option.OptionValue = (string.IsNullOrEmpty(row["Value"].ToString()) ? option.DefaultValue : row["Value"].ToString());
                                var displayableClassname = ApplicationModelOptions.GetDisplayableClassName(option.ClassName);
                                options.Add(new CustomProperty(option.Name, option.DisplayName, option.DefaultValue, option.OptionValue, option.ClassName, option.OptionType, false, true, null, displayableClassname));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.logger.Error(ex);
            }

            return options;
        }

        /// <summary>
        /// Writes back only the properties marked dirty, one UPDATE each, matched by class and
        /// name, with all statements sent in one batch. Errors from the batch are logged.
        /// </summary>
        public void SetApplicationModelOptions(ApplicationModelOptions applicationModelOptions)
        {
            string updateSql = @"
UPDATE [dbo].[ASCMProperty]
SET DefaultValue='{0}' 
WHERE Class = '{1}' and Name='{2}'";
            List<string> updateCommandList = new List<string>();
            foreach (CustomProperty property in applicationModelOptions)
            {
                if (property.PIsDirty)
                {
                    // An enum-typed value stores its EnumValue, and any other value stores its
                    // Convert.ToString text; all three values are escaped.
                    updateCommandList.Add(string.Format(updateSql, EscapeSqlValue(Convert.ToString(property.POptionValue.GetType() == typeof(ASCMPropertyValueEnum) ? ((ASCMPropertyValueEnum)property.POptionValue).EnumValue : property.POptionValue)), EscapeSqlValue(property.PClassName), EscapeSqlValue(property.PName)));
                }
            }
            try
            {
                AdoHelper.ExecuteScalars(ConnectionString, updateCommandList);
            }
            catch (Exception ex)
            {
                Logging.logger.Error(ex);
            }
        }

        /// <summary>
        /// Groups enum rows into one ASCMPropertyValueGroupType per consecutive run of the same
        /// Enum. Example: rows (A,1),(A,2),(B,1) give group A with two values and group B with one.
        /// Errors from the query or the DisplayOrder cast are not caught.
        /// </summary>
        public List<ASCMPropertyValueGroupType> GetApplicationModelEnumValues()
        {
            List<ASCMPropertyValueGroupType> groups = new List<ASCMPropertyValueGroupType>();
            if (string.IsNullOrEmpty(ConnectionString))
            {
                Logging.logger.Error("Not connected to a catalog!");
            }
            else
            {
                // Starts empty, so the first row always opens a group unless its Enum is also
                // empty.
                string currentEnumValue = string.Empty;
                using (DataSet ds = AdoHelper.ExecuteSQLAndReturnDataSet(ConnectionString, sqlApplicationModelEnumGet))
                {
                    if (ds.Tables != null && ds.Tables.Count > 0)
                    {
                        ASCMPropertyValueGroupType currentGroup = null;
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {
                            if (!string.Equals(row["Enum"].ToString(), currentEnumValue))
                            {
                                //start a new group
                                currentEnumValue = row["Enum"].ToString();
                                currentGroup = new ASCMPropertyValueGroupType(row["Enum"].ToString());
                                groups.Add(currentGroup);
                            }
                            //add the enum value to the last group
                            (currentGroup).Add(row["Value"].ToString(), row["DisplayText"].ToString(), (int)row["DisplayOrder"]);
                        }
                    }
                }
            }

            return groups;
        }

        /// <summary>
        /// Maps each group's RowId, as text, to its name. Without a connection string it logs and
        /// returns an empty map; query errors are not caught.
        /// </summary>
        public Dictionary<string, string> GetGroups()
        {
            Dictionary<string, string> groups = new Dictionary<string, string>();

            if (string.IsNullOrEmpty(ConnectionString))
            {
                Logging.logger.Error("Not connected to a catalog!");
                return groups;
            }

            using (DataSet ds = AdoHelper.ExecuteSQLAndReturnDataSet(ConnectionString, sqlGroupsGet))
            {
                if (ds.Tables != null)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        groups.Add(row["RowId"].ToString(), row["GroupName"].ToString());
                    }
                }
            }

            return groups;
        }


        /// <summary>
        /// {0} is a numeric RowID inserted unquoted.
        /// </summary>
        private const string sqlGroupGet = "select GroupName from cstblgroups Where RowID = {0}";
        public string GetGroup()
        {
            if (string.IsNullOrEmpty(ConnectionString))
            {
                Logging.logger.Error("Not connected to a catalog!");
                return string.Empty;
            }

            // Always reads the name of the group with RowID 1.
            string returnValue = AdoHelper.ExecuteScalar(ConnectionString, string.Format(sqlGroupGet, "1")).ToString();
            return returnValue;
        }

        /// <summary>
        /// Gets the  AutoImportOptions object
        /// </summary>
        /// <returns></returns>
        public AutoImportOption GetAutoImportOptions()
        {
            // Without a connection string, or with no rows, this default option is returned.
            AutoImportOption option = new AutoImportOption();
            if (string.IsNullOrEmpty(ConnectionString))
            {
                Logging.logger.Error("Not connected to a catalog!");
            }
            else
            {
                using (DataSet ds = AdoHelper.ExecuteSQLAndReturnDataSet(ConnectionString, sqlAutoImportDirectoryGet))
                {
                    // Only the first row of the union is used, even when several directories are
                    // stored.
                    if (ds.Tables != null && ds.Tables[0].Rows.Count > 0)
                    {
                        DataRow row = ds.Tables[0].Rows[0];
                        if (row != null)
                        {
                            int rowId = (int)row["RowID"];
                            // An empty directory becomes null rather than an empty string.
                            string folder = (row["Directory"].ToString() != string.Empty ? row["Directory"].ToString() : null);
                            // A NULL group gives -1; otherwise the column is unboxed as int.
                            int groupId = (row["GroupRowID_"].ToString() != string.Empty ? (int)row["GroupRowID_"] : -1);
                            string groupName = row["GroupName"].ToString();
                            string user = row["ShareUsername"].ToString();
                            // The stored password goes through GeneralUtilities.DecryptString2
                            // before it reaches the option.
                            string password = GeneralUtilities.DecryptString2(row["SharePassword"].ToString());
                            // sqlAutoImportDirectoryGet does not select SupportedExtensions, so
                            // with that query this gives an empty string.
                            string supportedExtensions = row.Table.Columns.Contains("SupportedExtensions") ? row["SupportedExtensions"].ToString() : string.Empty;
                            option = new AutoImportOption(folder, true, groupId, rowId, user, password, supportedExtensions);
                            option.GroupName = groupName;
                        }
                    }
                }
            }

            return option;
        }

        public void SetAutoImportOptions(AutoImportOption aiOption)
        {
            try
            {
                // Formats the MERGE with the option's RowID and the escaped folder, group name,
                // user and password, then runs it. Any error is logged.
                AdoHelper.ExecuteScalar(ConnectionString, string.Format(sqlAutoImportDirectorySet, aiOption.RowID, EscapeSqlValue(aiOption.Folder), EscapeSqlValue(aiOption.GroupName), EscapeSqlValue(aiOption.User), EscapeSqlValue(aiOption.Password)));
            }
            catch (Exception ex)
            {
                Logging.logger.Error(ex);
            }
        }

        /// <summary>
        /// Gives -1 for DBNull and otherwise unboxes the value as int, which throws
        /// InvalidCastException for other boxed types such as long or short. Used here for OIDs,
        /// display orders and server authentication values.
        /// </summary>
        public int isDBNullInt(object target)
        {
            if (!(target is DBNull))
            {
                return (int)target;
            }
            else
            {
                return -1;
            }
        }

        #endregion
    }
}
