/*
 * Sets Windows Installer's internal UI level, silent by default, for the lifetime of the object;
 * Dispose puts back the level that MsiSetInternalUI returned.
 */
using System;

namespace MsiPlugin
{
    internal sealed class MsiUIHelper : IDisposable
    {
        private readonly uint _previous;

        public MsiUIHelper(uint uiLevel = NativeMethods.INSTALLUILEVEL_NONE)
        {
            _previous = NativeMethods.MsiSetInternalUI(uiLevel, IntPtr.Zero);
        }
        #region Implementation of IDisposable

        public void Dispose()
        {
            NativeMethods.MsiSetInternalUI(_previous, IntPtr.Zero);
        }

        #endregion
    }
}
