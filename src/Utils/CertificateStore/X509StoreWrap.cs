/*
 * Wraps an X509Store behind IX509Store so callers open a certificate store, add certificates to
 * it, close it and dispose it through this type. The constructor creates the store through
 * Initialize, and each other method forwards to that single instance. Disposal releases only the
 * instance that is current at that moment.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace UiPath.Integration.OfficeExtensions.Utils.CertificateStore
{
    /// <summary>
    /// Wrapper class for the <see cref="X509Store"/> object
    /// </summary>
    internal class X509StoreWrap : IX509Store, IDisposable
    {
        private bool _isDisposed;

        public X509StoreWrap(string storeName, StoreLocation storeLocation)
        {
            Initialize(storeName, storeLocation);
        }

        public X509Store X509StoreInstance { get; private set; }

        public void Initialize(string storeName, StoreLocation storeLocation)
        {
            X509StoreInstance = new X509Store(storeName, storeLocation);
        }

        public void Open(OpenFlags flags)
        {
            X509StoreInstance.Open(flags);
        }

        public void Add(X509Certificate2 certificate2)
        {
            X509StoreInstance.Add(certificate2);
        }

        public void Close()
        {
            X509StoreInstance.Close();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // _isDisposed makes repeated Dispose calls do nothing after the first, so the store is
            // disposed at most once.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    X509StoreInstance.Dispose();
                }

                _isDisposed = true;
            }
        }
    }
}
