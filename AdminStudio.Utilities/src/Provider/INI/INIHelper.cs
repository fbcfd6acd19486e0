using System.Text;
using System.Runtime.InteropServices;

namespace AdminStudio.Utilities.Provider.INI
{
    /// <summary>
    /// Support methods for reading, writing, updating INI file.
    /// </summary>
    public class INIHelper
    {
        #region [Fields]
        private string _path;
        #endregion

        #region [Constructor]
        /// <summary>
        /// Constructor with INI file path.
        /// </summary>
        public INIHelper(string INIPath)
        {
            _path = INIPath;
        }
        #endregion

        #region [Win API Method Delcaration]
        /// <summary>
        /// No CharSet is given, so the strings are marshalled as ANSI and the ANSI entry points are
        /// used.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        #endregion

        #region [Properties]
        /// <summary>
        /// Ini File path.
        /// </summary>
        public string Path
        {
            get 
            { 
                return _path; 
            }
            set 
            { 
                _path = value; 
            }
        }
        #endregion

        #region [Methods]

        /// <summary>
        /// Writes into INI file a simple string value.
        /// </summary>
        /// <param name="Section">INI section name.</param>
        /// <param name="Key">Key name.</param>
        /// <param name="Value">String value.</param>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            // A null Key deletes the whole section and a null Value deletes the key. The return
            // value is ignored.
            WritePrivateProfileString(Section, Key, Value, _path);
        }

        /// <summary>
        /// Reads from INI file, returning associated string value.
        /// </summary>
        /// <param name="Section">INI section name.</param>
        /// <param name="Key">Key name.</param>
        /// <returns>Returns associated string value.</returns>
        public string IniReadValue(string Section, string Key, string def = "")
        {
            StringBuilder sb = new StringBuilder(255);
            // Values longer than 254 characters are cut off, because the buffer holds 255
            // characters including the terminating null.
            GetPrivateProfileString(Section, Key, def, sb, 255, _path);
            return sb.ToString();
        }

        /// <summary>
        /// Writes into INI file a bool value.
        /// </summary>
        /// <param name="Section">INI section name.</param>
        /// <param name="Key">Key name.</param>
        /// <param name="Value">Bool value.</param>
        public void IniWriteValue(string Section, string Key, bool Value)
        {
            string writeVal = (Value == true) ? "1" : "0";
            WritePrivateProfileString(Section, Key, writeVal, _path);
        }

        /// <summary>
        /// Reads from INI file, returning bool value.
        /// </summary>
        /// <param name="Section">INI section name.</param>
        /// <param name="Key">Key name.</param>
        /// <param name="bDefault">Default false.</param>
        /// <returns>Returns associated bool value.</returns>
        public bool IniReadValue(string Section, string Key, bool bDefault)
        {
            StringBuilder sb = new StringBuilder(255);
            // The default is passed as "1" or "0", so a missing key reads back as the default.
            GetPrivateProfileString(Section, Key, (bDefault == true) ? "1" : "0", sb, 255, _path);

            if (sb.Length > 0)
            {
                // CompareTo returns 0 only for exactly "0", which becomes false. Any other text,
                // such as "true" or "no", becomes true.
                return System.Convert.ToBoolean(sb.ToString().CompareTo("0"));
            }
            // This is reached only when the key exists with an empty value.
            return bDefault;
        }
        #endregion
    }
}
