namespace UiPath.Integration.OfficeExtensions.ExcelAddin
{
    /// <summary>
    /// Runs the Excel add-in modes: install, repair, remove and the installed check.
    /// </summary>
    internal interface IExcelAddinExecutor : IExecutor
    {
    }
}
