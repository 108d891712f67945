/*
 * Wraps a native IBrowserContext pointer in a managed object that implements FBS.IBrowserContext
 * and follows the standard Dispose pattern.
 */
using System;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace FbsWrapper
{
    internal class CsBrowserContext : FBS.IBrowserContext, System.IDisposable
    {
        public unsafe CsBrowserContext(IBrowserContext* pBrowserWindow)
        {
            // The pointer is stored as given, with no null check.
            m_pBrowserWindow = pBrowserWindow;
        }

        private unsafe IBrowserContext* m_pBrowserWindow;

        private void ReleaseManagedResources()
        {
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Managed cleanup runs only when disposing is true, as it is from the public
            // Dispose().
            if (disposing)
            {
                ReleaseManagedResources();
            }
        }
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // The class declares no finalizer, so this only affects subclasses that add one.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
