/*
 * Excel operations Execute drives: register, remove, stop processes. Registration reports install
 * versus repair.
 */
namespace UiPath.Integration.OfficeExtensions.ExcelAddin
{
    internal interface IExcelAppService
    {
        bool IsExcelInstalled();
        /// <summary>
        /// addToInclusionList defaults to true, and Execute relies on that default.
        /// </summary>
        AddInRegisterBehavior RegisterExcelAddIn(string studioPath, bool isRepairOnly, bool addToInclusionList = true);
        void RemoveExcelAddIn(string studioPath);
        void KillExcelProcesses();
        void RemoveAddInFromInclusionList(string studioPath);
    }
}
