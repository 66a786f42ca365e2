/*
 * Says whether a recent enough VSTO runtime exists; Execute blocks non-repair installs otherwise.
 */
namespace UiPath.Integration.OfficeExtensions.ExcelAddin
{
    internal interface IVstoService
    {
        bool CheckVstoRuntime();
    }
}
