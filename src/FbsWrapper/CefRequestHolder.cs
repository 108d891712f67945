using System;

namespace FbsWrapper
{
    /// <summary>
    /// Holds a native CefRequest for CefRequestWrapper and releases it once.
    /// </summary>
    internal unsafe class CefRequestHolder : IDisposable
    {
        private CefRequest* request;

        internal CefRequestHolder(CefRequest* request)
        {
            this.request = request;
        }

        public void Dispose()
        {
            if (request != null)
            {
                // The request's reference count sits 4 bytes in, after its vtable.
                Module1.ReleaseRefCount((CefRefCount*)((byte*)request + 4));
                request = null;
            }
        }
    }
}
