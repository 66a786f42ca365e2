/*
 * Runs an external process, optionally elevated, returning an int; also renders command text.
 */
using System.Diagnostics;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal interface IExternalProcessExecutorService
    {
        int ExecuteProcess(ProcessStartInfo processInfo, bool runAsAdmin);
        string GetCommand(ProcessStartInfo processInfo);
    }
}
