using System;
using WindowsInstaller;

namespace AdminStudio.Utilities.Provider.MSI.Table
{
    /// <summary>
    /// Provides methods to access and update Windows Installer property table.
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa371231(v=vs.85).aspx
    /// </summary>
    public class Property :MsiTable
    {
        #region [Fields]
        private string _property;
        private string _value;
        #endregion

        #region [Constructor]
        public Property(Database db, string id)
            : base(db)
        {
            _property = string.Empty;
            _value = string.Empty;
            // The lookup below uses this name, and the Value setter later decides between an
            // UPDATE and an INSERT based on whether this lookup found a row.
            _property = id;             
            string strQuery = "SELECT `Value` FROM `Property` WHERE `Property` = ?";

            WindowsInstaller.View view = db.OpenView(strQuery);
            view.Execute(CreateRecord(_property));
            Record record = view.Fetch();
            if (record != null)
            {
                _value = record[1];
                bValid = true;  
            }
            // The view is closed right after the single fetch so that it does not hold the
            // database.
            view.Close();
        }
        #endregion

        #region [Properties]
        public string PropertyName
        {
            get
            {
                return _property;
            }
        }

        public string Value
        {
            get 
            {
                return _value; 
            }
            set 
            { 
                string strQuery;
                Record parameters;

                // bValid is set to true after an INSERT, so a later set on the same object
                // updates the row that was inserted.
                if (bValid)
                {
                    strQuery = "UPDATE `Property` SET `Value` = ? WHERE `Property` = ?";
                    // The order differs between the two branches because of marker order: UPDATE
                    // binds the value first, INSERT binds the name first.
                    parameters = CreateRecord(value, _property);
                }
                else
                {
                    strQuery = "INSERT INTO `Property` (`Property`, `Value`) VALUES (?, ?)";
                    parameters = CreateRecord(_property, value);
                }

                WindowsInstaller.View view = db.OpenView(strQuery);
                if (view != null)
                {
                    // The cached _value is updated so the Value getter returns the value just
                    // written.
                    view.Execute(parameters);
                    _value = value;
                    bValid = true;
                }
                else
                {
                    throw new Exception(string.Format("Error Setting the property using SQL: {0}", strQuery));
                }
            }
        }
        #endregion
    }
}
