using System;
using System.Runtime.InteropServices;

namespace AdminStudio.Utilities.Provider.MSI
{
    /// <summary>
    /// Provides DLL Interop for OS level methods.
    /// </summary>
    public class Interop
    {
        #region public fields
        /// <summary>
        /// The installation for the given user ok.
        /// </summary>
        public const long INSTALLMESSAGEMODE_USER = 0x03000000L;

        /// <summary>
        /// Window's Installer log mode and user.
        /// </summary>
        public const uint INSTALLLOGMODE_USER = 8;

        /// <summary>
        /// Defines a message type mask.
        /// </summary>
        public const uint MESSAGE_TYPE_MASK = 0xff000000;

        /// <summary>
        /// Represents the state of the interface of the current installation when no dialog boxes are displayed.
        /// </summary>
        public const int INSTALLUILEVEL_NONE = 2;

        /// <summary>
        /// Represents a custom action type of DLL stored in a binary table of an MSI.
        /// </summary>
        public const int ACTION_TYPE_DLL_IN_BINARY_TABLE = 0x00000001;

        /// <summary>
        /// Represents a custom action type of showing a JScript in line in the MSI.
        /// </summary>
        public const int ACTION_TYPE_INSCRIPT = 0x000000400;

        /// <summary>
        /// Represents the custom action type flag (msidbCustomActionTypeNoImpersonate) of running under the system account,
        /// without impersonation; an action without this flag runs impersonated as the current logged in user.
        /// </summary>
        public const int ACTION_TYPE_IMPERSONATE = 0x000000800;
        #endregion

        #region public API

        /// <summary>
        /// Delegate routines to be called when Windows Installer displays a progress bar or a message to the user.
        /// </summary>
        /// <param name="pvContext">The pvContext parameter contains the application-defined context information passed to the Windows Installer DLL,
        /// along with the delegate routine name, during installation.</param>
        /// <param name="iMessageType">The iMessageType parameter contains both the type of the message and the buttons in the message as specified by
        /// the user interface manager that generated the message. The user interface manager will include a flag from the following list.</param>
        /// <param name="szMessage">This parameter points to the string transmitted by Windows Installer to the external user interface process.</param>
        /// <returns>Returns zero or nonzero that specifies the button that the user pressed in response to the message.</returns>
        public delegate int Installui_Handler(IntPtr pvContext, uint iMessageType, string szMessage);

        /// <summary>
        /// Enables the installer to call a function to process progress, error, or other messages.
        /// http://msdn.microsoft.com/en-us/library/cc180607(v=vs.85).aspx
        /// </summary>
        /// <param name="puiHandler">Pointer to the external interface delegate routine which receives all logging and progress messages. 
        /// Use the Installui_Handler delegate as the handler for the function.</param>
        /// <param name="dwMessageFilter">DWORD value that specifies the message types to be passed to the external user interface handler. User messages are sent to the external handler. 
        /// This can be set using the INSTALLLOGMODE_MESSAGE_TYPE (0x03000000) flag, which includes the high- order bits of 0xFF000000.</param>
        /// <param name="pvContext">Pointer to an application-defined context data block. 
        /// The pvContext argument passed to MsiSetExternalUI is supplied back to the user interface handler. 
        /// This argument can be set to nullptr (IntPtr.Zero).</param>
        /// <returns>The return value is the value of the puiHandler delegate previously set for the given dwMessageFilter.</returns>
        [DllImport("msi.dll")]
        public static extern Installui_Handler MsiSetExternalUI([MarshalAs(UnmanagedType.FunctionPtr)] Installui_Handler puiHandler, uint dwMessageFilter, IntPtr pvContext);

        /// <summary>
        /// Specifies the user interface level during the current installation. 
        /// This function replaces it, or replaces the user interface handler set by a previous call to the MsiSetExternalUI function.
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/cc180596(v=vs.85).aspx
        /// </summary>
        [DllImport("msi.dll")]
        public static extern int MsiSetInternalUI(int dwUILevel, IntPtr phWnd);

        /// <summary>
        /// Checks that a file is a valid .msi file.
        /// </summary>
        /// <param name="szPackagePath">The path of the .msi file.</param>
        /// <returns>Returns error status.</returns>
        [DllImport("msi.dll")]
        public static extern uint MsiVerifyPackage(string szPackagePath);
        #endregion
    }
}
