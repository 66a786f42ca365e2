/*
 * Reads the Authenticode signing certificate of a file and, when its chain builds, adds it to an
 * injected certificate store; Program passes the CurrentUser TrustedPublisher store. Every step,
 * including each skip, is traced to the injected log writer.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using UiPath.Integration.OfficeExtensions.Utils.CertificateStore;

namespace UiPath.Integration.OfficeExtensions.Utils
{
    internal class CertificateHelper : ICertificateHelper
    {
        private readonly ILogWriter _logWriter;
        private readonly IX509Store _certificateStoreWrapper;

        public CertificateHelper(ILogWriter logWriter, IX509Store certificateStoreWrapper)
        {
            _logWriter = logWriter;
            _certificateStoreWrapper = certificateStoreWrapper;
        }

        /// <summary>
        /// Adds the Authenticode signer of targetPath\fileName to the store; an unsigned or
        /// unreadable file, or a signer whose chain is not trusted, only logs a trace and skips
        /// the import.
        /// </summary>
        public void ImportSigningCertificate(string targetPath, string fileName)
        {
            // Joined with one backslash, e.g. C:\Addin and X.dll give C:\Addin\X.dll.
            var dllFullPath = targetPath + @"\" + fileName;
            _logWriter.Trace($"{nameof(ImportSigningCertificate)} dllPath is " + dllFullPath);
            X509Certificate signerCertificate = null;
            try
            {
                // Only CryptographicException is caught here; any other exception from
                // CreateFromSignedFile propagates to the caller after the finally block runs.
                try
                {
                    signerCertificate = X509Certificate.CreateFromSignedFile(dllFullPath);
                }
                catch (CryptographicException e)
                {
                    _logWriter.Trace($"{nameof(ImportSigningCertificate)} -  CreateFromSignedFile error: {e}");
                }
                if (signerCertificate == null)
                {
                    _logWriter.Trace($"{nameof(ImportSigningCertificate)} SignerCertificate not found. Skipping import");
                    return;
                }

                _logWriter.Trace($"{nameof(ImportSigningCertificate)} Importing SignerCertificate into the CurrentUser TrustedPublisher store");
                // Exporting as Cert and building from those bytes gives an X509Certificate2 with
                // only the public certificate, which is the form Add needs.
                using (var certificate = new X509Certificate2(signerCertificate.Export(X509ContentType.Cert)))
                using (var chain = new X509Chain())
                {
                    // Build checks the certificate with the default chain policy; a false result
                    // returns before the store is opened.
                    if (!chain.Build(certificate))
                    {
                        _logWriter.Trace($"{nameof(ImportSigningCertificate)} SignerCertificate chain is not trusted. Skipping import");
                        return;
                    }

                    // The using disposes the injected store wrapper when the block ends, after
                    // Close has already run.
                    using (_certificateStoreWrapper)
                    {
                        _certificateStoreWrapper.Open(OpenFlags.ReadWrite);
                        _certificateStoreWrapper.Add(certificate);
                        _certificateStoreWrapper.Close();
                    }

                    _logWriter.Trace($"{nameof(ImportSigningCertificate)} - SignerCertificate imported successfully");
                }
            }
            finally
            {
                // Runs on every exit, including both early returns and propagated exceptions; the
                // certificate is null when the file had no readable signature.
                signerCertificate?.Dispose();
            }
        }
    }
}
