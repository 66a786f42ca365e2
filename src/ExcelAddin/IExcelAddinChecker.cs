/*
 * Finds an existing add-in per machine or per user, and checks Excel loads it.
 */
namespace UiPath.Integration.OfficeExtensions.ExcelAddin
{
    internal interface IExcelAddinChecker
    {
        bool StartExcelAndCheckAddInConnection();
        bool IsInstalledUnderLocalMachine();
        bool IsInstalledUnderCurrentUser();
    }
}
