using System; 

namespace AdminStudio.Utilities.Provider.MSI
{
    /// <summary>
    /// Class providing support for Windows Installer Views
    /// </summary>
    public class MsiView : MsiBase
    {
        #region Fields
        /// <summary>
        /// This stays null when OpenView or Execute throws in the constructor. Valid reports that
        /// state, and Fetch must not be called while it is null.
        /// </summary>
        private WindowsInstaller.View _view;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a Windows Installer view object
        /// </summary>
        /// <param name="database">The Windows Installer database object <see cref="WindowsInstaller.Database" />.</param>
        /// <param name="strSql">An SQL string that queries the database for data.</param>
        public MsiView(WindowsInstaller.Database database, string strSql)
            : this(database, strSql, null)
        {
        }

        /// <summary>
        /// Creates a Windows Installer view object and executes it with the given parameter record.
        /// </summary>
        /// <param name="database">The Windows Installer database object <see cref="WindowsInstaller.Database" />.</param>
        /// <param name="strSql">An SQL string that queries the database for data, using ? as parameter markers.</param>
        /// <param name="parameters">The record holding the values for the parameter markers, or null.</param>
        public MsiView(WindowsInstaller.Database database, string strSql, WindowsInstaller.Record parameters)
        {
            // Any failure is logged and swallowed rather than thrown, so callers must check Valid
            // after construction.
            try
            {
                _view = database.OpenView(strSql);
                // Execute runs right after OpenView, so the view can be fetched from or, for an
                // UPDATE or INSERT, has already been applied. A null record runs the query without
                // parameters.
                _view.Execute(parameters);
            }
            catch (Exception ex)
            {
                AdminStudio.Logger.Logging.logger.Error(ex.Message + "\n" + ex.StackTrace);
                if (_view != null)
                {
                    ReleaseComObject(_view);
                    _view = null;
                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether the view is valid.
        /// </summary>
        public bool Valid
        {
            get
            {
                return _view != null;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns a Record object containing the column values for the next row in the result set. 
        /// Each Fetch removes the row in the result set and moves to the next row. If no next row exists, null will be returned.
        /// </summary>
        /// <returns>The Windows Installer record <see cref="WindowsInstaller.Record" />.</returns>
        public WindowsInstaller.Record Fetch()
        {
            // This throws a NullReferenceException when the view failed to open, because there is
            // no Valid guard here.
            return _view.Fetch();
        }

        /// <summary>
        /// Disposes the Windows Installer View object <see cref="WindowsInstaller.View" />.
        /// </summary>
        /// <param name="disposing">Indicating whether this instance is Disposing.</param>
        protected override void Dispose(bool disposing)
        {
            // When disposing is false nothing is released, so the view's COM object is freed only
            // through an explicit Dispose.
            if (Valid && disposing)
            {
                ReleaseComObject(_view);
                _view = null;
            }
        }
        #endregion
    }
}
