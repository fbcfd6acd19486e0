using System.Collections.Generic;

namespace AdminStudio.Utilities.Provider.MSI
{
    /// <summary>
    /// Class providing support for Windows Installer Database objects.
    /// </summary>
    public class MsiDatabase : MsiBase
    {
        #region Fields
        /// <summary>
        /// This stays null when the file does not exist or the open fails. Valid depends on it.
        /// </summary>
        private WindowsInstaller.Database _database;

        /// <summary>
        /// The mode is remembered so that Dispose commits only databases opened for transactions. A
        /// read-only database would reject a Commit.
        /// </summary>
        private WindowsInstaller.MsiOpenDatabaseMode _mode;
        /// <summary>
        /// Views made through GetView are tracked here so that Dispose can release them before the
        /// database. Views constructed directly, as in GetProperty, are not tracked.
        /// </summary>
        private List<MsiView> _views = new List<MsiView>();
        private WindowsInstaller.SummaryInfo _summaryInfo;
        private WindowsInstaller.Installer _installer;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a Windows Installer database object
        /// </summary>
        /// <param name="strMsiPath">Fully qualified path to the installation package to open</param>
        /// <param name="openMode">
        /// Mode for opening the database. This parameter can be one of the following values:
        /// 0 = msiOpenDatabaseModeReadOnly - The database is opened in read-only mode. 
        /// 1 = msiOpenDatabaseModeTransact - The database is opened in read/write transaction mode. 
        /// </param>
        public MsiDatabase(string strMsiPath, WindowsInstaller.MsiOpenDatabaseMode openMode = WindowsInstaller.MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly)
        {
            try
            {
                _mode = openMode;
                // A missing file leaves _database null instead of throwing, which makes the object
                // invalid without an error being logged.
                if (System.IO.File.Exists(strMsiPath))
                {
                    _installer = new WindowsInstaller.Installer();
                    _database = _installer.OpenDatabase(strMsiPath, openMode);
                }
            }
            catch (System.Exception ex)
            {
                AdminStudio.Logger.Logging.logger.Error(ex.Message + "\n" + ex.StackTrace);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Disposes the Windows Installer database object and applies any commited changes.
        /// </summary>
        /// <param name="disposing">Indicating whether this instance is Disposing.</param>
        protected override void Dispose(bool disposing)
        {
            if (Valid && disposing)
            {
                // Views are released before the database is committed and released, so no open
                // view still refers to the database.
                foreach (MsiView view in _views)
                {
                    view.Dispose();
                }
                _views.Clear();

                if (_mode == WindowsInstaller.MsiOpenDatabaseMode.msiOpenDatabaseModeTransact)
                {
                    // Without this Commit, every change made through SetProperty or GetView in
                    // transact mode is discarded when the database is released.
                    _database.Commit();
                }

                if (_summaryInfo != null)
                {
                    ReleaseComObject(_summaryInfo);
                    _summaryInfo = null;
                }

                // The database is released before the installer that created it.
                ReleaseComObject(_database);
                _database = null;

                ReleaseComObject(_installer);
                _installer = null;
            }
        }

        /// <summary>
        /// Creates a record holding the given values as parameters for a query.
        /// </summary>
        /// <param name="values">The parameter values, in the order of the ? markers.</param>
        /// <returns>The record, or null if no installer is available.</returns>
        private WindowsInstaller.Record CreateRecord(params string[] values)
        {
            // This returns null when the package did not open. MsiView then executes with no
            // parameters, and the query fails inside its try block.
            if (_installer == null)
            {
                return null;
            }

            // Record fields start at 1, not 0, which is why each value i goes to field i + 1. For
            // example, ("a", "b") fills fields 1 and 2.
            WindowsInstaller.Record record = _installer.CreateRecord(values.Length);
            for (int i = 0; i < values.Length; i++)
            {
                record[i + 1] = values[i];
            }
            return record;
        }
        #endregion

        #region Windows Installer Method Wrappers
        /// <summary>
        /// Gets a value indicating whether the Windows Installer Database is valid.
        /// </summary>
        public bool Valid
        {
            get
            {
                return _database != null;
            }
        }

        /// <summary>
        /// Wrapper class for Windows Installer Database object that gets a view object from the installer database. <see cref="WindowsInstaller.Database" />
        /// </summary>
        /// <param name="strSql">The SQL string that queries</param>
        /// <returns>Returns a Windows Installer view object <see cref="WindowsInstaller.View" />.</returns>
        public MsiView GetView(string strSql)
        {
            try
            {
                MsiView msiView = new MsiView(_database, strSql);
                _views.Add(msiView);
                return msiView;
            }
            catch (System.Exception ex)
            {
                AdminStudio.Logger.Logging.logger.Error(ex.Message + "\n" + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Wrapper class for Windows Installer Database object that gets a view object executed with the given parameters.
        /// </summary>
        /// <param name="strSql">The SQL string that queries, using ? as parameter markers.</param>
        /// <param name="parameters">The record holding the values for the parameter markers.</param>
        /// <returns>Returns a Windows Installer view object <see cref="WindowsInstaller.View" />.</returns>
        public MsiView GetView(string strSql, WindowsInstaller.Record parameters)
        {
            try
            {
                MsiView msiView = new MsiView(_database, strSql, parameters);
                _views.Add(msiView);
                return msiView;
            }
            catch (System.Exception ex)
            {
                AdminStudio.Logger.Logging.logger.Error(ex.Message + "\n" + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Wrapper class for Windows Installer Database object to get a property value.
        /// </summary>
        /// <param name="name">Property name</param>
        /// <returns>The property value</returns>
        public string GetProperty(string name)
        {
            string strValue = string.Empty;
            string strSql = "SELECT `Value` FROM `Property` WHERE `Property` = ?";

            // This view is disposed by using and is not added to _views. If the database is
            // invalid, the view is invalid too and Fetch throws.
            using (MsiView view = new MsiView(_database, strSql, CreateRecord(name)))
            {
                WindowsInstaller.Record record = view.Fetch();
                if (record != null)
                {
                    // When no row matches, the empty string is returned, which cannot be told
                    // apart from a property whose value is empty.
                    strValue = record[1];
                }
            }
            return strValue;
        }

        /// <summary>
        /// Wrapper class for Windows Installer Database object to update a property value.
        /// </summary>
        /// <param name="name">Name of the property to update.</param>
        /// <param name="value">Value of the property to update.</param>
        /// <returns>
        /// If property is updated return true, otherwise false.
        /// </returns>
        public bool SetProperty(string name, string value)
        {
            string strSql = "UPDATE Property SET Value = ? WHERE Property = ?";
            // The value comes first because the parameters bind in marker order: SET Value = ?
            // comes before WHERE Property = ?. This returns true even when no row matched, since
            // an UPDATE of zero rows still gives a view. The change persists only after Dispose
            // commits it.
            return GetView(strSql, CreateRecord(value, name)) != null;
        }

        /// <summary>
        /// Retrieves the Summary Info from the current database if one does not already exists. 
        /// Otherwise, the current instance of the <see cref="WindowsInstaller.SummaryInfo" /> is returned.
        /// </summary>
        /// <returns>An instance of the Windows Installer <see cref="WindowsInstaller.SummaryInfo" />.</returns>
        public WindowsInstaller.SummaryInfo GetSummaryInfo()
        {
            // The object is fetched once and cached. Dispose releases the cached object, so a
            // caller must not use it after the database is disposed.
            if (Valid && (_summaryInfo == null))
            {
                _summaryInfo = _database.SummaryInformation;
            }
            return _summaryInfo;
        }
        #endregion
    }
}
