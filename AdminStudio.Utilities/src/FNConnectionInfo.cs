/*
 * Parses or builds SQL Server connection settings and turns them into a DevExpress XPO connection
 * string. One constructor splits a raw key=value; string and maps the synonyms for server,
 * database, user and password onto properties. The other constructors take the parts directly.
 * Every path ends by capturing the machine name and calling CreateXPOConnectionString, which gets
 * a string from XPO's MSSqlConnectionProvider and strips double quotes from values other than
 * passwords. Equality and hashing use only server, database, user and password.
 */
using System;
using DevExpress.Xpo;

namespace AdminStudio.Utilities
{
    [Serializable] 
    public class FNConnectionInfo : IFNConnectionInfo 
    {
        /// <summary>
        /// Message for the ArgumentNullException thrown when a required part is null or empty.
        /// </summary>
        private const string STR_EMPTYPARAMS = "Connection parameters cannot be empty";
        
        // Parameter constants
        private const string STR_DATASOURCE = "DATA SOURCE";
        private const string STR_INITIALCATALOG = "INITIAL CATALOG";
        private const string STR_USERID = "USER ID";
        private const string STR_UID = "UID";
        private const string STR_PASSWORD = "PASSWORD";
        private const string STR_INTEGRATEDSECURITY = "INTEGRATED SECURITY";

        // Logging messages
        private const string STR_INVALIDKEYVALUE = "Key/Value connection string pair is invalid: {0}";
        /// <summary>
        /// Thrown by CreateXPOConnectionString for any ConnectionType other than the two
        /// authentication kinds it handles.
        /// </summary>
        private const string STR_INVALIDCONNECTIONTYPE = "ConnectionType cannot be an unknown type";

        private const string STR_PWD = "PWD";

        //  Connection string   
        private const string STR_SERVER = "SERVER";
        private const string STR_ADDRESS = "ADDRESS";
        private const string STR_ADDR = "ADDR";
        private const string STR_NETWORKADDRESS = "Network Address";
        private const string STR_DATABASE = "DATABASE";
        /// <summary>
        /// Warning for keys the parser skips; that pair's value is discarded and parsing continues.
        /// </summary>
        private const string STR_UNKNOWNCONNECTIONPARAM = "Unknown connection parameter {0}";

        /// <summary>
        /// These properties are set only inside the constructors.
        /// </summary>
        public string Server { get; private set; }
        public string Database { get; private set; }
        public string UserId { get; private set; }
        public string Password { get; private set; }
        /// <summary>
        /// XPO-format string built from the parsed parts; ADOConnectionString,
        /// NoProviderConnectionString and ToString all derive from it.
        /// </summary>
        public string ConnectionString { get; private set; }
        /// <summary>
        /// Machine name captured at construction; Equals and GetHashCode do not use it.
        /// </summary>
        public string ClientWorkstation { get; private set; }
        /// <summary>
        /// In the raw-string constructor this keeps its default value when no password key and no
        /// enabled Integrated Security key appear, and CreateXPOConnectionString then throws unless
        /// that default is one of the two handled kinds.
        /// </summary>
        public ConnectionType ConnectionType { get; private set; }

        /// <summary>
        /// Private and throwing, so no instance can be created without going through a constructor
        /// that takes connection parts.
        /// </summary>
        private FNConnectionInfo()
        {
            throw new NotImplementedException("Don't call this constructor");
        }

