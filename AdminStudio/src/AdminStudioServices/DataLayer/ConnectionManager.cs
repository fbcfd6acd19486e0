/*
 * Supplies the services' database access. It reads the WebServiceCatalog connection string from
 * application configuration, turns it into connection info through FNConnectionInfoHelper, and
 * builds one DatabaseService from that info on first use.
 */
using AdminStudio.Logger;
using AdminStudio.SCCM.Model;
using System.Configuration;
using AdminStudio.Utilities;

namespace AdminStudioServices.DataLayer
{
    internal class ConnectionManager
    {
        #region Data

        const string STR_DBPROVIDER = @"PROVIDER=SQLOLEDB.1";
        private static DatabaseService _dbService;

        #endregion

        #region Static Class Methods

        /// <summary>
        /// Returns string.Empty when no connection strings are configured or none is named
        /// WebServiceCatalog; GetConnectionInfo still passes that empty string on.
        /// </summary>
        private static string GetConnectionString()
        {
            string connString = string.Empty;

            System.Configuration.ConnectionStringSettingsCollection connStrColl = ConfigurationManager.ConnectionStrings;

            if (connStrColl.Count > 0)
            {
                ConnectionStringSettings csSettings = connStrColl["WebServiceCatalog"];

                if (csSettings != null)
                {
                    connString = csSettings.ConnectionString;
                }
            }

            return connString;
        }

        internal static IFNConnectionInfo GetConnectionInfo()
        {
            return FNConnectionInfoHelper.GetConnectionInfo(GetConnectionString());
        }

        #endregion

        #region Properties

        /// <summary>
        /// Created on the first read and then cached in a static field, so configuration changes
        /// made after that read are not picked up.
        /// </summary>
        internal static DatabaseService DatabaseService
        {
            get
            {
                if (_dbService == null)
                {
                    _dbService = new DatabaseService(GetConnectionInfo());
                }

                return _dbService;
            }
        }

        #endregion


    }//EOF
}
