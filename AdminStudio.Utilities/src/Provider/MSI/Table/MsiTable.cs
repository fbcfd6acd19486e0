using WindowsInstaller;

namespace AdminStudio.Utilities.Provider.MSI.Table
{
    /// <summary>
    /// Provide an abstraction of windows installer table class to encapsulate the essential details available from the windows installer. 
    /// http://msdn.microsoft.com/en-us/library/aa368533(v=VS.85).aspx
    /// </summary>
    public abstract class MsiTable 
    {
        protected Database db;
        protected bool bValid = false;
        public bool Valid
        {
            get 
            { 
                return bValid; 
            }
        }

        /// <summary>
        /// bValid starts false. Each subclass sets it to true once it has confirmed that its row
        /// exists.
        /// </summary>
        protected MsiTable(Database database)
        {
            this.db = database;
        }

        /// <summary>
        /// Creates a record holding the given values as parameters for a query.
        /// </summary>
        /// <param name="values">The parameter values, in the order of the ? markers.</param>
        /// <returns>The record holding the values.</returns>
        protected static Record CreateRecord(params string[] values)
        {
            // A new Installer is created for each record, because this static helper has no access
            // to the one that opened db.
            Installer installer = new Installer();
            Record record = installer.CreateRecord(values.Length);
            for (int i = 0; i < values.Length; i++)
            {
                record[i + 1] = values[i];
            }
            return record;
        }
    }
}