        // Create a new instance from an existing connection String
        public FNConnectionInfo(string rawConnectionString)
        {
            // A string of only semicolons passes this check, leaves every part unset and is left
            // to CreateXPOConnectionString.
            if (String.IsNullOrEmpty(rawConnectionString))
                throw new ArgumentNullException("rawConnectionString", STR_EMPTYPARAMS);
            
            // Split the connection string by key=val;key=val;
            var rawArray = rawConnectionString.Trim(';').Split(';');
            // Example: "Server=db1;Initial Catalog=Apps;Integrated Security=SSPI;" trims to three
            // pairs, which set Server to db1, Database to Apps and ConnectionType to Windows
            // authentication.
            foreach (var keyValPair in rawArray)
            {
                // The limit of 2 keeps any later '=' inside the value, so "Password=a=b" yields
                // key PASSWORD and value a=b.
                var keyVal = keyValPair.Split(new[] { '=' }, 2);
                // A segment with no '=' is logged and skipped rather than ending the parse.
                if (keyVal.Length != 2)
                {
                    Logger.Logging.logger.ErrorFormat(STR_INVALIDKEYVALUE, keyVal);
                    continue;
                }

                // The key is upper-cased and trimmed before the switch; the value is only trimmed,
                // so it keeps its case.
                var key = keyVal[0].ToUpper().Trim();
                var value = keyVal[1].Trim();

                switch (key)
                {
                    // Any of these synonyms sets Server, and if several appear, the last one wins.
                    case STR_SERVER:
                    case STR_ADDRESS:
                    case STR_ADDR:
                    case STR_NETWORKADDRESS:
                    case STR_DATASOURCE:
                        Server = value;
                        break;
                    // Either synonym sets Database, again with the last one winning.
                    case STR_DATABASE:
                    case STR_INITIALCATALOG:
                        Database = value;
                        break;
                    case STR_UID:
                    case STR_USERID:
                        UserId = value;
                        break;
                    // The last credential key read sets the type: a password makes SQL
                    // authentication, and an Integrated Security value other than "false" or "no"
                    // makes Windows authentication.
                    case STR_PWD:
                    case STR_PASSWORD:
                        ConnectionType = ConnectionType.SQLServerAuthentication;
                        Password = value;
                        break;
                    case STR_INTEGRATEDSECURITY:
                        if (!value.Equals("false", StringComparison.OrdinalIgnoreCase) &&
                            !value.Equals("no", StringComparison.OrdinalIgnoreCase))
                            ConnectionType = ConnectionType.WindowsAuthentication;
                        break;
                    // Unknown keys are only logged, so they never reach the rebuilt connection
                    // string.
                    default:
                        Logger.Logging.logger.WarnFormat(STR_UNKNOWNCONNECTIONPARAM, key);
                        break;
                }
            }

            // The raw string is not kept; ConnectionString is rebuilt from the parsed parts, so
            // unrecognised keys and the original formatting are dropped.
            ClientWorkstation = GetWorkstationName();
            ConnectionString = CreateXPOConnectionString(Server, Database, ConnectionType, UserId, Password);
        }

        /// <summary>
        /// Create a new connection info from the specified params
        /// </summary>
        public FNConnectionInfo(string server, string database, string userid, string password, ConnectionType connectionType)
        {
            // SQL authentication needs both a user ID and a password; the exception names userid
            // when it is empty, otherwise password.
            if (connectionType == ConnectionType.SQLServerAuthentication)
            {
                // check invalid params
                if (string.IsNullOrEmpty(userid) ||
                    string.IsNullOrEmpty(password))
                    throw new ArgumentNullException(string.IsNullOrEmpty(userid) ? "userid" : "password", STR_EMPTYPARAMS);
            }

            // Windows authentication discards any credentials passed in, so they affect neither
            // the connection string nor Equals.
            if (connectionType == ConnectionType.WindowsAuthentication)
            {
                userid = null;
                password = null;
            }

            // Server and database are validated inside the shared initialiser.
            FNConnectionInfoCreateCommon(connectionType, server, database, userid, password);
        }

        /// <summary>
        /// Create a new connection info from the specified params
        /// </summary>
        public FNConnectionInfo(string server, string database, string userid, string password)
        {
            // check invalid params
            if (String.IsNullOrEmpty(userid) ||
                String.IsNullOrEmpty(password))
                throw new ArgumentNullException(string.IsNullOrEmpty(userid) ? "userid" : "password", STR_EMPTYPARAMS);

            // This overload always uses SQL authentication, with the same credential checks as the
            // one above.
            FNConnectionInfoCreateCommon(ConnectionType.SQLServerAuthentication, server, database, userid, password);
        }

        /// <summary>
        /// Create a new connection info from the specified params
        /// </summary>
        public FNConnectionInfo(string server, string database)
        {
            // Windows authentication with no credentials, so UserId and Password end up null.
            FNConnectionInfoCreateCommon(ConnectionType.WindowsAuthentication, server, database);
        }

        /// <summary>
        /// Create a new connection info from the specified params
        /// </summary>
        protected void FNConnectionInfoCreateCommon(ConnectionType conType, string server, string database,
                                                    string userid = null, string password = null)
        {
            // check invalid params
            if (String.IsNullOrEmpty(server) || String.IsNullOrEmpty(database))
                throw new ArgumentNullException(string.IsNullOrEmpty(server) ? "server" : "database", STR_EMPTYPARAMS);

            // The properties are assigned before the string is built because the builder receives
            // them as arguments.
            Server = server;
            Database = database;
            UserId = userid;
            Password = password;
            ConnectionType = conType;
            ClientWorkstation = GetWorkstationName();
            ConnectionString = CreateXPOConnectionString(Server, Database, ConnectionType, UserId, Password);
        }

