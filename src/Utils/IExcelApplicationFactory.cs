/*
 * Creates Excel interop Application instances for callers that need a running Excel.
 */
using Excel = Microsoft.Office.Interop.Excel;

namespace UiPath.Integration.OfficeExtensions.Utils
{
    internal interface IExcelApplicationFactory
    {
        Excel.Application Create();
    }
}
