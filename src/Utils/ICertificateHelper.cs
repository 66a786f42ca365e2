/*
 * Imports the signing certificate of a named file; Execute calls it after registration.
 */
namespace UiPath.Integration.OfficeExtensions.Utils
{
    public interface ICertificateHelper
    {
        void ImportSigningCertificate(string targetPath, string fileName);
    }
}
