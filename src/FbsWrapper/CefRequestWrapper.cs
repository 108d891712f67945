/*
 * Holds a CefRequestHolder behind IRequest and releases it through the Dispose pattern, disposing
 * the holder after ReleaseManagedResources runs.
 */
using CefDependency;
using System;
using System.Runtime.InteropServices;

namespace FbsWrapper {
    public class CefRequestWrapper : IRequest, IDisposable {
        internal CefRequestWrapper(CefRequestHolder wrappedRequest) {
            _wrappedRequest = wrappedRequest;
        }

        public void ReleaseManagedResources() {
        }

        /// <summary>
        /// The flag is marshaled as a one-byte value; when it is false nothing is released.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                try {
                    ReleaseManagedResources();
                } finally {
                    // Runs in finally so the holder is disposed even if ReleaseManagedResources
                    // throws.
                    _wrappedRequest.Dispose();
                }
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private readonly CefRequestHolder _wrappedRequest;
    }

}
