/*
 * Starts an Excel Application COM object by resolving the class registered under a fixed CLSID and
 * activating it; activation fails with an exception when no such class is registered.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;

namespace UiPath.Integration.OfficeExtensions.Utils
{
    internal class ExcelApplicationFactory : IExcelApplicationFactory
    {
        public Application Create()
        {
            var type = Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046"));
            return (Application)Activator.CreateInstance(type);
        }
    }
}
