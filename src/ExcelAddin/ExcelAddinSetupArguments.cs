/*
 * Studio path and flags that GetSetupArguments parses and Execute branches on.
 */
namespace UiPath.Integration.OfficeExtensions.ExcelAddin
{
    internal class ExcelAddinSetupArguments
    {
        public string StudioPath { get; set; }
        public bool RepairOnly { get; set; }
        public bool Remove { get; set; }
        public bool CheckIfInstalledOnly { get; set; }
    }
}