        public string ADOConnectionString { get {
            // Swaps the XPO provider entry for the SQL Server Native Client provider. The match is
            // on exact text, so a string without "XpoProvider=MSSqlServer;" comes back unchanged.
            return ConnectionString.Replace("XpoProvider=MSSqlServer;", "PROVIDER=SQLNCLI11;"); 
        } }

        public string NoProviderConnectionString { get {
            // Removes the entry up to but not including its semicolon; for example,
            // "XpoProvider=MSSqlServer;data source=x" becomes ";data source=x".
            var i = ConnectionString.IndexOf("XpoProvider=MSSqlServer;");
            return (i == -1)? ConnectionString: ConnectionString.Remove(i, ConnectionString.IndexOf(';', i) - i); 
        } }

        /// <summary>
        /// Gets the connection to the specified database
        /// </summary>
        private static string CreateXPOConnectionString(string server, string database, ConnectionType connectionType, string userid = null, string password = null)
        {
            String connectionString;
            // Windows authentication asks XPO for a string without credentials, SQL authentication
            // passes the user ID and password, and any other type throws.
            switch (connectionType)
            {
                case ConnectionType.WindowsAuthentication:
                    connectionString = DevExpress.Xpo.DB.MSSqlConnectionProvider.GetConnectionString(server, database);
                    break;
                case ConnectionType.SQLServerAuthentication:   
                    connectionString = DevExpress.Xpo.DB.MSSqlConnectionProvider.GetConnectionString(server, userid, password, database);
                    break;
                default:
                    throw new ArgumentException(STR_INVALIDCONNECTIONTYPE, "connectionType");
            }

            return SanitizeConnectionString(connectionString);
        }

        /// <summary>
        /// Sanitizes the connection string to remove the double quote characters
        /// </summary>
        private static string SanitizeConnectionString(string connectionString)
        {
            var conStrBuilder = new System.Text.StringBuilder();
            // Uses the same key=value splitting as the raw-string constructor.
            var rawArray = connectionString.Trim(';').Split(';');
            foreach (var keyValPair in rawArray)
            {
                var keyVal = keyValPair.Split(new[] { '=' }, 2);
                if (keyVal.Length != 2)
                {
                    Logger.Logging.logger.ErrorFormat(STR_INVALIDKEYVALUE, keyVal);
                    continue;
                }

                var key = keyVal[0].ToUpper().Trim();
                var value = keyVal[1].Trim();

                // Password pairs are copied verbatim and untrimmed, so any quotes inside a
                // password survive.
                if (key.In(STR_PWD, STR_PASSWORD))
                {
                    // No santization required for password
                    conStrBuilder.Append(String.Format("{0};", keyValPair));
                }
                else
                {
                    // Other pairs keep the key's original case, trimmed, and every double quote is
                    // removed from the value; for example, data source="srv" becomes data
                    // source=srv.
                    conStrBuilder.Append(String.Format("{0}={1};", keyVal[0].Trim(), value.Replace("\"", "")));
                }
            }

            // Each pair was appended with a trailing semicolon, so the final one is trimmed off.
            return conStrBuilder.ToString().TrimEnd(';');
        }

        /// <summary>
        /// Get the workstation name for the client computer
        /// </summary>
        private static string GetWorkstationName()
        {
            return System.Environment.MachineName;
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-add wrap on overflow instead of throwing, even in a
            // checked build.
            unchecked
            {
                // Starts at 5381 and folds in each character; for the text "ab", 5381*33+97 =
                // 177670, then 177670*33+98 = 5863208.
                int hash = 5381;

                // A null user or password counts as empty. With no separators, server "ab" with
                // database "c" hashes like server "a" with database "bc", and Equals still tells
                // them apart.
                var strHashItems = string.Format("{0}{1}{2}{3}", Server, Database, UserId ?? "", Password ?? "");
                for (int index = 0; index < strHashItems.Length; index++)
                {
                    char ch = strHashItems[index];
                    // (hash << 5) + hash computes hash * 33
                    hash = (hash << 5) + hash + Convert.ToInt32(ch);
                }

                return hash;
            }
        }

        public override string ToString()
        {
            // Returns the rebuilt XPO-format string, not the raw input.
            return ConnectionString;
        }

        public override bool Equals(object obj)
        {
            // Compares the same four properties that GetHashCode uses, so equal objects hash
            // equally; ConnectionType and ConnectionString are not compared.
            var conInfo = obj as FNConnectionInfo;

            // Does not check workstation name since XPO identified connections w/o a WS name
            return conInfo != null && (Server == conInfo.Server 
                && Database == conInfo.Database 
                && UserId == conInfo.UserId 
                && Password == conInfo.Password);
        }
    }
}
