/*
 * Fixed names for the Excel add-in: display name, description, manifest and assembly file names,
 * and the XML digital signature namespace.
 */
namespace UiPath.Integration.OfficeExtensions.ExcelAddin
{
    static internal class ExcelAddinConstants
    {
        public const string ExcelFriendlyNameValue = "UiPath Integration for Excel";
        public const string ExcelDescriptionValue = "UiPath Integration for Excel";
        public const string ExcelAddInFileName = "UiPath.Integration.ExcelAddIn.vsto";
        /// <summary>
        /// Execute passes this to ImportSigningCertificate as the file whose signing certificate is
        /// imported.
        /// </summary>
        public const string ExcelAddInDllName = "UiPath.Integration.ExcelAddIn.dll";
        public const string NamespaceURL = "http://www.w3.org/2000/09/xmldsig#";
    }
}
