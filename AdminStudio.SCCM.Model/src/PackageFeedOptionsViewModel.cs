/*
 * Holds package feed settings for the options view: download path, authentication mode, user name
 * and password, plus a dirty flag for the control. The password is stored as it is set and
 * returned decrypted.
 */
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider;

namespace AdminStudio.SCCM.Model
{
    public class PackageFeedOptionsViewModel
    {
        private string _password;
        private string _packageFeedDownloadPath;

        public bool IsControlDirty { get; set; }

        public string PackageFeedDownloadPath
        {
            get { return _packageFeedDownloadPath; }

            // Null or empty values are ignored and the previous path is kept. An equal value
            // leaves the field untouched.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (!value.Equals(_packageFeedDownloadPath))
                    {
                        _packageFeedDownloadPath = value;
                    }
                }
            }
        }

        public bool IsWindowsAuthentication { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// The setter stores the raw value. The getter returns that value passed through
        /// GeneralUtilities.DecryptString2, so the value set must be in the form DecryptString2
        /// reads.
        /// </summary>
        public string Password
        {
            get { return _originalPassword; }
            set { _password = value; }
        }

        private string _originalPassword
        {
            get { return GeneralUtilities.DecryptString2(_password); }
        }
    }
}
