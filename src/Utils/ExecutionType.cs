/*
 * Action kinds the program can run: Excel add-in setup, interop repair, run repair.
 */
namespace UiPath.Integration.OfficeExtensions.Utils
{
    internal enum ExecutionType
    {
        ExcelAddin,

        RepairOfficeInterop,

        RunRepair,
    }
}
