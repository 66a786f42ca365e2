namespace UiPath.Integration.OfficeExtensions.OfficeRepair
{
    /// <summary>
    /// Runs the Office interop repair, with the window or silently from a configuration file.
    /// </summary>
    internal interface IOfficeRepairExecutor : IExecutor
    {
    }
}
