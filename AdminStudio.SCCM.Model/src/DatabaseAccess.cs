/*
 * Keeps one cached XPO data layer for the process. The layer is tied to the most recent connection
 * string and is also installed as XpoDefault.DataLayer. CreateSession and CreateUnitOfWork can
 * switch databases first, then read DataLayer, whose getter calls ConnectDataLayer to reopen a
 * missing, broken or closed connection. connectionLock serialises creating and disposing the
 * layer.
 */
using AdminStudio.Logger;
using AdminStudio.SCCM.Interfaces;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using System;
using System.Windows;
using SE = System.Environment;

namespace AdminStudio.SCCM.Model
{
#pragma warning disable 0618
    /// <summary>
    /// WARNING - USERS OF THIS CLASS WILL BREAK IN THE FUTURE!
    /// </summary>
    [Obsolete("Use DatabaseService Class instead")]
    public static class DatabaseAccess
    {
        #region Private Static Members
        /// <summary>
        /// Connecting assigns this same instance to XpoDefault.DataLayer, and ReleaseDataLayer
        /// clears both references.
        /// </summary>
        private static IDataLayer _dataLayer;  //disconnected from teh DBFactory, caching in this class only
        /// <summary>
        /// Holds the last string given to InitializeDatabase and is null before that.
        /// ConnectDataLayer always builds from this value.
        /// </summary>
        private static string ConnectionString { get; set; }
        private static object connectionLock = new object();
        #endregion

        #region  Public Static Methods
        /// <summary>
        /// Create new session if no objects need to be refreshed
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static Session CreateSession(string connectionString = null)
        {
            // A null or empty argument keeps the current connection. A whitespace-only one reaches
            // InitializeDatabase and throws ArgumentNullException.
            if (!string.IsNullOrEmpty(connectionString))
            {
                InitializeDatabase(connectionString);
            }

            // Reading DataLayer runs ConnectDataLayer, so this check and the read below can each
            // reconnect.
            if (DataLayer == null)
            {
                throw new InvalidOperationException("No DataLayer connection available for Session creation");
            }

            return new Session(DataLayer);
        }

        public static UnitOfWork CreateUnitOfWork(string connectionString = null)
        {
            if (!string.IsNullOrEmpty(connectionString))
            {
                InitializeDatabase(connectionString);
            }

            if (DataLayer == null)
            {
                throw new InvalidOperationException("No DataLayer connection available for UnitOfWork creation");
            }

            return new UnitOfWork(DataLayer);
        }

        public static bool InitializeDatabase(string connectionString)
        {
            if (string.IsNullOrWhiteSpace(connectionString))
            { throw new ArgumentNullException("connectionString"); }

            // For an unchanged string nothing is torn down. The result is true only when a new
            // layer had to be created, and false when the existing connection is still usable.
            if (ConnectionString == connectionString)
            {
                return ConnectDataLayer(); // just in case the connection broke, try to reinstate it
            }

            ConnectionString = connectionString;
            // A changed string discards the default XPO session along with the cached layer, so no
            // session stays on the previous database.
            if (XpoDefault.Session != null)
            {
                XpoDefault.Session.Dispose();
                XpoDefault.Session = null;
            }

            ReleaseDataLayer();
            return ConnectDataLayer();
        }

        /// <summary>
        /// ConnectionString is left as it was, so the next DataLayer read reconnects to the old
        /// database.
        /// </summary>
        public static void InitializeEmptyConnection()
        {
            if (XpoDefault.Session != null)
            {
                XpoDefault.Session.Dispose();
                XpoDefault.Session = null;
            }
            ReleaseDataLayer();
        }

        /// <summary>
        /// Release current connection in preparation to delete the sdf file
        /// </summary>
        public static void ReleaseDataLayer()
        {
            // Holding the lock keeps this disposal from interleaving with ConnectDataLayer
            // creating a layer on another thread.
            lock (connectionLock)
            {
                if (_dataLayer != null)
                {
                    _dataLayer.Dispose();
                    _dataLayer = null;
                }

                if (XpoDefault.DataLayer != null)
                {
                    XpoDefault.DataLayer.Dispose();
                    XpoDefault.DataLayer = null;
                }
            }
        }

        public static bool ConnectDataLayer()
        {
            lock (connectionLock)
            {
                // Open, Connecting, Executing and Fetching states keep the existing layer and make
                // the method return false.
                if (_dataLayer == null ||
                    _dataLayer.Connection.State == System.Data.ConnectionState.Broken ||
                    _dataLayer.Connection.State == System.Data.ConnectionState.Closed)
                {
                    try
                    {
                        // With SchemaAlreadyExists, XPO does not create tables, so the database
                        // must already contain the schema.
                        _dataLayer = XpoDefault.GetDataLayer(ConnectionString, AutoCreateOption.SchemaAlreadyExists);

                        XpoDefault.DataLayer = _dataLayer;
                        SuppressReentrancy();
                    }
                    catch (Exception ex)
                    {
                        AdminStudio.Logger.Logging.logger.Error("A fatal error occurred while establishing a connection", ex);

                        // If GetDataLayer throws, _dataLayer keeps its previous value and the
                        // error reaches callers of DataLayer, CreateSession and CreateUnitOfWork.
                        throw;
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// this method just suppresses an error.
        /// </summary>
        private static void SuppressReentrancy()
        {
            // This static flag turns the checks off for every SimpleDataLayer in the process, not
            // only this one.
            SimpleDataLayer.SuppressReentrancyAndThreadSafetyCheck = true;
        }
        #endregion

        #region  Public Properties
        /// <summary>
        /// Each read may open a new connection or throw.
        /// </summary>
        public static IDataLayer DataLayer { get { ConnectDataLayer(); return _dataLayer; } }
        #endregion
    }
#pragma warning restore 0618
}
