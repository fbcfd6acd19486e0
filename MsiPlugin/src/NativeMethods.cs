/*
 * msi.dll imports for patching a package file on disk and for switching the installer's UI level,
 * with strings marshalled as Unicode.
 */
using System;
using System.Runtime.InteropServices;

namespace MsiPlugin
{
    internal static class NativeMethods
    {
        public const int INSTALLTYPE_NETWORK_IMAGE = 1;
        /// <summary>
        /// Windows Installer's silent UI level.
        /// </summary>
        public const int INSTALLUILEVEL_NONE = 2;
        
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiApplyPatch(string szPatchPackage, string szInstallPackage, int eInstallType, string szCommandLine);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiSetInternalUI(uint dwUILevel, IntPtr phWnd);
    }
}
