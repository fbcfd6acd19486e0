using System;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;

namespace AdminStudio.Utilities.Provider.MSI
{
    /// <summary>
    /// Provides support to release native COM objects, used by the MsiView and MsiDatabase classes.
    /// </summary>
    public abstract class MsiBase : IDisposable
    {
        /// <summary>
        /// Value using Microsoft.Win32.SafeHandles library, which is used as a safe native handler to clear up native resources.
        /// </summary>
        SafeFileHandle handle = new SafeFileHandle(IntPtr.Zero, true);

        /// <summary>
        /// Disposed safe handle flag
        /// </summary>
        private bool disposed = false;
        #region Methods

        /// <summary>
        /// Realeases the resources when GC decides to collect it.
        /// </summary>
        /// <param name="disposing">Indicating whether this instance is Disposing</param>
        protected abstract void Dispose(bool disposing);


        /// <summary>
        /// Dispose method to release native COM object resources.
        /// </summary>
        public void Dispose()
        {
            // only dispose once!
            if (!this.disposed)
            {
                // The subclass releases its COM objects before the placeholder handle is disposed.
                // The disposed flag makes further Dispose calls do nothing.
                this.Dispose(true);
                this.handle.Dispose();
                // mark the state as disposed
                this.disposed = true;
            }
            // This runs even on a repeat call. That has no effect here, because no finalizer is
            // declared in this class.
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Method to release a native COM object by decreasing its reference count.
        /// </summary>
        /// <param name="obj">The reference to a native COM object. </param>
        public void ReleaseComObject(object obj)
        {
            // This lowers the COM reference count by one. Setting obj to null afterwards clears
            // only the local copy, so callers must null their own field as well.
            if (Marshal.IsComObject(obj)) Marshal.ReleaseComObject(obj); else (obj as IDisposable)?.Dispose();
            obj = null;
        }
        #endregion
    }
}
