using System.Security.Cryptography.X509Certificates;

namespace UiPath.Integration.OfficeExtensions.Utils.CertificateStore
{
    /// <summary>
    /// Returns a store built from these parameters, which spares callers the Initialize call; tests
    /// can substitute a fake.
    /// </summary>
    internal interface IX509StoreFactory
    {
        /// <summary>
        /// Creates the store instance.
        /// <para>This method is handy to abstract way constructor parameters</para>
        /// </summary>
        /// <param name="storeName">Store name. This can be any string. However, the Windows provides set of options.</param>
        /// <param name="storeLocation">Determines location of the store. The 'CurrentUser' will have different location from 'LocalMachine'.</param>
        IX509Store Create(string storeName, StoreLocation storeLocation);
    }
}
