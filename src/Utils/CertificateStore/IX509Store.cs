using System;
using System.Security.Cryptography.X509Certificates;

namespace UiPath.Integration.OfficeExtensions.Utils.CertificateStore
{
    /// <summary>
    /// Call Initialize before Open, and Open before Add; Close or dispose afterwards, as in the
    /// wrapped framework store.
    /// </summary>
    internal interface IX509Store : IDisposable
    {
        /// <summary>
        /// Initializes the store
        /// </summary>
        /// <param name="storeName">Store name. This can be any string. However, the Windows provides set of options.</param>
        /// <param name="storeLocation">Determines location of the store. The 'CurrentUser' will have different location from 'LocalMachine'.</param>
        void Initialize(string storeName, StoreLocation storeLocation);

        /// <summary>
        /// Opens the store
        /// </summary>
        /// <param name="flags">Open mode. Usually we need 'ReadWrite' mode for installers.</param>
        void Open(OpenFlags flags);

        /// <summary>
        /// Adds the certificate to store
        /// </summary>
        /// <param name="certificate2">Certificate to add.</param>
        void Add(X509Certificate2 certificate2);

        /// <summary>
        /// Closes the store
        /// </summary>
        void Close();
    }
}
