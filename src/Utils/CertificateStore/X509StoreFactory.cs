using System.Security.Cryptography.X509Certificates;

namespace UiPath.Integration.OfficeExtensions.Utils.CertificateStore
{
    internal class X509StoreFactory : IX509StoreFactory
    {
        /// <summary>
        /// Creates an instance of an <see cref="X509StoreWrap"/> object initialized with the
        /// same constructor arguments as the <see cref="X509Store"/>
        /// </summary>
        public IX509Store Create(string storeName, StoreLocation storeLocation)
        {
            // Each call opens a new store handle, so the caller owns it and must dispose it.
            return new X509StoreWrap(storeName, storeLocation);
        }   
    }
}
