/*
 * Runs code under another Windows identity. The constructor stores a user name, password, domain
 * and mode. Impersonate switches the calling thread to the chosen identity and keeps the resulting
 * context, and UndoImpersonation reverts through that context, so it only has an effect after
 * Impersonate. Anonymous mode changes nothing, logged-in mode impersonates the identity from
 * WindowsIdentity.GetCurrent, and every other mode logs on with the stored credentials and
 * impersonates a duplicate of the logon token.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace AdminStudio.Utilities.Provider
{
    public class ImpersonateUser
    {
        //Constructor
        public ImpersonateUser(string strUserName, string strPassword, string strDomainName)
        {
            this.m_strUserName = strUserName;
            this.m_strPassword = strPassword;
            // A null or empty domain is stored as a one-character string holding a NUL, so
            // LogonUser never receives null or an empty string for the domain.
            if (strDomainName == null || strDomainName == string.Empty)
            {
                this.m_strDomainName = "\0";
            }
            else
            {
                this.m_strDomainName = strDomainName;
            }
            // This overload always selects logon with the supplied credentials; the four-argument
            // constructor is needed for any other mode.
            this._impersonationType = ImpersonationType.USE_PROVIDED_CREDENTIALS;
        }

        //Constructor
        public ImpersonateUser(string strUserName, string strPassword, string strDomainName, ImpersonationType impersonationType)
        {
            this.m_strUserName = strUserName;
            this.m_strPassword = strPassword;
            if (strDomainName == null || strDomainName == string.Empty)
            {
                this.m_strDomainName = "\0";
            }
            else
            {
                this.m_strDomainName = strDomainName;
            }
            this._impersonationType = impersonationType;
        }

        #region -> private variables <-
        private readonly string m_strUserName;
        private readonly string m_strPassword;
        private readonly string m_strDomainName;
        private readonly ImpersonationType _impersonationType;
        /// <summary>
        /// Written by Impersonate and read by UndoImpersonation; it stays null in anonymous mode
        /// and until WindowsIdentity.Impersonate has been called.
        /// </summary>
        WindowsImpersonationContext impersonationContext;

        //Need to declare extern function to invokeWindows NT APIS
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]  //Imports advapi32.dll
        private static extern int LogonUser(
            string lpszUserName,
            string lpszDomain,
            string lpszPassword,
            int dwLogonType,
            int dwLogonProvider,
            ref IntPtr phToken); //Declares the external funcation


        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)] //Imports DLL's for Windows NT API
        private static extern int DuplicateToken(
            IntPtr hToken,
            int impersonationLevel,
            ref IntPtr hNewToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool RevertToSelf();

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool CloseHandle(IntPtr handle);

        const int LOGON32_LOGON_INTERACTIVE = 2;
        const int LOGON32_PROVIDER_DEFAULT = 0;
        #endregion

        public string UserName => this.m_strUserName;

        private bool ImpersonateLoggedInUser()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            if (identity != null)
            { // Get Current Windows Indetity
                impersonationContext = identity.Impersonate();
                return true;
            }
            return false;
        }

        public int Impersonate()
        {
            int returnValue;

            // Anonymous mode reports success without touching the thread identity or
            // impersonationContext.
            if (this._impersonationType == ImpersonationType.ANONYMOUS_USER)
            {
                returnValue = 0;
            }
            else if (this._impersonationType == ImpersonationType.LOGGED_IN_USER)
            {
                if (!ImpersonateLoggedInUser())
                {
                    returnValue = ErrorCodes.ERROR_FUNCTION_FAILED;
                }
                else
                {
                    returnValue = 0;
                }
            }
            else
            {
                // Any mode other than anonymous or logged-in, including USE_SYSTEM_ACCOUNT, takes
                // this credential logon path.
                WindowsIdentity tempWindowsIdentity;
                IntPtr token = IntPtr.Zero;
                IntPtr tokenDuplicate = IntPtr.Zero;

                // RevertToSelf ends any impersonation already active on the thread before the new
                // logon is attempted.
                if (RevertToSelf())
                {
                    // Only a LogonUser failure returns the Win32 error code directly, which
                    // SetLastError on the import makes readable; a failed RevertToSelf or
                    // DuplicateToken falls through to the cleanup below and ERROR_FUNCTION_FAILED.
                    if (LogonUser(this.m_strUserName, this.m_strDomainName, this.m_strPassword,
                                         LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, ref token) != 0)
                    {
                        if (DuplicateToken(token, 2, ref tokenDuplicate) != 0)
                        {
                            tempWindowsIdentity = new WindowsIdentity(tokenDuplicate);
                            impersonationContext = tempWindowsIdentity.Impersonate();
                            if (impersonationContext != null)
                            {
                                // Both handles are closed on success, leaving only
                                // impersonationContext for UndoImpersonation to use.
                                CloseHandle(token);
                                CloseHandle(tokenDuplicate);
                                return 0; // ERROR_SUCESS
                            }
                        }
                    }
                    else
                    {
                        return Marshal.GetLastWin32Error();
                    }
                }
                // A handle is closed only if LogonUser or DuplicateToken filled it, so a zero
                // handle is never passed to CloseHandle.
                if (token != IntPtr.Zero)
                {
                    CloseHandle(token);
                }
                if (tokenDuplicate != IntPtr.Zero)
                {
                    CloseHandle(tokenDuplicate);
                }
                returnValue = ErrorCodes.ERROR_FUNCTION_FAILED;
            }

            return returnValue;
        }

        public void UndoImpersonation()
        {
            // Without a stored context (anonymous mode, a failed Impersonate, or no call yet) this
            // does nothing; the field is not cleared after Undo.
            if (impersonationContext != null)
            {
                impersonationContext.Undo();
            }
        }

        /// <summary>
        /// Maps 1 to LOGGED_IN_USER, 2 to USE_PROVIDED_CREDENTIALS and 3 to USE_SYSTEM_ACCOUNT; any
        /// other value, such as 0 or 4, yields ANONYMOUS_USER.
        /// </summary>
        public static ImpersonationType GetImpersonationType(Int16 authenticationType)
        {
            ImpersonationType impersonationType = ImpersonationType.ANONYMOUS_USER;

            if (authenticationType == 1)
            {
                impersonationType = ImpersonationType.LOGGED_IN_USER;
            }
            else if (authenticationType == 2)
            {
                impersonationType = ImpersonationType.USE_PROVIDED_CREDENTIALS;
            }
            else if (authenticationType == 3)
            {
                impersonationType = ImpersonationType.USE_SYSTEM_ACCOUNT;
            }

            return impersonationType;
        }
    }
}
